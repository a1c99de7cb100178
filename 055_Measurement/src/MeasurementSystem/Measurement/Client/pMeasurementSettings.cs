/*
 * A user control that hosts one parameter grid, titles itself and the grid's header from the
 * language resources, and re-raises the grid's edit events as its own. Each edit goes to this
 * control's subscribers first, then UpdateUI refreshes the header text.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Gui
{
	public class pMeasurementSettings : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Only stored here; this class never copies it to pParameters.
		/// </summary>
		protected bool ignoreFieldsLock = false;
		protected pParametersGUI pParameters;
		protected ResourceManager resourceManager;		// Used for multi language

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Event Handling

		public event ParameterChangedEventHandler ParameterEdited;

		protected void MeasurementSettings_UpdateUINotifier(object sender)
		{
			this.UpdateUI();
		}

		protected void pParameters_ParameterEdited(object sender, ParameterChangedEventArgs args)
		{
			// Skips raising when nobody has subscribed; args pass through unchanged with this
			// control as sender.
			if (ParameterEdited != null)
				ParameterEdited(this, args);

			UpdateUI();
		}

		#endregion

		#region Public Properties

		public bool IgnoreFieldsLock
		{
			get {return ignoreFieldsLock;}
			set {ignoreFieldsLock = value;}
		}

		#endregion

		#region Public Methods

		public pMeasurementSettings()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must run after InitializeComponent and before UpdateUI, which reads resourceManager
			// and writes to pParameters.
			resourceManager = Loader.getLanguageResource();		// Used for multi language
			UpdateUI();
		}

		/// <summary>
		/// Virtual so derived controls can extend the refresh; it runs from the constructor and
		/// after each edit.
		/// </summary>
		public virtual void UpdateUI()
		{
			// GetString returns null for a missing key, leaving both texts null.
			this.Text = resourceManager.GetString("MeasurementSettings");		// Used for multi language
			pParameters.HeaderCellText = this.Text;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(pMeasurementSettings));
			this.pParameters = new pParametersGUI();
			this.SuspendLayout();
			// 
			// pFactorFiles1
			// 
			this.pParameters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pParameters.AutoScroll = true;
			this.pParameters.GridData = (ArrayList)resources.GetObject("pFactorFiles1.GridData");
			this.pParameters.HeaderCellText = null;
			this.pParameters.IgnoreFieldsLock = false;
			this.pParameters.Location = new System.Drawing.Point(0, 0);
			this.pParameters.Name = "pFactorFiles1";
			this.pParameters.Size = new System.Drawing.Size(250, 309);
			this.pParameters.TabIndex = 10;
			this.pParameters.ParameterEdited += new ParameterChangedEventHandler(pParameters_ParameterEdited);
			// 
			// pMeasurementSettings
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pParameters);
			this.MinimumSize = new System.Drawing.Size(250, 0);
			this.Name = "pMeasurementSettings";
			this.Size = new System.Drawing.Size(250, 309);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
