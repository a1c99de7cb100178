using System;
using System.Collections.Generic;
using System.Linq;
using Daltalix.Hardware.Common;
using System.Xml;
using Daltalix.Common;
using log4net;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using Daltalix.Measurement.Common;


namespace Daltalix.Measurement.Settings
{
	/// <summary>
	/// Contains various utility functions
	/// </summary>
	public class Utils
	{
		#region Functions

		/// <summary>
		/// Returns the device type parameter value. 
		/// </summary>
		/// <param name="driver">The device driver</param>
		/// <returns>The device type string</returns>
		public static string GetDeviceType(IDevice driver)
		{
			// Stays null when there is no driver or the description has no Type parameter.
			string deviceType = null;
			if (driver != null)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(driver.GetDescription());
				// The document's first child is taken as the description root.
				SettingsParameterWrapper deviceTypeParameter = new DeviceDescriptionWrapper((XmlElement)doc.FirstChild).GetParameter("Type");
				if (deviceTypeParameter != null)
				{
					deviceType = (string)deviceTypeParameter.Value;
				}
			}

			return deviceType;
		}

		/// <summary>
		/// Shifts the values from source device description wrapper to the target.
		/// </summary>
		/// <param name="targetDesc">The target descripttion</param>
		/// <param name="sourceDesc">The source descripttion</param>
		public static void SynchronizeDevDescParameters(XmlElement targetDesc, XmlElement sourceDesc)
		{
			SynchronizeDevDescParameters(targetDesc, sourceDesc, null);
		}
		
		/// <summary>
		/// Shifts the values from source device description wrapper to the target.
		/// </summary>
		/// <param name="targetDesc">The target descripttion</param>
		/// <param name="sourceDesc">The source descripttion</param>
		public static void SynchronizeDevDescParameters(XmlElement targetDesc, XmlElement sourceDesc,List<string> preserve)
		{
			// Missing descriptions are ignored and the target is left untouched.
			if (targetDesc == null || sourceDesc == null)
				return;

			try
			{
				DeviceDescriptionWrapper targetDev = new DeviceDescriptionWrapper(targetDesc);
				DeviceDescriptionWrapper sourceDev = new DeviceDescriptionWrapper(sourceDesc);
				// Only the target's editable parameters are written; the source is only read.
				foreach (SettingsParameterWrapper param in targetDev.EditableParameters)
				{
					//if it's not marked to be preserved
					if (preserve == null || !preserve.Contains(param.Name))
					{
						try
						{
							SettingsParameterWrapper sourceParam = sourceDev.GetParameter(param.Name);
							if (sourceParam != null)
							{
								// When the target has a value list, the source value is copied
								// only if its string form is in that list or the target allows
								// custom values. For example, with the list "1","2" a source value
								// of 3 is dropped unless CustomValues is set.
								if (param.Values != null && param.Values.Count > 0)
								{
									if (param.Values.Contains(string.Format(CultureInfo.InvariantCulture.NumberFormat, sourceParam.Value.ToString())))
									{
										param.Value = sourceParam.Value;
									}
									else if (param.CustomValues)
									{
										param.Value = sourceParam.Value;
									}
								}
								else
								{
									param.Value = sourceParam.Value;
								}
							}
						}
						catch { }
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error synchronizing the device description parameters", ex);
				Messages.Error("Error synchronizing the device description parameters");
			}
			
		}

        /// <summary>
		/// Saves the device settings to the session directory
		/// </summary>
        /// <param name="deviceSettings">The device settings to save</param>
		public static void SaveDeviceSettings(DeviceSettings deviceSettings)
		{
			if (deviceSettings != null)
			{
				//Save the settings
				bool isLocked = deviceSettings.Locked;
                if (isLocked)
                    deviceSettings.Locked = false;

				string dirPath = Path.Combine(Paths.DEVICESETTINGS_SESSION_DIR, deviceSettings.Type);
                FileOperations.CreateDirectory(dirPath);

                // The path is session dir, Type, then the sanitized Name with ".des". An existing
                // file with that name is overwritten.
                string fileperth = Path.Combine(dirPath, FileOperations.SanitizeFileName(deviceSettings.Name) + ".des");
				XmlSerializer serializer = new XmlSerializer(deviceSettings.GetType());
				StreamWriter writer = new StreamWriter(fileperth);
				serializer.Serialize(writer, deviceSettings);
				writer.Close();
				writer = null;
				//Restore the lock
				if (isLocked)
                {
                    deviceSettings.Locked = true;
                }
			}
		}

		/// <summary>
		/// Puts the standard unit to the value that lacks it
		/// Trims the strings
		/// Replaces the 'hz' with 'GHz' and 'kHz'
		/// </summary>
		/// <param name="valueObject"></param>
		/// <returns>string</returns>
		public static object ConveniencyFormatingHandler(object valueObject, SettingsParameterWrapper xmlParameter)
		{
			// Null and non-numeric input come back as the original object, untrimmed. Only numeric
			// input is trimmed and returned as a string.
			string s = string.Empty;
			if (valueObject != null)
			{
				s = valueObject.ToString().Trim();
				double value;
				if (!double.TryParse(Daltalix.Common.Utility.FixDecimalSeparatorInTheString(UnitConversion.GetValueOnly(s)), NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out value))
				{
					return valueObject;
				}

				// A frequency with no unit gets the default frequency unit. A unit of just "k" or
				// "g", in either case, becomes "kHz" or "GHz", so "5k" gives "5kHz". Any other
				// unit is left as typed.
				if (UnitConversion.IsHzUnit(xmlParameter.Unit))
				{
					string unit = UnitConversion.GetUnit(s);
					if (unit == null)
					{
						s += UnitConversion.FREQUENCY_UNIT;
					}
					else
					{
						// The unit is taken as a trailing suffix, so cutting its length off the
						// end leaves the number.
						string valuePart = s.Remove(s.Length - unit.Length);
						string g = unit.ToUpper();
						if (g == "K")
						{
							s = valuePart + "kHz";
						}
						else if (g == "G")
						{
							s = valuePart + "GHz";
						}
					}
				}
				else if (UnitConversion.IsMetricUnit(xmlParameter.Unit))
				{
					if (UnitConversion.GetUnit(s) == null)
					{
						s += UnitConversion.METRIC_UNIT;
					}
				}
				else if (UnitConversion.IsTimeUnit(xmlParameter.Unit))
				{
					if (UnitConversion.GetUnit(s) == null)
					{
						s += UnitConversion.TIME_UNIT;
					}
				}
				else if (UnitConversion.IsdBmUnit(xmlParameter.Unit))
				{
					if (UnitConversion.GetUnit(s) == null)
					{
						s += UnitConversion.DBM_UNIT;
					}
				}
				else if (UnitConversion.IsdBUnit(xmlParameter.Unit))
				{
					if (UnitConversion.GetUnit(s) == null)
					{
						s += UnitConversion.DB_UNIT;
					}
				}
			}
			else
			{
				return valueObject;
			}

			return s;
		}

		#endregion
	}
}
