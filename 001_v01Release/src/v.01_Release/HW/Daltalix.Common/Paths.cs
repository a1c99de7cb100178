namespace Daltalix.Common
{
	/// <summary>
	/// Public mutable fields. Relative values such as "logs" and "updater" resolve against the
	/// working directory. Log copies APPLICATIONDATA_DIR on its first use, so later changes do not
	/// reach log.config.
	/// </summary>
	public class Paths
	{
		/// <summary>
		/// Working directory for export files and imported datasets.
		/// </summary>
		public static string WORKING_DIR = "";

		/// <summary>
		/// Base directory to store user data
		/// </summary>
		public static string APPLICATIONDATA_DIR = "";

		/// <summary>
		///  Directory to store session data 
		/// </summary>
		public static string SESSION_DIR = "";

		public static string RECENTLYSAVED_DIR = "";

		public static string MEASUREMENTS_DIR = "";

		public static string DRIVERS_DIR = "";

		public static string UPDATER_DIR = "updater";

		/// <summary>
		/// Directory to store setting files specific for a session
		/// </summary>
		public static string DEVICESETTINGS_SESSION_DIR = "";

		public static string LOGFILES_DIR = "logs";
		public static string LOGFILE = "Log.log.txt";

		public static string APPPROPERTIESFILE = "";

		public static string REGISTRATIONFILE = "registration";

		public static string ELVADEX_DOWNLOAD_LINK = "http://downloads.example/Daltalix";
	}
}
