/*
 * Base class for instrument drivers: it opens a communication card for a device address, checks
 * the connected instrument's identity with *IDN?, and runs measurements while two static tables,
 * shared by every driver instance in the process, track which measurement ID holds each address.
 * The usual sequence is PreInit (optional: connect, verify identity, let the subclass read the
 * device, disconnect), then Init (claim the address, open the connection, maybe call InitDevice),
 * then Start (start the event dispatcher, run StartMeasurement, wait for queued events), then Stop
 * (suspend or release the address and finish). Success and failure of a run reach listeners
 * through CommandCompleted. Data queued with MeasurementDataSendAsync goes through the
 * EventDispatcher to the DeviceResponse handlers.
 */
using System;
using System.Collections;

using System.Xml;

using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Hardware.Common.Exceptions;
using System.Windows.Forms;

namespace Daltalix.Hardware.Common
{
	public abstract class DeviceDriver : IDevice
	{
		/// <summary>
		/// Passed to SetSRQTimeout in RunMeasurement's finally block, so any SRQ timeout a
		/// measurement sets is reset to this value afterwards, even when the measurement fails.
		/// </summary>
		protected const int DEFAULT_SRQ_TIMEOUT = 10;

		// Hashtable with address as the key and device's msmntID as the value.
		// When a driver tries to send a command to a device with address and msmntId,
		// which is already on the list but with the different msmntId, access is denied
		private static readonly Hashtable AddressAccessList;
		// Hashtable with address as the key and the msmntID of the last initialization as the value
		private static readonly Hashtable InitAccessList;

		/// <summary>
		/// Raised by HandleInitResult. On success it carries an empty description; on failure it
		/// carries Exception, ExceptionStack and Device parameters. With no subscribers the result
		/// is dropped.
		/// </summary>
		public event DriverResponse CommandCompleted;
		/// <summary>
		/// Its current delegate value is passed to eventDispatcher.Start. Because delegates are
		/// immutable, handlers added after Start are not part of the list that call received.
		/// </summary>
		public event DriverResponse DeviceResponse;

		/// <summary>
		/// Created once per driver in the constructor with this driver as sender. Start, Stop and
		/// FinishCommand all drive the same instance.
		/// </summary>
		private readonly EventDispatcher eventDispatcher;

