/*
 * Reads a receive-antenna settings group from XML into height limits in basic units. It keeps the
 * wrapped parameters so that property setters can write changes back into them. The constructor
 * picks one of two layouts by group name: a single Height parameter, or separate Start, Stop,
 * HeightScan and Movement parameters. Min and Max hold converted numbers, while MinString and
 * MaxString keep the raw text captured at construction. Range limits and the mast movement mode
 * pass straight through to the underlying parameters.
 */
using System;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    public class ReceiveAntennaWrapper
    {
        /// <summary>
        /// STEPS is an alias of DISCRETE with the same value 1, so the two compare equal; NA is the
        /// only mode that the MastMovementType setter does not write back to the Movement
        /// parameter.
        /// </summary>
        public enum MAST_MOVEMENT
        { 
            CONTINUOUS=0,
            DISCRETE = 1, STEPS = DISCRETE,
            NA=2
        }

        private readonly SettingsParameterWrapper heightScan;
        private readonly SettingsParameterWrapper start;
        private readonly SettingsParameterWrapper stop;
        private readonly string start_string;
        private readonly string stop_string;
        private readonly UnitConversion unitConversion;
        private double max;
        private double min;
        /// <summary>
        /// Stays DISCRETE unless a Movement parameter holds exactly "Continuous"; any other text,
        /// or no Movement parameter at all, keeps this default.
        /// </summary>
        private MAST_MOVEMENT mastMovementType = MAST_MOVEMENT.DISCRETE;        
        protected SettingsGroupWrapper wrapper;
        private readonly SettingsParameterWrapper mastMovement;

        public ReceiveAntennaWrapper(System.Xml.XmlElement receiveAntenna)
        {
            unitConversion = new UnitConversion();
            if (receiveAntenna == null)
            {
                string errMsg = "Receive Antenna data are not set in the constructor";
                Exception exc = new Exception(errMsg);                
                Log.Error(errMsg, exc);
                throw exc;
            }
            wrapper = new SettingsGroupWrapper(receiveAntenna);
            try
            {
                // In the height layout the Height parameter supplies both ends: its lower bound
                // becomes min and its current value becomes max. Here start, heightScan and
                // mastMovement stay null, which is why the setters below check start for null.
                if (wrapper.Name == "ReceiveAntennaHeight")
                {
                    start = null;
                    stop = (SettingsParameterWrapper) wrapper.GetParameter("Height");
                    min = unitConversion.ConvertToBasicUnit(stop.Min, stop.Unit);
                    start_string = stop.Min.ToString();
                    max = unitConversion.ConvertToBasicUnit(stop.Value, stop.Unit);
                    stop_string = stop.Value.ToString();
                    heightScan = null;
                    mastMovementType = MAST_MOVEMENT.DISCRETE;
                }
                else
                {
                    start = (SettingsParameterWrapper) wrapper.GetParameter("Start");
                    min = unitConversion.ConvertToBasicUnit(start.Value, start.Unit);
                    start_string = start.Value.ToString();
                    stop = (SettingsParameterWrapper) wrapper.GetParameter("Stop");
                    max = unitConversion.ConvertToBasicUnit(stop.Value, stop.Unit);
                    stop_string = stop.Value.ToString();
                    heightScan = (SettingsParameterWrapper) wrapper.GetParameter("HeightScan");
                    mastMovement = (SettingsParameterWrapper) wrapper.GetParameter("Movement");
                    // The text comparison is case-sensitive, so only "Continuous" and "Discrete"
                    // select a mode.
                    if (MastMovementElement != null)
                    {
                        if ("Continuous".Equals(MastMovementElement.Value))
                        {
                            mastMovementType = MAST_MOVEMENT.CONTINUOUS;
                        }
                        else if ("Discrete".Equals(MastMovementElement.Value))
                        {
                            mastMovementType = MAST_MOVEMENT.DISCRETE;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors while reading parameters are logged and not rethrown, so the object can
                // exist with the fields after the failing step left at zero or null.
                Log.Error("Error", exc);
            }
        }

        /// <summary>
        /// Setting Min stores the number as given and, only when a Start parameter exists, writes
        /// its text as the converted number, a space and the unit. For example, unit "cm" yields
        /// the converted number followed by " cm". MinString is not updated.
        /// </summary>
        public double Min {
            get { return min; }
            set
            {
                min = value;
                if (start != null)
                {
                    start.Value = unitConversion.ConvertMetric(value.ToString(), start.Unit) + " " + start.Unit;
                }
            }
        }

        public string MinString {
            get { return start_string; }
        }

        public double Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
                // Unlike Min, this writes back without a null check, because both layouts assign
                // stop.
                stop.Value = unitConversion.ConvertMetric(value.ToString(), stop.Unit) + " " + stop.Unit;
            }
        }

        /// <summary>
        /// Range bounds are read from stop alone, but setting them also updates start when present,
        /// so both parameters share the same allowed range.
        /// </summary>
        public double RangeMax
        {
            get { return (double)this.stop.Max; }
            set
            {
                if (start != null)
                {
                    start.Max = value;
                }
                this.stop.Max = value;
            }
        }

        public double RangeMin
        {
            get { return (double)this.stop.Min; }
            set
            {
                if (start != null)
                {
                    start.Min = value;
                }                   
                this.stop.Min = value;
            }
        }
        public string MaxString
        {
            get { return stop_string; }
        }

        public bool Heightscan
        {
            set
            {
                if(heightScan != null) heightScan.Value = value;
            }
            // Reports false when no HeightScan parameter was read, and a set is then ignored.
            get { return heightScan != null && (bool)heightScan.Value; }
        }

        //Mast Movement Continuous/Discrete
        public MAST_MOVEMENT MastMovementType { get { return mastMovementType; } 
            // Choosing NA changes only the field; the Movement parameter keeps its previous text.
            set { 
                    mastMovementType = value;
                    if(mastMovementType == MAST_MOVEMENT.CONTINUOUS)
                    {
                        this.MastMovementElement.Value = "Continuous";
                    }
                    else if(mastMovementType == MAST_MOVEMENT.DISCRETE)
                    {
                        this.MastMovementElement.Value = "Discrete";
                    }
                }
        }
        
        /// <summary>
        /// Receive antemma Mast movement Element  
        /// Possible values:
        /// Continuous
        /// Discrete
        /// </summary>
        public SettingsParameterWrapper MastMovementElement
        {
            get
            {
                return mastMovement;
            }
        }
    }
}
