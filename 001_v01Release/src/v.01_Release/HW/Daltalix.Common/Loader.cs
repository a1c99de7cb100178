/*
 * Supplies a ResourceManager for the embedded localized strings, and a fixed table of selectable
 * cultures keyed by culture name.
 */
using System.Reflection;
using System.Resources;
using System.Collections;
using System.Threading;
using System.Globalization;


namespace Daltalix.Common
{
	public class Loader
	{
		protected static Hashtable languageHash;

		static Loader()
		{

			languageHash = new Hashtable();
			languageHash.Add("de-AT", new CultureInfo("de-AT"));
			// The "en-US" key maps to the UI culture of whichever thread first touches Loader, not
			// necessarily to en-US.
			languageHash.Add("en-US", Thread.CurrentThread.CurrentUICulture);
		}

		public static ResourceManager getLanguageResource()
		{
			// A new ResourceManager is created on every call.
			return new ResourceManager("Daltalix.Common.language.lang", Assembly.GetExecutingAssembly());
		}

		public static Hashtable getLanguageList()
		{
			return languageHash;
		}
	}
}