		/// <summary>
		/// Set by PreInit, overwritten by CheckMeasurementAccess through its out parameter, and by
		/// OpenConnection when the description has an IEC parameter.
		/// </summary>
		protected string address;
		protected string comInterface;
		protected string slot;
		/// <summary>
		/// Created lazily by GetCommunication and kept for the driver's lifetime. Deinit only
		/// closes the connection, so later calls reuse the same card object.
		/// </summary>
		protected ICommunication comm;
		protected string deviceDescription;
		protected DeviceInfo devIDNInfo;
		/// <summary>
		/// Written only by CheckMeasurementAccess, from the MsmntID parameter of the last Init or
		/// Start command.
		/// </summary>
		protected object msmntID;
		protected string name;
		/// <summary>
		/// Set by EnableSRQ and never cleared in this class. Once true, every WriteSafe call
		/// appends *OPC and waits for a service request.
		/// </summary>
		private bool srqEnabled;
		protected XmlElement startedXmlCommand;
		protected string version;
		/// <summary>
		/// When true, Init skips its own IDN query and PreInit1 call.
		/// </summary>
		protected bool preinitialized;
		protected bool logCommands;
		private bool terminationCharacterEnabled;
		private byte terminationCharacter;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected double StringToDouble(string val)
		{
			return Daltalix.Common.Utility.StringToDouble(val);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected static string DoubleToString(double val)
		{
			return Daltalix.Common.Utility.DoubleToString(val);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static DeviceDriver()
		{
			AddressAccessList = new Hashtable();
			InitAccessList = new Hashtable();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public DeviceDriver()
		{
			name = "Dummy";
			deviceDescription = "";
			version = "";
			// 13 is ASCII carriage return. The value is copied into the card when GetCommunication
			// creates it.
			terminationCharacter = 13;
			eventDispatcher = new EventDispatcher(this);
		}

		public abstract void InitDevice(DeviceDescriptionWrapper parameters);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleInitResult(Exception e)
		{
			// A wrapper with no parameters is the success signal; only the error case adds
			// parameters.
			DeviceDescriptionWrapper desc = new DeviceDescriptionWrapper();
			if (e != null)
			{
				desc.AddParameter("Exception", e.Message);
				desc.AddParameter("ExceptionStack", e.StackTrace);
				desc.AddParameter("Device", GetName());
			}

			DriverEventArgs args = new DriverEventArgs(desc.WrappedElement);
			if (CommandCompleted != null)
			{
				CommandCompleted(this, args);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void FinishCommand(bool interrupt, Exception error)
		{
			// Three outcomes. On suspend it interrupts the device and drains queued events but
			// leaves the connection open. On error it interrupts, aborts the dispatcher without
			// draining, and reports the exception through CommandCompleted. On normal completion
			// it drains events, then Deinit closes the connection.
			if (interrupt)
			{
				InterruptSafe();
				eventDispatcher.WaitUntilEventsAreHandled();
			}
			else if (error != null)
			{
				InterruptSafe();
				eventDispatcher.Abort();
				HandleInitResult(error);
			}
			else
			{
				eventDispatcher.WaitUntilEventsAreHandled();
				Deinit();
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected void MeasurementDataSendAsync(DriverEventArgs data)
		{
			// The data is queued rather than raised here; Start does not return until the
			// dispatcher reports these queued events handled.
			eventDispatcher.AddEvent(data);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual string GetDescription()
		{
			return deviceDescription;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetDescription(string desc)
		{
			deviceDescription = desc;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public string GetName()
		{
			return name;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public string GetVersion()
		{
			return version;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual void PreInit(string interf, string address, string slot)
		{
			// With a null interface or address nothing happens and preinitialized stays false, so
			// Init performs the identity query itself later.
			if (interf == null || address == null)
			{
				return;
			}

			this.address = address;
			comInterface = interf;
			this.slot = slot;

			// Creates comm on first use. The connection opened here is closed again before PreInit
			// returns, both on the mismatch path and on the normal path.
			GetCommunication(interf);
			comm.OpenConnection(address, interf);

			// first chance to convert xml to wrapper object
			XmlDocument doc = new XmlDocument();
			// The current description must be an XML document whose first child is the device
			// description element; LoadXml throws otherwise.
			doc.LoadXml(GetDescription());

			DeviceDescriptionWrapper descWrapper = new DeviceDescriptionWrapper((XmlElement)doc.FirstChild);

			// to be sure that nothing overwrite the values
			descWrapper.GetParameter("IEC").Value = address;
			descWrapper.GetParameter("Interface").Value = interf;

			SettingsParameterWrapper o = descWrapper.GetParameter("Slot") as SettingsParameterWrapper;
			if (o != null)
			{
				o.Value = slot;
				deviceDescription = Utils.setParameterValue(deviceDescription, "Slot", slot);
			}

			// The address, interface and slot are attached to the parsed reply so that PreInit1
			// sees where the device was found.
			devIDNInfo = QueryIDN(comm);
			devIDNInfo.Address = address;
			devIDNInfo.Interface = interf;
			devIDNInfo.Slot = slot;

			/* check if the actual device is
			 * the same as the one specified in the settings */
			if (!this.CheckDeviceCorrespondence(descWrapper, devIDNInfo)
				&& !Messages.InfoYesNo(Daltalix.Common.Utility.LocalizeString("infoIncorrectDeviceConnected", null)))
			{
				comm.CloseConnection();
				throw new IncorrectDeviceConnectedException();
			}

			// initialization stage (first chance to access communication layer after static connection)
			PreInit1(descWrapper, devIDNInfo);
			comm.CloseConnection();

			// The wrapper's XML, including the forced IEC, Interface and Slot values and anything
			// PreInit1 changed, becomes what GetDescription returns from now on.
			deviceDescription = descWrapper.WrappedElement.OuterXml;
			preinitialized = true;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool Init(XmlElement parameters)
		{
			// Fills the address and msmntID fields from the IEC and MsmntID parameters. It throws
			// if another measurement ID already holds the address.
			CheckMeasurementAccess(parameters);
			// Uses the comInterface left by PreInit. OpenConnection below re-reads the Interface
			// parameter, but an existing card is never replaced.
			GetCommunication(comInterface);

			DeviceDescriptionWrapper descWrapper = new DeviceDescriptionWrapper(parameters);
			SettingsParameterWrapper calibrated = descWrapper.GetParameter("Calibrated") as SettingsParameterWrapper;

			bool result = true;
			// An ordinal comparison with bool.TrueString ("True"), so "true" or "TRUE" does not
			// count as calibrated.
			if (calibrated != null && (string)calibrated.Value == bool.TrueString)
			{
				result = false;
			}

			if (!RegisterInitOwner(address, msmntID))
			{
				result = true;
			}

			OpenConnection(descWrapper);

			// A late pre-initialization when PreInit did not complete. It is skipped for the
			// "Serial" interface, and, unlike PreInit, it runs no correspondence check or user
			// prompt.
			if (comm != null && !preinitialized && comInterface != "Serial")
			{
				SettingsParameterWrapper o = descWrapper.GetParameter("Slot") as SettingsParameterWrapper;
				if (o != null)
				{
					slot = (string)o.Value;

					// update device description with new slot
					deviceDescription = Utils.setParameterValue(deviceDescription, "Slot", slot);
				}

				devIDNInfo = QueryIDN(comm);
				devIDNInfo.Address = address;
				devIDNInfo.Interface = comInterface;

				PreInit1(descWrapper, devIDNInfo);
				preinitialized = true;
			}

			if (result)
			{
				InitDevice(new DeviceDescriptionWrapper(parameters));
			}

			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Start(XmlElement command)
		{
			// RunMeasurement catches its own exceptions and reports them, so this wait is reached
			// on both success and failure.
			startedXmlCommand = command;
			eventDispatcher.Start(DeviceResponse);
			RunMeasurement(command);
			eventDispatcher.WaitUntilEventsAreHandled();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void StartEventDispatcherExported()
		{
			eventDispatcher.Start(DeviceResponse);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WaitUntilEventsAreHandledExported()
		{
			eventDispatcher.WaitUntilEventsAreHandled();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual DeviceDescriptionWrapper request(DeviceDescriptionWrapper command)
		{
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual DeviceDescriptionWrapper send(DeviceDescriptionWrapper command)
		{
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Stop(XmlElement parameters)
		{
			try
			{
				string device = null;
				object id = null;
				GetDeviceAccessInfo(parameters, out device, out id);

				if (device == null)
				{
					FinishCommand(false, null);
				}
				else if (id == null)
				{
					alarmAccessDenied("Access denied to the device: " + name + "\n MsmntId is missing");
					FinishCommand(false, null);
				}
				else if (AddressAccessList.ContainsKey(device))
				{
					if (!AddressAccessList[device].Equals(id))
					{
						alarmAccessDenied("Access denied to the device: " + name + "\n Device address not found in the access list");
						FinishCommand(false, null);
					}
					else
					{
						SettingsParameterWrapper param = new DeviceDescriptionWrapper(parameters).GetParameter("SuspendCommand") as SettingsParameterWrapper;

						// Value must hold a boxed bool; a string value throws
						// InvalidCastException, which the catch below turns into the error path.
						if (param != null && (bool)param.Value)
						{
							FinishCommand(true, null);
						}
						else
						{
							AddressAccessList.Remove(device);
							FinishCommand(false, null);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure, including from the access checks above, goes out through
				// CommandCompleted as an error description.
				FinishCommand(false, e);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected bool CheckDeviceCorrespondence(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
		{
			SettingsParameterWrapper model = descWrapper.GetParameter("Model") as SettingsParameterWrapper;
			SettingsParameterWrapper manufacturer = descWrapper.GetParameter("Manufacturer") as SettingsParameterWrapper;

			if (manufacturer == null || manufacturer.Value == null)
			{
				return true;
			}

			if (!IsNormalizedEqual(manufacturer.Value.ToString(), devIDNInfo.Manufacturer))
			{
				return false;
			}

			if (model == null || model.Values == null || model.Values.Count <= 0)
			{
				return true;
			}

			bool result = false;
			foreach (string value in model.Values)
			{
				result = result || devIDNInfo.Model.Contains(value.Trim().ToUpper());
			}

			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool IsNormalizedEqual(object first, object second)
		{
			if (first == null || second == null)
			{
				if (first == null)
				{
					if (second == null)
					{
						return true;
					}
				}
				return false;
			}
			string str = Normalize(first), x = (string)Normalize(second);
			if (str == x)
			{
				return true;
			}

			return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string Normalize(object value)
		{
			if (value == null)
			{
				return null;
			}

			value = ((string)value).Replace("-", "");
			value = ((string)value).Replace("&", "");
			value = ((string)value).Replace("/", "");
			value = ((string)value).Replace("_", "");
			value = ((string)value).Replace(" ", "");
			value = ((string)value).Replace("+", "");
			value = ((string)value).ToUpper();

			return (string)value;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual DeviceInfo QueryIDN(ICommunication card)
		{
			// *IDN? is the IEEE 488.2 identification query. Drivers for devices that identify
			// differently override this method, and both PreInit and Init pick up the override.
			card.Write("*IDN?");
			return HardwareWorker.ParseIDNString((string)card.ReadString(false));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual DeviceInfo QueryIDNExposed(ICommunication card)
		{
			return QueryIDN(card);
		}

		/* This function is called after first access to the
		 * communication layer and the parsing of the configuration file.
		 */
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
		{
		}

		/// <summary>
		/// PreInit calls the hook while its temporary connection is open. Init calls it on the
		/// connection it just opened, which stays open.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void PreInit1Exposed(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
		{
			PreInit1(descWrapper, devIDNInfo);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private object CheckMeasurementAccess(XmlElement parameters)
		{
			GetDeviceAccessInfo(parameters, out address, out msmntID);

			if (address == null)
			{
				return msmntID;
			}

			if (msmntID == null)
			{
				throw new Exception("errDeviceAccessDenied");
			}

			if (!AddressAccessList.ContainsKey(address))
			{
				AddressAccessList.Add(address, msmntID);
			}
			else if (!Equals(AddressAccessList[address], msmntID))
			{
				throw new Exception("errDeviceAccessDenied");
			}

			return msmntID;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool RegisterInitOwner(string device, object id)
		{
			if (device == null || id == null)
			{
				return true;
			}

			if (!InitAccessList.ContainsKey(device))
			{
				InitAccessList.Add(device, id);
				return true;
			}

			// object.Equals compares values, so two boxed IDs of equal value match, but the string
			// "5" and the integer 5 do not.
			if (!Equals(InitAccessList[device], id))
			{
				InitAccessList[device] = id;
				return false;
			}

			return true;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void RunMeasurement(XmlElement command)
		{
			try
			{
				CheckMeasurementAccess(command);
				DeviceDescriptionWrapper descWrapper = new DeviceDescriptionWrapper(command);
				StartMeasurement(descWrapper);
				HandleInitResult(null);
			}
			catch (Exception e2)
			{
				FinishCommand(false, e2);
			}
			finally
			{
				SetSRQTimeout(DEFAULT_SRQ_TIMEOUT);
			}
		}

		/// <summary>
		/// Hook for the actual measurement; the base does nothing, so Start reports success at
		/// once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void StartMeasurement(DeviceDescriptionWrapper parameters)
		{
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void StartMeasurementExported(DeviceDescriptionWrapper parameters)
		{
			this.StartMeasurement(parameters);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void alarmAccessDenied(string accessDeniedMessage)
		{
			if (accessDeniedMessage == null)
			{
				accessDeniedMessage = "Access denied message is null";
			}

			Messages.Error(accessDeniedMessage);
			Log.Error(accessDeniedMessage, new Exception(accessDeniedMessage));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void InterruptSafe()
		{
			try
			{
				Interrupt();
			}
			catch
			{
			}
		}

		public abstract void Interrupt();

		/// <summary>
		/// UnInitailize device.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual void Deinit()
		{
			// Only the connection is closed. Access-table entries are removed solely by Stop.
			if (comm != null)
			{
				comm.CloseConnection();
			}
		}

		/// <summary>
		/// Both outputs start as null, so a missing IEC or MsmntID parameter yields null. The ID
		/// keeps its original type because the access tables compare it with Equals.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void GetDeviceAccessInfo(XmlElement parameters, out string device, out object id)
		{
			device = null;
			id = null;

			if (parameters == null)
			{
				return;
			}

			DeviceDescriptionWrapper desc = new DeviceDescriptionWrapper(parameters);
			SettingsParameterWrapper param = desc.GetParameter("IEC") as SettingsParameterWrapper;

			if (param != null)
			{
				device = param.Value.ToString();
			}

			param = desc.GetParameter("MsmntID") as SettingsParameterWrapper;
			if (param != null)
			{
				id = param.Value;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private ICommunication GetCommunication(string interf)
		{
			if (HardwareWorker.InterfaceSupported(interf))
			{
				if (comm == null)
				{
					comm = HardwareWorker.GetCardInstance();
					comm.TerminationCharacter = terminationCharacter;
					comm.TerminationCharacterEnabled = terminationCharacterEnabled;
				}

				return comm;
			}

			return null;
		}

		/// <summary>
		/// Gets the communication card through which driver communicates with device.
		/// See <see cref="Daltalix.Hardware.Communication"/> namespace for implemented types.
		/// </summary>
		public Daltalix.Hardware.Communication.ICommunication Comm
		{
			// A card assigned here does not receive the stored termination settings; only
			// GetCommunication copies them.
			get { return comm; }
			set { comm = value; }
		}

		/// <summary>
		/// Gets or sets the status of the terminator character.
		/// Setting the value to <c>true</c> enables the terminator character;
		/// <c>false</c> disables it.
		/// </summary>
		public bool TerminationCharacterEnabled
		{
			// The value is stored and pushed to an existing card; without a card it is applied
			// when GetCommunication creates one.
			get
			{
				return terminationCharacterEnabled;
			}
			set
			{
				terminationCharacterEnabled = value;

				if (comm != null)
				{
					comm.TerminationCharacterEnabled = value;
				}
			}
		}

		public int Timeout
		{
			get
			{
				// Returns -1 when no card exists, while the setter throws in that case.
				return comm != null ? comm.Timeout : -1;
			}
			set
			{
				if (comm == null)
				{
					throw new InvalidOperationException("Connection not initialized.");
				}

				comm.Timeout = value;
			}
		}

		/// <summary>
		/// Gets or sets the terminator character.
		/// </summary>
		public byte TerminationCharacter
		{
			get
			{
				return terminationCharacter;
			}
			set
			{
				terminationCharacter = value;

				if (comm != null)
				{
					comm.TerminationCharacter = value;
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OpenConnection(DeviceDescriptionWrapper descWrapper)
		{
			if (descWrapper == null)
			{
				return;
			}

			// get device connection info from device description
			SettingsParameterWrapper o = descWrapper.GetParameter("IEC") as SettingsParameterWrapper;

			if (o != null)
			{
				address = (string)o.Value;
			}

			o = descWrapper.GetParameter("Interface") as SettingsParameterWrapper;

			if (o != null)
			{
				comInterface = (string)o.Value;
			}

			ICommunication card = GetCommunication(comInterface);
			if (card != null)
			{
				card.OpenConnection(address, comInterface);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected void SetSRQTimeout(int sec)
		{
			if (comm != null)
			{
				comm.SetSRQTimeout(sec);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void WriteSafe(string command)
		{
			if (comm == null || command == null || command.Contains("!N/A!"))
			{
				return;
			}

			if (srqEnabled)
			{
				if (!command.EndsWith(";"))
				{
					command += ";";
				}
				command += "*OPC";

				if (logCommands)
				{
					Log.Info("Write: " + command);
				}

				Write(command);

				try
				{
					comm.WaitForSRQ();
				}
				catch (DeviceInfoException e)
				{
					Messages.Info(name + Environment.NewLine + e.Message);
				}
			}
			else
			{
				if (logCommands)
				{
					Log.Info("Write: " + command);
				}

				comm.Write(command);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected void Write(string str)
		{
			if (logCommands)
			{
				Log.Info("Write: " + str);
			}

			if (comm != null)
			{
				comm.Write(str);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected string QueryCommand(string query)
		{
			string response;
			if (logCommands)
			{
				Log.Info("Query: " + query);
			}

			if (query != null)
			{
				if (comm == null)
				{
					throw new Exception("Connection not established.");
				}
				comm.Write(query);
				response = (string)comm.ReadString(false);

				if (logCommands)
				{
					Log.Info("Response: " + response);
				}
				return response;
			}
			else
			{
				return null;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected byte[] Read(int count)
		{
			if (comm != null)
			{
				return comm.Read(count);
			}

			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected string ReadString()
		{
			if (comm != null)
			{
				return (string)comm.ReadString(false);
			}

			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected int ReadInt()
		{
			if (comm != null)
			{
				return comm.ReadInt();
			}

			return int.MinValue;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected int ReadSTB()
		{
			if (comm != null)
			{
				return comm.ReadSTB();
			}

			return 0;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void EnableSRQ()
		{
			if (comm != null)
			{
				comm.EnableSRQ();
				srqEnabled = true;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void EnableSRQ(int sre, int ese)
		{
			if (comm != null)
			{
				comm.EnableSRQ(sre, ese);
				srqEnabled = true;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetSTBFilter(int val)
		{
			comm.SetSTBFilter(val);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public int GetSTBFilter()
		{
			return comm.GetSTBFilter();
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual Form getControllerGui(DeviceDescriptionWrapper command)
		{
			return null;
		}
	}
}
