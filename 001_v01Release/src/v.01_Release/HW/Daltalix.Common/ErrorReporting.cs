using System;
using System.Windows.Forms;
using System.IO;
using System.Resources;


namespace Daltalix.Common
{
	public class ErrorReporting
	{
		private const string EMAIL = "support@vendor.example";

		private ResourceManager resourceManager;

		public ErrorReporting()
		{
			resourceManager = Loader.getLanguageResource();
		}

		/// <summary>
		/// logs an error that the caller reports and goes on from (update report, licence check)
		/// </summary>
		public static void Error(string msg, Exception e)
		{
			Log.Error(msg, e);
		}

		/// <summary>
		/// creates a zip archive containing the log files and all files in the session folder
		/// </summary>
		public void CreateErrorReport()
		{
			// Only .txt files at the top level of the log folder are taken, but every file under
			// the session folder, including subfolders.
			string searchLogFilesPattern = "*.txt";
			// Directory.GetFiles throws if either folder does not exist, before the dialog is ever
			// shown.
			string[] logFiles = Directory.GetFiles(Paths.LOGFILES_DIR, searchLogFilesPattern);
			string[] sessionFiles = Directory.GetFiles(Paths.SESSION_DIR, "*.*", SearchOption.AllDirectories);
			// Log files first, then session files, in one array for Zip.Encode.
			string[] allFiles = new string[logFiles.Length + sessionFiles.Length];
			Array.Copy(logFiles, 0, allFiles, 0, logFiles.Length);
			Array.Copy(sessionFiles, 0, allFiles, logFiles.Length, sessionFiles.Length);

			SaveFileDialog fileDialog = new SaveFileDialog();
			fileDialog.Filter = resourceManager.GetString("DaltalixErrorReport") + "|*.*";
			fileDialog.OverwritePrompt = true;
			fileDialog.FileName = "ErrorReport";

			// Cancelling creates nothing. Zip failures are shown and logged but not rethrown.
			if(fileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					Zip.Encode(allFiles, fileDialog.FileName);
					
					Messages.Info(resourceManager.GetString("ErrorReportCreated") + EMAIL);
				}
				catch(Exception exc)
				{
					Messages.Error(resourceManager.GetString("errReportCreation") + "\n" + exc.Message, MessageBoxButtons.OK);
					Log.log.Error("Error saving measurement. " + exc.Message);
				}
			}
		}
	}
}
