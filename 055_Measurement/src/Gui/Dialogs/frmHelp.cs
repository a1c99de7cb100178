using System;
using System.Drawing;
using System.Windows.Forms;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Shows a help text (e.g. the expected import file format) in a read-only box.
    /// </summary>
    public class frmHelp : Form
    {
        private TextBox tText;
        private Button bClose;

        public frmHelp(Form owner, string title, string text)
        {
            InitializeComponent();
            Owner = owner;
            Text = title;
            tText.Text = text == null ? string.Empty : text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            tText.Select(0, 0);
            bClose.Text = Daltalix.Common.Loader.getLanguageResource().GetString("Ok");
        }

        private void InitializeComponent()
        {
            this.tText = new TextBox();
            this.bClose = new Button();
            this.SuspendLayout();
            this.tText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tText.Location = new Point(8, 8);
            this.tText.Multiline = true;
            this.tText.Name = "tText";
            this.tText.ReadOnly = true;
            this.tText.ScrollBars = ScrollBars.Vertical;
            this.tText.Size = new Size(416, 200);
            this.tText.TabIndex = 0;
            this.bClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bClose.DialogResult = DialogResult.OK;
            this.bClose.Location = new Point(349, 216);
            this.bClose.Name = "bClose";
            this.bClose.Size = new Size(75, 25);
            this.bClose.TabIndex = 1;
            this.AcceptButton = this.bClose;
            this.CancelButton = this.bClose;
            this.ClientSize = new Size(432, 249);
            this.Controls.Add(this.tText);
            this.Controls.Add(this.bClose);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "frmHelp";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
