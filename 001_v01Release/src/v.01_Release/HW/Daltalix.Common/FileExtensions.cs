namespace Daltalix.Common
{
	/// <summary>
	/// Extensions carry no leading dot, so callers add "." when building file names or dialog
	/// filters.
	/// </summary>
	public class FileExtensions
	{
		public const string AF_FILE = "af";						// filter curves
		public const string CL_FILE = "cl";						// processing chains
		public const string CHF_FILE = "chf";					// deprecated! (measure-fft-curves)
		public const string MSMNT_FILE = "cmf";				// measurement
		public const string TEMPLATE_FILE = "tpl";				// template
		public const string DEVICE_SETTINGS = "des";			// device settings (daltalix idcs2...)
		public const string PAR_FILE = "par";					// parameter
		public const string IMPORT_INFOFILE = "info";
		public const string IMPORT_DATAFILE = "data";
		public const string SESSION_MEASUREMENTS_FILE = "measurement";		// file extension for a session measurement
		public const string AUTOSAVE = "autosave";

		public const string EXCELREPORT_FILE = "xls";			// excel file;
		public const string EXCEL_OPEN_FORMAT = "xlsx";			// excel opend with OpenOffice file;
	}
}
