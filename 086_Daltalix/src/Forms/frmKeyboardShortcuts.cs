using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;

namespace Daltalix
{
    /// <summary>
    /// Help > Keyboard Shortcuts: the keys the main window handles (frmMain.HandleShortcutKey).
    /// </summary>
    public class frmKeyboardShortcuts : Form
    {
        private readonly ResourceManager resourceManager;
        private ListView listShortcuts;
        private ColumnHeader chShortcut;
        private ColumnHeader chAction;
        private Button bClose;

        public frmKeyboardShortcuts()
        {
            InitializeComponent();
            resourceManager = Loader.getLanguageResource();
            Text = resourceManager.GetString("KeyboardShortcuts");
            chShortcut.Text = resourceManager.GetString("Shortcut");
            chAction.Text = resourceManager.GetString("Action");
            bClose.Text = resourceManager.GetString("Close");

            AddShortcut("Ctrl+O", "Load");
            AddShortcut("Ctrl+S", "Save");
            AddShortcut("F12", "SaveAs");
            AddShortcut("Ctrl+I", "MeasurementInfo");
            AddShortcut("Ctrl+R", "CreateReport");
            AddShortcut("Ctrl+Shift+L", "LogFile");
            listShortcuts.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        private void AddShortcut(string keys, string actionKey)
        {
            listShortcuts.Items.Add(new ListViewItem(new string[] { keys, resourceManager.GetString(actionKey) }));
        }

        private void InitializeComponent()
        {
            listShortcuts = new ListView();
            chShortcut = new ColumnHeader();
            chAction = new ColumnHeader();
            bClose = new Button();
            SuspendLayout();

            listShortcuts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listShortcuts.Columns.AddRange(new ColumnHeader[] { chShortcut, chAction });
            listShortcuts.FullRowSelect = true;
            listShortcuts.GridLines = true;
            listShortcuts.Location = new Point(8, 8);
            listShortcuts.Size = new Size(316, 170);
            listShortcuts.View = View.Details;
            listShortcuts.Name = "listShortcuts";

            bClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bClose.DialogResult = DialogResult.OK;
            bClose.Location = new Point(249, 186);
            bClose.Size = new Size(75, 23);
            bClose.Name = "bClose";

            AcceptButton = bClose;
            CancelButton = bClose;
            ClientSize = new Size(332, 217);
            Controls.Add(listShortcuts);
            Controls.Add(bClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmKeyboardShortcuts";
            ResumeLayout(false);
        }
    }
}
