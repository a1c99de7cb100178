using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Daltalix.Common;
using Daltalix.Plugins;
using SingleInstancing;

namespace Daltalix
{
	public partial class frmMain : Form, IBaseApplication, ISingleInstanceEnforcer
	{
		private IMeasurement GetActiveMeasurement()
		{
			return tabControl.SelectedTab is TabPagePlugin ? (IMeasurement)GetTabPagePlugin((TabPagePlugin)tabControl.SelectedTab) : null;
		}

		private bool CheckLicences()
		{
			bool isAntCal = false;
			try
			{
			    int cont=0;
				foreach (PluginDescription pl in pluginsPool.PluginList)
				{
                    IMeasurement m = (IMeasurement)pluginsPool.GetPlugin(pl.PluginName, this);
					if (m!=null)
					{
						if (pl.Name == "AntennaCalibrationSSM") isAntCal = true;
						if (pl.Name == "AntennaCalibrationFreespace") isAntCal = true;
						if (pl.Name == "AntennaPairCalibration") isAntCal = true;
						pl.Enable = m.IsLicenceValid();
						SetPluginLicence(pl, GetMeasurementLicence(m));
						if (GetPluginLicenceValid(pl)) continue;
						cont++;
					}
				}
			    if(cont == pluginsPool.PluginList.Count)
                    ShowSplashInfoDialog(resourceManager.GetString("infoDongleNotConnected"));
			}
			catch(Exception e)
			{
				ErrorReporting.Error("Check for licences failed", e);
			}
			return isAntCal;
		}

		private void CheckNiVisaInstalled()
		{
			if (!IsVisaVersionInstalled(16, 0))
			{
				string text = string.Format(resourceManager.GetString("errNIVISANotFound"), "16.0");
                ShowMessageWithLink(resourceManager.GetString("Info"), text, "www.ni.com", "http://www.ni.com/download/ni-visa-18.0/7597/en/");
			}
		}
        
		private static bool IsUpdateRequired()
		{
			if (File.Exists(Paths.APPPROPERTIESFILE))
			{
				BaseApplicationProperties properties = (BaseApplicationProperties)BaseApplicationProperties.GetPropertiesFromDocument(Paths.APPPROPERTIESFILE);
				if (properties.GetApplicationVersion().CompareTo(new ApplicationVersion(AppConstants.VERSION, AppConstants.BUILD_NUMBER)) < 0)
				{
					return true;
				}
			}
			else
			{
				return true;
			}
			return false;
		}


		private void SendUpdateReport()
		{
			try
			{
				if (System.IO.File.Exists(Daltalix.Common.Paths.APPPROPERTIESFILE))
				{
				   var appProp = (BaseApplicationProperties)BaseApplicationProperties.GetPropertiesFromDocument(Daltalix.Common.Paths.APPPROPERTIESFILE);
				   var daltalixVer = new Plugins.ApplicationVersion(Daltalix.Common.AppConstants.VERSION,Daltalix.Common.AppConstants.BUILD_NUMBER);
				   if(appProp.GetApplicationVersion().CompareTo(daltalixVer) < 0)
				   {
				       var serialNumberString = GetSerialNumber();
				       if (serialNumberString == null) serialNumberString = string.Empty;

				       var data = (string)EncodeSendData(new string[] { serialNumberString, appProp.GetApplicationVersion().ToString(), daltalixVer.ToString() });
				       var param = (System.Configuration.ConfigurationManager.AppSettings["UpdateReportUrl"] ?? "http://updates.example/daltalix/distributionmanagement/update.php?p=") + data;
	                   
				       var vreturn = Daltalix.Common.Web.WebPageRequest(param);
					   if (vreturn != String.Empty)
				       LogErrorMessage("Daltalix Udate report error\n"+vreturn);
				   }
				}
			}
			catch (Exception X)
			{
				Daltalix.Common.ErrorReporting.Error("Daltalix Udate report error", X);
			}
		}
        
        
        private void UpdateRegistryVersion()
        {
            try
            {
                RegistryKey acEntry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Daltalix10.0\ApplicationInformation", true);
                if (acEntry == null)
                {
                    acEntry = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Daltalix10.0\ApplicationInformation");
                    if (acEntry != null)
                    {
                        acEntry.SetValue("Version", Daltalix.Common.AppConstants.VERSION);
                        acEntry.Close();
                    }
                }
                else
                {
                    var value = acEntry.GetValue("Version").ToString();
                    if (Daltalix.Common.AppConstants.VERSION != value)
                    {
                        acEntry.SetValue("Version", Daltalix.Common.AppConstants.VERSION);
                        acEntry.Close();
                        var serialNumberString = GetSerialNumber();
                        if (serialNumberString == null) serialNumberString = string.Empty;

                        var data = (string)EncodeSendData(new string[] { serialNumberString, value, Daltalix.Common.AppConstants.VERSION });
                        var param = (System.Configuration.ConfigurationManager.AppSettings["UpdateReportUrl"] ?? "http://updates.example/daltalix/distributionmanagement/update.php?p=") + data;

                        var vreturn = Daltalix.Common.Web.WebPageRequest(param);
                        if (vreturn != String.Empty)
                            LogErrorMessage("Daltalix Udate report error\n" + vreturn);
                    }
                }
            }
            catch (Exception X)
            {
                Daltalix.Common.ErrorReporting.Error("Daltalix Udate report error", X);
            }
        }

