using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.GUI;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Shows the layout pictures of one position: browse them, choose the one shown by default, remove one.
    /// </summary>
    public class frmPictureView : Form
    {
        private readonly PositionPicture positionPicture;
        private int index;
        private PictureBox picture;
        private Label lName;
        private Button bPrevious;
        private Button bNext;
        private Button bDefault;
        private Button bDelete;
        private Button bClose;

        public frmPictureView(string positionName, PositionPicture positionPicture)
        {
            this.positionPicture = positionPicture;
            InitializeComponent();
            ResourceManager rm = Loader.getLanguageResource();
            Text = rm.GetString("Layout") + " - " + positionName;
            bDelete.Text = rm.GetString("Delete");
            bClose.Text = rm.GetString("Ok");
            index = positionPicture != null && positionPicture.DefaultPictureIndex > -1 ? positionPicture.DefaultPictureIndex : 0;
            ShowPicture();
        }

        private int Count
        {
            get { return positionPicture == null ? 0 : positionPicture.Pictures.Count; }
        }

        private void ShowPicture()
        {
            if (index >= Count)
                index = Count - 1;
            if (index < 0)
                index = 0;
            Picture current = Count > 0 ? positionPicture.Pictures[index] : null;
            picture.Image = current == null ? null : current.Image;
            lName.Text = current == null ? string.Empty
                : current.Name + " (" + (index + 1) + "/" + Count + ")" + (index == positionPicture.DefaultPictureIndex ? " *" : string.Empty);
            bPrevious.Enabled = index > 0;
            bNext.Enabled = index < Count - 1;
            bDefault.Enabled = current != null && index != positionPicture.DefaultPictureIndex;
            bDelete.Enabled = current != null;
        }

        private void bPrevious_Click(object sender, EventArgs e)
        {
            index--;
            ShowPicture();
        }

        private void bNext_Click(object sender, EventArgs e)
        {
            index++;
            ShowPicture();
        }

        private void bDefault_Click(object sender, EventArgs e)
        {
            positionPicture.DefaultPictureIndex = index;
            ShowPicture();
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            positionPicture.RemovePicture(positionPicture.Pictures[index]);
            ShowPicture();
        }

        private void InitializeComponent()
        {
            this.picture = new PictureBox();
            this.lName = new Label();
            this.bPrevious = new Button();
            this.bNext = new Button();
            this.bDefault = new Button();
            this.bDelete = new Button();
            this.bClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            this.SuspendLayout();
            this.picture.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.picture.BackColor = Color.White;
            this.picture.BorderStyle = BorderStyle.FixedSingle;
            this.picture.Location = new Point(8, 8);
            this.picture.Name = "picture";
            this.picture.Size = new Size(464, 320);
            this.picture.SizeMode = PictureBoxSizeMode.Zoom;
            this.lName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lName.Location = new Point(8, 334);
            this.lName.Name = "lName";
            this.lName.Size = new Size(464, 18);
            Button[] buttons = { bPrevious, bNext, bDefault, bDelete, bClose };
            string[] texts = { "<", ">", "Default", "Delete", "Ok" };
            EventHandler[] handlers = { bPrevious_Click, bNext_Click, bDefault_Click, bDelete_Click, null };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                buttons[i].Location = new Point(8 + i * 81, 358);
                buttons[i].Size = new Size(75, 25);
                buttons[i].TabIndex = i;
                buttons[i].Text = texts[i];
                if (handlers[i] != null)
                    buttons[i].Click += handlers[i];
                this.Controls.Add(buttons[i]);
            }
            this.bClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bClose.Location = new Point(397, 358);
            this.bClose.DialogResult = DialogResult.OK;
            this.AcceptButton = this.bClose;
            this.CancelButton = this.bClose;
            this.ClientSize = new Size(480, 391);
            this.Controls.Add(this.picture);
            this.Controls.Add(this.lName);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "frmPictureView";
            this.StartPosition = FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
