/*
 * Abstract plugin base for a Windows Forms measurement screen. It builds a main split whose right
 * panel can collapse, and a left split whose lower half holds the transmitter and receiver
 * settings panels under a header strip. Subclasses supply the worker, the frequency range and
 * step, and result computation. This base turns keyboard shortcuts, parameter edits and device
 * detection into calls on those members. Copy stores a MeasurementDataCopyObject on the base
 * application, and paste reads it back and checks frequency coverage before a freshly created
 * worker takes each trace.
 */
#pragma warning disable 1591

using System;
using System.Drawing;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;

using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Common;

namespace Daltalix.Measurement.Gui
{
	public abstract class BasicMeasurementGUILayout : PluginBase
	{
		protected Button bHidePanel2Control;
		protected Button bHideSettingsPanel;
		protected TabPage chartTabActiveBeforeMeasurementStarted;
		private IContainer components;
		protected Label lMast;
		protected Label lPositioner;
		protected Label lReceiver;
		protected Label lTransmitter;
		/// <summary>
		/// A value of -1 means not yet captured. The first Resize or Scroll of pDevices records the
		/// header strip's Left here, and later header positions are offsets from it.
		/// </summary>
		protected int originalpDevicesLeft;
		/// <summary>
		/// InitializeComponent does not create this. KeyDownHandler checks it for null, but
		/// pMsmntSettings_ParameterEdited and ShowMeasurementInfo call it directly, so it must be
		/// assigned before those run.
		/// </summary>
		protected pChartBase pChartDisplay;
		protected Panel pDevices;
		/// <summary>
		/// The mast and positioner panels are not created by InitializeComponent either.
		/// DetectDevices skips Mast and Positioner drivers while these are null.
		/// </summary>
		protected pHWSettings pMastSettings;
		protected pHWSettings pPositionerSettings;
		protected pHWSettings pReceiverSettings;
		protected Panel pSettingsNames;
		protected pHWSettings pTransmitterSettings;
		protected SplitContainer splitLeft;
		protected SplitContainer splitMain;
		private ToolTip toolTip1;

		public abstract bool IsInAdvancedMode();

		/// <summary>
		/// Copy, paste and delete each ask for a new instance through this. MeasurementRunning uses
		/// GetMeasurementWorker instead.
		/// </summary>
		public abstract MeasurementWorker CreateWorkerInstance();

		public abstract MeasurementWorker GetMeasurementWorker();

		public abstract void ComputeResults();

		protected abstract FrequencyRangeWrapper GetFrequencyRange();

		protected abstract Params GetFrequencyStep();

		/// <summary>
		/// Sets only the sentinel and builds no controls, unlike the public constructor.
		/// </summary>
		private BasicMeasurementGUILayout()
		{
			this.originalpDevicesLeft = -1;
		}

		public BasicMeasurementGUILayout(IBaseApplication parent) : base(parent)
		{
			this.originalpDevicesLeft = -1;

			base.baseApplication = parent;

			// Runs after baseApplication is set, so every control field it creates exists before
			// any handler can fire.
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected void ExportHeightScanData()
		{
			new HeightScanDataExport((GenericSettings)GetGenericSettings()).SaveAndClose(null);
		}

		public override void KeyDownHandler(object sender, KeyEventArgs e)
		{
			if (e != null)
			{
				if (e.Shift && e.Control)
				{
					if (e.KeyCode == Keys.S)
					{
						this.bHideSettingsPanel_Click(this, null);
					}
					else if (e.KeyCode == Keys.M)
					{
						this.bHidePanel2Control_Click(this, null);
					}
				}
				// Modifiers must equal Control exactly, so Ctrl+Shift+M toggles the right panel
				// above without also starting a measurement. The start runs only when the right
				// panel's first control is a pStartMeasurement.
				if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.M) && (splitMain.Panel2.Controls.Count > 0) && (splitMain.Panel2.Controls[0] is pStartMeasurement))
				{
					((pStartMeasurement)splitMain.Panel2.Controls[0]).StartMesurement();
				}
			}
			// The chart receives every key event, including ones already handled above and calls
			// where e is null.
			if (pChartDisplay != null)
			{
				pChartDisplay.KeyDownHandler(sender, e);
			}
		}

