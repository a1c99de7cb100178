/*
 * Loads a fixed set of images embedded in this assembly once, when the class is first used, and
 * exposes them as read-only static fields. A resource name is the default namespace, the
 * "graphics" folder and the file name, joined by dots. A missing resource makes
 * GetManifestResourceStream return null and Image.FromStream throw. That fails the static
 * constructor, and every later use of the type then throws TypeInitializationException.
 */
using System.Drawing;
using System.Reflection;


namespace Daltalix.Common
{
	public class Icons
	{
		public static readonly Image FACE02;
		public static readonly Image DELETE;
		public static readonly Image ARROW_UP1;
		public static readonly Image ARROW_DOWN1; 
		public static readonly Image ARROW_LEFT1; 
		public static readonly Image ARROW_RIGHT1; 
		public static readonly Image APPLY;
		public static readonly Image RUN; 
		public static readonly Image BLUEFOLDER;
		public static readonly Image YELLOWFOLDER;
		public static readonly Image GREENDOT;
		public static readonly Image ORANGEDOT;
		public static readonly Image LOCK;


		static Icons()
		{
			// GetExecutingAssembly is this library, which is the assembly that embeds the images.
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			
			// The resource streams are left open, which Image.FromStream requires for as long as
			// the image is used.
			FACE02 = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.face02.png"));
			DELETE = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.delete.png"));
			ARROW_UP1 = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.arrow_up1.png"));
			ARROW_DOWN1 = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.arrow_down1.png"));
			ARROW_LEFT1 = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.arrow_left1.png"));
			ARROW_RIGHT1 = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.arrow_right1.png"));
			APPLY = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.apply.png"));
			// The RUN image comes from the file "screw20x20.png", not from a file named after the
			// field.
			RUN = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.screw20x20.png"));
			BLUEFOLDER = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.bluefolder.png"));
			YELLOWFOLDER = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.yellowfolder.png"));
			GREENDOT = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.greendot.png"));
			ORANGEDOT = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.orangedot.png"));
			LOCK = Image.FromStream(thisAssembly.GetManifestResourceStream("Daltalix.Common.graphics.lock.png"));
		}
	}
}
