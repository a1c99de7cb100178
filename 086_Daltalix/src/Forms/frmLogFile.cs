using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;

namespace Daltalix
{
    /// <summary>
    /// The program's log file (Paths.LOGFILE), opened from the main window with Ctrl+Shift+L.
    /// </summary>
    public class frmLogFile : Form
    {
        private readonly ResourceManager resourceManager;
        private TextBox tbLog;
        private Button bRefresh;
        private Button bClose;

        public frmLogFile()
        {
            InitializeComponent();
            resourceManager = Loader.getLanguageResource();
            Text = resourceManager.GetString("LogFile") + " - " + Paths.LOGFILE;
            bRefresh.Text = resourceManager.GetString("Refresh");
            bClose.Text = resourceManager.GetString("Close");
            LoadLog();
            ActiveControl = bClose;
        }

        private void InitializeComponent()
        {
            tbLog = new TextBox();
            bRefresh = new Button();
            bClose = new Button();
            SuspendLayout();

            tbLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbLog.Location = new Point(8, 8);
            tbLog.Size = new Size(684, 412);
            tbLog.Multiline = true;
            tbLog.ReadOnly = true;
            tbLog.ScrollBars = ScrollBars.Both;
            tbLog.WordWrap = false;
            tbLog.Font = new Font(FontFamily.GenericMonospace, 8.25F);
            tbLog.Name = "tbLog";

            bRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bRefresh.Location = new Point(536, 428);
            bRefresh.Size = new Size(75, 23);
            bRefresh.Name = "bRefresh";
            bRefresh.Click += new EventHandler(OnRefreshClick);

            bClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bClose.Location = new Point(617, 428);
            bClose.Size = new Size(75, 23);
            bClose.Name = "bClose";
            bClose.Click += new EventHandler(OnCloseClick);

            ClientSize = new Size(700, 459);
            Controls.Add(tbLog);
            Controls.Add(bRefresh);
            Controls.Add(bClose);
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmLogFile";
            ResumeLayout(false);
        }

        /// <summary>
        /// Reads the log file (log4net keeps it open, so it is shared for reading) and scrolls to its end.
        /// </summary>
        private void LoadLog()
        {
            if (!File.Exists(Paths.LOGFILE))
            {
                tbLog.Text = resourceManager.GetString("errFileNotFound") + " " + Paths.LOGFILE;
                return;
            }
            using (FileStream stream = new FileStream(Paths.LOGFILE, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
            {
                tbLog.Text = reader.ReadToEnd();
            }
            tbLog.SelectionStart = tbLog.TextLength;
            tbLog.ScrollToCaret();
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            LoadLog();
        }

        private void OnCloseClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