		public override void updateUI()
		{
			base.updateUI();
			// The shortcut text shown in the tooltips matches the key combinations checked in
			// KeyDownHandler.
			this.toolTip1.SetToolTip(this.bHidePanel2Control, string.Format(this.resourceManager.GetString("toolTipCollapseExpandPanel"), "Ctrl+Shift+M"));
			this.toolTip1.SetToolTip(this.bHideSettingsPanel, string.Format(this.resourceManager.GetString("toolTipCollapseExpandPanel"), "Ctrl+Shift+S"));
		}

		protected virtual void pMsmntSettings_ParameterEdited(object sender, ParameterChangedEventArgs args)
		{
			// Results are recomputed only for edits coming from a pMeasurementSettings or a
			// subclass of it. isModified is still set for any sender.
			if ((args != null) && (sender != null) && typeof(pMeasurementSettings).IsAssignableFrom(sender.GetType()))
			{
				this.ComputeResults();
				if ((args.Parameter != null) && (args.Parameter.Parent != null))
				{
					// Only an edit inside the group named FrequencyRange redraws the chart
					// monitor, using that group's converted Start and Stop values.
					if (args.Parameter.Parent.Name == "FrequencyRange")
					{
						IntermediateDataEventArgs e = new IntermediateDataEventArgs();
						SettingsGroupWrapper wrapper = new SettingsGroupWrapper((XmlElement)args.Parameter.Parent);
						e.StartFrequency = wrapper.GetParameter("Start").ConvertedValue;
						e.StopFrequency = wrapper.GetParameter("Stop").ConvertedValue;
						this.pChartDisplay.DrawChartMonitor(e);
					}
				}
			}
			base.isModified = true;
		}

		protected void ShowMeasurementInfo(GenericSettings settings)
		{
			frmMeasurementInfo info = new frmMeasurementInfo((XmlElement)settings.Description);
            info.Size = new System.Drawing.Size(352, 480);
			info.ParameterEdited += new ParameterChangedEventHandler(this.pMsmntSettings_ParameterEdited);
			// The dialog is modal. Edits made in it reach pMsmntSettings_ParameterEdited while it
			// is open.
			info.ShowDialog(this);
			// The description is replaced with the dialog's settings however the dialog was
			// closed.
			settings.Description = (XmlElement)info.Settings;
			this.pChartDisplay.UpdateUI();
		}

		public override XmlElement getMeasurementInfo()
		{
			if (GetGenericSettings() != null)
			{
				return (XmlElement)((GenericSettings)GetGenericSettings()).Description;
			}
			return null;
		}

		public void UpgradeMeasurementDescription()
		{
			XmlElement oldDefaultDesc;
			GenericSettings settings = (GenericSettings)GetGenericSettings();
			// Builds a fresh default description, applies the current description onto it through
			// SetEqual, and then makes the result the current description.
			oldDefaultDesc = (XmlElement)settings.CreateDefaultMsmntDescription();
			new SettingsGroupWrapper(oldDefaultDesc).SetEqual((XmlElement)settings.Description);
			settings.Description = oldDefaultDesc;
		}

