/*
 * Holds the settings of the ExperimentalMeasurement plugin: a localized resource manager,
 * measurement settings, a grid status and an XDataSet with a field strength table and one
 * Positions row per position. The constructor loads the resources first and then builds the
 * default data set, because the position names come from those resources. The Data property and
 * GetData both rebuild the default set when data is null. The other properties likewise recreate
 * their objects on demand, so reads through them never return null. CreateDefaultMsmntDescription
 * produces the XML header that describes a measurement, stamped with the plugin and application
 * versions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Xml;
using Daltalix.Plugins;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.MsmntLogic;
using System.Resources;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public class PluginSettings : GenericSettings
    {
        #region private fields


        /// <summary>
        /// Supplies the localized position names; it must be set before any call to
        /// CreateDefaultDataSet, since getPositionNames reads it.
        /// </summary>
        private ResourceManager resman;

        /// <summary>
        /// Created on first read by the MeasurementGridStatus getter.
        /// </summary>
        private StandardMeasurementGridStatus _measurementGridStatus;

        /// <summary>
        /// Recreated by its property on the next read after being set to null.
        /// </summary>
        private MeasurementSettings _measurementSettings;

        #endregion

        #region constructor + public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginSettings"/> class.
        /// </summary>
        public PluginSettings()
        {
            // Must run before CreateDefaultDataSet on the next lines: building the Positions rows
            // calls getPositionNames, which would throw a NullReferenceException if resman were
            // still null.
            this.resman = (ResourceManager)Daltalix.Common.Loader.getLanguageResource();
            // Goes into the Version element of the measurement description, so this value appears
            // in every default header.
            this.pluginVersion = "1.1";
            this.data = CreateDefaultDataSet();
            this._measurementSettings = new MeasurementSettings();
        }

        /// <summary>
        /// Gets the measurement settings.
        /// </summary>
        /// <value>The measurement settings.</value>
        public MeasurementSettings MeasurementSettings
        {
            get
            {
                // Because reads go through this getter, SetSettingsLock and other callers still
                // work after the setter was given null.
                if (this._measurementSettings == null) { this._measurementSettings = new MeasurementSettings(); }
                return this._measurementSettings;
            }
            set { this._measurementSettings = value; }
        }

        /// <summary>
        /// Sets the settings lock.
        /// </summary>
        /// <param name="locked">if set to <c>true</c> [locked].</param>
        public override void SetSettingsLock(bool locked)
        {
            // Uses the property rather than the field, so a null field is replaced by fresh
            // settings before they are locked or unlocked.
            this.MeasurementSettings.LockFields(locked);
        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public Daltalix.Common.XDataSet Data
        {
            get
            {
                // Same rebuild as GetData: after Data is set to null, the next read returns a
                // fresh default set and any earlier rows are gone.
                if (this.data == null)
                {
                    this.data = this.CreateDefaultDataSet();
                }
                return this.data;
            }
            set { this.data = value; }
        }

        /// <summary>
        /// Gets or sets the measurement grid status.
        /// </summary>
        /// <value>The measurement grid status.</value>
        public StandardMeasurementGridStatus MeasurementGridStatus
        {
            get
            {
                if (this._measurementGridStatus == null)
                {
                    // Both constructor arguments are "Reference", the same resource key used for
                    // the first position name.
                    this._measurementGridStatus = new StandardMeasurementGridStatus("Reference", "Reference");
                }
                return _measurementGridStatus;
            }
            set { this._measurementGridStatus = value; }
        }

        /// <summary>
        /// Creates the default data set.
        /// </summary>
        /// <returns>Daltalix.Common.XDataSet.</returns>
        public Daltalix.Common.XDataSet CreateDefaultDataSet()
        {
            // The base data set must already contain a "Positions" table with id, position and
            // finished columns, since the loop below fills it; otherwise positionTable is null and
            // NewRow throws.
            XDataSet ds = Daltalix.Measurement.Settings.Data.CreateDataSet();
            Color defaultColor = Color.Violet;

            // Columns without a DefaultValue (id and comment) start as DBNull in new rows.
            DataTable table = new DataTable("_fieldstrength");
            DataColumn idColumn = new DataColumn("id");
            DataColumn noColumn = new DataColumn("no", typeof(int));
            noColumn.DefaultValue = 0;
            DataColumn selectedColumn = new DataColumn("selected", typeof(bool));
            selectedColumn.DefaultValue = false;
            DataColumn patternColumn = new DataColumn("pattern", typeof(int));
            patternColumn.DefaultValue = 0;
            DataColumn strokeColumn = new DataColumn("stroke", typeof(int));
            strokeColumn.DefaultValue = 0;
            DataColumn xUnitColumn = new DataColumn("xunit", typeof(string));
            xUnitColumn.DefaultValue = "MHz";
            DataColumn yUnitColumn = new DataColumn("yunit", typeof(string));
            yUnitColumn.DefaultValue = "dBμV/m";
            //Color 
            DataColumn colorColumn = new DataColumn("color", typeof(int));
            // Stored as an ARGB integer rather than a Color; Color.FromArgb turns it back into a
            // color.
            colorColumn.DefaultValue = defaultColor.ToArgb();
            // Comment Column
            DataColumn commentColumn = new DataColumn("comment");
            DataColumn defaultColumn = new DataColumn("default", typeof(bool));
            defaultColumn.DefaultValue = true;

            // The order of these Add calls sets the column ordinals: id is 0, no 1, comment 2,
            // default 3, and so on up to yunit at 9.
            table.Columns.Add(idColumn);
            table.Columns.Add(noColumn);
            table.Columns.Add(commentColumn);
            table.Columns.Add(defaultColumn);
            table.Columns.Add(selectedColumn);
            table.Columns.Add(colorColumn);
            table.Columns.Add(strokeColumn);
            table.Columns.Add(patternColumn);
            table.Columns.Add(xUnitColumn);
            table.Columns.Add(yUnitColumn);

            ds.Tables.Add(table);

            DataTable positionTable = (DataTable)ds.Tables["Positions"];
            // Each position becomes a row with finished set to false; because getPositionNames
            // returns two names, at most two rows are added.
            foreach (var mapping in this.GetPositionsMap())
            {
                DataRow row = positionTable.NewRow();
                row["id"] = mapping.Key;
                row["position"] = mapping.Value;
                row["finished"] = false;
                positionTable.Rows.Add(row);
            }

            return ds;
        }

        private Dictionary<string, string> GetPositionsMap()
        {
            // Ids and names are paired by their order in each sequence, and the loop stops at the
            // shorter one; with three ids and two names, the third id is dropped.
            var ids = Constants.getPositionIDs();
            var names = this.getPositionNames();

            var dict = new Dictionary<string, string>();

            var idEnumerator = ids.GetEnumerator();
            var nameEnumerator = names.GetEnumerator();

            // MoveNext on ids runs first, so when the names run out one extra id has been read but
            // is never used.
            while (idEnumerator.MoveNext() && nameEnumerator.MoveNext())
            {
                // Dictionary.Add throws ArgumentException if the same id appears twice.
                dict.Add(idEnumerator.Current, nameEnumerator.Current);
            }

            return dict;
        }

        /// <summary>
        /// Creates the default ms description.
        /// </summary>
        /// <returns>System.Xml.XmlElement.</returns>
        public override System.Xml.XmlElement CreateDefaultMsmntDescription()
        {
            string xml;
            // Module and Version are marked critical and locked. Site and Date start filled in,
            // with Date holding today's short date in the current culture. Every other element
            // starts with an empty value.
            xml = "<MeasurementDescription>\r\n" +
                "                <Module critical='true' locked='true'><Value>ExperimentalMeasurement</Value></Module>\r\n" +
                "                <Version critical='true' locked='true'><Value>" + this.pluginVersion +
                string.Format(" [Daltalix {0}]", Daltalix.Common.AppConstants.VERSION_AND_BUILD) +
                "</Value></Version>\r\n" +
                "                <Title><Value></Value></Title>\r\n" +
                "                <Site><Value>OATS</Value></Site>\r\n" +
                "                <ReferenceNo><Value></Value></ReferenceNo>  \r\n" +
                "                <ReportNo><Value></Value></ReportNo>\r\n" +
                "                <Institute><Value></Value></Institute>\r\n" +
                "                <Engineer><Value></Value></Engineer>\r\n" +
                "                <Date><Value>" + DateTime.Today.ToShortDateString() + "</Value></Date>                                \r\n" +
                "                <SiteTemperature><Value></Value></SiteTemperature>\r\n" +
                "                <SiteHumidity><Value></Value></SiteHumidity>\r\n" +
                "                <ControlTemperature><Value></Value></ControlTemperature>\r\n" +
                "                <ControlHumidity><Value></Value></ControlHumidity>\r\n" +
                "                <TransmitCable><Value></Value></TransmitCable>\r\n" +
                "                <ReceiveCable><Value></Value></ReceiveCable>\r\n" +
                "                <TransmitAttenuator><Value></Value></TransmitAttenuator>\r\n" +
                "                <ReceiveAttenuator><Value></Value></ReceiveAttenuator>                \r\n" +
                "                <Remark multiline='5'><Value></Value></Remark>\r\n" +
                "                <CustomerAddress multiline='5'><Value></Value></CustomerAddress>                \r\n" +
                "            </MeasurementDescription>";
            // LoadXml throws XmlException if a value concatenated into the string, such as the
            // version, breaks the markup.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The string has no XML declaration, so FirstChild is the MeasurementDescription root
            // element.
            return (XmlElement)doc.FirstChild;
        }


        #endregion

        #region protected & private support methods

        /// <summary>
        /// A derived plugin can override this to supply other names. The list order decides which
        /// id each name is paired with: the resource text for "Reference" comes first, then the
        /// text for "Measurement" followed by " 1".
        /// </summary>
        protected virtual List<string> getPositionNames()
        {
            return new List<string>() 
			{
			resman.GetString("Reference"),
			resman.GetString("Measurement")+" 1"
			};
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns>Daltalix.Common.XDataSet.</returns>
        public Daltalix.Common.XDataSet GetData()
        {
            // Behaves the same as the Data getter, rebuilding the default set when data is null.
            if (this.data == null)
            {
                this.data = this.CreateDefaultDataSet();
            }
            return this.data;
        }

        #endregion
    }
}
