using System;
using System.Data;
using System.Xml;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Resources;

using log4net;

using Daltalix;
using Daltalix.Common;
using Daltalix.Measurement;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.MsmntLogic
{
	/// <summary>
	/// Generic measurementlogic class with a default implementation of
	/// running a measurement.
	/// </summary>
	public partial class Generic : MeasurementEventsAsync
	{
		/// <summary>
		/// Name of the parameter in a device response that carries the session name;
		/// OnMeasurementDataReceived uses it to look up the session's height in measSessions.
		/// </summary>
		public const string MEASUREMENTSESSION_XMLELEMENT = "MeasurementSession";
		/// <summary>
		/// When positionId equals this value, HandleMeasurement still moves the positioner but
		/// performs no measurement.
		/// </summary>
		public const string NO_POSITION = "";

		/// <summary>
		/// Static, so the last mean value and deviation entered in the demo dialog are offered
		/// again by the next demo measurement of any instance.
		/// </summary>
		private static double dummyMeanValue = 0d;
		private static double dummyDeviation = 5d;

		/// <summary>
		/// Only consulted in SetupDummyMeasurement for positions ending in "dir"; any custom name
		/// other than "None" triggers the connect-attenuator message.
		/// </summary>
		private GenericPlugin protectiveAttenuator = null;

		private Params frequencyStep = null, limit = null;
		private XmlElement frequencyRange = null;
		private XmlElement transmitAntenna = null, receiveAntenna = null;

		private DeviceSettings transmitter = null, receiver = null, mast = null, positioner = null;

		/// <summary>
		/// Ids ending in "dir" never get a height scan, and the id also names the trace table and
		/// is the prefix of the height-scan table name.
		/// </summary>
		private string positionId = Generic.NO_POSITION;
		/// <summary>
		/// Set by GetCurrentTraceNo at the start of each run; it is part of the height-scan table
		/// name and is passed when discarding or consolidating height-scan data.
		/// </summary>
		private int currentTraceNo = 0;

		private IDevice transmitterDriver = null, receiverDriver = null, mastDriver = null, positionerDriver = null;
		/// <summary>
		/// Passed by ref to the factory's command builders; mastState is read after a resume to
		/// return the mast to its last commanded height.
		/// </summary>
		private DeviceDescriptionWrapper transmitterState = null, receiverState = null, mastState = null, positionerState = null;
		private FrequencyRangeWrapper frequencyRangeWrapper = null;
		private ReceiveAntennaWrapper receiveAntennaWrapper = null;
		private DeviceDescriptionWrapper transmitterDescription = null, receiverDescription = null,
			mastDescription = null, positionerDescription = null;
		private DeviceDriverPool driverPool = null;
		private ResourceManager resourceManager = null;
		/// <summary>
		/// Result of CheckFMCompatibility: a negative value aborts the run, zero selects
		/// MeasureSteps, and any other value selects MeasureSweep.
		/// </summary>
		private short setupStatus;
		private string measurementId;
		private SettingsValidator setupValidator = new SettingsValidator();
		private UnitConversion conversion = new UnitConversion();
		private CommandFactory factory = new CommandFactory();
		private DataSet data = null;
		/// <summary>
		/// Sessions keyed by the running sessionCount as text ("1", "2", ...); StartMeasurement
		/// recreates it so names restart with every run.
		/// </summary>
		private Dictionary<string, MeasurementSession> measSessions = new Dictionary<string, MeasurementSession>();
		private int sessionCount = 0;

		private bool measurementRunning = false;
		private bool cancelPending = false;
		private bool preserveMeasurementData = false;
		private bool measurementSuspended = false;

		/// <summary>
		/// Number of heights started by MeasureHeightSteps; StopMeasurement disables the
		/// accept-data choice while it is below 2.
		/// </summary>
		private int heightStepCount = 0;
		/// <summary>
		/// Cleared by ShowCalibrationMessage before it calls VDRViDa9Fp and c7JVjHKxcx; if it is
		/// true afterwards, the calibration message is shown.
		/// </summary>
		private bool calibrationMessageRequired = false;

		private MeasurementDelegate measurementDelegate = null;
		private string measurementDataUnit;

		/// <summary>
		/// Handshake flags, one per device: a driver completion handler sets its flag, and the
		/// matching Send*Command loop waits for it and then clears it.
		/// </summary>
		private bool receiverOk = false, transmitterOk = false, mastOk = false, positionerOk = false;

		/// <summary>
		/// Shared buffer refilled by UpdateIntermediateData for every data response; at the end of
		/// a step height scan, its maxhold data is sent as the result.
		/// </summary>
		private IntermediateDataEventArgs intermediateData = null;

		private delegate void MeasurementDelegate();

		/// <summary>
		/// Starts the measurement of the given position asynchronously.
		/// </summary>
		/// <param name="posid"></param>
		public void StartMeasurement(string posid)
		{
			// ResetState turns PreserveMeasurementData back on and clears every flag, so a stop or
			// error from an earlier run does not affect this one. InitDeviceDescriptions must run
			// before the worker starts, because HandleMeasurement reads the wrappers it builds.
			this.positionId = posid;
			InitEventObjects();
			ResetState();
			this.measSessions = new Dictionary<string, MeasurementSession>();
			this.sessionCount = 0;
			InitDeviceDescriptions();

			this.measurementDelegate = new MeasurementDelegate(this.HandleMeasurement);
			// The call returns at once; HandleMeasurement runs on a thread-pool thread, and its
			// outcome is reported only through CompleteMeasurement.
			this.measurementDelegate.BeginInvoke(null, null);
		}

		private void HandleMeasurement()
		{
			Exception exception;
			double startHeight = 0;
			MeasurementSession session;

			// Cleared here as well, so the first CompleteMeasurement call of this run is the one
			// that actually takes effect.
			CancelPending = false;
			this.measurementRunning = true;
			exception = null;

			try
			{
				// When this throws, the catch below wraps the exception, and it is then reported
				// through CompleteMeasurement with status COMPLETED and the wrapped exception
				// attached.
				this.setupStatus = this.setupValidator.CheckFMCompatibility(this.Transmitter, this.Receiver);
				if (this.setupStatus < 0)
				{
					throw new Exception
						(this.resourceManager.GetString("errSFMixing"));
				}

				// Throws when a table for the position already exists with fewer than 2 columns;
				// the catch turns that into an error result.
				this.currentTraceNo = GetCurrentTraceNo();
				// NaN marks "no demo values"; only SetupDummyMeasurement, and only for a receiver
				// named "Demo", replaces them.
				this.factory.Deviation = double.NaN;
				this.factory.MeanValue = double.NaN;

				// If the demo dialog is closed without values, the run is cancelled here. The
				// COMPLETED call at the end of this method then does nothing except clear
				// measurementRunning, because CancelPending is already set.
				if (!SetupDummyMeasurement())
				{
					MeasurementThreadFinished = true;
					CompleteMeasurement(MeasurementStatus.CANCELED, null);
				}
				else
				{
					// Runs even when positionId is NO_POSITION, so a run without a position only
					// moves the positioner.
					MovePositioner();

					if (this.positionId != Generic.NO_POSITION)
					{
						if (IsHeightScan())
						{
							ShowCalibrationMessage();
							AkvVNHBKOm();
							// GetHeightScanRange may clip the antenna's Min and Max to the mast's
							// range, and it shows a message when it does; MeasureHeightSteps calls
							// it again.
							startHeight = GetHeightScanRange()[0];

							// Any mast movement type other than STEPS or CONTINUOUS measures
							// nothing, but the mast is still returned to startHeight.
							if (this.receiveAntennaWrapper.MastMovementType == ReceiveAntennaWrapper.MAST_MOVEMENT.STEPS)
							{
								MeasureHeightSteps();
							}
							else if (this.receiveAntennaWrapper.MastMovementType == ReceiveAntennaWrapper.MAST_MOVEMENT.CONTINUOUS)
							{
								SoKAIKVqPI();
							}

							// Returns the mast to the lower height at full speed without checking
							// the height it reached.
							MoveMast(startHeight, false);

							// PreserveMeasurementData is true from ResetState and becomes false
							// only when the user rejects the data in StopMeasurement.
							if (this.PreserveMeasurementData)
							{
								SendMeasurementData(new ResultDataEventArgs
									(this.intermediateData.MaxholdXData, this.intermediateData.MaxholdYData));
							}
						}
						else
						{
							// Single-height run: one session with no HeightScanValue, so data
							// responses take the non-height-scan path in
							// OnMeasurementDataReceived.
							session = CreateMeasurementSession();
							this.factory.MeasurementSession = session;
							ShowCalibrationMessage();

							// Passing false accepts an antenna whose Heightscan flag is off. The
							// mast is then parked at the antenna's Max, with its height checked,
							// for the measurement, and moved to Min afterwards.
							if (IsHeightScanPossible(false))
							{
								AkvVNHBKOm();
								MoveMast(this.receiveAntennaWrapper.Max, true);
							}

							if (this.setupStatus != 0)
							{
								MeasureSweep(true);
							}
							else
							{
								MeasureSteps(true);
							}

							if (IsHeightScanPossible(false))
							{
								MoveMast(this.receiveAntennaWrapper.Min, false);
							}
						}
					}
				}
			}
			catch (Exception te)
			{
				// Wraps the failure in a new exception with localized text, appending any
				// MessageForUser. Stack text carried in the original's Data is placed before the
				// original's own stack trace, for logging in CompleteMeasurement.
				String msg = GetResourceString("errMeasurement");
				
				String stackMsg = "";

				if (te.Data.Contains("MessageForUser"))
				{
					msg += "\n" + te.Data["MessageForUser"];
				}
				if (te.Data.Contains("ExceptionStack"))
				{
					stackMsg += te.Data["ExceptionStack"] + "\n";
				}

				Exception myEx = new Exception(msg);

				myEx.Data.Add("Exception", te.Message);
				myEx.Data.Add("ExceptionStack", stackMsg + te.StackTrace);
				exception = myEx;
			}

			// Must be set before CompleteMeasurement runs on this same thread, because
			// CompleteMeasurement polls this flag and would otherwise wait indefinitely.
			MeasurementThreadFinished = true;

			CompleteMeasurement(MeasurementStatus.COMPLETED, exception);
		}

		private bool IsHeightScan()
		{
			return IsHeightScanPossible(true);
		}

		/// <summary>
		/// Returns false when the mast is named "[None]", when there is no receive antenna, when
		/// requireHeightScan is set and the antenna's Heightscan flag is off, or when the position
		/// id ends in "dir". A null Mast passes the first check.
		/// </summary>
		private bool IsHeightScanPossible(bool requireHeightScan)
		{
			if ((Mast != null) && (Mast.Name == "[None]"))
				return false;

			if (this.receiveAntennaWrapper == null)
				return false;

			if (requireHeightScan && !this.receiveAntennaWrapper.Heightscan)
				return false;

			if (this.positionId.EndsWith("dir"))
				return false;

			return true;
		}

		/// <summary>
		/// Returns 1 when no table exists for the position; otherwise returns the table's column
		/// count. For example, an x column plus two traces gives 3. A count below 2 throws.
		/// </summary>
		private int GetCurrentTraceNo()
		{
			int traceNo = 1;

			if (this.data.Tables.Contains(this.positionId))
			{
				traceNo = this.data.Tables[this.positionId].Columns.Count;

				if (traceNo < 2)
					throw new Exception
						("Measuring current trace is not OK");
			}

			return traceNo;
		}

		/// <summary>
		/// Only a receiver named "Demo" opens the dialog, which seeds it with the last static
		/// values and stores the confirmed values in the factory. The method returns false only
		/// when the dialog is closed without a value.
		/// </summary>
		private bool SetupDummyMeasurement()
		{
			if (Receiver.Name == "Demo")
			{
				string positionName = GetPositionName(this.positionId);

				frmDummyMsmnt dummyForm = new frmDummyMsmnt();
				dummyForm.Text = positionName;
				dummyForm.MeanValue = dummyMeanValue;
				dummyForm.Deviation = dummyDeviation;
				dummyForm.ShowDialog();

				if (!dummyForm.ValueSet)
					return false;

				dummyMeanValue = dummyForm.MeanValue;
				dummyDeviation = dummyForm.Deviation;

				this.factory.Deviation = dummyDeviation;
				this.factory.MeanValue = dummyMeanValue;
				this.factory.RandomData = dummyForm.RandomData;

				return true;
			}

			// For non-demo receivers, a "dir" position with a configured attenuator only triggers
			// an informational message; the run always continues.
			if (this.positionId.EndsWith("dir") && (this.protectiveAttenuator != null))
			{
				if ((string)this.protectiveAttenuator.getCustomName() != "None")
				{
					Messages.Info(GetResourceString("infoConnectAttenuator"));
				}
			}

			return true;
		}

		/// <summary>
		/// Stops the running measurement thread ASAP and starts the measurement cleanup procedures.
		/// </summary>
		public void StopMeasurement()
		{
			// Null selects the user-driven stop path, which may ask the user what to do with the
			// height-scan data.
			StopMeasurement(null);  // not an exception related abort
		}

		/// <summary>
		/// Stops the running measurement thread ASAP and starts the measurement cleanup procedures.
		/// </summary>
		/// <param name="e">Exception, which has caused the premature stop; null if a regular stop has been requested</param>
		private void StopMeasurement(Exception e)
		{
			// Device error path: the run is cancelled at once, and partial height-scan data for
			// this trace is discarded whenever a height scan was configured for the position.
			if (e != null)
			{
				CompleteMeasurement(MeasurementStatus.CANCELED, e);

				if ((this.receiveAntennaWrapper != null) && this.receiveAntennaWrapper.Heightscan &&
					!this.positionId.EndsWith("dir"))
				{
					MeasurementWorkerHeightScan.DiscardHeightScanData(this.data, this.positionId, this.currentTraceNo);
				}

				return;
			}

			// Without a height scan there is no partial data to keep, so the run is simply
			// cancelled.
			if ((this.receiveAntennaWrapper == null) || !this.receiveAntennaWrapper.Heightscan ||
				this.positionId.EndsWith("dir"))
			{
				CompleteMeasurement(MeasurementStatus.CANCELED, null);
				return;
			}

			// Height scan path: the devices are suspended, and the measurement loops in
			// MeasureSteps and MeasureSweep wait while the dialog decides whether to continue,
			// accept or discard.
			SuspendMeasurement();

			frmMeasurementProcessControl msgBox = new frmMeasurementProcessControl();

			// With fewer than 2 heights measured, accepting the data is not offered.
			if (this.heightStepCount < 2)
			{
				msgBox.EnableAcceptButton = false;
			}

			msgBox.ShowDialog();

			// Continuing only clears the suspension flag; the waiting loops then move the mast
			// back to the height stored in mastState.
			if (!msgBox.StopMeasurement)
			{
				ContinueMeasurement();
				return;
			}

			// Accepting completes the run as COMPLETED; MeasureHeightSteps then sees CancelPending
			// and consolidates the data because PreserveMeasurementData is true.
			if (msgBox.AcceptMeasuredData)
			{
				this.PreserveMeasurementData = true;
				CompleteMeasurement(MeasurementStatus.COMPLETED, null);
				return;
			}

			this.PreserveMeasurementData = false;
			CompleteMeasurement(MeasurementStatus.CANCELED, null);
			MeasurementWorkerHeightScan.DiscardHeightScanData(this.data, this.positionId, this.currentTraceNo);
		}

		/// <summary>
		/// Suspends the measurement and the measuring devices.
		/// </summary>
		private void SuspendMeasurement()
		{
			// The flag is set before the drivers are stopped, so the measurement loops see the
			// suspension once their pending command returns.
			this.MeasurementSuspended = true;

			if (this.mastDriver != null)
			{
				this.mastDriver.Stop((XmlElement)this.factory.CreateMeasurementSuspendCommand
					(this.mastDescription, this.measurementId));
			}

			if (this.transmitterDriver != null)
			{
				this.transmitterDriver.Stop((XmlElement)this.factory.CreateMeasurementSuspendCommand
					(this.transmitterDescription, this.measurementId));
			}

			if (this.receiverDriver != null)
			{
				this.receiverDriver.Stop((XmlElement)this.factory.CreateMeasurementSuspendCommand
					(this.receiverDescription, this.measurementId));
			}
		}

		/// <summary>
		/// Continue running the measurement process.
		/// </summary>
		private void ContinueMeasurement()
		{
			this.MeasurementSuspended = false;
		}

		/// <summary>
		/// Blocks the worker until OnPositionerCommandCompleted sets positionerOk, polling every 10
		/// ms; the wait also ends once MeasurementThreadFinished is set, for example by
		/// HandleDeviceError.
		/// </summary>
		private void SendPositionerCommand(XmlElement command)
		{
			this.positionerDriver.Start(command);

			while ((!this.positionerOk) && (!MeasurementThreadFinished))
				Thread.Sleep(10);

			// Cleared after waiting, so the next command waits for its own completion.
			this.positionerOk = false;
		}

		private void SendMastCommand(XmlElement command)
		{
			// Same handshake as SendPositionerCommand, for the mast and mastOk.
			this.mastDriver.Start(command);

			while ((!this.mastOk) && (!MeasurementThreadFinished))
				Thread.Sleep(10);

			this.mastOk = false;
		}

		private void SendTransmitterCommand(XmlElement command)
		{
			// Same handshake as SendPositionerCommand, for the transmitter and transmitterOk.
			this.transmitterDriver.Start(command);

			while ((!this.transmitterOk) && (!MeasurementThreadFinished))
				Thread.Sleep(10);

			this.transmitterOk = false;
		}

		private void SendReceiverCommand(XmlElement command)
		{
			// Same handshake as SendPositionerCommand, for the receiver and receiverOk.
			this.receiverDriver.Start(command);

			while ((!this.receiverOk) && (!MeasurementThreadFinished))
				Thread.Sleep(10);

			this.receiverOk = false;
		}

		/// <summary>
		/// Measures the frequency steps of all frequency step ranges one by one.
		/// </summary>
		private void MeasureSteps(bool showProgress)
		{
			// Frequencies are accumulated as decimals, so repeatedly adding the step does not pick
			// up the rounding drift that double sums would.
			decimal startFrequency = new decimal(this.frequencyRangeWrapper.Start);
			decimal stopFrequency = new decimal(this.frequencyRangeWrapper.Stop);
			decimal currentFrequency = startFrequency;
			decimal lastStep = 0;
			bool firstRange;

			// Cleared so that the factory gets no device state left over from an earlier run or
			// height.
			this.transmitterState = null;
			this.receiverState = null;

			foreach (DataRow row in FrequencyStep.Data.Rows)
			{
				decimal rangeStart = new decimal((double)row[Params.FREQSTART_COL]);
				decimal rangeStop = new decimal((double)row[Params.FREQSTOP_COL]);
				decimal stepFrequency = new decimal((double)row["FrequencyStep"]);

				// Computed once per row, so every point of the first range is built with true, and
				// all later ranges with false.
				firstRange = (currentFrequency == startFrequency);

				// Skips a shared boundary point. Example: range 100–200 step 10 leaves
				// currentFrequency at 210. For a next range 200–300, 210 − 10 = 200 equals
				// rangeStart, so it continues at 220. If the next range starts at 250 instead, it
				// starts at 250.
				if (!firstRange)
				{
					if ((currentFrequency - lastStep) == rangeStart)
						currentFrequency = rangeStart + stepFrequency;
					else
						currentFrequency = rangeStart;
				}

				// A point is measured only inside its row's range and never above the overall stop
				// frequency.
				while ((currentFrequency >= rangeStart) && (currentFrequency <= rangeStop) &&
					(currentFrequency <= stopFrequency))
				{
					XmlElement transmitterCommand = this.factory.CreateTransmitterCommandSF
						((double)currentFrequency, firstRange, this.transmitterDescription,
						Transmitter.Parameters, ref this.transmitterState, this.measurementId);
					SendTransmitterCommand(transmitterCommand);

					// The Delay value from the created transmitter command is treated as seconds
					// and slept in milliseconds; for example, 0.5 gives 500 ms.
					SettingsParameterWrapper measureDelay =
						(SettingsParameterWrapper)new DeviceDescriptionWrapper(transmitterCommand).GetParameter("Delay");

					if (measureDelay != null)
					{
						Thread.Sleep((int)(measureDelay.ConvertedValue * 1000d));
					}

					SendReceiverCommand(this.factory.CreateReceiverCommandSF
						((double)currentFrequency, firstRange, this.receiverDescription,
						Receiver.Parameters, ref this.receiverState, this.measurementId));

					// Cancellation is checked once per frequency point, after the receiver has
					// answered.
					if (CancelPending)
						return;

					if (MeasurementSuspended)
					{
						while (MeasurementSuspended)
						{
							if (CancelPending)
								return;

							Thread.Sleep(20);
						}

						// After a resume, the mast goes back to the last commanded height, and the
						// height it reaches is checked.
						if (this.mastState != null)
						{
							MoveMastTo(((SettingsParameterWrapper)this.mastState.GetParameter("HeightScan")).ConvertedValue);
						}
					}

					currentFrequency = currentFrequency + stepFrequency;

					if (showProgress)
					{
						// Example: start 100, stop 200, currentFrequency 150 after the step gives
						// 50.
						SendMeasurementProgressAsync
							((int)((100 * (currentFrequency - startFrequency)) / (stopFrequency - startFrequency)));
					}
				}

				// Remembered so the next row can detect that its start was already measured as
				// this row's last point.
				lastStep = stepFrequency;
			}
		}

		private void MovePositioner()
		{
			if (Positioner != null)
			{
				// PNMVHAuiCZ is called before the positioning command, and only when a positioner
				// is configured.
				PNMVHAuiCZ();
				SendPositionerCommand(this.factory.CreatePositionerCommand
					(this.positionId, this.positionerDescription, ref this.positionerState, this.measurementId));
			}
		}

		/// <summary>
		/// Measures at every height step between the lower and the upper height of the height scan.
		/// </summary>
		private void MeasureHeightSteps()
		{
			// Example: range 1–4 with step 2 measures at 1, 3 and then 4, because 5 is clipped to
			// the upper height. Then 4 < 4 is false, so the loop ends after 3 heights.
			double[] heightRange = GetHeightScanRange();
			double heightStep = GetHeightStep();
			double lowerHeight = heightRange[0];
			double upperHeight = heightRange[1];
			double height = lowerHeight;
			bool measuring = true;

			this.heightStepCount = 0;

			while (measuring)
			{
				this.heightStepCount++;

				MeasureAtHeight(height);

				// On a stop, the heights measured so far are consolidated if the data is to be
				// kept, and the scan ends.
				if (CancelPending)
				{
					if (this.PreserveMeasurementData)
					{
						MeasurementWorkerHeightScan.ConsolidateHeightScanData(this.data, this.positionId, this.currentTraceNo);
					}

					return;
				}

				SendMeasurementProgressAsync((int)(100d * (height - lowerHeight) / (upperHeight - lowerHeight)));

				if (height < upperHeight)
				{
					height += heightStep;

					if (height > upperHeight)
						height = upperHeight;
				}
				else
				{
					measuring = false;
				}
			}
		}

		/// <summary>
		/// Same consolidation as in MeasureHeightSteps, guarded by PreserveMeasurementData.
		/// </summary>
		private void ConsolidateHeightScanData()
		{
			if (this.PreserveMeasurementData)
			{
				MeasurementWorkerHeightScan.ConsolidateHeightScanData(this.data, this.positionId, this.currentTraceNo);
			}
		}

		private long MeasureAtHeight(double height)
		{
			return MeasureAtHeight(height, true);
		}

		/// <summary>
		/// Each height gets its own session carrying that height, so responses tagged with the
		/// session land in that height's column. Returns the elapsed time in ticks.
		/// </summary>
		private long MeasureAtHeight(double height, bool moveMast)
		{
			DateTime startTime = DateTime.Now;

			MeasurementSession session = CreateMeasurementSession();
			session.HeightScanValue = height;
			this.factory.MeasurementSession = session;

			if (moveMast)
			{
				MoveMastTo(height);
			}

			if (this.setupStatus != 0)
			{
				MeasureSweep(false);
			}
			else
			{
				MeasureSteps(false);
			}

			DateTime endTime = DateTime.Now;

			return endTime.Ticks - startTime.Ticks;
		}

		/// <summary>
		/// Searches the fastest mast speed, at which moving the mast over the height delta
		/// takes at least the given duration.
		/// </summary>
		private double CalibrateMastSpeed(long minDuration, double[] heightRange, double heightDelta)
		{
			// Tries the mast's current speed first, then the listed speeds from fastest to
			// slowest, and keeps the first one whose extrapolated travel time for heightDelta
			// reaches minDuration. Each try moves the target up by heightDelta, and the mast
			// restarts from the lower height once the target reaches the upper one. If no speed
			// qualifies, the original speed is kept.
			double optimalSpeed = double.NaN;
			double lowerHeight = heightRange[0];
			double upperHeight = heightRange[1];
			double targetHeight;
			int lastSpeed;

			Console.Out.WriteLine("Doing mast calibration");

			SettingsParameterWrapper speed = (SettingsParameterWrapper)this.mastDescription.GetParameter("Speed");

			if (speed == null)
			{
				throw new Exception("Continuous height scan not supported by mast: The Speed parameter is missing in the device description");
			}

			lastSpeed = (int)speed.Value;

			MoveMastTo(lowerHeight);
			targetHeight = lowerHeight + heightDelta;

			Console.Out.WriteLine("Testing last set speed if is optimal: " + lastSpeed);

			if (TestMastSpeed(speed, targetHeight, minDuration, heightDelta))
			{
				optimalSpeed = lastSpeed;
			}
			else
			{
				List<double> speeds = speed.ValuesInBasicUnit;
				speeds.Sort();
				speeds.Reverse();

				foreach (double speedValue in speeds)
				{
					if (CancelPending)
						break;

					targetHeight += heightDelta;

					if (targetHeight >= upperHeight)
					{
						MoveMastTo(lowerHeight);
						targetHeight = lowerHeight + heightDelta;
					}

					Console.Out.WriteLine("Speed set:" + speedValue);
					speed.Value = speedValue;

					if (TestMastSpeed(speed, targetHeight, minDuration, heightDelta))
					{
						optimalSpeed = speedValue;
						break;
					}
				}
			}

			Console.Out.WriteLine("optimalSpeed:" + optimalSpeed);

			if (double.IsNaN(optimalSpeed))
			{
				optimalSpeed = lastSpeed;
			}

			// Returns the mast to the lower height at full speed, then leaves the chosen speed in
			// the description for the scan.
			MoveMast(lowerHeight, true);
			speed.Value = optimalSpeed;

			return optimalSpeed;
		}

		/// <summary>
		/// Moves the mast with the highest speed available and restores the speed afterwards.
		/// </summary>
		private void MoveMast(double height, bool verifyPosition)
		{
			// Temporarily sets the fastest listed speed and afterwards restores the previous
			// value. An empty speed list leaves the speed unchanged for the move.
			SettingsParameterWrapper speed = (SettingsParameterWrapper)this.mastDescription.GetParameter("Speed");

			if (speed != null)
			{
				double currentSpeed = speed.ConvertedValue;
				List<double> speeds = speed.ValuesInBasicUnit;
				speeds.Sort();
				speeds.Reverse();

				if (speeds.Count > 0)
				{
					speed.Value = (int)speeds[0];
				}

				// verifyPosition picks MoveMastTo, which checks the height and retries; otherwise
				// a single command is sent with the last argument true.
				if (verifyPosition)
				{
					MoveMastTo(height);
				}
				else
				{
					SendMastCommand(this.factory.CreateMastCommand
						(height, this.mastDescription, ref this.mastState, this.measurementId, !verifyPosition));
				}

				speed.Value = currentSpeed;
			}
			else if (verifyPosition)
			{
				MoveMastTo(height);
			}
			else
			{
				SendMastCommand(this.factory.CreateMastCommand
					(height, this.mastDescription, ref this.mastState, this.measurementId, !verifyPosition));
			}
		}

		/// <summary>
		/// Moves the mast to the given height and checks the reached height, retrying once.
		/// </summary>
		private bool MoveMastTo(double height)
		{
			// Sends the move, then reads the height back; the reading is cast to int, so 150.7
			// counts as 150. On a mismatch it logs, retries once, and on a second mismatch shows
			// an error and returns false.
			SendMastCommand(this.factory.CreateMastCommand(height, this.mastDescription, ref this.mastState, this.measurementId));

			DateTime startTime = DateTime.Now;
			DeviceDescriptionWrapper heightRequest = (DeviceDescriptionWrapper)this.factory.CreateMastRequest("HeightScan");

			this.mastDriver.request(heightRequest);
			double currentHeight = (int)((SettingsParameterWrapper)heightRequest.GetParameter("HeightScan")).ConvertedValue;

			if (IsMastAtHeight(currentHeight, height))
				return true;

			Daltalix.Common.Log.log.Error("Mast movement inacuracy: " + startTime + ": " + currentHeight + " vs. " + height);

			SendMastCommand(this.factory.CreateMastCommand(height, this.mastDescription, ref this.mastState, this.measurementId));

			this.mastDriver.request(heightRequest);
			currentHeight = (int)((SettingsParameterWrapper)heightRequest.GetParameter("HeightScan")).ConvertedValue;

			if (IsMastAtHeight(currentHeight, height))
				return true;

			Messages.Error(GetResourceString("errMastMovementError"));
			Daltalix.Common.Log.log.Error("Mast movement inacuracy: " + startTime + ": " + currentHeight + " vs. " + height);

			return false;
		}

		/// <summary>
		/// With no MovementPrecision parameter, any height is accepted. The tolerance is truncated
		/// to an integer; with tolerance 2 and target 200, a reading of 198 passes and 197 fails.
		/// </summary>
		private bool IsMastAtHeight(double actualHeight, double targetHeight)
		{
			SettingsParameterWrapper precision =
				(SettingsParameterWrapper)this.mastDescription.GetParameter("MovementPrecision");

			if (precision == null)
				return true;

			int tolerance = (int)precision.ConvertedValue;

			if (Math.Abs(actualHeight - targetHeight) > tolerance)
				return false;

			return true;
		}

		/// <summary>
		/// Samples the height twice, 2 s apart and 100 ms after the command, and scales the elapsed
		/// ticks to heightDelta. Example: 20,000,000 ticks (2 s) for 40 height units with delta 100
		/// gives 50,000,000 ticks, which is compared with minDuration.
		/// </summary>
		private bool TestMastSpeed(SettingsParameterWrapper speed, double targetHeight, long minDuration, double heightDelta)
		{
			DeviceDescriptionWrapper heightRequest = (DeviceDescriptionWrapper)this.factory.CreateMastRequest("HeightScan");

			SendMastCommand(this.factory.CreateMastCommand
				(targetHeight, this.mastDescription, ref this.mastState, this.measurementId, true));

			Thread.Sleep(100);

			DateTime startTime = DateTime.Now;
			this.mastDriver.request(heightRequest);
			double startHeight = (int)((SettingsParameterWrapper)heightRequest.GetParameter("HeightScan")).ConvertedValue;

			Thread.Sleep(2000);

			DateTime endTime = DateTime.Now;
			this.mastDriver.request(heightRequest);
			double endHeight = (int)((SettingsParameterWrapper)heightRequest.GetParameter("HeightScan")).ConvertedValue;

			double duration = endTime.Ticks - startTime.Ticks;
			double distance = endHeight - startHeight;

			duration = duration * heightDelta / distance;

			Console.WriteLine("Mast movent duration: " + UnitConversion.TicsToSeconds((long)duration) + "s");

			return duration >= minDuration;
		}

		/// <summary>
		/// Asks the positioner driver for PositionID and parses its text as an int; int.Parse
		/// throws on text that is not a whole number.
		/// </summary>
		public int getPositionerPosition()
		{
			DeviceDescriptionWrapper posReq = (DeviceDescriptionWrapper)this.factory.CreatePositionerRequest("PositionID");
			this.positionerDriver.request(posReq);
			return int.Parse(((SettingsParameterWrapper)posReq.GetParameter("PositionID")).Value.ToString());
		}

		/// <summary>
		/// Measures the whole frequency range with one sweep.
		/// </summary>
		private void MeasureSweep(bool showProgress)
		{
			// One transmitter command and one receiver command cover the whole range, with the
			// frequency step parameters passed along.
			if (showProgress)
			{
				StartIntermediateProgress();
			}

			double startFrequency = this.frequencyRangeWrapper.Start;
			double stopFrequency = this.frequencyRangeWrapper.Stop;

			XmlElement transmitterCommand = this.factory.CreateTransmitterCommandLF
				(startFrequency, stopFrequency, FrequencyStep, this.transmitterDescription,
				Transmitter.Parameters, ref this.transmitterState, this.measurementId);
			SendTransmitterCommand(transmitterCommand);

			SettingsParameterWrapper measureDelay =
				(SettingsParameterWrapper)new DeviceDescriptionWrapper(transmitterCommand).GetParameter("Delay");

			if (measureDelay != null)
			{
				// Unlike MeasureSteps, the delay here is truncated to whole seconds (2.7 becomes
				// 2). It is 0 when the value is "ParameterFile" or another predefined value.
				int delaySeconds = 0;

				if ((measureDelay.Value == null) || !measureDelay.Value.Equals("ParameterFile"))
				{
					if (!Daltalix.Measurement.Settings.Utility.IsPredefinedXMLParameterValue(measureDelay.Value))
					{
						delaySeconds = (int)measureDelay.ConvertedValue;
					}
				}

				Thread.Sleep(delaySeconds * 1000);
			}

			SendReceiverCommand(this.factory.CreateReceiverCommandLF
				(startFrequency, stopFrequency, FrequencyStep, this.receiverDescription,
				Receiver.Parameters, ref this.receiverState, this.measurementId));

			// Cancellation or suspension is checked only after the single receiver command
			// returns.
			if (CancelPending)
				return;

			if (MeasurementSuspended)
			{
				while (MeasurementSuspended)
				{
					if (CancelPending)
						return;

					Thread.Sleep(20);
				}

				MoveMastTo(((SettingsParameterWrapper)this.mastState.GetParameter("HeightScan")).ConvertedValue);
			}

			if (showProgress)
			{
				StopIntermediateProgress();
			}
		}

		private void ShowCalibrationMessage()
		{
			// The flag is reset first, so only VDRViDa9Fp or c7JVjHKxcx in this call can request
			// the message.
			this.calibrationMessageRequired = false;

			VDRViDa9Fp();
			c7JVjHKxcx();

			if (this.calibrationMessageRequired)
			{
				Messages.Info(GetResourceString("BeforeCalibrationMessage"));
			}
		}

		private void CompleteMeasurementAsync(MeasurementStatus status, Exception exception)
		{
			// Runs completion on a new thread, so the calling driver callback returns instead of
			// waiting inside CompleteMeasurement for the worker and the event dispatcher.
			Thread completionThread = new Thread(new ThreadStart(() => CompleteMeasurement(status, exception)));
			completionThread.Start();
		}

		private void CompleteMeasurement(MeasurementStatus status, Exception exception)
		{
			// CancelPending makes this body run once per run. Setting it also stops the
			// measurement loops, and later calls only clear measurementRunning. It waits for the
			// worker to finish before switching devices off and raising the completed event.
			if (!CancelPending)
			{
				CancelPending = true;

				StopPositioner();

				while (!MeasurementThreadFinished)
				{
					Thread.Sleep(20);
				}

				SwitchOffDevices();

				// Waits for pending events to be handled, so the completed event follows all
				// earlier data events.
				eventDispatcher.WaitUntilEventsAreHandled();

				if (exception != null)
				{
					if (exception.Data.Contains("Exception"))
					{
						Daltalix.Common.Log.Error(exception.Message + "=> " + exception.Data["Exception"]);
					}

					if (exception.Data.Contains("ExceptionStack"))
					{
						Daltalix.Common.Log.Error(exception.Data["ExceptionStack"].ToString());
					}
				}

				MeasurementCompletedEventArgs completedEventArgs =
					new MeasurementCompletedEventArgs(this.positionId, status, exception);
				// X data is always reported in MHz; the Y unit comes from the receiver's
				// S-Parameter setting.
				completedEventArgs.XDataUnit = "MHz";
				completedEventArgs.YDataUnit = this.measurementDataUnit;

				SendMeasurementCompletedAsync(completedEventArgs);
			}

			this.measurementRunning = false;
		}

		/// <summary>
		/// Maps S11 and S22 to "1", S12 and S21 to "dB", and everything else, including a missing
		/// description or parameter, to "dBm".
		/// </summary>
		private static string GetMeasurementUnit(DeviceDescriptionWrapper description)
		{
			if (description == null)
				return "dBm";

			SettingsParameterWrapper sParameter = (SettingsParameterWrapper)description.GetParameter("S-Parameter");

			if (sParameter == null)
				return "dBm";

			string value = (string)sParameter.Value;

			if ((value == "S11") || (value == "S22"))
				return "1";

			if ((value == "S12") || (value == "S21"))
				return "dB";

			return "dBm";
		}

		private void SwitchOffDevices()
		{
			if (this.transmitterDriver != null)
			{
				// The RF-off command is sent first; its wait ends at once, because
				// CompleteMeasurement has already waited for MeasurementThreadFinished. The
				// positioner is not handled here, because CompleteMeasurement stops it earlier.
				SendTransmitterCommand((XmlElement)this.factory.CreateRFCommand(false, this.measurementId));
				this.transmitterDriver.Stop((XmlElement)this.factory.CreateEmptyCommand(this.transmitterDescription, this.measurementId));
			}

			if (this.receiverDriver != null)
			{
				this.receiverDriver.Stop((XmlElement)this.factory.CreateEmptyCommand(this.receiverDescription, this.measurementId));
			}

			if (this.mastDriver != null)
			{
				this.mastDriver.Stop((XmlElement)this.factory.CreateEmptyCommand(this.mastDescription, this.measurementId));
			}
		}

		private void StopDevice(IDevice device, DeviceDescriptionWrapper description)
		{
			if (device != null)
			{
				device.Stop((XmlElement)this.factory.CreateEmptyCommand(description, this.measurementId));
			}
		}

		private void StopMast()
		{
			StopDevice(this.mastDriver, this.mastDescription);
		}

		private void StopPositioner()
		{
			StopDevice(this.positionerDriver, this.positionerDescription);
		}

		private DeviceDescriptionWrapper GetDeviceDescription(DeviceSettings device)
		{
			// Returns null for an unset device. A failure while reading the name or description is
			// rethrown with the device name, or with "device" if the name itself failed.
			string deviceName;

			if (device == null)
				return null;

			deviceName = "device";

			try
			{
				deviceName = device.Name;
				return new DeviceDescriptionWrapper((XmlElement)device.Description);
			}
			catch (Exception e)
			{
				throw new Exception("Can't get " + deviceName + " parameters", e);
			}
		}

		private void InitDeviceDescriptions()
		{
			// Also drops any antenna wrapper from a previous run when no receive antenna is set,
			// since several checks treat a null wrapper as "no height scan".
			this.frequencyRangeWrapper = new FrequencyRangeWrapper(this.frequencyRange);

			if (ReceiveAntenna != null)
			{
				this.receiveAntennaWrapper = new ReceiveAntennaWrapper(ReceiveAntenna);
			}
			else
			{
				this.receiveAntennaWrapper = null;
			}

			this.transmitterDescription = GetDeviceDescription(Transmitter);
			this.receiverDescription = GetDeviceDescription(Receiver);
			this.mastDescription = GetDeviceDescription(Mast);
			this.positionerDescription = GetDeviceDescription(Positioner);

			this.measurementDataUnit = GetMeasurementUnit(this.receiverDescription);
		}

		/// <summary>
		/// The dataset containing the currently measured data
		/// </summary>
		public DataSet Data 
		{
			get {return data; }
			set {data = value; }
		}

		/// <summary>
		/// Device driver pool containing drivers for all devices that will be used in the measurement
		/// </summary>
		public DeviceDriverPool DriverPool
		{
			get { return driverPool; }
			set { driverPool = value; }
		}

		/// <summary>
		/// The plugin of the protective attenuator
		/// </summary>
		public GenericPlugin ProtectiveAttenuator
		{
			get {return protectiveAttenuator; }
			set {protectiveAttenuator = value; }
		}
			
		/// <summary>
		/// The params object defining the frequency steps used during a measurement
		/// </summary>
		public Params FrequencyStep
		{
			get {return frequencyStep; }
			set {frequencyStep = value; }
		}

		/// <summary>
		/// The params object defining the limit
		/// </summary>
		public Params Limit
		{
			get {return limit; }
			set {limit = value; }
		}

		/// <summary>
		/// The transmit antenna selected for the measurement 
		/// </summary>
		public XmlElement TransmitAntenna
		{
			get {return transmitAntenna; }
			set {transmitAntenna = value; }
		}

		/// <summary>
		/// The recieve antenna selected for the measurement
		/// </summary>
		public XmlElement ReceiveAntenna
		{
			get {return receiveAntenna; }
			set {receiveAntenna = value; }
		}

		/// <summary>
		/// The frequency range selected for the measurement
		/// </summary>
		public XmlElement FrequencyRange
		{
			get {return frequencyRange; }
			set {frequencyRange = value; }
		}
            
		/// <summary>
		/// DeviceSettings object corresponding to the transmitter
		/// </summary>
		public DeviceSettings Transmitter
		{
			get {return transmitter; }
			set {transmitter = value; }
		}

		/// <summary>
		/// DeviceSettings object corresponding to the receiver
		/// </summary>
		public DeviceSettings Receiver
		{
			get { return receiver; }
			set { receiver = value; }
		}

		/// <summary>
		/// DeviceSettings object corresponding to the mast
		/// </summary>
		public DeviceSettings Mast
		{
			get { return mast; }
			set { mast = value; }
		}

		/// <summary>
		/// DeviceSettings object corresponding to the positioner
		/// </summary>
		public DeviceSettings Positioner
		{
			get { return positioner; }
			set { positioner = value; }
		}

		/// <summary>
		/// A flag indicating whether the measurement needs to be aborted or not
		/// </summary>
		public bool CancelPending
		{
			// Set by CompleteMeasurement and polled by the measurement loops; once true, they
			// return at their next check.
			get { return cancelPending; }
			set { cancelPending = value; }
		}

		/// <summary>
		/// A flag indicating whether measurement data processed should be preserved for saving or 
		/// be discarded on measurement completion
		/// </summary>
		public bool PreserveMeasurementData
		{
			get { return preserveMeasurementData; }
			set { preserveMeasurementData = value; }
		}

		/// <summary>
		/// A flag indicating whether the measurement thread has finished
		/// </summary>
		public bool MeasurementThreadFinished
		{
			// Set by HandleMeasurement at its end and by HandleDeviceError; it releases the
			// Send*Command waits and the wait in CompleteMeasurement.
			get { return measurementThreadFinished; }
			set { measurementThreadFinished = value; }
		}

		/// <summary>
		/// A flag indicating whether a HeightScan measurement has been suspended, but needs again be resumed
		/// </summary>
		public bool MeasurementSuspended
		{
			// While true, MeasureSteps and MeasureSweep poll every 20 ms instead of measuring.
			get { return measurementSuspended; }
			set { measurementSuspended = value; }
		}

		private string GetResourceString(string key)
		{
			// Returns the key itself when the resource manager has no text for it.
			string text = this.resourceManager.GetString(key ?? "");

			if (text == null)
			{
				text = key;
			}

			return text;
		}

		/// <summary>
		/// Gets the position name of the position with the given id
		/// </summary>
		/// <param name="id">Id of the position</param>
		/// <returns>Position name; empty if the position is not found</returns>
		private string GetPositionName(string id)
		{
			// Linear scan of the Positions table that compares the id column as text and returns
			// the first match.
			foreach (DataRow row in this.data.Tables["Positions"].Rows)
			{
				string positionName = row["position"].ToString();

				if (row["id"].ToString().Equals(id))
				{
					return positionName;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the lower and upper height of the height scan, limited to the height range of the mast
		/// </summary>
		/// <returns>Lower and upper height of the height scan</returns>
		private double[] GetHeightScanRange()
		{
			// Example: antenna 1–5 with mast limits 0.5–4 gives 1–4 and a message. The antenna
			// wrapper's Min and Max are overwritten, so later moves to Min or Max use the clipped
			// values.
			double[] heightRange = new double[2];
			double lowerHeight = this.receiveAntennaWrapper.Min;
			double upperHeight = this.receiveAntennaWrapper.Max;

			heightRange[0] = lowerHeight;
			heightRange[1] = upperHeight;

			SettingsParameterWrapper mastLowerHeight = (SettingsParameterWrapper)this.mastDescription.GetParameter("LowerHeight");
			SettingsParameterWrapper mastUpperHeight = (SettingsParameterWrapper)this.mastDescription.GetParameter("UpperHeight");

			if ((mastLowerHeight == null) || (mastUpperHeight == null))
			{
				return heightRange;
			}

			double mastLower = mastLowerHeight.ConvertedValue;
			double mastUpper = mastUpperHeight.ConvertedValue;

			if ((lowerHeight < mastLower) || (upperHeight > mastUpper))
			{
				heightRange[0] = Math.Max(lowerHeight, mastLower);
				heightRange[1] = Math.Min(upperHeight, mastUpper);

				Messages.Info(GetResourceString("MastHeightRangeInsufficient"));

				this.receiveAntennaWrapper.Min = heightRange[0];
				this.receiveAntennaWrapper.Max = heightRange[1];
			}

			return heightRange;
		}
        
		/// <summary>
		/// Gets the height step of the height scan from the mast device description
		/// </summary>
		/// <returns>Height step; NaN if the height step is predefined</returns>
		private double GetHeightStep()
		{
			// "ParameterFile" looks up the step at the start and stop frequencies and uses the
			// smaller one. Another predefined value yields NaN, and anything else is converted
			// directly. A missing HeightScan parameter throws.
			double heightStep = double.NaN;
			SettingsParameterWrapper heightScan = (SettingsParameterWrapper)this.mastDescription.GetParameter("HeightScan");

			if (heightScan == null)
			{
				throw new Exception("Element HeightScan not found in the Mast device description");
			}

			if (heightScan.Value.Equals("ParameterFile"))
			{
				object value = Mast.Parameters.GetValueForFrequency(this.frequencyRangeWrapper.Start, "HeightScan", true, true);
				double startStep = this.conversion.ConvertToBasicUnit(value, (string)null);

				value = Mast.Parameters.GetValueForFrequency(this.frequencyRangeWrapper.Stop, "HeightScan", true, true);
				double stopStep = this.conversion.ConvertToBasicUnit(value, (string)null);

				heightStep = Math.Min(startStep, stopStep);
			}
			else if (!Daltalix.Measurement.Settings.Utility.IsPredefinedXMLParameterValue(heightScan.Value))
			{
				heightStep = heightScan.ConvertedValue;
			}

			return heightStep;
		}

		/// <summary>
		/// Creates a new measurement session and registers it
		/// </summary>
		/// <returns>The new measurement session</returns>
		private MeasurementSession CreateMeasurementSession()
		{
			// Names run "1", "2", ... within one run; the counter and the dictionary are reset
			// together in StartMeasurement, so Add never meets a duplicate.
			this.sessionCount++;

			string sessionName = this.sessionCount.ToString();
			MeasurementSession session = new MeasurementSession(sessionName);

			this.measSessions.Add(sessionName, session);

			return session;
		}

		public bool Calibrated
		{
			// Passed straight through to the command factory.
			get { return this.factory.Calibrated; }
			set { this.factory.Calibrated = value; }
		}

		/// <summary>
		/// Writes the fields directly rather than through the properties.
		/// </summary>
		private void ResetState()
		{
			this.cancelPending = false;
			this.preserveMeasurementData = true;
			this.measurementThreadFinished = false;
			this.measurementSuspended = false;

			this.receiverOk = false;
			this.transmitterOk = false;
			this.mastOk = false;
			this.positionerOk = false;

			this.intermediateData = new IntermediateDataEventArgs();
		}

		public string MeasurementDataUnit
		{
			get {return this.measurementDataUnit; }
		}

		public bool MeasurementRunning
		{
			get {return this.measurementRunning; }
		}

		#region Driver event handlers

		/// <summary>
		/// The receiver has completed a command
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Response event</param>
		private void OnReceiverCommandCompleted(object sender, DriverEventArgs e)
		{
			// The ok flag is set before error handling, so the waiting Send*Command loop is
			// released even when HandleDeviceError stops the measurement. The transmitter, mast
			// and positioner handlers below follow the same order.
			this.receiverOk = true;
			this.HandleDeviceError(e);
		}

		/// <summary>
		/// The transmitter has completed a command
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Response event</param>
		private void OnTransmitterCommandCompleted(object sender, DriverEventArgs e)
		{
			this.transmitterOk = true;
			this.HandleDeviceError(e);
		}

		/// <summary>
		/// The mast has completed a command
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Response event</param>
		private void OnMastCommandCompleted(object sender, DriverEventArgs e)
		{
			this.mastOk = true;
			this.HandleDeviceError(e);
		}

		/// <summary>
		/// The positioner has completed a command
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Response event</param>
		private void OnPositionerCommandCompleted(object sender, DriverEventArgs e)
		{
			this.positionerOk = true;
			this.HandleDeviceError(e);
		}

		/// <summary>
		/// A handler of intermediate data events, which are not processed
		/// </summary>
		/// <param name="sender">Event source - not used</param>
		/// <param name="e">Event argument - not used</param>
		private void OnDeviceIntermediateData(object sender, DriverEventArgs e)
		{
		}

		/// <summary>
		/// Stores and forwards the measured data of a device response
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Response event</param>
		private void OnMeasurementDataReceived(object sender, DriverEventArgs e)
		{
			// Responses without XML are ignored.
			if (e == null) return;

			if (e.Xml == null) return;

			try
			{
				// Outside a height scan, the buffer is replaced with this response's points and
				// then forwarded as result data (copied into new lists) and as intermediate data.
				if (!IsHeightScan())
				{
					UpdateIntermediateData(this.intermediateData, (XmlElement)e.Xml, false);
					SendMeasurementData(new ResultDataEventArgs(new List<double>(this.intermediateData.XData), new List<double>(this.intermediateData.YData)));
					SendIntermediateData(this.intermediateData);
					return;
				}

				UpdateIntermediateData(this.intermediateData, (XmlElement)e.Xml, true);

				// The session name in the response selects the height; an unknown name throws and
				// is handled by the catch below.
				string sessionName = ((SettingsParameterWrapper)new DeviceDescriptionWrapper((XmlElement)e.Xml)
					.GetParameter(MEASUREMENTSESSION_XMLELEMENT)).Value.ToString();
				double height = this.measSessions[sessionName].HeightScanValue;

				DataSet dataSet = this.data;

				if (dataSet == null)
					return;

				// For example, position "P3" with trace 2 uses the table "P3_hs2"; it is created
				// with an x column on first use.
				string measurementSessionName = this.positionId + "_hs" + this.currentTraceNo;
				DataTable trace;

				if (dataSet.Tables.Contains(measurementSessionName))
				{
					trace = dataSet.Tables[measurementSessionName];
				}
				else
				{
					trace = new DataTable(measurementSessionName);

					DataColumn xColumn = new DataColumn("x", typeof(double));
					xColumn.DefaultValue = null;
					trace.Columns.Add(xColumn);

					dataSet.Tables.Add(trace);
				}

				// A new column is added when none has this height as its caption, or when this
				// batch starts at the range's start frequency, so a fresh pass at an existing
				// height gets its own column.
				DataColumn yColumn = FindHeightColumn(trace, height);

				if (yColumn == null)
				{
					yColumn = AddHeightColumn(trace, height);
				}
				else if ((this.intermediateData.Count > 0) &&
					(this.frequencyRangeWrapper.Start == ((ResultDataEventArgs)this.intermediateData).XData[0]))
				{
					yColumn = AddHeightColumn(trace, height);
				}

				// Starting at -2 makes the first point's index -1, which triggers the lookup of
				// the row to continue from; GetRowFromDataTable then receives the index by ref for
				// each further point.
				int rowIndex = -2;

				for (int index = 0; index < this.intermediateData.Count; index++)
				{
					double xtraceValue = ((ResultDataEventArgs)this.intermediateData).XData[index];
					double ytraceValue = ((ResultDataEventArgs)this.intermediateData).YData[index];

					rowIndex++;

					if (rowIndex == -1)
					{
						rowIndex = Daltalix.Measurement.Settings.Data.GetRowIndexToContinue(trace, yColumn);
					}

					DataRow dataRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref rowIndex, trace, xtraceValue);
					dataRow[yColumn] = ytraceValue;
				}

				SendIntermediateData(this.intermediateData);
			}
			catch (System.Exception e1)
			{
				// Any failure while storing data cancels the run, asynchronously, with a localized
				// error.
				System.Exception e3 = 
					new System.Exception(GetResourceString("errMeasurement"));

				e3.Data.Add("Exception", e1.Message);
				e3.Data.Add("ExceptionStack", e1.StackTrace);

				CompleteMeasurementAsync(MeasurementStatus.CANCELED, e3);
			}
		}

		private DataColumn FindHeightColumn(DataTable trace, double height)
		{
			DataColumn yColumn = null;

			// The loop does not stop at a match, so when several captions are equal, the last
			// matching column wins.
			foreach (DataColumn dataColumn in trace.Columns)
			{
				if (dataColumn.Caption == height.ToString())
				{
					yColumn = dataColumn;
				}
			}

			return yColumn;
		}

		private DataColumn AddHeightColumn(DataTable trace, double height) 
		{
			int columnIndex = trace.Columns.Count;

			// The column name is its position as text; for example, with x and two heights
			// present, the new column is named "3", and its caption holds the height.
			DataColumn yColumn = new DataColumn(columnIndex.ToString(), typeof(double));
			yColumn.Caption = height.ToString();

			trace.Columns.Add(yColumn);
			yColumn.DefaultValue = null;

			return yColumn;
		}

		/// <summary>
		/// A device sent a console message
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Intermediate data event</param>
		private void OnDeviceConsoleMessage(object sender, DriverEventArgs e)
		{
			DeviceDescriptionWrapper xmlEventArgumentResponse =
				new DeviceDescriptionWrapper((XmlElement)e.Xml);

			// Console and status messages are only wrapped and forwarded asynchronously; they do
			// not affect the measurement.
			SendIntermediateDataAsync
				(new IntermediateDataEventArgs(
					IntermediateDataEventArgs.SOURCETYPE.CONSOLE, xmlEventArgumentResponse));
		}

		/// <summary>
		/// A device sent a status message
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Intermediate data event</param>
		private void OnDeviceStatusMessage(object sender, DriverEventArgs e)
		{
			DeviceDescriptionWrapper xmlEventArgumentResponse =
				new DeviceDescriptionWrapper((XmlElement)e.Xml);

			SendIntermediateDataAsync
				(new IntermediateDataEventArgs(
					IntermediateDataEventArgs.SOURCETYPE.STATUS, xmlEventArgumentResponse));
		}

		/// <summary>
		/// Checks if specific device request has failed. If yes, it signals the measurement thread is finished
		/// and stops the measurement.
		/// </summary>
		/// <param name="e">Event argument</param>
		/// <returns></returns>
		private bool HandleDeviceError(DriverEventArgs e)
		{
			// A response counts as an error only when it has a "Device" parameter. It then sets
			// MeasurementThreadFinished, so waits end and CompleteMeasurement does not block, and
			// cancels through StopMeasurement. Returns true only in that case.
			if (e == null)
				return false;

			if (e.Xml == null)
				return false;

			DeviceDescriptionWrapper response = new DeviceDescriptionWrapper((XmlElement)e.Xml);

			SettingsParameterWrapper ex = (SettingsParameterWrapper)response.GetParameter("Exception");
			SettingsParameterWrapper st = (SettingsParameterWrapper)response.GetParameter("ExceptionStack");
			SettingsParameterWrapper dv = (SettingsParameterWrapper)response.GetParameter("Device");

			if (dv == null)
				return false;

			Exception specificException =
				new Exception(GetResourceString("errDevice") + " " + dv.Value);

			if (ex != null)
			{
				specificException.Data.Add("Exception", ex.Value);

				if (st != null)
				{
					specificException.Data.Add("ExceptionStack", st.Value);
				}
			}

			MeasurementThreadFinished = true;

			this.StopMeasurement(specificException);

			return true;
		}

		private void UpdateIntermediateData(
			IntermediateDataEventArgs intDataArgument, 
			XmlElement xmlElementResponse, bool keepMaxhold)
		{
			if (intDataArgument == null)
				return;

			if (xmlElementResponse == null)
				return;

			// Clears the current points before refilling them; keepMaxhold is passed to each
			// AddPoint so a height scan can keep its maxhold trace across responses.
			intDataArgument.ClearCurrentData();

			intDataArgument.StartFrequency = this.frequencyRangeWrapper.Start;
			intDataArgument.StopFrequency = this.frequencyRangeWrapper.Stop;
			intDataArgument.XUnit = "MHz";
			intDataArgument.YUnit = this.measurementDataUnit;

			foreach (SettingsParameterWrapper point in
				new DeviceDescriptionWrapper(xmlElementResponse).DataPoints)
			{
				intDataArgument.AddPoint
					(point.X, point.Y, keepMaxhold);
			}
		}

		#endregion
        
        public bool ReceiverInitialized
        {
            get; set;
        }
	}
}
