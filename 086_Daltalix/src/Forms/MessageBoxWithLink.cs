using System;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;

namespace Daltalix
{
    /// <summary>
    /// A message box whose text is followed by a link (NI-VISA download, Daltalix 11 download).
    /// </summary>
    public class MessageBoxWithLink : Form
    {
        private readonly string url;
        private Label lText;
        private LinkLabel lLink;
        private Button bOk;

        public MessageBoxWithLink(string title, string text, string linkText, string url)
        {
            this.url = url;
            InitializeComponent();
            ResourceManager resourceManager = Loader.getLanguageResource();
            Text = title;
            lText.Text = text;
            lLink.Text = linkText;
            bOk.Text = resourceManager.GetString("Ok");
        }

        private void InitializeComponent()
        {
            lText = new Label();
            lLink = new LinkLabel();
            bOk = new Button();
            SuspendLayout();

            lText.Location = new Point(12, 12);
            lText.Size = new Size(360, 60);
            lText.Name = "lText";

            lLink.Location = new Point(12, 76);
            lLink.Size = new Size(360, 20);
            lLink.Name = "lLink";
            lLink.TabIndex = 1;
            lLink.LinkClicked += new LinkLabelLinkClickedEventHandler(OnLinkClicked);

            bOk.Location = new Point(297, 104);
            bOk.Size = new Size(75, 23);
            bOk.Name = "bOk";
            bOk.DialogResult = DialogResult.OK;
            bOk.TabIndex = 0;

            AcceptButton = bOk;
            ClientSize = new Size(384, 139);
            Controls.Add(lText);
            Controls.Add(lLink);
            Controls.Add(bOk);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Name = "MessageBoxWithLink";
            ResumeLayout(false);
        }

        private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(url);
                lLink.LinkVisited = true;
            }
            catch (Exception ex)
            {
                Log.Error("Cannot open " + url, ex);
            }
        }
    }
}
