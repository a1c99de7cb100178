using System;
using System.Data;
using System.Xml;

using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.MsmntLogic
{
	/// <summary>
	/// The part of the measurement engine that takes the devices of a run from the driver pool,
	/// listens to them and initialises them, and the continuous height scan.
	/// </summary>
	public partial class Generic
	{
		/// <summary>
		/// Creates the measurement engine for the dataset of a measurement; the devices come from the driver pool.
		/// Create it on the GUI thread: data, progress and completion are posted to the thread that creates and starts it.
		/// </summary>
		public Generic(DataSet data, DeviceDriverPool driverPool)
		{
			this.data = data;
			this.driverPool = driverPool;
			this.resourceManager = Loader.getLanguageResource();

			// the drivers grant a device to one measurement at a time, known by this id
			this.measurementId = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Gets a driver for the device from the pool and listens to its events, instead of the driver of an earlier run.
		/// </summary>
		private IDevice GetDriver(DeviceSettings device, IDevice current, DriverResponse onCommandCompleted, DriverResponse onDeviceResponse)
		{
			// the events are the DeviceDriver's; IDevice has none
			DeviceDriver events = current as DeviceDriver;

			if (events != null)
			{
				events.CommandCompleted -= onCommandCompleted;
				events.DeviceResponse -= onDeviceResponse;
			}

			IDevice driver = this.driverPool.GetDriverInstance(device.Name, device.Type);
			events = driver as DeviceDriver;

			if (events != null)
			{
				events.CommandCompleted += onCommandCompleted;
				events.DeviceResponse += onDeviceResponse;
			}

			return driver;
		}

		/// <summary>
		/// Initialises a device with the first command of the run, after checking that the instrument at its address
		/// is the one set (a device without an interface, such as Demo, has none). A device whose Calibrate parameter
		/// is Yes calibrates now, so the user is asked to check the setup before the measurement goes on.
		/// </summary>
		private void InitDevice(IDevice driver, DeviceDescriptionWrapper description, XmlElement command)
		{
			SettingsParameterWrapper deviceInterface = (SettingsParameterWrapper)description.GetParameter("Interface");
			SettingsParameterWrapper slot = (SettingsParameterWrapper)description.GetParameter("Slot");
			SettingsParameterWrapper calibrate = (SettingsParameterWrapper)description.GetParameter("Calibrate");

			if ((deviceInterface != null) && HardwareWorker.InterfaceSupported(Convert.ToString(deviceInterface.Value)))
			{
				driver.PreInit(Convert.ToString(deviceInterface.Value), description.DeviceAddress, (slot != null) ? Convert.ToString(slot.Value) : null);
			}

			if (driver.Init(command) && (calibrate != null) && "Yes".Equals(calibrate.Value))
			{
				this.calibrationMessageRequired = true;
			}
		}

		/// <summary>
		/// Transmitter initialisation: its driver, set up for the first frequency (single-frequency steps) or the whole list (sweep).
		/// </summary>
		private void VDRViDa9Fp()
		{
			this.transmitterDriver = GetDriver(Transmitter, this.transmitterDriver, OnTransmitterCommandCompleted, OnDeviceIntermediateData);
			this.transmitterState = null;

			InitDevice(this.transmitterDriver, this.transmitterDescription, (this.setupStatus != 0)
				? this.factory.CreateTransmitterCommandLF(this.frequencyRangeWrapper.Start, this.frequencyRangeWrapper.Stop, FrequencyStep,
					this.transmitterDescription, Transmitter.Parameters, ref this.transmitterState, this.measurementId)
				: this.factory.CreateTransmitterCommandSF(this.frequencyRangeWrapper.Start, true,
					this.transmitterDescription, Transmitter.Parameters, ref this.transmitterState, this.measurementId));
		}

		/// <summary>
		/// Receiver initialisation: its driver, whose responses carry the measured data, set up as the transmitter.
		/// </summary>
		private void c7JVjHKxcx()
		{
			this.receiverDriver = GetDriver(Receiver, this.receiverDriver, OnReceiverCommandCompleted, OnMeasurementDataReceived);
			this.receiverState = null;

			InitDevice(this.receiverDriver, this.receiverDescription, (this.setupStatus != 0)
				? this.factory.CreateReceiverCommandLF(this.frequencyRangeWrapper.Start, this.frequencyRangeWrapper.Stop, FrequencyStep,
					this.receiverDescription, Receiver.Parameters, ref this.receiverState, this.measurementId)
				: this.factory.CreateReceiverCommandSF(this.frequencyRangeWrapper.Start, true,
					this.receiverDescription, Receiver.Parameters, ref this.receiverState, this.measurementId));

			ReceiverInitialized = true;
		}

		/// <summary>
		/// Mast initialisation: its driver, whose responses report its height and movement.
		/// </summary>
		private void AkvVNHBKOm()
		{
			this.mastDriver = GetDriver(Mast, this.mastDriver, OnMastCommandCompleted, OnDeviceStatusMessage);
			this.mastState = null;

			InitDevice(this.mastDriver, this.mastDescription, this.factory.CreateEmptyCommand(this.mastDescription, this.measurementId));
			this.factory.MastInitialized = true;
		}

		/// <summary>
		/// Positioner initialisation: its driver, whose responses are messages for the user.
		/// </summary>
		private void PNMVHAuiCZ()
		{
			this.positionerDriver = GetDriver(Positioner, this.positionerDriver, OnPositionerCommandCompleted, OnDeviceConsoleMessage);
			this.positionerState = null;

			InitDevice(this.positionerDriver, this.positionerDescription, this.factory.CreateEmptyCommand(this.positionerDescription, this.measurementId));
		}

		/// <summary>
		/// Continuous height scan: the mast moves from the lower to the upper height at the speed at which it passes
		/// one height step while the receiver measures once; each measurement is stored at the height the mast reports.
		/// </summary>
		private void SoKAIKVqPI()
		{
			double[] heightRange = GetHeightScanRange();
			double lowerHeight = heightRange[0];
			double upperHeight = heightRange[1];
			double height = lowerHeight;
			bool moving = true;

			this.heightStepCount = 0;

			// one measurement at the lower height tells how long a measurement takes
			MoveMast(lowerHeight, true);
			long duration = MeasureAtHeight(lowerHeight, false);
			this.heightStepCount++;

			if (!CancelPending)
			{
				CalibrateMastSpeed(duration, heightRange, GetHeightStep());
			}

			if (!CancelPending)
			{
				SendMastCommand(this.factory.CreateMastCommand
					(upperHeight, this.mastDescription, ref this.mastState, this.measurementId, true));
			}

			DeviceDescriptionWrapper heightRequest = (DeviceDescriptionWrapper)this.factory.CreateMastRequest("HeightScan");
			DeviceDescriptionWrapper movingRequest = (DeviceDescriptionWrapper)this.factory.CreateMastRequest("Moving");

			while (moving && !CancelPending)
			{
				this.mastDriver.request(movingRequest);
				moving = Convert.ToBoolean(((SettingsParameterWrapper)movingRequest.GetParameter("Moving")).Value);

				this.mastDriver.request(heightRequest);
				height = ((SettingsParameterWrapper)heightRequest.GetParameter("HeightScan")).ConvertedValue;

				MeasureAtHeight(height, false);
				this.heightStepCount++;

				SendMeasurementProgressAsync((int)(100d * (height - lowerHeight) / (upperHeight - lowerHeight)));
			}

			if (CancelPending)
			{
				ConsolidateHeightScanData();
			}
		}
	}
}
