/*
 * Static helpers that read and edit parameters in XML device descriptions through
 * DeviceDescriptionWrapper, convert values between units and format them as strings for device
 * communication. Most methods look a parameter up by name, cast it to SettingsParameterWrapper and
 * quietly do nothing, or return null or the PARAM_NA marker, when it is absent. Range setters also
 * clamp the current value into the new bounds.
 */
using System;
using System.Collections.Generic;
using Daltalix.Measurement.Settings;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Hardware.Common
{
    public class Utils
    {
        /// <summary>
        /// Marker string ReadParameterValue returns when the named parameter does not exist.
        /// </summary>
        public const string PARAM_NA = "!N/A!";

        public static string setParameterValue(string deviceDescription, string parameterName, string parameterValue)
        {
            // The string is parsed and its first child is wrapped as the device element, so that
            // child must be an element: a leading XML declaration or comment makes the cast throw.
            // The parameter must exist, or setting Value fails.
            XmlDocument devDoc = new XmlDocument();
            devDoc.LoadXml(deviceDescription);
            DeviceDescriptionWrapper device = new DeviceDescriptionWrapper((XmlElement)devDoc.FirstChild);
            ((SettingsParameterWrapper)device.GetParameter(parameterName)).Value = parameterValue;
            // Returns the re-serialised wrapped element, so a caller gets back edited XML rather
            // than a modified object.
            return device.WrappedElement.OuterXml;
        }

        public static void SetFrequencyRange(DeviceDescriptionWrapper descWrapper, string min, string max)
        {
            SettingsParameterWrapper parameter = (SettingsParameterWrapper)descWrapper.GetParameter("FrequencyRange");
            Daltalix.Common.UnitConversion convert = new Daltalix.Common.UnitConversion();
            double maxInGHz;
            if (parameter != null)
            {
                if (max != null)
                {
                    max = Daltalix.Common.Utility.RemoveWhiteSpaces(max);
                    // Max is normalised to GHz and min to MHz, each with its unit appended, before
                    // being stored.
                    maxInGHz = convert.ConvertFrequency(max, "GHz");
                    max = maxInGHz.ToString() + "GHz";
                    parameter.Max = max;
                }
                if (min != null)
                {
                    min = Daltalix.Common.Utility.RemoveWhiteSpaces(min);
                    min = convert.ConvertFrequency(min.Trim(), "MHz").ToString() + "MHz";
                    parameter.Min = min;
                }
                // The display value is "min - max"; if min is null it begins with " - ", and with
                // a null max it ends with "- ".
                parameter.Value = min + " - " + max;
            }
        }
        
        public static void SetParameterRange(DeviceDescriptionWrapper descWrapper, string min, string max, string parameterName)
        {
            SettingsParameterWrapper parameter = (SettingsParameterWrapper)descWrapper.GetParameter(parameterName);
            Daltalix.Common.UnitConversion convert = new Daltalix.Common.UnitConversion();
            Daltalix.Common.UnitConversion convertTemp = new Daltalix.Common.UnitConversion();
            double maxInHz;
            double minInHz;
            if (parameter != null)
            {
                if (max != null)
                {
                    parameter.Max = Daltalix.Common.Utility.RemoveWhiteSpaces(max);
                    // Bounds are compared in basic units so that limits and values written with
                    // different prefixes are comparable.
                    maxInHz = convert.ConvertToBasicUnit(parameter.Max);
                    // If the current value cannot be converted, the exception is swallowed and the
                    // value is left unclamped.
                    try
                    {
                        if (convert.ConvertToBasicUnit(parameter.Value) > maxInHz)
                        {
                            // The clamped value is the max as passed in, not the
                            // whitespace-stripped copy stored in Max.
                            parameter.Value = max;
                        }
                    }
                    catch (Exception ex)
                    {
                        // ignore value
                    } 
                }
                else
                {
                    // A null max removes the parameter from the description; the min block below
                    // still runs on the same wrapper.
                    parameter.RemoveFromParent();
                }
                if (min != null)
                {
                    parameter.Min = Daltalix.Common.Utility.RemoveWhiteSpaces(min);
                    minInHz = convertTemp.ConvertToBasicUnit(parameter.Min);
                    try
                    {
                        if (convertTemp.ConvertToBasicUnit(parameter.Value) < minInHz)
                        {
                            parameter.Value = min;
                        }
                    }
                    catch (Exception ex)
                    {
                        // ignore value
                    }
                }
            }
        }

        public static bool IsOptionPressent(string optionName, List<string> options)
        {
            foreach (string s in options)
            {
                // Substring match, so "B1" also matches an option named "B10"; an empty list gives
                // false.
                if (s.Contains(optionName))
                {
                    return true;
                }
            }
            return false;
        }

        public static ValuesPair GetParameterRange(DeviceDescriptionWrapper descWrapper, string parameterName)
        {
            SettingsParameterWrapper parameter;
            parameter = (SettingsParameterWrapper)(descWrapper.GetParameter(parameterName));
            if (parameter != null)
            {
                Daltalix.Common.UnitConversion convert = new Daltalix.Common.UnitConversion();
                string minString = Daltalix.Common.UnitConversion.GetUnit(parameter.Min.ToString());
                string maxString = Daltalix.Common.UnitConversion.GetUnit(parameter.Max.ToString());
                // The unit comes from Min only and is used for both sides of the returned pair.
                string unit = Daltalix.Common.UnitConversion.GetBasicUnit(minString);

                // Both bounds are returned in basic units; a missing parameter yields null
                // instead.
                double minimum = convert.ConvertToBasicUnit(parameter.Min, minString);
                double maximum = convert.ConvertToBasicUnit(parameter.Max, maxString);

                return new ValuesPair(minimum, maximum, unit, unit);
            }
            return null;
        }

        /// <summary>
        /// converts value to string value using parameter unit
        /// </summary>
        public static string ReadParameterValue(DeviceDescriptionWrapper commands, string parameterName)
        {
            // Shorthand for index 0 without a unit.
            return ReadParameterValue(commands, parameterName, 0, false);
        }

        public static string ReadParameterValue(DeviceDescriptionWrapper commands, string parameterName, int index)
        {
            return ReadParameterValue(commands, parameterName, index, false, 1);
        }

        public static string ReadParameterValue(DeviceDescriptionWrapper commands, string parameterName, int index, bool addunit, double multiplyFactor = 1)
        {
            string valueString;
            SettingsParameterWrapper parameter;
            parameter = (SettingsParameterWrapper)commands.GetParameter(parameterName);
            if (parameter != null)
            {
                // "ParameterFile" means the value comes from a list, so index selects an entry
                // from ValuesInBasicUnit; index has no other use.
                if (parameter.Value.Equals("ParameterFile"))
                {
                    valueString = ((double)parameter.ValuesInBasicUnit[index]).ToString();

                    if (addunit)
                    {
                        valueString += Daltalix.Common.UnitConversion.GetBasicUnit(parameter.Unit);
                    }
                }
                else if (parameter.Value.Equals("Auto"))
                {
                    valueString = "Auto";
                }
                else
                {
                    try
                    {
                        // Example: ConvertedValue 2.5 with multiplyFactor 1000 gives "2500",
                        // formatted with invariant culture so the separator does not depend on the
                        // machine's locale.
                        double value = parameter.ConvertedValue * multiplyFactor;
                        valueString = value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                        if (addunit)
                        {
                            valueString += Daltalix.Common.UnitConversion.GetBasicUnit(parameter.Unit);
                        }
                    }
                    catch
                    {
                        // Any conversion failure falls back to the raw Value text unchanged.
                        valueString = parameter.Value.ToString();
                    }
                    
                }
            }
            else
            {
                valueString = PARAM_NA;
            }
            // Every result, including "Auto" and PARAM_NA, passes through the decimal-separator
            // fix before being returned.
            return Daltalix.Common.Utility.FixDecimalSeparatorInTheString(valueString);
        }
        /// <summary>
        /// only Value with no units
        /// </summary>
        public static string GetValueOnly(string valueandunit)
        {
            string value;
            if (valueandunit != null)
            {
                // The input is trimmed before the unit is stripped; null input yields an empty
                // string.
                value = Daltalix.Common.UnitConversion.GetValueOnly(valueandunit.Trim());
            }
            else
            {
                value = "";
            }
            return value;
        }

        public static void PrintArray(Byte[] bytes)
        {
            Byte[] b = bytes;
            // Each byte is written as a decimal number followed by a space, so {1, 255} prints "1
            // 255 " and then a newline; an empty array prints only the newline.
            for (int i = 0; i < b.Length; i++)
            {
                Console.Write(b[i]);
                Console.Write(" ");
            }
            Console.WriteLine();
        }
    }
}
