/*
 * A settings panel that extends the custom-position view so each measurement position can have a
 * picture loaded and viewed. The panel looks up the current position's picture in a layout-image
 * collection and shows that picture's default image in the picture box. Loading copies the chosen
 * file to a temp file, stores it for the current position, redraws the box, calls the
 * modified-content hook and then opens the picture view dialog. Viewing only opens that dialog.
 * After the dialog closes, the box is set again from the position's default picture.
 */
namespace Daltalix.Measurement.Gui
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    using Daltalix.Measurement.GUI;

    public class pPositionsViewImageLoading : pPositionsViewCustomPosition
    {
        /// <summary>
        /// Per-position picture collection; every lookup goes through the property, so assigning a
        /// new collection changes what all later lookups see.
        /// </summary>
        private MeasurementLayoutImages m_MeasurementLayoutImages;
        private Button btLoadAntennaLayout;
        private Button btViewAntennaLayout;

        public pPositionsViewImageLoading()
        {
            InitializeComponent();
            m_MeasurementLayoutImages = new MeasurementLayoutImages();
        }

        public MeasurementLayoutImages MeasurementLayoutImages
        {
            get
            {
                return m_MeasurementLayoutImages;
            }

            set
            {
                m_MeasurementLayoutImages = value;
            }
        }

        public override void updateUI()
        {
            base.updateUI();

            // Replaces the designer captions with localized resource strings.
            this.btViewAntennaLayout.Text = this.resourceManager.GetString("View");

            this.btLoadAntennaLayout.Text = this.resourceManager.GetString("Load1");
        }

        /// <summary>
        /// updates main UI image display from images collecion
        /// </summary>
        protected override void UpdateMeasurementLayoutPicture()
        {
            // get picture for current position
            PositionPicture positionPicture = MeasurementLayoutImages.GetPostionPicture(measurementGridStatus.CurrentPositionID);

            // A missing position picture or a missing default picture both clear the box, so an
            // image from a previously selected position is not left showing.
            if (positionPicture != null)
            {
                Picture picture = positionPicture.GetDefaultPicture();

                this.picAntennaLayout.Image = picture != null ? picture.Image : null;
            }
            else
            {
                this.picAntennaLayout.Image = null;
            }

            this.picAntennaLayout.Refresh();
        }

        /// <summary>
        /// Create new positions name
        /// </summary>
        /// <returns></returns>
        protected override string CreatePositionsName()
        {
            // The name is the current local time in current-culture format, so two names created
            // within the same second are equal.
            return DateTime.Now.ToString();
        }

        /// <summary>
        /// Empty hook that subclasses can override to mark content as changed after a picture load.
        /// </summary>
        protected virtual void SetContentModifiedFlag()
        {
        }

        /// <summary>
        /// Handles loading of image from file system.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadPictureButtonPressed(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // The resource string prefixes the label of each image filter; the last entry matches
            // any file.
            string language = (string)resourceManager.GetString("ImageFiles");

            fileDialog.Filter =
                language + "(*.jpg)|*.jpg|" +
                              language + "(*.gif)|*.gif|" +
                              language + "(*.png)|*.png|" +
                              @"All files|*.*";

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                // GetTempFileName already creates an empty file at that path, so the copy must
                // overwrite it. The collection gets the temp copy's path, not the path of the
                // selected file.
                string tmpFileName = System.IO.Path.GetTempFileName();

                System.IO.File.Copy(fileDialog.FileName, tmpFileName, true);

                this.MeasurementLayoutImages.SetPositionPicture(measurementGridStatus.CurrentPositionID, tmpFileName);

                this.UpdateMeasurementLayoutPicture();

                this.SetContentModifiedFlag();

                this.ShowPictureView();
            }
        }

        /// <summary>
        /// handles view image button push
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnViewPictureButtonPressed(object sender, EventArgs e)
        {
            this.ShowPictureView();
        }

        /// <summary>
        /// brings up image view window for position picture and then refreshes the displayed image
        /// </summary>
        private void ShowPictureView()
        {
            PositionPicture positionPicture = this.MeasurementLayoutImages.GetPostionPicture(measurementGridStatus.CurrentPositionID);

            frmPictureView frmPicture = new frmPictureView(measurementGridStatus.CurrentPositionName, positionPicture);
            frmPicture.ShowDialog();

            // Reads the default picture again after the dialog closes and shows it, or clears the
            // box if there is none.
            if (positionPicture != null && positionPicture.GetDefaultPicture() != null)
            {
                this.picAntennaLayout.Image = positionPicture.GetDefaultPicture().Image;
            }
            else
            {
                this.picAntennaLayout.Image = null;
            }
        }

        private void InitializeComponent()
        {
            this.btViewAntennaLayout = new System.Windows.Forms.Button();
            this.btLoadAntennaLayout = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picAntennaLayout)).BeginInit();
            this.tabMsmntLayout.SuspendLayout();
            this.tabControlHidden.SuspendLayout();
            this.SuspendLayout();
            this.tabMsmntLayout.BackColor = System.Drawing.Color.Transparent;
            this.tabMsmntLayout.Controls.Add(this.btViewAntennaLayout);
            this.tabMsmntLayout.Controls.Add(this.btLoadAntennaLayout);
            this.btViewAntennaLayout.Location = new System.Drawing.Point(6, 250);
            this.btViewAntennaLayout.Name = "bViewPicture";
            this.btViewAntennaLayout.Size = new System.Drawing.Size(68, 26);
            this.btViewAntennaLayout.TabIndex = 20;
            this.btViewAntennaLayout.Text = "view";
            this.btViewAntennaLayout.UseVisualStyleBackColor = true;
            this.btViewAntennaLayout.Click += new System.EventHandler(this.OnViewPictureButtonPressed);
            this.btLoadAntennaLayout.Location = new System.Drawing.Point(80, 250);
            this.btLoadAntennaLayout.Name = "bLoadPicture";
            this.btLoadAntennaLayout.Size = new System.Drawing.Size(68, 26);
            this.btLoadAntennaLayout.TabIndex = 19;
            this.btLoadAntennaLayout.Text = "load";
            this.btLoadAntennaLayout.UseVisualStyleBackColor = true;
            this.btLoadAntennaLayout.Click += new System.EventHandler(this.OnLoadPictureButtonPressed);
            this.picAntennaLayout.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.picAntennaLayout.BackColor = System.Drawing.Color.White;
            this.picAntennaLayout.Location = new System.Drawing.Point(3, 3);
            this.picAntennaLayout.Name = "picAntennaLayout";
            this.picAntennaLayout.Size = new System.Drawing.Size(258, 241);
            this.picAntennaLayout.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picAntennaLayout.TabIndex = 18;
            this.picAntennaLayout.TabStop = false;
            this.tabMsmntLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picAntennaLayout)).EndInit();
            this.tabControlHidden.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
