namespace Daltalix.Measurement.Gui.NSA
{
    /// <summary>
    /// position selection window
    /// </summary>
    partial class pPositionsView
    {
        #region Component Designer generated code

        /// <summary>
        /// layout part for the additional position filter
        /// </summary>
        void InitializeComponent()
        {
            this.rbAntennaRight = new System.Windows.Forms.RadioButton();
            this.rbAntennaLeft = new System.Windows.Forms.RadioButton();
            this.tabSelectionFilter = new System.Windows.Forms.TabPage();
            this.chHorizontal = new System.Windows.Forms.CheckBox();
            this.chVertical = new System.Windows.Forms.CheckBox();
            this.chLowerPosition = new System.Windows.Forms.CheckBox();
            this.chUpperPosition = new System.Windows.Forms.CheckBox();
            this.pMeasurement.SuspendLayout();
            this.tabControlHidden.SuspendLayout();
            this.tabMsmntLayout.SuspendLayout();
            this.tabSelectionFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabMsmntLayout
            // 
            this.tabMsmntLayout.BackColor = System.Drawing.Color.White;
            this.tabMsmntLayout.Controls.Add(this.rbAntennaRight);
            this.tabMsmntLayout.Controls.Add(this.rbAntennaLeft);
            // 
            // tabControlHidden
            // 
            this.tabControlHidden.Controls.Add(this.tabSelectionFilter);
            // 
            // rbAntennaRight
            // 
            this.rbAntennaRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.rbAntennaRight.AutoSize = true;
            this.rbAntennaRight.Checked = true;
            this.rbAntennaRight.Location = new System.Drawing.Point(224, 319);
            this.rbAntennaRight.Margin = new System.Windows.Forms.Padding(4);
            this.rbAntennaRight.Name = "rbAntennaRight";
            this.rbAntennaRight.Size = new System.Drawing.Size(119, 21);
            this.rbAntennaRight.TabIndex = 17;
            this.rbAntennaRight.TabStop = false;
            this.rbAntennaRight.Text = "Antenna Right";
            this.rbAntennaRight.UseVisualStyleBackColor = true;
            this.rbAntennaRight.CheckedChanged += new System.EventHandler(this.rbAntennaRight_CheckedChanged);
            // 
            // rbAntennaLeft
            // 
            this.rbAntennaLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.rbAntennaLeft.AutoSize = true;
            this.rbAntennaLeft.Location = new System.Drawing.Point(8, 319);
            this.rbAntennaLeft.Margin = new System.Windows.Forms.Padding(4);
            this.rbAntennaLeft.Name = "rbAntennaLeft";
            this.rbAntennaLeft.Size = new System.Drawing.Size(110, 21);
            this.rbAntennaLeft.TabIndex = 16;
            this.rbAntennaLeft.Text = "Antenna Left";
            this.rbAntennaLeft.UseVisualStyleBackColor = true;
            this.rbAntennaLeft.CheckedChanged += new System.EventHandler(this.rbAntennaLeft_CheckedChanged);
            // 
            // tabSelectionFilter
            // 
            this.tabSelectionFilter.Controls.Add(this.chHorizontal);
            this.tabSelectionFilter.Controls.Add(this.chVertical);
            this.tabSelectionFilter.Controls.Add(this.chLowerPosition);
            this.tabSelectionFilter.Controls.Add(this.chUpperPosition);
            this.tabSelectionFilter.Location = new System.Drawing.Point(4, 25);
            this.tabSelectionFilter.Margin = new System.Windows.Forms.Padding(4);
            this.tabSelectionFilter.Name = "tabSelectionFilter";
            this.tabSelectionFilter.Padding = new System.Windows.Forms.Padding(4);
            this.tabSelectionFilter.Size = new System.Drawing.Size(351, 350);
            this.tabSelectionFilter.TabIndex = 1;
            this.tabSelectionFilter.Text = "tabPage2";
            this.tabSelectionFilter.UseVisualStyleBackColor = true;
            // 
            // chHorizontal
            // 
            this.chHorizontal.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chHorizontal.Location = new System.Drawing.Point(13, 26);
            this.chHorizontal.Margin = new System.Windows.Forms.Padding(4);
            this.chHorizontal.Name = "chHorizontal";
            this.chHorizontal.Size = new System.Drawing.Size(139, 30);
            this.chHorizontal.TabIndex = 10;
            this.chHorizontal.Text = "horizontal";
            this.chHorizontal.ThreeState = true;
            this.chHorizontal.Click += new System.EventHandler(this.chHorizontal_Click);
            // 
            // chVertical
            // 
            this.chVertical.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chVertical.Location = new System.Drawing.Point(195, 26);
            this.chVertical.Margin = new System.Windows.Forms.Padding(4);
            this.chVertical.Name = "chVertical";
            this.chVertical.Size = new System.Drawing.Size(139, 30);
            this.chVertical.TabIndex = 11;
            this.chVertical.Text = "vertical";
            this.chVertical.ThreeState = true;
            this.chVertical.Click += new System.EventHandler(this.chVertical_Click);
            // 
            // chLowerPosition
            // 
            this.chLowerPosition.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chLowerPosition.Location = new System.Drawing.Point(13, 65);
            this.chLowerPosition.Margin = new System.Windows.Forms.Padding(4);
            this.chLowerPosition.Name = "chLowerPosition";
            this.chLowerPosition.Size = new System.Drawing.Size(139, 30);
            this.chLowerPosition.TabIndex = 8;
            this.chLowerPosition.Text = "lower position";
            this.chLowerPosition.Click += new System.EventHandler(this.chLowerPosition_Click);
            // 
            // chUpperPosition
            // 
            this.chUpperPosition.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chUpperPosition.Location = new System.Drawing.Point(195, 65);
            this.chUpperPosition.Margin = new System.Windows.Forms.Padding(4);
            this.chUpperPosition.Name = "chUpperPosition";
            this.chUpperPosition.Size = new System.Drawing.Size(139, 30);
            this.chUpperPosition.TabIndex = 9;
            this.chUpperPosition.Text = "upper position";
            this.chUpperPosition.Click += new System.EventHandler(this.chUpperPosition_Click);
            // 
            // pPositionsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "pPositionsView";
            this.pMeasurement.ResumeLayout(false);
            this.tabControlHidden.ResumeLayout(false);
            this.ResumeLayout(false);
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.Name = "pPositionsView";
            this.pMeasurement.ResumeLayout(false);
            this.tabControlHidden.ResumeLayout(false);
            this.tabMsmntLayout.ResumeLayout(false);
            this.tabMsmntLayout.PerformLayout();
            this.tabSelectionFilter.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        protected System.Windows.Forms.CheckBox chHorizontal;
        protected System.Windows.Forms.CheckBox chLowerPosition;
        protected System.Windows.Forms.CheckBox chUpperPosition;
        protected System.Windows.Forms.CheckBox chVertical;
        protected System.Windows.Forms.RadioButton rbAntennaLeft;
        protected System.Windows.Forms.RadioButton rbAntennaRight;
        protected System.Windows.Forms.TabPage tabSelectionFilter;
    }
}
