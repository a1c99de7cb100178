/*
 * Runs the startup sequence and saves and restores the user's session between runs.
 * LoadApplication shows a splash screen while drivers and plugins load, then calls LoadSession,
 * which reads window properties and the measurement archives kept in the session directory.
 * SaveSession writes the same properties and copies each open measurement's last saved archive
 * into that directory, first renaming the existing archives to .tmp so a failed save can be rolled
 * back. Both sides share applicationProperties, which also feeds the recent-files menu rebuilt by
 * RebuildRecentMenu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Plugins;
using SingleInstancing;

namespace Daltalix
{
	public partial class frmMain : Form, IBaseApplication, ISingleInstanceEnforcer
	{
		private void LoadApplication()
		{
			StartSplashScreen();
			SetSplashCaption(GetResourceString(this.resourceManager, "LoadingDrivers") + "...");
			this.driverPool = LoadDrivers(Paths.DRIVERS_DIR);
			SetSplashCaption(GetResourceString(this.resourceManager, "LoadingPlugins") + "...");
			this.pluginsPool = LoadPlugins(Paths.MEASUREMENTS_DIR);
			this.hasSavedSession = CheckLicences();
			if (!this.hasSavedSession)
			{
				this.HelpMenuItem.MenuItems.Remove(this.MainMenuItem40);
			}
			SetSplashCaption(GetResourceString(this.resourceManager, "LoadingSession") + "...");
			LoadSession();
			// LoadSession only advances progress inside its per-file loop, so this sets 100 even
			// when no session archives exist.
			SetSplashProgress(100);
			Thread.Sleep(500);
			CloseSplashScreen();
			// Switching TopMost on and off brings the main window to the front once the splash
			// screen has closed.
			this.TopMost = true;
			this.TopMost = false;
			this.Focus();
			// A pending file is opened only after the session has been restored, then cleared so
			// it is not opened again.
			if (pendingFile != null)
			{
				LoadMeasurement(pendingFile);
				pendingFile = null;
			}
			CheckNiVisaInstalled();
			this.miPrint.Visible = false;
			SendUpdateReport();
		}

		private bool SaveSession()
		{
			string sessionDir = Path.Combine(Paths.APPLICATIONDATA_DIR, "session");
			int fileIndex = 0;
			bool result = true;
			bool restore = false;
			List<string> keptFiles = new List<string>();
			string[] files;
			try
			{
				CreateSessionDirectories();
				string propertiesPath = sessionDir + Path.DirectorySeparatorChar.ToString() + "appprops.dat";
				SetPropertiesWidth(this.applicationProperties, this.Width);
				SetPropertiesHeight(this.applicationProperties, this.Height);
				SetPropertiesCulture(this.applicationProperties, Thread.CurrentThread.CurrentUICulture.Name);
				SetPropertiesAppVersion(this.applicationProperties, new ApplicationVersion(AppConstants.VERSION, AppConstants.BUILD_NUMBER));
				SaveSerialized(this.applicationProperties, propertiesPath);
				// Existing session archives are renamed to .tmp so they can be put back if this
				// save is abandoned.
				files = Directory.GetFiles(sessionDir, "*.cmf");
				for (int i = 0; i < files.Length; i++)
				{
					string file = files[i];
					File.Move(file, file + ".tmp");
				}
				// Moving the active measurement to the end of the list saves it last, giving it
				// the highest file index.
				if (this.ActiveMdiChild is IMeasurement)
				{
					IMeasurement activeMeasurement = (IMeasurement)this.ActiveMdiChild;
					this.LoadedMeasurements.Remove(activeMeasurement);
					this.LoadedMeasurements.Add(activeMeasurement);
				}
				foreach (IMeasurement measurement in this.LoadedMeasurements)
				{
					if (!(measurement is PluginBase))
					{
						continue;
					}
					PluginBase plugin = (PluginBase)(object)measurement;
					// If a measurement cannot be saved, the whole save stops and the previous
					// session is restored.
					if (!SaveIfModified(plugin))
					{
						result = false;
						restore = true;
						break;
					}
					// The index advances even when no recently saved file exists, so numbering can
					// skip (measurement_0, then measurement_2).
					string sessionFile = Path.Combine(sessionDir, "measurement_" + fileIndex++ + ".cmf");
					string fileName = Path.GetFileName((string)GetRecentSaveFileName(plugin));
					string recentFile = Path.Combine(Paths.RECENTLYSAVED_DIR, fileName);
					if (!File.Exists(recentFile))
					{
						continue;
					}
					File.Copy(recentFile, sessionFile);
					// Names kept here protect these archives from the cleanup of the recently
					// saved directory below.
					keptFiles.Add(fileName);
				}
			}
			catch (Exception ex)
			{
				// Answering Yes still restores the old session but reports success; No reports
				// failure.
				DialogResult answer = ShowErrorWithButtons(GetResourceString(this.resourceManager, "errSessionsaveError") + "\n " + ex.Message, MessageBoxButtons.YesNo);
				LogError(Log.log, "Session save failed: " + ex.Message);
				if (answer == DialogResult.No)
				{
					result = false;
					restore = true;
				}
				else
				{
					result = true;
					restore = true;
				}
			}
			if (restore)
			{
				files = Directory.GetFiles(sessionDir, "*.cmf");
				for (int i = 0; i < files.Length; i++)
				{
					File.Delete(files[i]);
				}
				string tmpExtension = ".tmp";
				files = Directory.GetFiles(sessionDir, "*.tmp");
				for (int i = 0; i < files.Length; i++)
				{
					string tmpFile = files[i];
					// Strips the .tmp suffix, for example turning measurement_0.cmf.tmp back into
					// measurement_0.cmf.
					File.Move(tmpFile, tmpFile.Substring(0, tmpFile.Length - tmpExtension.Length));
				}
			}
			else
			{
				files = Directory.GetFiles(sessionDir, "*.tmp");
				for (int i = 0; i < files.Length; i++)
				{
					File.Delete(files[i]);
				}
				// On success, recently saved archives not copied into the new session are deleted.
				files = Directory.GetFiles(Paths.RECENTLYSAVED_DIR, "*.cmf");
				for (int i = 0; i < files.Length; i++)
				{
					string recentFile = files[i];
					if (!keptFiles.Contains(Path.GetFileName(recentFile)))
					{
						File.Delete(recentFile);
					}
				}
			}
			return result;
		}

		private bool LoadSession()
		{
			bool result = true;
			if (Directory.Exists(Paths.SESSION_DIR))
			{
				string propertiesPath = Paths.SESSION_DIR + "appprops.dat";
				if (File.Exists(propertiesPath))
				{
					try
					{
						object properties = LoadSerialized(propertiesPath);
						if (properties != null)
						{
							this.applicationProperties = (BaseApplicationProperties)properties;
							// The saved size is applied only if it exceeds the form's minimum
							// size.
							if (GetPropertiesWidth(this.applicationProperties) > this.MinimumSize.Width)
							{
								this.Width = GetPropertiesWidth(this.applicationProperties);
							}
							if (GetPropertiesHeight(this.applicationProperties) > this.MinimumSize.Height)
							{
								this.Height = GetPropertiesHeight(this.applicationProperties);
							}
							RebuildRecentMenu(this.applicationProperties);
							SetLanguage((string)GetPropertiesCulture(this.applicationProperties));
						}
					}
					catch (Exception ex)
					{
						ShowErrorMessage(ex.Message);
						result = false;
					}
				}
				string[] sessionFiles = Directory.GetFiles(Paths.SESSION_DIR, "*.cmf");
				int processed = 0;
				for (int i = 0; i < sessionFiles.Length; i++)
				{
					// An unreadable archive marks the load as failed but the remaining archives
					// are still processed.
					IMeasurement measurement = ReadPluginArchive(sessionFiles[i], false);
					if (measurement == null || !(measurement is PluginBase))
					{
						result = false;
					}
					else
					{
						PluginBase plugin = (PluginBase)(object)measurement;
						string savedFile = (string)GetMeasurementRecentSaveFile(measurement);
						// An empty save path means the measurement was never saved, so the session
						// copy is used as is.
						if (savedFile == string.Empty)
						{
							RegisterApplication(measurement, this);
						}
						else if (File.Exists(savedFile))
						{
							DateTime fileTime = File.GetLastWriteTimeUtc(savedFile);
							DateTime sessionTime = GetSessionDate(FetchGenericSettings(plugin));
							// Equal times mean the session copy matches the file, a newer file
							// replaces the session copy by loading from disk, and an older file
							// keeps the session copy but unlinks it from that file.
							if (fileTime.CompareTo(sessionTime) == 0)
							{
								RegisterApplication(measurement, this);
							}
							else if (fileTime.CompareTo(sessionTime) > 0)
							{
								LoadPluginArchive(savedFile);
							}
							else
							{
								RegisterApplication(measurement, this);
								SetMeasurementRecentSaveFile(measurement, string.Empty);
							}
						}
						else if (ShowInfoWithButtons(string.Format((string)GetResourceString(this.resourceManager, "errMeasurementFileDoesntExists"), savedFile), MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							RegisterApplication(measurement, this);
							SetMeasurementRecentSaveFile(measurement, string.Empty);
						}
					}
					processed++;
					// Progress runs from 60 to 100; for example, 2 of 4 files gives 60 + 20 = 80.
					float progress = (float)processed / (float)sessionFiles.Length;
					SetSplashProgress(60 + (int)(40f * progress));
				}
			}
			if (!result)
			{
				ShowErrorWithButtons(GetResourceString(this.resourceManager, "errSessionloadError"), MessageBoxButtons.OK);
				LogError(Log.log, GetResourceString(this.resourceManager, "errSessionloadError"));
			}
			return result;
		}

		private void RebuildRecentMenu(BaseApplicationProperties properties)
		{
			if (properties == null)
			{
				return;
			}
			// The last "-" item marks where the recent-file entries begin.
			int separatorIndex = -1;
			for (int i = 0; i < this.MainMenuItem02.MenuItems.Count; i++)
			{
				if (this.MainMenuItem02.MenuItems[i].Text == "-")
				{
					separatorIndex = i;
				}
			}
			if (separatorIndex > 0)
			{
				// Everything after the separator is removed; with 10 items and the separator at
				// index 6, three items are removed. A separator at index 0, or none, leaves the
				// menu unchanged.
				int itemsToRemove = this.MainMenuItem02.MenuItems.Count - separatorIndex - 1;
				for (int i = 0; i < itemsToRemove; i++)
				{
					this.MainMenuItem02.MenuItems.RemoveAt(this.MainMenuItem02.MenuItems.Count - 1);
				}
			}
			string[] recentFiles = (string[])FetchRecentlyOpenedFiles(properties);
			for (int i = 0; i < recentFiles.Length; i++)
			{
				// Missing files are left off the menu but stay in the stored list.
				if (!File.Exists(recentFiles[i]))
				{
					continue;
				}
				MenuItem recentItem = new MenuItem();
				recentItem.Text = recentFiles[i];
				recentItem.Click += new EventHandler(OnMenuItemClick);
				this.MainMenuItem02.MenuItems.Add(recentItem);
			}
		}

		private void AddRecentFile(string fileName, BaseApplicationProperties properties)
		{
			// A null file name or null properties leaves both the list and the menu untouched.
			if (fileName == null || properties == null)
			{
				return;
			}
			AddRecentlyOpenedFile(properties, fileName);
			RebuildRecentMenu(properties);
		}
	}
}
