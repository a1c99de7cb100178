/*
 * Shows an About dialog that lists the loaded measurement plugins and the real-device drivers, the
 * change log read from the program folder, and version information about the program, VISA, .NET
 * and the operating system, all with captions from the language resource. The constructor builds
 * the controls, stores the application, loads the resource manager, reads the change log and then
 * calls UpdateUI, which sets the captions and fills each tab in turn. The resource manager must be
 * loaded before UpdateUI runs, because every caption and the plugin Yes/No cells are looked up
 * through it. In the driver list, Ctrl+A selects all rows and Ctrl+C copies the selected rows as
 * tab-separated text. Ctrl+S saves a driver report, either as a text file or as a spreadsheet
 * built from the driver pool's table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Resources;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Daltalix.Plugins;
using Daltalix.Common;
using System.Text;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Report;
using JCS;

namespace Daltalix
{
	/// <summary>
	/// Dialog for displaying info about application.
	/// </summary>
    public class frmAbout : Form
    {
        #region VisualStudio variables

        private Button bOk;
        private PictureBox pictureBox1;
        private TabControl tabControl1;
        private TabPage tabPlugins;
        private TabPage tabDrivers;
        private ListView listView1;
        private ListView listPlugins;
        private ColumnHeader name;
        private ColumnHeader version;
        private ColumnHeader description;
        private ListView listDrivers;
        private ColumnHeader ch_manufacturer;
        private ColumnHeader ch_type;
        private ColumnHeader ch_model;
        private ColumnHeader ch_version;
        private ColumnHeader ch_file;
        private GroupBox gbCredits;
        private Label lARC;
        private PictureBox pictureBox2;
        private RichTextBox richTextBox1;
        private LinkLabel linkLabel1;
        private Label lCopyright1;
        private Label lCopySign;
        private Label lCopyright2;
        private ColumnHeader lico;
        private Label lVersion;
        private TabPage tabChangeLog;
        private RichTextBox changeLogText;
        private TabPage tabSysInfo;
        private RichTextBox sysInfoText;
        private IContainer components;
        private ColumnHeader ch_type_icon;
        private ColumnHeader ch_lico_icon;
        private ColumnHeader ch_version_icon;

        /// <summary>
        /// Lays out the dialog. The driver list gets eight columns, added in the same order as the
        /// cell strings built in FillInListOfDrivers: manufacturer, type, model, version, the three
        /// interface columns, then file. Reordering either side breaks that mapping.
        /// </summary>
        private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAbout));
            this.bOk = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPlugins = new System.Windows.Forms.TabPage();
            this.listPlugins = new System.Windows.Forms.ListView();
            this.name = new System.Windows.Forms.ColumnHeader();
            this.version = new System.Windows.Forms.ColumnHeader();
            this.description = new System.Windows.Forms.ColumnHeader();
            this.lico = new System.Windows.Forms.ColumnHeader();
            this.listView1 = new System.Windows.Forms.ListView();
            this.tabDrivers = new System.Windows.Forms.TabPage();
            this.listDrivers = new System.Windows.Forms.ListView();
            this.ch_manufacturer = new System.Windows.Forms.ColumnHeader();
            this.ch_type = new System.Windows.Forms.ColumnHeader();
            this.ch_model = new System.Windows.Forms.ColumnHeader();
            this.ch_version = new System.Windows.Forms.ColumnHeader();
            this.ch_file = new System.Windows.Forms.ColumnHeader();
            this.tabChangeLog = new System.Windows.Forms.TabPage();
            this.changeLogText = new System.Windows.Forms.RichTextBox();
            this.tabSysInfo = new System.Windows.Forms.TabPage();
            this.sysInfoText = new System.Windows.Forms.RichTextBox();
            this.gbCredits = new System.Windows.Forms.GroupBox();
            this.lCopySign = new System.Windows.Forms.Label();
            this.lCopyright1 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.lCopyright2 = new System.Windows.Forms.Label();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lARC = new System.Windows.Forms.Label();
            this.lVersion = new System.Windows.Forms.Label();
            this.ch_type_icon = new System.Windows.Forms.ColumnHeader();
            this.ch_version_icon = new System.Windows.Forms.ColumnHeader();
            this.ch_lico_icon = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPlugins.SuspendLayout();
            this.tabDrivers.SuspendLayout();
            this.tabChangeLog.SuspendLayout();
            this.tabSysInfo.SuspendLayout();
            this.gbCredits.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // bOk
            // 
            this.bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bOk.Location = new System.Drawing.Point(280, 410);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 0;
            this.bOk.Text = "button1";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.OK_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(343, 53);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPlugins);
            this.tabControl1.Controls.Add(this.tabDrivers);
            this.tabControl1.Controls.Add(this.tabChangeLog);
            this.tabControl1.Controls.Add(this.tabSysInfo);
            this.tabControl1.Location = new System.Drawing.Point(12, 201);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(343, 203);
            this.tabControl1.TabIndex = 3;
            // 
            // tabPlugins
            // 
            this.tabPlugins.Controls.Add(this.listPlugins);
            this.tabPlugins.Controls.Add(this.listView1);
            this.tabPlugins.Location = new System.Drawing.Point(4, 22);
            this.tabPlugins.Name = "tabPlugins";
            this.tabPlugins.Padding = new System.Windows.Forms.Padding(3);
            this.tabPlugins.Size = new System.Drawing.Size(335, 177);
            this.tabPlugins.TabIndex = 0;
            this.tabPlugins.Text = "InstalledPlugins";
            this.tabPlugins.UseVisualStyleBackColor = true;
            // 
            // listPlugins
            // 
            this.listPlugins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.name,
            this.version,
            this.description,
            this.lico});
            this.listPlugins.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listPlugins.GridLines = true;
            this.listPlugins.Location = new System.Drawing.Point(3, 3);
            this.listPlugins.Name = "listPlugins";
            this.listPlugins.Size = new System.Drawing.Size(329, 171);
            this.listPlugins.TabIndex = 1;
            this.listPlugins.UseCompatibleStateImageBehavior = false;
            this.listPlugins.View = System.Windows.Forms.View.Details;
            // 
            // listView1
            // 
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.Location = new System.Drawing.Point(3, 3);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(329, 171);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            // 
            // tabDrivers
            // 
            this.tabDrivers.Controls.Add(this.listDrivers);
            this.tabDrivers.Location = new System.Drawing.Point(4, 22);
            this.tabDrivers.Name = "tabDrivers";
            this.tabDrivers.Padding = new System.Windows.Forms.Padding(3);
            this.tabDrivers.Size = new System.Drawing.Size(335, 177);
            this.tabDrivers.TabIndex = 1;
            this.tabDrivers.Text = "InstalledDrivers";
            this.tabDrivers.UseVisualStyleBackColor = true;
            // 
            // listDrivers
            // 
            this.listDrivers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ch_manufacturer,
            this.ch_type,
            this.ch_model,
            this.ch_version,
            this.ch_type_icon,
            this.ch_lico_icon,
            this.ch_version_icon,
            this.ch_file});
            this.listDrivers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listDrivers.GridLines = true;
            this.listDrivers.Location = new System.Drawing.Point(3, 3);
            this.listDrivers.Name = "listDrivers";
            this.listDrivers.Size = new System.Drawing.Size(329, 171);
            this.listDrivers.TabIndex = 0;
            this.listDrivers.UseCompatibleStateImageBehavior = false;
            this.listDrivers.View = System.Windows.Forms.View.Details;
            this.listDrivers.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyedDown);
            // 
            // ch_type
            // 
            this.ch_type.Width = 40;
            // 
            // ch_model
            // 
            this.ch_model.Width = 40;
            // 
            // tabChangeLog
            // 
            this.tabChangeLog.Controls.Add(this.changeLogText);
            this.tabChangeLog.Location = new System.Drawing.Point(4, 22);
            this.tabChangeLog.Name = "tabChangeLog";
            this.tabChangeLog.Size = new System.Drawing.Size(335, 177);
            this.tabChangeLog.TabIndex = 2;
            this.tabChangeLog.Text = "tabChangeLog";
            this.tabChangeLog.UseVisualStyleBackColor = true;
            // 
            // changeLogText
            // 
            this.changeLogText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.changeLogText.Location = new System.Drawing.Point(0, 0);
            this.changeLogText.Name = "changeLogText";
            this.changeLogText.Size = new System.Drawing.Size(335, 177);
            this.changeLogText.TabIndex = 0;
            this.changeLogText.Text = "";
            // 
            // tabSysInfo
            // 
            this.tabSysInfo.Controls.Add(this.sysInfoText);
            this.tabSysInfo.Location = new System.Drawing.Point(4, 22);
            this.tabSysInfo.Name = "tabSysInfo";
            this.tabSysInfo.Size = new System.Drawing.Size(335, 177);
            this.tabSysInfo.TabIndex = 3;
            this.tabSysInfo.Text = "sysInfo";
            this.tabSysInfo.UseVisualStyleBackColor = true;
            // 
            // sysInfoText
            // 
            this.sysInfoText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sysInfoText.Location = new System.Drawing.Point(0, 0);
            this.sysInfoText.Name = "sysInfoText";
            this.sysInfoText.Size = new System.Drawing.Size(335, 177);
            this.sysInfoText.TabIndex = 1;
            this.sysInfoText.Text = "";
            // 
            // gbCredits
            // 
            this.gbCredits.Controls.Add(this.lCopySign);
            this.gbCredits.Controls.Add(this.lCopyright1);
            this.gbCredits.Controls.Add(this.linkLabel1);
            this.gbCredits.Controls.Add(this.lCopyright2);
            this.gbCredits.Controls.Add(this.richTextBox1);
            this.gbCredits.Controls.Add(this.pictureBox2);
            this.gbCredits.Controls.Add(this.lARC);
            this.gbCredits.Location = new System.Drawing.Point(12, 71);
            this.gbCredits.Name = "gbCredits";
            this.gbCredits.Size = new System.Drawing.Size(343, 124);
            this.gbCredits.TabIndex = 4;
            this.gbCredits.TabStop = false;
            this.gbCredits.Text = "Credits";
            // 
            // lCopySign
            // 
            this.lCopySign.AutoSize = true;
            this.lCopySign.Font = new System.Drawing.Font("Courier New", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lCopySign.Location = new System.Drawing.Point(53, 101);
            this.lCopySign.Name = "lCopySign";
            this.lCopySign.Size = new System.Drawing.Size(16, 17);
            this.lCopySign.TabIndex = 10;
            this.lCopySign.Text = "c";
            // 
            // lCopyright1
            // 
            this.lCopyright1.Location = new System.Drawing.Point(6, 102);
            this.lCopyright1.Name = "lCopyright1";
            this.lCopyright1.Size = new System.Drawing.Size(55, 14);
            this.lCopyright1.TabIndex = 10;
            this.lCopyright1.Text = "Copyright";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(6, 81);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(117, 13);
            this.linkLabel1.TabIndex = 8;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "www.talvotro-rf.example";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClickedOn);
            // 
            // lCopyright2
            // 
            this.lCopyright2.AutoSize = true;
            this.lCopyright2.Location = new System.Drawing.Point(66, 103);
            this.lCopyright2.Name = "lCopright2";
            this.lCopyright2.Size = new System.Drawing.Size(150, 13);
            this.lCopyright2.TabIndex = 10;
            this.lCopyright2.Text = "2009 Talvotro Labor GmbH";
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Location = new System.Drawing.Point(149, 35);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(171, 43);
            this.richTextBox1.TabIndex = 7;
            this.richTextBox1.Text = "Jan Novak\nPeter Huber\nAnna Berger";
            this.richTextBox1.TextChanged += new System.EventHandler(this.richTextBox1_TextChanged);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(6, 19);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(134, 59);
            this.pictureBox2.TabIndex = 6;
            this.pictureBox2.TabStop = false;
            // 
            // lARC
            // 
            this.lARC.AutoSize = true;
            this.lARC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lARC.Location = new System.Drawing.Point(146, 19);
            this.lARC.Name = "lARC";
            this.lARC.Size = new System.Drawing.Size(174, 13);
            this.lARC.TabIndex = 5;
            this.lARC.Text = "Radio Frequency Engineering";
            // 
            // lVersion
            // 
            this.lVersion.AutoSize = true;
            this.lVersion.BackColor = System.Drawing.Color.White;
            this.lVersion.Location = new System.Drawing.Point(257, 42);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(28, 13);
            this.lVersion.TabIndex = 5;
            this.lVersion.Text = "v1.0";
            // 
            // ch_type_icon
            // 
            this.ch_type_icon.DisplayIndex = 4;
            // 
            // ch_lico_icon
            // 
            this.ch_lico_icon.DisplayIndex = 4;
            // 
            // frmAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(367, 445);
            this.Controls.Add(this.lVersion);
            this.Controls.Add(this.gbCredits);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.bOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmAbout";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmAbout";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPlugins.ResumeLayout(false);
            this.tabDrivers.ResumeLayout(false);
            this.tabChangeLog.ResumeLayout(false);
            this.tabSysInfo.ResumeLayout(false);
            this.gbCredits.ResumeLayout(false);
            this.gbCredits.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #endregion VisualStudio variables
        
        /// <summary>
        /// Supplies the version string, the plugin pool and the driver pool. Later code casts these
        /// pools to PluginsPool and DeviceDriverPool, so the application must return those concrete
        /// types.
        /// </summary>
        private readonly IBaseApplication application;

        /// <summary>
        /// Language resource that every localized caption is read from. It is set in the
        /// constructor and must exist before UpdateUI is called.
        /// </summary>
        protected ResourceManager resourceManager;
        
        public frmAbout( IBaseApplication baseApplication )
        {
            //
            // Required for Windows Form Designer support
            //
            
            InitializeComponent();
            
            application = baseApplication;

            // Must come before UpdateUI below, which reads captions from this manager.
            resourceManager = (ResourceManager)Loader.getLanguageResource();

            // The change log is read only once, here. UpdateUI does not reload it.
            changeLogText.Text = getVersionInfo();
            
            UpdateUI(); 
		}

        /// <summary>
        /// Open the change log file and return contained string or empty string.
        /// </summary>
        /// <returns></returns>
        private static string getVersionInfo()
        {
            var result = string.Empty;
            
            // The change log is expected next to the executable, under the fixed name
            // changelog.txt.
            var filepath = Path.Combine( Application.StartupPath, "changelog.txt" );
            
            // A missing file is not an error: the tab stays empty and no message is shown.
            if ( !File.Exists( filepath ) )
                return string.Empty;
            
            try
            {
              result  = File.ReadAllText( filepath );
            }
            catch(Exception ex)
            {
            	// On a read failure the user sees the path and the exception message, and result
            	// stays empty, so the tab is blank.
            	Common.Messages.Error("Error reading change log file "+filepath+" -> "+ex.Message);
            }
            
            return result;
        }
        
        /// <summary>
        /// Update labels and column headers etc.
        /// </summary>
        public void UpdateUI()
        {
            // Column captions come from the resources, but the three interface columns get fixed
            // protocol names. Those columns hold the yes/no cells produced by hasInterface.
            ch_manufacturer.Text = resourceManager.GetString( "Manufacturer" );
            ch_model.Text = resourceManager.GetString( "Model" );
            ch_version.Text = resourceManager.GetString( "Version" );
            ch_version_icon.Text = "RS232";
            ch_file.Text = resourceManager.GetString( "File" );
            ch_type.Text = resourceManager.GetString( "Type" );
            ch_type_icon.Text = "GPIB";
            ch_lico_icon.Text = "TCPIP";
            
            // Captions for the four plugin columns: name, version, description and the
            // licence-valid flag.
            name.Text = resourceManager.GetString( "Name" );
            version.Text = resourceManager.GetString( "Version" );
            lico.Text = resourceManager.GetString( "Licenced" );
            description.Text = resourceManager.GetString( "Description" );

            bOk.Text = resourceManager.GetString( "Close" );

            tabPlugins.Text = resourceManager.GetString( "Measurements" );
            tabDrivers.Text = resourceManager.GetString( "Drivers" );
            tabSysInfo.Text = resourceManager.GetString( "SystemInfo" );
            tabChangeLog.Text = resourceManager.GetString( "ChangeLog" );

            Text = resourceManager.GetString( "About" );
            
            // Each fill step either overwrites its text or clears its list first, so calling
            // UpdateUI again rebuilds the tabs instead of appending duplicate rows.
            FillInSysInfo();
            
            FillInListOfPlugins();
            
            FillInListOfDrivers();

            FillInSysInfoText();
        }

        /// <summary>
        /// Fill in copyright sign and version label.
        /// </summary>
        private void FillInSysInfo()
        {
        	lCopySign.Text = "©";
            // For example, version "2.3" with build number "145" gives "v2.3 (build 145)". With an
            // empty build number the label is just "v2.3". GenerateTxtResults reuses this label
            // text in its report header.
            lVersion.Text = "v" + application.GetVersion();
            
            if ( Daltalix.Common.AppConstants.BUILD_NUMBER != string.Empty )
                lVersion.Text += string.Format( " (build {0})", Daltalix.Common.AppConstants.BUILD_NUMBER );
        }
        
        /// <summary>
        /// Fill in the plugins' tab with relevant controls.
        /// </summary>
        private void FillInListOfPlugins()
        {
            listPlugins.Items.Clear();
            
            // Each plugin becomes one row whose four cells follow the column order. The licence
            // cell shows the localized Yes or No.
            foreach ( var info in ( (PluginsPool)application.GetAvailablePlugins() ).PluginList )
            {
                listPlugins.Items.Add(
                    new ListViewItem(
                        new string[] { info.Name, info.Version, info.Description, info.IsLicenceValid ? resourceManager.GetString( "Yes" ) : resourceManager.GetString( "No" ) } ) );
            }
            
            // Column widths are fitted to the header captions once the rows are in.
            listPlugins.AutoResizeColumns( ColumnHeaderAutoResizeStyle.HeaderSize );
        }
        
        /// <summary>
        /// Fill in the drivers' tab with relevant controls.
        /// </summary>
        private void FillInListOfDrivers()
        {
            listDrivers.Items.Clear();
            
            // Only drivers whose model passes FilterRealDevices get a row.
            foreach ( var info in ( (DeviceDriverPool)application.GetAvailableDrivers() ).GetDriverInfoAll() )
            {
                if ( DeviceDriverPool.FilterRealDevices( info.Model ) )
                {
                    // The interfaces are joined with ';'. For example, GPIB and RS232 give
                    // "GPIB;RS232;", and hasInterface then yields yes, no, yes for GPIB, TCPIP and
                    // RS232.
                    var interfaces = new StringBuilder();
                    
                    foreach ( var interfaceName in info.Interfaces )
                    {
                        interfaces.Append( interfaceName ).Append( ";" );
                    }

                    var strInterfaces = interfaces.ToString();
                    
                    // The order of these eight cells must match the order of the columns added in
                    // InitializeComponent.
                    listDrivers.Items.Add(
                        new ListViewItem(
                            new string[] { info.Manufacturer,
                                           info.DeviceType,
                                           info.Model,
                                           info.Version,
                                           hasInterface( strInterfaces, "GPIB" ),
                                           hasInterface( strInterfaces, "TCPIP" ),
                                           hasInterface( strInterfaces, "RS232" ),
                                           info.File } ) );
                }
            }
            
            listDrivers.AutoResizeColumns( ColumnHeaderAutoResizeStyle.HeaderSize );
            // With Sorting set to Ascending, the list view orders rows by their item text, which
            // is the manufacturer cell.
            listDrivers.Sorting = SortOrder.Ascending;
            listDrivers.Sort();
        }
        
        /// <summary>
        /// Fill in the system info tab with program, VISA, .NET and OS versions.
        /// </summary>
        private void FillInSysInfoText()
        {
            var builder = new StringBuilder();

            // Four blocks, one per line group: the program version, the VISA runtime version or
            // the localized not-installed text, the .NET block, and the OS block.
            builder.AppendLine( "Daltalix v" + application.GetVersion() );
            builder.AppendLine( "Visa Runtime " + getVisaVersion() );
            builder.AppendLine( getDotNetVersion() );
            builder.AppendLine( GetOSInfo() );

            sysInfoText.Text = builder.ToString();
        }

        /// <summary>
        /// Use highly improved JCSLib method to return OS version info.
        /// </summary>
        /// <returns></returns>
        public static string GetOSInfo()
        {
            // Builds one line per OSVersionInfo property. An empty service pack is written as
            // "Service Pack = None" rather than left blank.
            var builder = new StringBuilder(string.Empty);
            
            builder.AppendLine( "Operation System Information" );
            builder.AppendLine( string.Format( "Name = {0}", OSVersionInfo.Name ) );
            builder.AppendLine( string.Format( "Edition = {0}", OSVersionInfo.Edition ) );

            if ( ( OSVersionInfo.ServicePack != string.Empty ) )
            {
                builder.AppendLine( string.Format( "Service Pack = {0}", OSVersionInfo.ServicePack ) );
            }
            else
            {
                builder.AppendLine( "Service Pack = None" );
            }

            builder.AppendLine( string.Format( "Version = {0}", OSVersionInfo.VersionString ) );
            builder.AppendLine( string.Format( "OSBits = {0}", OSVersionInfo.OSBits ) );
            builder.AppendLine( string.Format( "ProgramBits = {0}", OSVersionInfo.ProgramBits ) );
            
            return builder.ToString();
        }

        /// <summary>
        /// Determine installed visa version or return the "not installed" text.
        /// </summary>
        private string getVisaVersion()
        {
            // A null result from the registry lookup is taken to mean no VISA runtime is
            // installed, and the localized NotInstalled text is returned in its place.
            var version = SystemRegistry.GetVISAVersion();
            
            if ( version == null )
                return resourceManager.GetString( "NotInstalled" );
            
            return version;
        }
        
        /// <summary>
        /// Get .NET Framework version info.
        /// </summary>
        private string getDotNetVersion()
        {
            // The result always starts with a ".NET Framework" line, followed by whatever version
            // text the registry lookup returns.
            var builder = new StringBuilder( ".NET Framework\n" );
            builder.Append( SystemRegistry.GetDotNetVersion() );

            if ( builder.Length == 0 )
            {
                return ".NET Framework" + resourceManager.GetString( "Unknown" );
            }
            
            return builder.ToString();
        }
        
        /// <summary>
        /// When called from Dispose, this releases the designer's component container before the
        /// base form cleans up its controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            
            base.Dispose( disposing );
        }

		/// <summary>
		/// The Close button only closes the dialog and returns no result.
		/// </summary>
		private void OK_Click( object sender, System.EventArgs e )
		{
			Close();
		}

        /// <summary>
        /// Select all, copy selected rows to clipboard or save list of drivers.
        /// </summary>
        private void KeyedDown( object sender, KeyEventArgs e )
        {
            // select all elements
            if ( ( e.Control ) && ( e.KeyCode == Keys.A ) )
            {
                // Ctrl+A marks every row as selected, including rows that are not currently
                // visible.
                foreach ( ListViewItem item in listDrivers.Items )
                {
                    item.Selected = true;
                }
            }
            
            // copy selected elements
            if ( ( e.Control ) && ( e.KeyCode == Keys.C ) )
            {
                // Each selected row is written as its cell texts joined by tabs, with the trailing
                // tab removed and a line break added. An eight-cell row gives seven tabs per line.
                // Rows are taken in list order, not in the order they were selected.
                var toCopy = new StringBuilder();

                //copy selected rows
                foreach ( ListViewItem item in listDrivers.Items )
                {
                    if ( item.Selected )
                    {
                        foreach ( ListViewItem.ListViewSubItem subItem in item.SubItems )
                        {
                            toCopy.Append( subItem.Text ).Append( "\t" );
                        }
                        
                        // remove last '\t'
                        toCopy.Remove( toCopy.Length - 1, "\t".Length ).Append( Environment.NewLine );
                    }
                }
                
                // The clipboard is only set when at least one row was copied, because
                // Clipboard.SetText rejects empty text.
                if ( toCopy.Length > 0 )
                    Clipboard.SetText( toCopy.ToString(), TextDataFormat.Text );
            }

            // save list of drivers
            if ( ( e.Control ) && ( e.KeyCode == Keys.S ) )
            {
                // Ctrl+S asks for a target file and writes a report built from the driver table,
                // not from the rows shown in the list.
                FileMenu();
            }
        }

        private void richTextBox1_TextChanged( object sender, EventArgs e )
        {
        }

        /// <summary>
        /// Execute browser when control clicked.
        /// </summary>
        private void LinkClickedOn( object sender, LinkLabelLinkClickedEventArgs e )
        {
            // Hands the label text to the shell, which opens it with the default handler, and then
            // shows the link as visited.
            Process.Start( linkLabel1.Text );
            linkLabel1.LinkVisited = true;
        }
        
        private void FileMenu()
        {
            // OverwritePrompt asks before replacing an existing file.
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.Filter = "Text files (*.txt)|*.txt|Excel files (*.xls)|*.xls|All files (*.*)|*.*";

            if ( saveFileDialog.ShowDialog() != DialogResult.OK )
                return;
            
            // Only a name ending exactly in lowercase ".xls" produces a spreadsheet. Every other
            // name, including one chosen under the "All files" filter, gets the text report.
            if ( saveFileDialog.FileName.EndsWith( ".xls" ) )
            {
                GenerateXlsResults( saveFileDialog.FileName );
            }
            else
            {
                GenerateTxtResults( saveFileDialog.FileName );
            }
        }
        
        /// <summary>
        /// Create an xls file with the supported drivers and their GPIB, TCPIP and RS232 support.
        /// </summary>
        /// <param name="filename">Filename of output file.</param>
        private void GenerateXlsResults( string filename )
        {
            // Row 1 holds the eight headers in columns 1 to 8, matching the columns of the
            // on-screen driver list. Header texts here are fixed and not localized.
            var xls = new XLSEditorGemBox();
            object sheetIndex = xls.AddSheet( "Drivers" );
            
            xls.SetCellValue( sheetIndex, 1, 1, "Manufacturer" );
            xls.SetCellValue( sheetIndex, 1, 2, "Type" );
            xls.SetCellValue( sheetIndex, 1, 3, "Model" );
            xls.SetCellValue( sheetIndex, 1, 4, "Version" );
            xls.SetCellValue( sheetIndex, 1, 5, "GPIB" );
            xls.SetCellValue( sheetIndex, 1, 6, "TCPIP" );
            xls.SetCellValue( sheetIndex, 1, 7, "RS232" );
            xls.SetCellValue( sheetIndex, 1, 8, "File" );

            var deviceDrivers = (DeviceDriverPool)application.GetAvailableDrivers();
            // The DataTable filter expression skips rows with an empty manufacturer.
            string filter = string.Format( "{0} <> ''", "MANUFACTURER" );
            string sorter = string.Format( "{0} ASC", "MANUFACTURER" );

            var manufacturers = new List<string>();
            // Rows come back sorted by manufacturer, and the loop keeps the first occurrence of
            // each name. For example, rows A, A, B give the list [A, B] in that order.
            var manufacturersRows = deviceDrivers.DriverTable.Select( filter, sorter );
            
            for ( int counter = 0; counter < manufacturersRows.Length; counter++ )
            {
                string manufacturer = (string)manufacturersRows[counter]["MANUFACTURER"];
                
                if ( !manufacturers.Contains( manufacturer ) )
                    manufacturers.Add( manufacturer );
            }

            // write data
            //== set sort/filter string
            sorter = string.Format( "{0} ASC", "DEVICEMODEL" );

            // Data starts at row 2, below the header. The row counter only advances for drivers
            // that are written, so skipped drivers leave no blank rows.
            int row = 2;
            foreach ( string manufacturer in manufacturers )
            {
                // Single quotes are doubled to escape them inside the filter expression. For
                // example, O'Brien becomes MANUFACTURER = 'O''Brien'.
                filter = string.Format( "{0} = '{1}'", "MANUFACTURER", manufacturer.Replace( "'", "''" ) );
                var filteredRows = deviceDrivers.DriverTable.Select( filter, sorter );
                
                for ( int counter = 0; counter < filteredRows.Length; counter++ )
                {
                    DataRow driverRow = filteredRows[counter];

                    // Here the real-device filter is applied to the DRIVERNAME column, whereas the
                    // on-screen list filters on the model.
                    if ( !DeviceDriverPool.FilterRealDevices( (string)driverRow["DRIVERNAME"] ) )
                        continue;

                    string interfaces = (string)driverRow["INTERFACES"];
                    
                    xls.SetCellValue( sheetIndex, row, 1, manufacturer );
                    xls.SetCellValue( sheetIndex, row, 2, (string)driverRow["DEVICETYPE"] );
                    xls.SetCellValue( sheetIndex, row, 3, (string)driverRow["DEVICEMODEL"] );
                    xls.SetCellValue( sheetIndex, row, 4, (string)driverRow["VERSION"] );
                    xls.SetCellValue( sheetIndex, row, 5, hasInterface( interfaces, "GPIB" ) );
                    xls.SetCellValue( sheetIndex, row, 6, hasInterface( interfaces, "TCPIP" ) );
                    xls.SetCellValue( sheetIndex, row, 7, hasInterface( interfaces, "RS232" ) );
                    // The file column shows the driver path with everything up to and including
                    // the "drivers" folder name removed.
                    xls.SetCellValue( sheetIndex, row, 8, FileNameWithoutPath( (string)driverRow["DRIVERDLL"] ) );

                    row++;
                }
            }
            
            // The workbook is written to the chosen file only after all rows are filled in.
            xls.SaveAndQuit( filename );
        }

        /// <summary>
        /// Get driver filename from path.
        /// </summary>
        private string FileNameWithoutPath( string filepath )
        {
            // A null path gives an empty cell rather than an exception.
            if ( filepath == null )
                return "";

            // The search for "drivers" ignores case, and the text after the first match is
            // returned. For example, "C:\App\Drivers\x.dll" gives "\x.dll". A path without
            // "drivers" returns null.
            var assumedDriverLocationStart = filepath.ToLower().IndexOf( "drivers" );
            
            if ( assumedDriverLocationStart > -1 )
                return filepath.Substring( assumedDriverLocationStart + "drivers".Length );
            
            return null;
        }
        
        /// <summary>
        /// Search for interfaceName.
        /// </summary>
        private string hasInterface( string interfaces, string interfaceName )
        {
            // This is a case-insensitive substring test on the joined interface text, for example
            // "gpib;" matches GPIB. It returns the fixed strings "yes" and "no", not localized
            // text.
            if ( interfaces.ToLower().Contains( interfaceName.ToLower() ) )
                return "yes";
            
            return "no";
        }
        
        /// <summary>
        /// Create a text file with the list of supported devices per manufacturer.
        /// </summary>
        /// <param name="filename"></param>
        private void GenerateTxtResults( string filename )
        {
            // The report starts with the version label and today's date in short date format. Then
            // each manufacturer gets a heading indented with two tabs, its devices listed as model
            // and type indented with three tabs, and a blank line after each group.
            var fileText = new StringBuilder();

            //==  generate output
            fileText.AppendLine( "DaltaLix " + lVersion.Text );
            fileText.AppendLine();
            fileText.AppendLine( "List of supported devices " + DateTime.Today.Date.ToString( "d" ) );
            fileText.AppendLine();

            var deviceDrivers = (DeviceDriverPool)application.GetAvailableDrivers();
            
            //== builds manufacturer list
            string filter = string.Format( "{0} <> ''", "MANUFACTURER" );
            string sorter = string.Format( "{0} ASC", "MANUFACTURER" );

            var manufacturers = new List<string>();
            var manufacturersRows = deviceDrivers.DriverTable.Select( filter, sorter );
            
            for ( int counter = 0; counter < manufacturersRows.Length; counter++ )
            {
                string manufacturer = (string)manufacturersRows[counter]["MANUFACTURER"];
                
                if ( !manufacturers.Contains( manufacturer ) )
                    manufacturers.Add( manufacturer );
            }

            // write data
            //== set sort/filter string
            sorter = string.Format( "{0} ASC", "DEVICEMODEL" );

            // Manufacturers are taken in sorted order, and within each manufacturer the devices
            // are sorted by model through the sorter set above.
            foreach ( string manufacturer in manufacturers )
            {
                fileText.AppendLine( string.Format( "\t\t{0}", manufacturer ) );
                
                //== set filter string
                filter = string.Format( "{0} = '{1}'", "MANUFACTURER", manufacturer.Replace( "'", "''" ) );
                DataRow[] filteredRows = deviceDrivers.DriverTable.Select( filter, sorter );
                
                for ( int counter = 0; counter < filteredRows.Length; counter++ )
                {
                    DataRow driverRow = filteredRows[counter];

                    // Drivers are skipped by the same DRIVERNAME test that the spreadsheet export
                    // uses.
                    if ( !DeviceDriverPool.FilterRealDevices( (string)driverRow["DRIVERNAME"] ) )
                        continue;
                    
                    fileText.AppendLine( string.Format( "\t\t\t{0}\t{1}", (string)driverRow["DEVICEMODEL"], 
                                                        (string)driverRow["DEVICETYPE"] ) );
                }

                fileText.AppendLine();
            }

            // The whole report is built in memory first and written to the file in a single call.
            Common.FileOperations.WriteTextToFile( filename, fileText.ToString(), false );
        }

        private class DriverEntry
        {
            public DriverEntry( string manufacturer, string model )
            {
                Manufacturer = manufacturer;
                Model = model;
            }

            public string Manufacturer { get; set; }

            public string Model { get; set; }
        }
    }
}
