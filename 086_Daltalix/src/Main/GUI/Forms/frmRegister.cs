/*
 * Shows a registration dialog that collects a company, name and email, fills them in from a saved
 * registration file or else from the Windows registered owner and organization, and locks the
 * fields once saved data exists. The constructor loads or creates the registration record, fills
 * the boxes from it, then applies localized captions. The register button builds a query from the
 * serial number, the three fields and the application version, and appends it to a configurable
 * address. An empty reply counts as success, and only then are the fields saved to the file.
 * IsFirstRun lets callers decide whether to show the dialog at all.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Resources;
using Microsoft.Win32;
using System.IO;
using System.Runtime.CompilerServices;

using Daltalix;
using Daltalix.Common;
using Daltalix.Plugins;

namespace Daltalix
{
    /// <summary>
    /// The frmRegister class handles the registration form and its methods.
    /// </summary>
    public partial class frmRegister : Form
    {

        #region Vars

        /// <summary>
        /// Supplies every caption and message text, so it must be set before UpdateUI or the
        /// register handler runs.
        /// </summary>
        protected ResourceManager resourceManager;
        private readonly IBaseApplication _baseApplication;

        /// <summary>
        /// Fallback base address, used when the RegisterUrl app setting is absent; the encoded
        /// message is appended right after its trailing "p=".
        /// </summary>
        public const string REGISTER_URL = "https://registration.example/distributionmanagement/register.php?p=";
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE that IsFirstRun and the parameterless UpdateData check
        /// for, and that the remove button deletes with everything under it.
        /// </summary>
        public const string REGISTRY_KEY = "SOFTWARE\\Daltalix10.0\\RegistrationInformation";

        /// <summary>
        /// Record loaded or created in the constructor; the register handler writes the three
        /// fields into it and saves it back to the same file.
        /// </summary>
        private RegistrationData rdata;

        /// <summary>
        /// Picks the Ok caption over Register, and makes the register button only close the dialog.
        /// </summary>
        private readonly bool _isRegistered;

        #endregion

        #region Constructor

        /// <summary>
        /// The registration form's constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public frmRegister(IBaseApplication baseApplication)
        {
            // The designer controls must exist before UpdateData fills them, and the resource
            // manager must be set before UpdateUI reads captions from it.
            _baseApplication = baseApplication;
            InitializeComponent();
            resourceManager = Loader.getLanguageResource();

            // Load data. Create a new empty data object if file does not exist
            this.rdata = RegistrationData.Load(Paths.REGISTRATIONFILE);
            if (this.rdata == null) { this.rdata = RegistrationData.Create(Paths.REGISTRATIONFILE); }

            // Update data
            this.UpdateData(this.rdata);

            // Update components
            this.UpdateUI();

        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static bool ProcessPhpResponse(string response)
        {
            // Only an empty reply is success; any other text returns false and is shown to the
            // user after the errRegistration message.
            if (response == string.Empty)
            {
                return true;
            }
            return false;
        }
            

        #endregion Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static string GetSerialNumber(IBaseApplication baseApplication)
        {
            // Yields null when no application object is passed; the register handler turns that
            // into an empty string.
            return baseApplication?.GetSerialNumber();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AllowRegistration(IBaseApplication baseApplication)
        {
            // Returns true whatever is passed, so IsFirstRun depends only on the registry key and
            // the file.
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFirstRun(IBaseApplication baseApplication)
        {
            // True only when neither the registry key nor the registration file exists; either one
            // alone makes it false.
            return (AllowRegistration(baseApplication) &&
                    (Registry.LocalMachine.OpenSubKey(frmRegister.REGISTRY_KEY) == null &&
                     !File.Exists(Paths.REGISTRATIONFILE)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateUI()
        {
            this.Text = this.resourceManager.GetString("Registration");
            this.gbInfo.Text = this.resourceManager.GetString("RegistrationInfo");
            this.lInfo.Text = this.resourceManager.GetString("RegistrationInfoText");
            this.gbDataEntry.Text = this.resourceManager.GetString("Registration");
            this.lCompany.Text = this.resourceManager.GetString("Company");
            this.lName.Text = this.resourceManager.GetString("Name");
            this.lEmail.Text = this.resourceManager.GetString("Email");
            if (!this._isRegistered)
            {
                this.bRegister.Text = this.resourceManager.GetString("Register");
            }
            else
            {
                this.bRegister.Text = this.resourceManager.GetString("Ok");
            }
            this.bCancel.Text = this.resourceManager.GetString("Cancel");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool UpdateData()
        {
            try
            { 
                // A missing key returns false before any box is touched; a missing value makes
                // ToString throw, which the catch also turns into false, possibly after some boxes
                // were already filled.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY);
                if (rk == null) return false;
                                
                this.tbCompany.Text = rk.GetValue("Company").ToString();
                this.tbName.Text = rk.GetValue("Name").ToString();
                this.tbEmail.Text = rk.GetValue("Email").ToString();

                this.tbCompany.Enabled = false;
                this.tbName.Enabled = false;
                this.tbEmail.Enabled = false;
                                               
                return true;
            }
            catch { return false; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateData(RegistrationData rdata)
        {
            RegistryKey rk;
            // A record whose three fields are all null counts as empty, so the boxes get the
            // Windows registered organization and owner as suggestions and stay editable; email
            // has no such source and stays blank.
            if (rdata == null || (rdata.Company == null && rdata.Name == null && rdata.Email == null))
            {
                try
                {
                    rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                    this.tbCompany.Text = rk.GetValue("RegisteredOrganization").ToString();
                    this.tbName.Text = rk.GetValue("RegisteredOwner").ToString();
                }
                catch { }
                // A missing key or value throws inside the try and leaves the remaining boxes as
                // they were.
                return;
            }

            this.tbCompany.Text = rdata.Company;
            this.tbName.Text = rdata.Name;
            this.tbEmail.Text = rdata.Email;

            // Saved data shows the registration read-only.
            this.tbCompany.Enabled = false;
            this.tbName.Enabled = false;
            this.tbEmail.Enabled = false;
        }

        #region Methods

        /// <summary>
        /// This method collects the contents of the various text boxes, creates, encodes and then sends
        /// a message to the server containing the users details.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void bRegister_Click(object sender, EventArgs e)
        {
            if (_isRegistered)
            {
                this.bCancel_Click(sender, e); return;
            }
            
            try
            {
                object s = (object)GetSerialNumber(_baseApplication);
                if (null == s) { s = string.Empty; }
                string serialNumber = (string)s;

                // The message is built as serial, company, name, email, version, in that order.
                string[] message = new string[] { serialNumber,
                    this.tbCompany.Text, this.tbName.Text, this.tbEmail.Text, _baseApplication.GetVersion() };

                // The RegisterUrl app setting overrides the built-in address; the encoded message
                // is joined straight onto its end.
                string response = CopyProtectorLib.Remote.callRemoteURL((System.Configuration.ConfigurationManager.AppSettings["RegisterUrl"] ?? REGISTER_URL) + CopyProtectorLib.DataEncoding.EncodeDataForSending(message));
                if (ProcessPhpResponse(response))
                {
                    // Save data
                    this.rdata.Company = this.tbCompany.Text;
                    this.rdata.Name = this.tbName.Text;
                    this.rdata.Email = this.tbEmail.Text;
                    // Saving happens only after a successful reply, so a failed attempt leaves the
                    // file, and with it the locked fields, unchanged.
                    this.rdata.Save(Paths.REGISTRATIONFILE);

                    Messages.Info(resourceManager.GetString("infoRegistrationSuccessful"));
                }
                else
                {
                    Messages.Info(String.Concat(resourceManager.GetString("errRegistration"), "\n", response));
                }
            }
            catch (Exception ex) 
            {
                Log.log.Error("Registration error. \n" + ex.Message);
                Messages.Error(resourceManager.GetString("errRegistration") + "\n" + ex.Message);
            }
            
            // Runs after success, failure or an exception alike, so the dialog closes after a
            // single attempt.
            this.bCancel_Click(sender, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void bCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel; // ends the modal loop as the Cancel button does: Mono re-enables the owner then
            // The caller always sees Cancel as the result, whether or not registration succeeded.
            this.Dispose();
        }

        /// <summary>
        /// Only used for testing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void bRemove_Click(object sender, EventArgs e)
        {
            // Removing both the key and the file makes IsFirstRun report true again.
            Registry.LocalMachine.DeleteSubKeyTree(frmRegister.REGISTRY_KEY);
            File.Delete(Paths.REGISTRATIONFILE);
        }

        #endregion Methods
    }
}
