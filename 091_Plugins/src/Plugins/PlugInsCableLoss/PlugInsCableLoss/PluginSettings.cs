/*
 * Holds the cable-loss plugin's settings on top of GenericSettings: a plugin version, a data set
 * whose Positions table gets one row per measurement position, a measurement settings object and a
 * grid status. The constructor builds the default data set by pairing position IDs from Constants
 * with localized position names. Most accessors create their object on first read when it is null.
 * CreateDefaultMsmntDescription supplies the XML description template stamped with module name,
 * version and today's date.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Xml;
using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;



namespace Daltalix.Measurement.Plugins.CableLoss
{
    public class PluginSettings : GenericSettings
    {
        #region Fields...
        /// <summary>
        /// Created lazily by MeasurementGridStatus; the constructor leaves it null.
        /// </summary>
        private StandardMeasurementGridStatus measurementGridStatus;
        /// <summary>
        /// Field initializers run before the base constructor, so rm is already set when the
        /// constructor reaches getPositionNames through CreateDefaultDataSet.
        /// </summary>
        private readonly System.Resources.ResourceManager rm = Loader.getLanguageResource();

        public MeasurementSettings MeasurementSettings
        { 
            get 
            {
                // Never returns null: a null assigned through the setter is replaced by fresh
                // default settings on the next read.
                if (measurementSettings == null)
                {
                    measurementSettings = new MeasurementSettings();
                }
                return measurementSettings;
            } 
            set { measurementSettings = value; } 
        }
        private MeasurementSettings measurementSettings;

        #endregion Fields...


        #region Constructor...

        public PluginSettings() : base()
        {
            pluginVersion = "1.1";

            // Calls the virtual getPositionNames, so an override runs before any derived
            // constructor body has set its own fields.
            this.data = CreateDefaultDataSet();
            this.measurementSettings = new MeasurementSettings();
        }

        #endregion Constructor...


        #region GenericSettings Members...

        public override void SetSettingsLock(bool locked)
        {
            // Goes through the property so a null measurementSettings is recreated before its
            // fields are locked or unlocked.
            this.MeasurementSettings.LockFields(locked);
        }

        #endregion GenericSettings Members...

        #region Custom Properties...
        /// <summary>
        /// Same lazy creation as GetData: a null data set is rebuilt with every position
        /// unfinished.
        /// </summary>
        public XDataSet Data
        {
            get
            {
                if (data == null)
                {
                    data = CreateDefaultDataSet();
                }
                return data;
            }
            set
            {
                data = value;
            }
        }

        public StandardMeasurementGridStatus MeasurementGridStatus
        {
            get
            {
                if (measurementGridStatus == null)
                {
                    measurementGridStatus = new StandardMeasurementGridStatus();
                }
                return measurementGridStatus;
            }
            set
            {
                measurementGridStatus = value;
            }
        }

        public XDataSet CreateDefaultDataSet()
        {
            // Assumes the shared data set factory provides a Positions table with id, position and
            // finished columns; each default row starts with finished set to false.
            XDataSet ds = Settings.Data.CreateDataSet();
            DataRow row;
            DataTable table = ds.Tables["Positions"];

            foreach (KeyValuePair<string, string> pair in GetPositionsDictionary())
            {
                row = table.NewRow();
                row["id"] = pair.Key;
                row["position"] = pair.Value;
                row["finished"] = false;
                table.Rows.Add(row);
            }
            return ds;
        }

        public Dictionary<string, string> GetPositionsDictionary()
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();
            List<string> positionIDs = Constants.getPositionIDs();
            List<string> positionNames = this.getPositionNames();

            IEnumerator<string> id_enum = (IEnumerator<string>)positionIDs.GetEnumerator();
            IEnumerator<string> pos_enum = (IEnumerator<string>)positionNames.GetEnumerator();
            // Pairs IDs and names by index and stops at the shorter list, so three IDs with the
            // two default names give only two entries; a repeated ID makes Dictionary.Add throw.
            while (id_enum.MoveNext() && pos_enum.MoveNext())
            {
                retVal.Add(id_enum.Current, pos_enum.Current);
            }

            return retVal;
        }

        #endregion Custom Properties...


        #region Inherited Members...

        public override XmlElement CreateDefaultMsmntDescription()
        {
            // pluginVersion and the Daltalix build string are concatenated into the markup as is,
            // and the date uses the current culture's short date format, so the stored Date text
            // differs between locales.
            string init = "<MeasurementDescription>\r\n" +
                        "                        <Module critical='true' locked='true'><Value>CableLoss</Value></Module>\r\n" +
                        "                        <Version critical='true' locked='true'><Value>" + pluginVersion +
                        String.Format(" [Daltalix {0}]", Daltalix.Common.AppConstants.VERSION_AND_BUILD) + "</Value></Version>\r\n" +
                        "                        <Title><Value></Value></Title>                                \r\n" +
                        "                        <Cable><Value></Value></Cable>                \r\n" +
                        "                        <ReferenceNo><Value></Value></ReferenceNo>  \r\n" +
                        "                        <ReportNo><Value></Value></ReportNo>\r\n" +
                        "                        <Institute><Value></Value></Institute>\r\n" +
                        "                        <Engineer><Value></Value></Engineer>\r\n" +
                        "                        <Date><Value>" + DateTime.Today.ToShortDateString() + "</Value></Date>\r\n" +
                        "                        <Remark1><Value></Value></Remark1>                \r\n" +
                        "                        <Remark2><Value></Value></Remark2>                \r\n" +
                        "                        <Remark3><Value></Value></Remark3>\r\n" +
                        "                    </MeasurementDescription>";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(init);
            // FirstChild is the root element because the string has no XML declaration or other
            // leading node.
            return (XmlElement)doc.FirstChild;
        }
        #endregion Inherited Members...


        #region Internal Methods...

        protected virtual List<string> getPositionNames()
        {
            // Two names: the localized Direct entry, then the localized Measurement entry with "
            // 1" appended; an override may return more, but only as many as there are position IDs
            // get used.
            return new List<String> { rm.GetString("Direct"), rm.GetString("Measurement") + " 1"};
        }

        public XDataSet GetData()
        {
            if (data == null)
            {
                data = CreateDefaultDataSet();
            }
            return data;
        }
        
        #endregion Internal Methods...
    }
}