		protected void DetectDevices()
		{
			List<DeviceInfo> devList = base.DetectDevices();
			if (devList.Count > 0)
			{
				int numOfKnownDevices = 0;
				DriverInfo drvr = null;
				foreach (DeviceInfo info in devList)
				{
					List<DriverInfo> drvrs;
					// Looks up drivers by manufacturer and model first, and falls back to model
					// alone when nothing matches.
					drvrs = this.DriverPool.GetDriverInfo(info.Manufacturer, info.Model, null);
					if (drvrs.Count == 0)
					{
						drvrs = this.DriverPool.GetDriverInfo(null, info.Model, null);
					}
					if (drvrs.Count <= 0)
					{
						Messages.Info("Detect device -> driver not found: " + info.Model);
						Log.Error("Detect device -> driver not found: " + info.Model);
						continue;
					}
					drvr = drvrs[0];
					if (drvrs.Count > 1)
					{
						// When several drivers match, the user chooses one. A null selection skips
						// the device.
						frmDriverSelector frmDriver = new frmDriverSelector(drvrs);
						frmDriver.ShowDialog(null);
						drvr = (DriverInfo)frmDriver.SelectedDriver;
					}
					// The driver must list the device's interface. Network, impedance and spectrum
					// analyzers and power meters all go to the receiver panel. A later device of
					// the same type calls SetDriver again on the same panel.
					if ((drvr != null) && drvr.Interfaces.Contains(info.Interface))
					{
						if ((drvr.DeviceType == "Transmitter") && (this.pTransmitterSettings != null))
						{
							this.pTransmitterSettings.SetDriver(drvr.Name, info.Interface, info.Address, info.Slot);
							numOfKnownDevices++;
						}
						else if ((drvr.DeviceType == "Receiver") && (this.pReceiverSettings != null))
						{
							this.pReceiverSettings.SetDriver(drvr.Name, info.Interface, info.Address, info.Slot);
							numOfKnownDevices++;
						}
						else if ((drvr.DeviceType == "NetworkAnalyzer") && (this.pReceiverSettings != null))
						{
							this.pReceiverSettings.SetDriver(drvr.Name, info.Interface, info.Address, info.Slot);
							numOfKnownDevices++;
						}
						else if ((drvr.DeviceType == "ImpedanceAnalyzer") && (this.pReceiverSettings != null))
						{
							this.pReceiverSettings.SetDriver(drvr.Name, info.Interface, info.Address, info.Slot);
							numOfKnownDevices++;
						}
						else if ((drvr.DeviceType == "SpectrumAnalyzer") && (this.pReceiverSettings != null))
						{
							this.pReceiverSettings.SetDriver(drvr.Name, info.Interface, info.Address, info.Slot);
							numOfKnownDevices++;
						}
						else if ((drvr.DeviceType == "PowerMeter") && (this.pReceiverSettings != null))
						{
							this.pReceiverSettings.SetDriver(drvr.Name, info.Interface, info.Address, info.Slot);
							numOfKnownDevices++;
						}
						else if ((drvr.DeviceType == "Mast") && (this.pMastSettings != null))
						{
							Log.log.Info("Settings driver");
							this.pMastSettings.SetDriver(drvr.Name, info.Interface, info.Address, info.Slot);
							numOfKnownDevices++;
						}
						else if ((drvr.DeviceType == "Positioner") && (this.pPositionerSettings != null))
						{
							this.pPositionerSettings.SetDriver(drvr.Name, info.Interface, info.Address, info.Slot);
							numOfKnownDevices++;
						}
					}
					// This check runs after each device that found a driver. For example, if an
					// unmatched-type device comes before a transmitter, the message appears once
					// for the first device and not for the transmitter.
					if (numOfKnownDevices == 0)
					{
						Messages.Info(this.resourceManager.GetString("NoDriverForDevice"));
					}
				}
			}
		}

