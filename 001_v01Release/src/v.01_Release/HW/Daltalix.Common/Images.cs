/*
 * Loads the single embedded line image once, when the class is first used, into a read-only static
 * field.
 */
using System.Reflection;
using System.Drawing;

namespace Daltalix.Common
{
	public class Images
	{
		public static readonly Image LINE1;

		static Images()
		{
			LINE1 = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Daltalix.Common.graphics.line1.png"));
		}
	}
}
