using System;
using System.Data;
using System.Xml;
using Daltalix.Measurement.Settings;
using Daltalix.Common;
using System.Collections.Generic;
namespace Daltalix.Measurement.MsmntLogic
{
	/// <summary>
	/// Handles generation of commands and delivery to appropriate device entity.
	/// </summary>
	public class CommandFactory
	{ 
		/// <summary>
		/// Name of the table way to parameters.
		/// </summary>
		public static readonly string PARAMETERSTABLE = "ParametersTable";
		
		#region Fields
		/// <summary>
		/// NaN marks the mean and deviation as unset; see CreateReceiverCommandSF.
		/// </summary>
		private double localDeviation = Double.NaN;
		private double localMeanValue = Double.NaN;
		private bool localRandomData = true;
		private MeasurementSession localMeasurementSession;
		private bool localCalibrated = false;
		private bool localMastInitialized = false;
		#endregion
		#region Constructors
		/// <summary>
		/// This is the default constructor
		/// </summary>
		public CommandFactory() : this(null){}
		/// <summary> 
		/// Constructor accepting the measurement session.
		/// </summary>
		/// <param name="session">
		/// Measurement session.
		/// </param>
		public CommandFactory(MeasurementSession session)
		{
			localMeasurementSession = session;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Represents the measurement session.
		/// </summary>
		public MeasurementSession MeasurementSession
		{
			set
			{
				this.localMeasurementSession = value;
			}
			get
			{
				return this.localMeasurementSession;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Creates an empty command.
		/// </summary>
		/// <param name="parameters">Parameter Wrapper to wrap the xml element.</param>
		/// <param name="msmntID">Measurement ID to be used jointly with the xml element.</param>
		/// <returns>The XmlElement - create from device description object wrapping for 
		/// parameters - measurement ID and Calibration report. Null will be returned
		/// when parameter is null.</returns>
		public XmlElement CreateEmptyCommand(DeviceDescriptionWrapper parameters, string msmntID)
		{
			DeviceDescriptionWrapper out1 = genericCommand(parameters, msmntID);
			if(out1 != null)
			{
				return (XmlElement)out1.WrappedElement;
			}
			return null;
		}

		/// <summary>
		/// Returns null for a null paramWrapper; otherwise returns a clone with MsmntID and the
		/// current Calibrated flag added.
		/// </summary>
		private DeviceDescriptionWrapper genericCommand(DeviceDescriptionWrapper paramWrapper, string msmntID)
		{
			if (paramWrapper != null)
			{
				object tmp = (DeviceDescriptionWrapper)paramWrapper.Clone();
				((DeviceDescriptionWrapper)tmp).AddParameter("MsmntID", msmntID);
				((DeviceDescriptionWrapper)tmp).AddParameter("Calibrated", Calibrated.ToString());
				return (DeviceDescriptionWrapper)tmp;
			}
			return null;
		}

		/// <summary>
		/// Creates a measurement suspend command.
		/// </summary>
		/// <param name="parameters">Description wrapper of device parameters.</param>
		/// <param name="msmntID">Measurement ID to be used jointly with the xml element.</param>
		/// <returns>The XmlElement - create from device description object wrapping for 
		/// parameters and measurement ID with SuspendCommand and Calibration report. 
		/// Null will be returned when parameter is null.</returns>
		public XmlElement CreateMeasurementSuspendCommand(DeviceDescriptionWrapper parameters , string msmntID)
		{
			DeviceDescriptionWrapper command = null;

			command = genericCommand(parameters, msmntID);

			if (command != null) 
			{
				command.AddParameter("SuspendCommand", (bool)true, typeof(Boolean));
			}

			if(command != null)
			{
				return (XmlElement)command.WrappedElement;
			}
			return null;
		}


		/// <summary>
		/// Creates a command to be send to Positioner device.
		/// </summary>
		/// <param name="positionID">
		/// The positionID to be transferred to the device.
		/// </param>
		/// <param name="positionerParams">Description wrapper of measurement parameters.</param>
		/// <param name="recentCmdPositioner">Last sent command.</param>
		/// <param name="msmntID">Measurement ID to be used jointly with the xml element.</param>
		/// <returns>The XmlElement - create from device description object wrapping for the
		/// parameters - measurement ID - and PositionID.</returns>
		public XmlElement CreatePositionerCommand(string positionID, DeviceDescriptionWrapper positionerParams
			, ref DeviceDescriptionWrapper recentCmdPositioner, string msmntID)
		{
			object tmp = positionerParams.Clone();
			((DeviceDescriptionWrapper)tmp).AddParameter("PositionID", positionID);
			((DeviceDescriptionWrapper)tmp).AddParameter("MsmntID", msmntID);
			return (XmlElement)((DeviceDescriptionWrapper)tmp).WrappedElement;
		}

		/// <summary>
		/// Creates positioner request.
		/// </summary>
		/// <param name="parameterName">Name of the parameter to be requested.</param>
		/// <returns>The parameterwrapper for requesting the positioner device.
		/// </returns>		
		public DeviceDescriptionWrapper CreatePositionerRequest(string parameterName)
		{
			DeviceDescriptionWrapper tmp = new DeviceDescriptionWrapper();
            if (parameterName == "PositionID")
            { 
				// Only PositionID gets a parameter; any other name yields a wrapper with no
				// parameters.
				tmp.AddParameter(parameterName, -1);
			}
			return tmp;
		}

		/// <summary>
		/// Creates Mast command.
		/// </summary>
		/// <param name="height">The height to be commanded to.</param>
		/// <param name="mastParams">Parameters wrapping for the mast.</param>
		/// <param name="recentCmdMast">Recent command sent to the mast. 
		/// This should be a reference.</param>
		/// <param name="msmntID">Measurement ID to be used jointly with the xml element.</param>
		/// <returns>The xml element of parameters.</returns>
		public XmlElement CreateMastCommand(double height, DeviceDescriptionWrapper mastParams
			, ref DeviceDescriptionWrapper recentCmdMast, string msmntID)
		{
			return CreateMastCommand(height, mastParams,ref recentCmdMast, msmntID, false);
		}
		/// <summary>
		/// Creates Mast command.
		/// </summary>
		/// <param name="height">The height to be commanded to.</param>
		/// <param name="mastParams">Parameters wrapping for the mast.</param>
		/// <param name="recentCmdMast">Recent command sent to the mast. 
		/// This should be a reference.</param>
		/// <param name="msmntID">Measurement ID to be used jointly with the xml element.</param>
		/// <param name="nowaitforstop">If true, the command will be send with nowait for mast to stop flag</param>
		/// <returns>The xml element of parameters.</returns>
		public XmlElement CreateMastCommand(double height, DeviceDescriptionWrapper mastParams, ref DeviceDescriptionWrapper recentCmdMast, string msmntID, bool nowaitforstop)
		{
			DeviceDescriptionWrapper tmp;
            tmp = (DeviceDescriptionWrapper)mastParams.Clone();

            // mastParams is expected to hold a HeightScan parameter, whose value is overwritten
            // with height.
            tmp.GetParameter("HeightScan").Value = height;
			tmp.AddParameter("MsmntID", msmntID);
            // recentCmdMast refers to the same object as tmp, so NoWait and Calibrated, added
            // below, also appear in it.
            recentCmdMast = tmp;
			if (nowaitforstop)
			{
				tmp.AddParameter("NoWait", true.ToString());
			}
			// The mast command's Calibrated attribute reports MastInitialized, not the Calibrated
			// property.
			tmp.AddParameter("Calibrated", this.MastInitialized.ToString());
			return (XmlElement)tmp.WrappedElement;
		}


		/// <summary>
		/// Creates mast request.
		/// </summary>
		/// <param name="parameterName">The name of the parameter to be requested.</param>
		/// <returns>Description wrapper containing the new parameter.</returns>
		public DeviceDescriptionWrapper CreateMastRequest(string parameterName)
		{
			DeviceDescriptionWrapper tmp;
			tmp = new DeviceDescriptionWrapper();
			
            // Only HeightScan, in cm, and Moving are recognised; any other name yields a wrapper
            // with no parameters.
            if (parameterName == "HeightScan")
            {
                tmp.AddParameter(parameterName, -1 ,typeof(Double),"cm");
            }
			else if (parameterName == "Moving")
			{
				tmp.AddParameter(parameterName, false, typeof(Boolean));
            }
			return tmp;
		}

		/// <summary>
		/// Creates transmitter command.
		/// </summary>
		/// <param name="freq">Freq.</param>
		/// <param name="isStartFrequency">Determines whether the freq is a start -or- stop frequency.</param>
		/// <param name="transmitterParams">Default parameters of the transmitter.</param>
		/// <param name="parametersData">Parameters of the transmitter.</param>
		/// <param name="recentCmdTransmitter">Recent command sent.</param>
		/// <param name="msmntID">Measurement ID.</param>
		///  <returns>The xml element of parameters.</returns>
		public XmlElement CreateTransmitterCommandSF(double freq, bool isStartFrequency, 
			DeviceDescriptionWrapper transmitterParams, 
			Params parametersData, ref DeviceDescriptionWrapper recentCmdTransmitter
			, string msmntID)
		{
			// CreateCommandSF never returns null: it calls AddParameter on its result, and null
			// arguments raise ArgumentNullException in CreateFrequencyCommand.
			return (XmlElement)CreateCommandSF(freq, isStartFrequency, 
				transmitterParams, parametersData, ref recentCmdTransmitter, msmntID).WrappedElement;
		}




		/// <summary>
		/// Creates transmitter command.
		/// </summary>
		/// <param name="startFreq">The start frequency.</param>
		/// <param name="stopFreq">The stop frequency.</param>
		/// <param name="frStepParams">Expected frequency step parameters.</param>
		/// <param name="transmitterParams">Default parameters of the transmitter.</param>
		/// <param name="parametersData">Parameters of the transmitter.</param>
		/// <param name="recentCmdTransmitter">Recent command sent.</param>
		/// <param name="msmntID">Measurement ID.</param>
		///  <returns>The xml element of parameters.</returns>
		public XmlElement CreateTransmitterCommandLF(double startFreq, double stopFreq,  Params frStepParams,
			DeviceDescriptionWrapper transmitterParams, 
			Params parametersData, ref DeviceDescriptionWrapper recentCmdTransmitter
			, string msmntID)
		{
			// CreateCommandLF never returns null, since it calls AddParameter on its result before
			// returning it.
			return (XmlElement)CreateCommandLF(startFreq, stopFreq, frStepParams,
				transmitterParams, parametersData, ref recentCmdTransmitter, msmntID).WrappedElement;
		}

		/// <summary>
		/// Creates receiver command. (SingleFrequency).
		/// </summary>
		/// <param name="freq">Freq.</param>
		/// <param name="isStartFrequency">Determines whether the freq is a start -or- stop frequency.</param>
		/// <param name="receiverParams">Default parameters of the receiver.</param>
		/// <param name="parametersData">Parameters of the receiver.</param>
		/// <param name="recentCmdReceiver">Recent command sent.</param>
		/// <param name="msmntID">Measurement ID.</param>
		///  <returns>The xml element of parameters.</returns>
		public XmlElement CreateReceiverCommandSF(double freq,   bool isStartFrequency,  DeviceDescriptionWrapper receiverParams, 
			Params parametersData, ref DeviceDescriptionWrapper recentCmdReceiver, string msmntID)
		{
			DeviceDescriptionWrapper tmp = null;
			tmp = CreateCommandSF(freq, isStartFrequency, receiverParams, parametersData, ref recentCmdReceiver, msmntID);
			// Double.Equals treats NaN as equal to NaN, unlike ==, so this passes only when both
			// MeanValue and Deviation have been set away from their NaN defaults. Otherwise no
			// statistics parameters are added. Transmitter commands never carry them.
			if (!localMeanValue.Equals(Double.NaN) && !localDeviation.Equals(Double.NaN))
			{
				tmp.AddParameter("Deviation" , localDeviation.ToString(), typeof(Double));
				tmp.AddParameter("MeanValue", localMeanValue.ToString(), typeof(Double));
				tmp.AddParameter("RandomData", localRandomData.ToString(), typeof(bool));
			}
			return (XmlElement)tmp.WrappedElement;
		}
		/// <summary>
		/// Creates receiver command.
		/// </summary>
		/// <param name="startFreq">The start frequency.</param>
		/// <param name="stopFreq">The stop frequency.</param>
		/// <param name="frStepParams">Expected frequency step parameters.</param>
		/// <param name="receiverParams">Default parameters of the receiver.</param>
		/// <param name="parametersData">Parameters of the receiver.</param>
		/// <param name="recentCmdReceiver">Recent command sent.</param>
		/// <param name="msmntID">Measurement ID.</param>
		///  <returns>The xml element of parameters.</returns>
		public XmlElement CreateReceiverCommandLF(double startFreq, double stopFreq, 
			Params frStepParams, DeviceDescriptionWrapper receiverParams, Params parametersData, 
			ref DeviceDescriptionWrapper recentCmdReceiver, string msmntID)
		{
            DeviceDescriptionWrapper tmp = null;

            tmp = CreateCommandLF(startFreq, stopFreq, frStepParams, receiverParams, parametersData, ref recentCmdReceiver, msmntID);
			
			// Same rule as in CreateReceiverCommandSF: the statistics parameters are added only
			// when both MeanValue and Deviation are set.
			if(!localMeanValue.Equals(Double.NaN) && !localDeviation.Equals(Double.NaN))
			{
                tmp.AddParameter("Deviation" , localDeviation.ToString(), typeof(Double));
				tmp.AddParameter("MeanValue", localMeanValue.ToString(), typeof(Double));
				tmp.AddParameter("RandomData", localRandomData.ToString(), typeof(bool));
			}

            return (XmlElement)tmp.WrappedElement;
		}

		/// <summary>
		/// Creates command to set the start and stop frequencise in the SingleFrequency anechoic chamber system.
		/// </summary>
		/// <param name="freq">Frequency.</param>
		/// <param name="isStartFrequency">Determines whether the freq is a start -or- stop frequency.</param>
		/// <param name="deviceParams">Default parameters of the device.</param>
		/// <param name="parametersData">Parameters of the device.</param>
		/// <param name="recentCmd">Recent command sent.</param>
		/// <param name="msmntID">Measurement ID.</param>
		///  <returns>The description wrapper of the command.</returns>
		public DeviceDescriptionWrapper CreateCommandSF(double freq, bool isStartFrequency,
			DeviceDescriptionWrapper deviceParams, Params parametersData, ref DeviceDescriptionWrapper recentCmd, string msmntID)
		{
			DeviceDescriptionWrapper tmp;

			tmp = CreateFrequencyCommand(freq, isStartFrequency, deviceParams, parametersData);
			// Start is set to freq whether freq is a start or a stop frequency. isStartFrequency
			// only affects the lookup in CreateFrequencyCommand.
			tmp.AddParameter("Start", freq.ToString() , typeof(double), UnitConversion.FREQUENCY_UNIT);

			// recentCmd is the same object that is returned, so the parameters added after this
			// line also appear in it.
			recentCmd = tmp;

            tmp.AddParameter("MsmntID", msmntID);

			if (this.MeasurementSession != null)
			{
				tmp.AddParameter("MeasurementSession", this.MeasurementSession.SessionID);
			}

			tmp.AddParameter("Calibrated", Calibrated.ToString());

            // Added with no value and no type; its presence marks a single-frequency command.
            tmp.AddParameter("SingleFrequency", null, null);
			return tmp;
		}


		/// <summary>
		/// Creates command to set the list of frequencise from start to stop in the anechoic chamber system.
		/// </summary>
		/// <param name="startFreq">Start frequency.</param>
		/// <param name="stopFreq">Stop frequency.</param>
		/// <param name="frStepParams"> Parameters for expected frequency step.</param>
		/// <param name="deviceParams">Default parameters of the device.</param>
		/// <param name="parametersData">Parameters of the device.</param>
		/// <param name="recentCmd">Recent command sent.</param>
		/// <param name="msmntID">Measurement ID.</param>
		///  <returns>The description wrapper of the command.</returns>
		public DeviceDescriptionWrapper CreateCommandLF(double startFreq, double stopFreq, Params frStepParams,
			DeviceDescriptionWrapper deviceParams, Params parametersData, ref DeviceDescriptionWrapper recentCmd
			, string msmntID)
		{

			Params measurementParams;
			DeviceDescriptionWrapper tmp;
		
			Daltalix.Common.XDataTable paramData;		

			measurementParams = (Params)parametersData.Clone();
			// The filtering acts on the clone, not on parametersData.
			measurementParams.RemoveInvalidParametersForDevice(deviceParams);

			tmp = null;

			// The frequency-step parameters and the filtered measurement parameters are split at
			// each other's boundaries within startFreq to stopFreq.
			paramData = MergeParameterTables(startFreq, stopFreq, frStepParams, measurementParams);

			tmp = CreateParameterFileWrapper(paramData);

			AddDeviceParameters(deviceParams, tmp);

			// Added with no value and no type; its presence marks a list-frequency command.
			tmp.AddParameter("ListFrequency", null, null);

			// recentCmd is the same object as tmp, so DeviceInfo, MsmntID, MeasurementSession and
			// Calibrated, added afterwards, also appear in it.
			recentCmd = tmp;

			tmp.addParametersGroupIfNotExists(deviceParams.GetParameterGroup("DeviceInfo"));

			tmp.AddParameter("MsmntID", msmntID);

			if (this.MeasurementSession != null)
			{
				tmp.AddParameter("MeasurementSession", this.MeasurementSession.SessionID);
			}

			tmp.AddParameter("Calibrated", Calibrated.ToString());
			
			return tmp;
		}



		/// <summary>
		/// Creates a command switching the RF on or off.
		/// </summary>
		/// <param name="on">
		/// True to tell the system that it is measuring.
		/// False to tell the system that measurement has ended.
		/// </param>
		/// <param name="msmntID">The MsmntID.</param>
		///  <returns>The xml element of parameters.</returns>
		public XmlElement CreateRFCommand(bool on, string msmntID)
		{
			DeviceDescriptionWrapper tmp = new DeviceDescriptionWrapper();
			if(on)
			{
				tmp.AddParameter("RF", "ON");
			}
			else
			{
				tmp.AddParameter("RF", "OFF");
			}
			tmp.AddParameter("MsmntID", msmntID);
			// The session ID is added only when a session is set, and the RF command never carries
			// Calibrated.
			if(this.localMeasurementSession != null)
			{
				tmp.AddParameter("MeasurementSession", this.localMeasurementSession.SessionID);
			}
			return (XmlElement)tmp.WrappedElement;
		}

		/// <summary>
		/// Copies the device parameters and fills every parameter bound to the
		/// parameter file with its value for the given frequency.
		/// </summary>
		/// <param name="paramWrapper">
		/// The parameter wrapper.
		/// </param>
		/// <param name="measurementParams">
		/// The measurement parameters.
		/// </param>
		/// <returns>
		/// The device description wrapper.
		/// </returns>
		private DeviceDescriptionWrapper CreateFrequencyCommand(double freq, bool isStartFrequency, 
			DeviceDescriptionWrapper paramWrapper, Params measurementParams)
		{
			if(paramWrapper == null || measurementParams == null)
			{
				throw new ArgumentNullException("paramWrapper && parametersData");
			}
			DeviceDescriptionWrapper cmdWrapper = (DeviceDescriptionWrapper)paramWrapper.Clone();
			foreach(SettingsParameterWrapper parameter in cmdWrapper.EditableParameters)
			{
				// Only parameters whose current value is the "ParameterFile" marker get a value
				// for this frequency. All other parameters keep the value they have in
				// paramWrapper.
				if(!parameter.Value.Equals("ParameterFile"))
				{
					continue;
				}
				parameter.Value = measurementParams.GetValueForFrequency(freq, parameter.Name, true, !isStartFrequency);
			}
			return cmdWrapper;
		}

		private void AddDeviceParameters(DeviceDescriptionWrapper deviceParamWrapper, DeviceDescriptionWrapper toAddTo)
		{
			if(deviceParamWrapper == null || toAddTo == null)
			{
				throw new ArgumentNullException("deviceParamWrapper && toAddTo");
			}

			foreach(SettingsParameterWrapper parameter in deviceParamWrapper.EditableParameters)
			{
				// This is the complement of CreateFrequencyCommand: parameters bound to the
				// parameter file are skipped, and every other editable parameter is copied as it
				// stands.
				if(parameter.Value.Equals("ParameterFile"))
				{
					continue;
				}
				toAddTo.AddParameter(parameter.WrappedXmlElement);
			}
		}


		private static void AddFrequencyBoundaries(DataTable destination, DataTable source)
		{
			if (destination != null && source != null)
			{
				DataRow drNew = null;
				foreach (DataRow drOld in source.Rows)
				{
					drNew = destination.NewRow();
					// Every source row adds both its start and its stop frequency. A stop that
					// equals the next row's start is therefore added twice and filtered out later.
					drNew[PARAMETERSTABLE] = (double)drOld[Params.FREQSTART_COL];
					destination.Rows.Add(drNew);
					drNew = destination.NewRow();
					drNew[PARAMETERSTABLE] = (double)drOld[Params.FREQSTOP_COL];
					destination.Rows.Add(drNew);
				}
			}
		}
		/// <summary>
		/// Merges the data in the two parameter tables so that each frequency segment
		/// is covered by the new table. This is necessary to handle frequency ranges
		/// from the measurement session that begin and end in the middle of frequency
		/// segments. 
		/// </summary>
		/// <param name="params1">
		/// The params 1.
		/// </param>
		/// <param name="startFrequencyRange">
		/// The start Frequency Range.
		/// </param>
		/// <param name="stopFrequencyRange">
		/// The stop Frequency Range.
		/// </param>
		/// <param name="params2">
		/// The params 2.
		/// </param>
		/// <returns>
		/// Returns a table holding one row per frequency segment within the range,
		/// with the values of both parameter sets for that segment.
		/// </returns>
		public XDataTable MergeParameterTables(double startFrequencyRange, double stopFrequencyRange, 
			Params params1, Params params2)
		{
			DataTable unorderedList = null;
			DataColumn newColumn = null;
			List<double> contained = null;
			List<DataRow> rowsToRemove = null;
			DataRow rowToAdd = null;
			string sortExpression = null;
			DataRow[] sortedRows = null;
			XDataTable ret = null;
			DataColumn[] columns1; DataColumn[] columns2; double addVal;

			// Collect the segment boundaries of both parameter sets.
			unorderedList = new DataTable();
			newColumn = new DataColumn(PARAMETERSTABLE, typeof(Double));
			// Rows added without an explicit value hold 0.
			newColumn.DefaultValue = 0;
			unorderedList.Columns.Add(newColumn);

			if(params1 != null)
			{
				AddFrequencyBoundaries(unorderedList, params1.Data);
			}

			if (params2 != null)
			{
				AddFrequencyBoundaries(unorderedList, params2.Data);
			}

			// Drop duplicate frequencies and those outside of the range.
			contained = new List<double>();
			rowsToRemove = new List<DataRow>();
			foreach (DataRow row in unorderedList.Rows)
			{
				addVal = (double)row[PARAMETERSTABLE];
				// Drops a boundary that was already seen and any boundary at or outside the
				// requested range; the comparison is strict, so the range ends themselves are
				// dropped here and added back once below. For example, segments 0-100 and 100-200
				// in params1, 50-150 in params2 and a range of 20-180 give the boundaries 0, 100,
				// 100, 200, 50, 150. Removing 0, 200 and the second 100 leaves 100, 50 and 150.
				if (contained.Contains(addVal) || addVal <= startFrequencyRange || addVal >= stopFrequencyRange)
				{
					rowsToRemove.Add(row);
				}
				else
				{
					contained.Add(addVal);
				}
			}

			// Rows are removed in a second pass because removing from unorderedList.Rows while
			// enumerating it would throw InvalidOperationException.
			foreach (DataRow row in rowsToRemove)
			{
				unorderedList.Rows.Remove(row);
			}

			// The range ends are always added, even when nothing survived the filter, so the
			// sorted list holds at least two rows and the result at least one segment. Continuing
			// the example, the sorted list is 20, 50, 100, 150, 180, which gives four segments.
			rowToAdd = unorderedList.NewRow();
			rowToAdd[PARAMETERSTABLE] = startFrequencyRange;
			unorderedList.Rows.Add(rowToAdd);

			rowToAdd = unorderedList.NewRow();
			rowToAdd[PARAMETERSTABLE] = stopFrequencyRange;
			unorderedList.Rows.Add(rowToAdd);

			// Create a table of all of the frequencies within the ranges given.
            sortExpression = PARAMETERSTABLE + " ASC";

			// Sorting puts the boundaries in ascending order, so that neighbouring rows delimit
			// one segment.
			sortedRows = unorderedList.Select(null, sortExpression);

			ret = (XDataTable)SettingsFactory.getEmptyParametersTable(PARAMETERSTABLE);

			// params1 and params2 must not share a parameter column name. Adding a second column
			// with the same name to ret throws DuplicateNameException.
			columns1 = params1.GetParameterColumns();
			columns2 = params2.GetParameterColumns();
			ret.Columns.AddRange(columns1);
			ret.Columns.AddRange(columns2);

			if (sortedRows != null)
			{
				new SettingsValidator();

				// Copy the params to the table, one row per segment.
				for(int i = 1; i < sortedRows.Length; i++)
				{
					// Each pair of neighbouring sorted boundaries forms one segment, so no segment
					// of the result crosses a segment boundary of either parameter set.
					double lLim = (double)sortedRows[i-1][PARAMETERSTABLE];
					double uLim = (double)sortedRows[i][PARAMETERSTABLE];

					rowToAdd = ret.NewRow();
					// Segments are numbered from 1 in ascending frequency order.
					rowToAdd[Params.SEGMENT_COL] = i;
					rowToAdd[Params.FREQSTART_COL] = lLim;
					rowToAdd[Params.FREQSTOP_COL] = uLim;

					// Each parameter is looked up at the segment midpoint, which lies strictly
					// inside the segment whenever its ends differ. For 20-50 this is 35, and for
					// 150-180 it is 165.
					double aveFreq =  (lLim + uLim) / 2.0;

					foreach (DataColumn column in columns1)
					{
						rowToAdd[column.ColumnName] = (double)params1.GetValueForFrequency(aveFreq, column.ColumnName, false, true);
					}
					foreach (DataColumn column in columns2)
					{
						rowToAdd[column.ColumnName] = (double)params2.GetValueForFrequency(aveFreq, column.ColumnName, false, true);
					}
					ret.Rows.Add(rowToAdd);
				}
			}

			// returns the normalised paramter table.
			return ret;
		}

		/// <summary>
		/// Builds a description wrapper holding one list parameter per column of the table,
		/// each set to take its value from the parameter file.
		/// </summary>
		///<param name="toAppendTo">
		/// The parameter table.
		/// </param>
		///<returns>
		/// The device description wrapper.
		/// </returns>
		private DeviceDescriptionWrapper CreateParameterFileWrapper(XDataTable toAppendTo)
		{
			DeviceDescriptionWrapper tmp = new DeviceDescriptionWrapper();
			if(toAppendTo != null)
			{
				XmlDocument doc = new XmlDocument();
				foreach(DataColumn column in toAppendTo.Columns)
				{
					if(column.ColumnName != Params.SEGMENT_COL)
					{
						// The unit is looked up from the column caption, not from the column name.
						string unit = (string)Params.GetUnit(column.Caption);
						SettingsParameterWrapper newWrapper = new SettingsParameterWrapper(
							(string)column.ColumnName, 0f, typeof(double), doc, unit);

						foreach(DataRow row in toAppendTo.Rows)
						{
							newWrapper.AddValueToList(row[column.ColumnName]);
						}						

						// "ParameterFile" is appended after the per-segment values and also made
						// the current value. This marker is what CreateFrequencyCommand and
						// AddDeviceParameters test for.
						newWrapper.AddValueToList("ParameterFile");
						newWrapper.Value = "ParameterFile";
						tmp.AddParameter(newWrapper.WrappedXmlElement);
					}
				}
			}

			return tmp;
		}

		#endregion
		#region Temporary Stuff
		/// <summary>
		/// Retrieves or sets the standard deviation of the
		/// values generated in the vector.
		/// </summary>
		public double Deviation
		{
			set{localDeviation = value;}
			get{return localDeviation;}
		}

		/// <summary>
		/// Retrieves or sets the value to be used in the
		/// vector.
		/// </summary>
		public double MeanValue
		{
			set{localMeanValue = value;}
			get{return localMeanValue;}
		}

		/// <summary>
		/// Retrieves or sets a value determining whether the generated
		/// values should be randomised/
		/// </summary>
		public bool RandomData
		{
			set{localRandomData = value;}
			get{return localRandomData;}
		}

		/// <summary>
		/// Retrieves or sets a value determining whether the calibration attribute for all of the
		/// sensor generated commands should be true.
		/// </summary>
		public bool Calibrated
		{
			set{localCalibrated = value;}
			get{return localCalibrated;}
		}

		/// <summary>
		/// Retrieves or sets a value determining whether the mast has been initiated.
		/// </summary>
		public bool MastInitialized
		{
			set{localMastInitialized = value;}
			get{return localMastInitialized;}
		}


		#endregion
	}
}