        void OpenManual(object sender, EventArgs e)
        {
            string path = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + System.IO.Path.DirectorySeparatorChar + "manual" + System.IO.Path.DirectorySeparatorChar + "manual.pdf";
            if (System.IO.File.Exists(path))
            {
                System.Diagnostics.Process.Start(path);
            }
            else
                MessageBox.Show(resourceManager.GetString("errFileNotFound"));
        }

        void SaveInternalManual(object sender, EventArgs e)
        {
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var resourceName = BuildResourceKey(assembly, "doc.manual_internal.pdf");
                var pdfbyte = ReadFully(assembly.GetManifestResourceStream(resourceName)); 
                var manual = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "daltalix_manual_intern.pdf");
                System.IO.File.WriteAllBytes(manual, pdfbyte);
                System.Diagnostics.Process.Start(manual);
            }
            catch(Exception)
            {
                MessageBox.Show(resourceManager.GetString("errFileNotFound"));
            }
        }


		public static byte[] ReadFully(Stream input)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				input.CopyTo(ms);
				return ms.ToArray();
			}
		}


        private static string BuildResourceKey(object assembly, object resourceName) {
            return ((System.Reflection.Assembly)assembly).GetName().Name + "." + ((string)resourceName).Replace(" ", "_").Replace("\\", ".").Replace("/", ".");
        }

        void StartUpdater(object sender, EventArgs e)
        {
            string updpath;
            string path;
            updpath = Application.StartupPath + System.IO.Path.DirectorySeparatorChar + "updater";
            path = updpath + System.IO.Path.DirectorySeparatorChar + "ApplicationUpdater.exe";
            
            if (System.IO.File.Exists(path))
            {
                System.Diagnostics.ProcessStartInfo updapp = new System.Diagnostics.ProcessStartInfo(path);
                updapp.WorkingDirectory = updpath;
                System.Diagnostics.Process.Start(updapp);

            }
            else
                MessageBox.Show(resourceManager.GetString("errFileNotFound"));
        }

		
		
        void ShowAboutForm(object sender, EventArgs e)
		{
		    frmAbout aboutForm = new frmAbout(this);
            aboutForm.ShowDialog(this);
		}


		void OnMeasurementTabSelected(object sender, EventArgs e)
		{
			IMeasurement tab = GetActiveMeasurement();
			if (tab != null)
			{
				MainMenuItem08.Enabled = false;
				RequestMeasurementAction(tab, GetDetectedDevices(), false);
				MainMenuItem08.Enabled = true;
			}
		}

		void OnRunMeasurementClick(object sender, EventArgs e)
		{
			IMeasurement tab = GetActiveMeasurement();
			if (tab != null)
			{
				if (tab.IsLicenceValid())
					RequestMeasurementAction(tab, GetReportAction(), false);
				else
					MessageBox.Show(string.Format(resourceManager.GetString("errLicenceMissing"), tab.RequieredLicenceDescription));
			}
		}

		void OnCalibrateClick(object sender, EventArgs e)
		{
			IMeasurement tab = GetActiveMeasurement();
			if (tab != null)
			{
				if (tab.IsLicenceValid())
					RequestMeasurementAction(tab, GetSaveActiveTracesAction(), false);
				else
					MessageBox.Show(string.Format(resourceManager.GetString("errLicenceMissing"), tab.RequieredLicenceDescription));
			}
		}

		void OnVerifyClick(object sender, EventArgs e)
		{
			IMeasurement tab = GetActiveMeasurement();
			if (tab != null)
			{
				if (tab.IsLicenceValid())
					RequestMeasurementAction(tab, GetExportHeightScanAction(), false);
				else
					MessageBox.Show(string.Format(resourceManager.GetString("errLicenceMissing"), tab.RequieredLicenceDescription));
			}
		}

		void OnSaveResultsClick(object sender, EventArgs e)
		{
			IMeasurement tab = GetActiveMeasurement();
			if (tab != null)
			{
				RequestMeasurementAction(tab, GetShowMeasurementInfoAction(), false);
			}
		}

		void OnExportClick(object sender, EventArgs e)
		{
			IMeasurement tab = GetActiveMeasurement();
			if (tab != null)
			{
				RequestMeasurementAction(tab, GetRecalculateResultsAction(), false);
			}
		}
		
		protected virtual void OnMessageReceived(MessageEventArgs e) {
            CallOnMessageReceived(this, e);
		}
		

		protected virtual void OnNewInstanceCreated(EventArgs e) {
           CallOnNewInstanceCreated(this, e);
		}
		
		void ShowRegisterForm(object sender, EventArgs e)
		{
			frmRegister register = new frmRegister(this);
            register.ShowDialog(this);
		}
		
		void ShowErrorReport(object sender, EventArgs e)
		{
            var err =  new Daltalix.Common.ErrorReporting();
			CallCreateErrorReport(err);
		}

	}
}
