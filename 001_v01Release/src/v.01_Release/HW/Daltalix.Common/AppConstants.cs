/*
 * Builds the application's version strings once, when the class is first used, and holds fixed
 * registry paths, server URLs and the product name. The static constructor first assigns defaults,
 * then replaces the version from an embedded resource of "key=value" lines and the build number
 * from an optional "build.number" file in the executable's folder. If either read throws, an error
 * message box is shown and the default or earlier value stays. VERSION_AND_BUILD is set last, so
 * it reflects whatever the two reads produced.
 */
using System;
using System.Reflection;
using System.IO;

namespace Daltalix.Common
{
	public class AppConstants
	{
		public const string REGISTRATION_REGISTRY_KEY = @"SOFTWARE\Daltalix10.0\RegistrationInformation";
		public const string VERSION_REGISTRY_KEY = @"SOFTWARE\Daltalix10.0\ApplicationInformation";
		public const string MANAGEMENT_SYSTEM_URL = "http://distribution.example/daltalix/distributionmanagement/";
		public const string UPDATE_URL = MANAGEMENT_SYSTEM_URL + "update.php?p=";
		public const string REGISTER_URL = MANAGEMENT_SYSTEM_URL + "register.php?p=";

		public const string APPLICATION_NAME = "Daltalix 10";
		public static readonly string VERSION;
		public static readonly string BUILD_NUMBER;

		public static readonly string VERSION_AND_BUILD;
		
		static AppConstants()
		{
			VERSION = "1.4.0";
			BUILD_NUMBER = "0";
			VERSION_AND_BUILD = "1.4.0 (0)";

			try 
			{
				StreamReader reader = 
					new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Daltalix.Common.build.properties"));

				// Each part defaults to "0", so a resource holding only "major.version=2" and
				// "minor.version=5" gives "2.5.0".
				string major = "0";
				string minor = "0";
				string least = "0";

				while(!reader.EndOfStream)
				{
					string propertyName = reader.ReadLine();

					// Lines are matched by prefix, and a later matching line overwrites an earlier
					// one.
					if(propertyName.StartsWith("major.version"))
					{
						major = getPropertyValue(propertyName);
					}
					else if(propertyName.StartsWith("minor.version"))
					{
						minor = getPropertyValue(propertyName);
					}
					else if(propertyName.StartsWith("least.version"))
					{
						least = getPropertyValue(propertyName);
					}
				}

				
				// This is only reached when the whole resource was read. A missing resource makes
				// the StreamReader constructor throw, so VERSION keeps "1.4.0".
				VERSION = string.Format("{0}.{1}.{2}", major, minor, least);
			}
			catch(Exception e)
			{
				Messages.Error("Error reading version file Daltalix.Common.build.properties -> " + e.Message);
			}


			// Application.StartupPath is the folder of the running executable, not the current
			// working directory.
			string buildNumberFile = Path.Combine(System.Windows.Forms.Application.StartupPath, "build.number");
			if (File.Exists(buildNumberFile)) 
			{
				try 
				{
					string[] s = File.ReadAllLines(buildNumberFile);
					foreach (string p in s) 
					{
						// If several lines start with "build.number", the last one wins.
						if (p.StartsWith("build.number")) 
						{
							BUILD_NUMBER = getPropertyValue(p);
						}
					}
				}
				catch(Exception e) 
				{
					Messages.Error("Error reading build number file " + buildNumberFile + " -> " + e.Message);
				}
			}
			// With VERSION "2.5.0" and BUILD_NUMBER "17", this gives "2.5.0 (17)".
			VERSION_AND_BUILD = VERSION + string.Format(" ({0})", BUILD_NUMBER);
		}

		/// <summary>
		/// Returns the text between the first and second '=', trimmed. "a = b=c" gives "b". A line
		/// without '=', or null, gives an empty string.
		/// </summary>
		private static string getPropertyValue(string property)
		{
			if(property != null)
			{
				string[] v = property.Split('=');

				if(v.Length > 1)
				{
					return v[1].Trim();
				}
			}

			return string.Empty;
		}
	}
}