		public bool MeasurementRunning
		{
			get
			{
				// With no worker, the property reports false.
				MeasurementWorker worker = this.GetMeasurementWorker();
				if ((worker != null) && worker.MeasurementRunning)
				{
					return true;
				}
				return false;
			}
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.splitMain = new SplitContainer();
			this.splitLeft = new SplitContainer();
			this.bHideSettingsPanel = new Button();
			this.pDevices = new Panel();
			this.pTransmitterSettings = new pHWSettings();
			this.pReceiverSettings = new pHWSettings();
			this.pSettingsNames = new Panel();
			this.lTransmitter = new Label();
			this.lReceiver = new Label();
			this.bHidePanel2Control = new Button();
			this.toolTip1 = new ToolTip(this.components);
			this.splitMain.Panel1.SuspendLayout();
			this.splitMain.SuspendLayout();
			this.splitLeft.Panel1.SuspendLayout();
			this.splitLeft.Panel2.SuspendLayout();
			this.splitLeft.SuspendLayout();
			this.pDevices.SuspendLayout();
			this.pSettingsNames.SuspendLayout();
			base.SuspendLayout();
			this.splitMain.Dock = DockStyle.Fill;
			this.splitMain.FixedPanel = FixedPanel.Panel2;
			this.splitMain.Location = new Point(0, 0);
			this.splitMain.Name = "splitMain";
			this.splitMain.Panel1.Controls.Add(this.splitLeft);
			this.splitMain.Panel1.Controls.Add(this.bHidePanel2Control);
			this.splitMain.Panel2MinSize = 100;
			this.splitMain.Size = new Size(952, 734);
			this.splitMain.SplitterDistance = 0x287;
			this.splitMain.TabIndex = 0;
			this.splitLeft.Dock = DockStyle.Fill;
			this.splitLeft.Location = new Point(0, 0);
			this.splitLeft.Name = "splitLeft";
			this.splitLeft.Orientation = Orientation.Horizontal;
			this.splitLeft.Panel1.Controls.Add(this.bHideSettingsPanel);
			this.splitLeft.Panel2.Controls.Add(this.pDevices);
			this.splitLeft.Panel2.Controls.Add(this.pSettingsNames);
			this.splitLeft.Size = new Size(637, 734);
			this.splitLeft.SplitterDistance = 504;
			this.splitLeft.TabIndex = 0;
			this.bHideSettingsPanel.Dock = DockStyle.Bottom;
			this.bHideSettingsPanel.FlatStyle = FlatStyle.Popup;
			this.bHideSettingsPanel.Location = new Point(0, 494);
			this.bHideSettingsPanel.Name = "bHideSettingsPanel";
			this.bHideSettingsPanel.Size = new Size(637, 10);
			this.bHideSettingsPanel.TabIndex = 10;
			this.bHideSettingsPanel.TabStop = false;
			this.bHideSettingsPanel.Click += new EventHandler(this.bHideSettingsPanel_Click);
			this.pDevices.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pDevices.AutoScroll = true;
			this.pDevices.Controls.Add(this.pTransmitterSettings);
			this.pDevices.Controls.Add(this.pReceiverSettings);
			this.pDevices.ForeColor = SystemColors.ControlText;
			this.pDevices.Location = new Point(276, 18);
			this.pDevices.Name = "pDevices";
			this.pDevices.Size = new Size(0x169, 0xce);
			this.pDevices.TabIndex = 14;
			this.pDevices.Scroll += new ScrollEventHandler(this.pDevices_Scroll);
			this.pDevices.MouseClick += new MouseEventHandler(this.pDevices_MouseClick);
			this.pDevices.Resize += new EventHandler(this.pDevices_Resize);
			this.pTransmitterSettings.AutoSize = true;
			this.pTransmitterSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.pTransmitterSettings.IgnoredParameters = null;
			this.pTransmitterSettings.IgnoreFieldsLock = false;
			this.pTransmitterSettings.Location = new Point(0, 0);
			this.pTransmitterSettings.MinimumSize = new Size(240, 0);
			this.pTransmitterSettings.Name = "pTransmitterSettings";
			this.pTransmitterSettings.Size = new Size(240, 530);
			this.pTransmitterSettings.TabIndex = 6;
			this.pReceiverSettings.AutoSize = true;
			this.pReceiverSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.pReceiverSettings.IgnoredParameters = null;
			this.pReceiverSettings.IgnoreFieldsLock = false;
			this.pReceiverSettings.Location = new Point(0xf6, 0);
			this.pReceiverSettings.MinimumSize = new Size(240, 0);
			this.pReceiverSettings.Name = "pReceiverSettings";
			this.pReceiverSettings.Size = new Size(240, 530);
			this.pReceiverSettings.TabIndex = 7;
			this.pSettingsNames.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pSettingsNames.BackColor = SystemColors.Control;
			this.pSettingsNames.Controls.Add(this.lTransmitter);
			this.pSettingsNames.Controls.Add(this.lReceiver);
			this.pSettingsNames.Location = new Point(276, -1);
			this.pSettingsNames.Name = "pSettingsNames";
			this.pSettingsNames.Size = new Size(640, 25);
			this.pSettingsNames.TabIndex = 8;
			this.lTransmitter.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.lTransmitter.Location = new Point(0, 1);
			this.lTransmitter.Name = "lTransmitter";
			this.lTransmitter.Size = new Size(236, 18);
			this.lTransmitter.TabIndex = 5;
			this.lTransmitter.Text = "Trans****";
			this.lTransmitter.TextAlign = ContentAlignment.TopCenter;
			this.lReceiver.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.lReceiver.Location = new Point(0xf6, 1);
			this.lReceiver.Name = "lReceiver";
			this.lReceiver.Size = new Size(235, 18);
			this.lReceiver.TabIndex = 5;
			this.lReceiver.Text = "Trans****";
			this.lReceiver.TextAlign = ContentAlignment.TopCenter;
			this.bHidePanel2Control.Dock = DockStyle.Right;
			this.bHidePanel2Control.FlatStyle = FlatStyle.Popup;
			this.bHidePanel2Control.Location = new Point(637, 0);
			this.bHidePanel2Control.Name = "bHidePanel2Control";
			this.bHidePanel2Control.Size = new Size(10, 734);
			this.bHidePanel2Control.TabIndex = 7;
			this.bHidePanel2Control.TabStop = false;
			this.bHidePanel2Control.UseVisualStyleBackColor = true;
			this.bHidePanel2Control.Click += new EventHandler(this.bHidePanel2Control_Click);
			base.Controls.Add(this.splitMain);
			base.Name = "BasicMeasurementGUILayout";
			base.Size = new Size(952, 734);
			this.splitMain.Panel1.ResumeLayout(false);
			this.splitMain.ResumeLayout(false);
			this.splitLeft.Panel1.ResumeLayout(false);
			this.splitLeft.Panel2.ResumeLayout(false);
			this.splitLeft.ResumeLayout(false);
			this.pDevices.ResumeLayout(false);
			this.pDevices.PerformLayout();
			this.pSettingsNames.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		private void pDevices_MouseClick(object e, MouseEventArgs o)
		{
			Console.WriteLine("pDevices was clicked.");
		}

		private void pDevices_Resize(object e, EventArgs o)
		{
			if (this.originalpDevicesLeft < 0)
			{
				this.originalpDevicesLeft = this.pSettingsNames.Left;
			}
			// Keeps the header strip aligned with the horizontally scrolled device panels. For
			// example, an original Left of 276 and a scroll value of 100 give 176.
			this.pSettingsNames.Left = this.originalpDevicesLeft - this.pDevices.HorizontalScroll.Value;
		}

		private void pDevices_Scroll(object e, ScrollEventArgs o)
		{
			if (this.originalpDevicesLeft < 0)
			{
				this.originalpDevicesLeft = this.pSettingsNames.Left;
			}
			if (o.ScrollOrientation == ScrollOrientation.HorizontalScroll)
			{
				// Uses NewValue from the event arguments to place the header strip. Vertical
				// scrolling only writes to the console.
				this.pSettingsNames.Left = this.originalpDevicesLeft - o.NewValue;
			}
			if (o.ScrollOrientation == ScrollOrientation.VerticalScroll)
			{
				Console.WriteLine(string.Format("Horizontal Scroll: {0} -> {1}", o.OldValue, o.NewValue));
			}
		}

		private void bHidePanel2Control_Click(object e, EventArgs o)
		{
			// The ImageIndex is 0 when the panel is collapsed and 1 when it is expanded.
			this.splitMain.Panel2Collapsed = !this.splitMain.Panel2Collapsed;
			if (this.splitMain.Panel2Collapsed)
			{
				this.bHidePanel2Control.ImageIndex = 0;
			}
			else
			{
				this.bHidePanel2Control.ImageIndex = 1;
			}
		}

		private void bHideSettingsPanel_Click(object e, EventArgs o)
		{
			this.splitLeft.Panel2Collapsed = !this.splitLeft.Panel2Collapsed;
			if (this.splitLeft.Panel2Collapsed)
			{
				this.bHideSettingsPanel.ImageIndex = 0;
			}
			else
			{
				this.bHideSettingsPanel.ImageIndex = 1;
			}
		}

		public void CopyPositions(List<string> currentPositionIDs)
		{
			// Convenience overload that copies all traces and discards the returned object.
			this.CopyPositions(currentPositionIDs, null);
		}

		public MeasurementDataCopyObject CopyPositions(List<string> currentPositionIDs, List<int> traceNumbers)
		{
			try
			{
				MeasurementDataCopyObject mdco = new MeasurementDataCopyObject();
				MeasurementWorker worker = this.CreateWorkerInstance();
				if (worker != null)
				{
					foreach (string posID in currentPositionIDs)
					{
						PositionCopyObject posObj = new PositionCopyObject(posID);
						// A null traceNumbers copies every trace of each position from the
						// worker's data. A given list is applied to every position.
						List<int> tnl = traceNumbers ?? Data.GetTraceNumbersForPosition(worker.Data, posID);
						foreach (int traceNum in tnl)
						{
							posObj.AddTrace(worker.CopyTrace(posID, traceNum));
						}
						mdco.AddPosition(posObj);
					}
				}
				// The result is stored as the application-wide copy even when the worker is null,
				// in which case it holds no positions.
				baseApplication.SetMeasurementDataCopyObject(mdco);
				return mdco;
			}
			catch (Exception ex)
			{
				// When copying fails, the shared copy object is not replaced and null is returned.
				Messages.Error(resourceManager.GetString("errDataCopying") + "\n" + ex.Message);
			}
			return null;
		}
		public void PastePositions(List<string> currentPositionIDs)
		{
			try
			{
				MeasurementDataCopyObject mdco = baseApplication.GetMeasurementDataCopyObject();
				if ((currentPositionIDs != null) && (mdco != null))
				{
					// Pairs the i-th target with the i-th copied position and stops at the shorter
					// list. With three targets and two copied positions, the third target is
					// untouched.
					for (int i = 0; i < currentPositionIDs.Count; i++)
					{
						if (i >= mdco.PositionObjects.Count)
						{
							break;
						}
						string destPosID = currentPositionIDs[i];
						this.PasteTraceObjects(mdco.PositionObjects[i].TraceObjects, destPosID);
					}
					this.updateUI();
				}
			}
			catch (Exception ex)
			{
				// An exception aborts the remaining positions, and positions already pasted stay
				// pasted.
				Messages.Error(ex.Message + "\n ");
				Log.Error("Error in Measurement Worker on measurement data pasting", ex);
			}
		}

		public MeasurementDataCopyObject CopyTraces(string currentPositionID, List<int> traceNumbers)
		{
			// Wraps a single position so the multi-position copy does the work.
			List<string> currentPositionIDs = new List<string>();
			currentPositionIDs.Add(currentPositionID);
			return CopyPositions(currentPositionIDs, traceNumbers);
		}

		public void PasteTraces(string positionID)
		{
			try
			{
				MeasurementDataCopyObject mdco = (MeasurementDataCopyObject)baseApplication.GetMeasurementDataCopyObject();
				if (mdco != null)
				{
					foreach (PositionCopyObject pco in mdco.PositionObjects)
					{
						// Only the first copied position is pasted into the target, because the
						// loop breaks after one pass.
						this.PasteTraceObjects(pco.TraceObjects, positionID);
						break;
					}
					this.updateUI();
				}
			}
			catch (Exception ex)
			{
				Messages.Error(ex.Message + "\n ");
				Log.Error("Error in Measurement Worker on measurement data pasting", ex);
			}
		}

		private void PasteTraceObjects(List<TraceCopyObject> tclist, string posID)
		{
			FrequencyRangeWrapper frange = this.GetFrequencyRange();
			SettingsValidator sv = new SettingsValidator();
			MeasurementWorker worker = this.CreateWorkerInstance();
			if (worker != null)
			{
				// If the settings check fails, nothing is pasted, but the worker still recomputes
				// results.
				if (worker.InitWithSettingsCheck(posID))
				{
					foreach (TraceCopyObject tco in tclist)
					{
						// A trace must cover the whole current range. With a range of 30 to 1000,
						// a trace from 10 to 1000 is accepted and one from 50 to 1000 throws.
						if ((tco.GetStartFrequency() <= frange.Start) && (tco.GetStopFrequency() >= frange.Stop))
						{
							// The trace's X and Y data are passed to the validator with the
							// current step and range before the worker receives the trace.
							sv.MatchMeasurementDataWithFrequencyStep(tco.XData, tco.YData, this.GetFrequencyStep(), frange.Start, frange.Stop);
							worker.PasteTrace(posID, tco);
							base.isModified = true;
						}
						else
						{
							// Throwing skips the remaining traces and the final ComputeResults.
							// Traces pasted earlier stay, and isModified is already set.
							throw new Exception(string.Format(resourceManager.GetString("errPasteTrace1"), tco.GetStartFrequency(), tco.GetStopFrequency()));
						}
					}
				}
				worker.ComputeResults();
			}
		}

		public void DeleteTraces(string positionID, List<int> traceNumbers)
		{
			try
			{
				MeasurementWorker worker = this.CreateWorkerInstance();
				if (worker != null)
				{
					// A new worker instance deletes the traces and recomputes results. The UI
					// refresh and isModified follow only if no exception occurs.
					worker.DeleteTrace(positionID, traceNumbers);
					worker.ComputeResults();
					this.updateUI();
					base.isModified = true;
				}
			}
			catch (Exception ex)
			{
				Messages.Error(ex.Message + "\n ");
				Log.Error("Error in Measurement Worker on measurement data deleting", ex);
			}
		}

		public MeasurementDataCopyObject GetDataToCopy()
		{
			// Returns the application-wide copy object as stored, without copying it.
			return (MeasurementDataCopyObject)baseApplication.GetMeasurementDataCopyObject();
		}
	}
}

#pragma warning restore 1591
