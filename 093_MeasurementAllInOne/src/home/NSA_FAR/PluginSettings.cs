/*
 * Builds the settings for a site-reference measurement plugin: a data set with a "_dsa" table and
 * a seeded "Positions" table, an XML measurement description, and grid status. The constructor
 * loads the language resource before it builds the default data set, because the position names
 * used to seed the rows are read from that resource. Position IDs and translated names are paired
 * by index in GetPositionsDictionary, so their two orders must match. MeasurementSettings, Data
 * and MeasurementGridStatus create a default when read while null, so setting one to null makes
 * the next read rebuild it.
 */
using System;
using Daltalix.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Plugins;
using System.Data;
using System.Resources;
using Daltalix.Measurement.Base;
using System.Drawing;
using Daltalix.Measurement.Settings;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
	public class PluginSettings : GenericSettings
	{
		private readonly ResourceManager LanguageResource;
		
		public PluginSettings()
			: base()
		{
            pluginVersion = "1.2";
			
            // Must come before CreateDefaultDataSet below, which reaches getPositionNames and
            // reads this resource.
            LanguageResource = (ResourceManager)Loader.getLanguageResource();

            measurementSettings = new MeasurementSettings();
            data = CreateDefaultDataSet();
		}
		
        private StandardMeasurementGridStatus measurementGridStatus = null;

        private MeasurementSettings measurementSettings = null;
        /// <summary>
        /// Measurement Settings.
        /// </summary>
        public MeasurementSettings MeasurementSettings
        {
            get
            {
                if (measurementSettings == null)
                {
                    measurementSettings = new MeasurementSettings();
                }
                return measurementSettings;
            }
            set { measurementSettings = value; }
        }

        public override void SetSettingsLock(bool locked)
        {
            // Goes through the property so a null settings object is replaced by a fresh one
            // before it is locked.
            MeasurementSettings.LockFields(locked);
        }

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
            set { data = value; }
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
            set{ measurementGridStatus = value; }
        }

        /// <summary>
        /// Adds a "_dsa" table to the base data set and fills "Positions" with one unfinished row
        /// per ID/name pair. "Positions" is looked up by name, so the base set must already contain
        /// it with "id", "position" and "finished" columns, or NewRow or the row indexer throws.
        /// </summary>
        public XDataSet CreateDefaultDataSet()
        {
            // The cast throws InvalidCastException if the returned set is not an XDataSet.
            XDataSet dsCopy = (XDataSet)Daltalix.Measurement.Settings.Data.CreateDataSet();
            // Only the schema and column defaults are set up here, and the table starts with no
            // rows.
            DataTable _dsa = new DataTable("_dsa");

            DataColumn column;            

            column = new System.Data.DataColumn("id");
            _dsa.Columns.Add(column);

            column = new System.Data.DataColumn("no", typeof(int));
            column.DefaultValue = 0;
            _dsa.Columns.Add(column);

            column = new System.Data.DataColumn("comment");
            _dsa.Columns.Add(column);

            column = new System.Data.DataColumn("default", typeof(bool));
            column.DefaultValue = true;
            _dsa.Columns.Add(column);

            column = new System.Data.DataColumn("selected", typeof(bool));
            column.DefaultValue = false;
            _dsa.Columns.Add(column);

            column = new System.Data.DataColumn("color", typeof(int));
            // Colors are stored as 32-bit ARGB integers, so the default is Violet's ARGB value and
            // not a Color object.
            column.DefaultValue = System.Drawing.Color.Violet.ToArgb();
            _dsa.Columns.Add(column);

            column = new System.Data.DataColumn("stroke", typeof(int));
            column.DefaultValue = 0;
            _dsa.Columns.Add(column);

            column = new System.Data.DataColumn("pattern", typeof(int));
            column.DefaultValue = 0;
            _dsa.Columns.Add(column);

            column = new DataColumn("xunit", typeof(string));
            column.DefaultValue = "MHz";
            _dsa.Columns.Add(column);

            column = new DataColumn("yunit", typeof(string));
            column.DefaultValue = "dB";
            _dsa.Columns.Add(column);                                                

            dsCopy.Tables.Add(_dsa);

            DataTable positions = dsCopy.Tables["Positions"];
           
            // Each pair becomes one row: for example ID "p1" with name "Direct" gives id "p1",
            // position "Direct", finished false.
            var pos_dict = GetPositionsDictionary();
            foreach (var entry in pos_dict)
            {
                DataRow newRow = positions.NewRow();
                newRow["id"] = entry.Key;
                newRow["position"] = entry.Value;
                newRow["finished"] = false;
                positions.Rows.Add(newRow);
            }
            
            return dsCopy;
        }

        /// <summary>
        /// Pairs the Nth position ID with the Nth translated name and stops at the end of the
        /// shorter sequence, so 5 IDs and 3 names give 3 entries and the extra IDs get no row. A
        /// repeated ID makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetPositionsDictionary() 
        {
            var retval = new Dictionary<string, string>();

            var pos_ids  = Constants.getPositionIDs();
            var pos_names = getPositionNames();

            // If the enumerator is not an IEnumerator<string>, "as" yields null and MoveNext
            // throws NullReferenceException.
            var p = pos_ids.GetEnumerator() as IEnumerator<string>;
            var n = pos_names.GetEnumerator() as IEnumerator<string>;

            while(p.MoveNext() && n.MoveNext())
            {
                retval.Add(p.Current, n.Current);
            }
            return retval;
        }

        /// <summary>
        /// Fields marked critical and locked identify the module, version and standard. The rest
        /// start empty, except Date, which holds today's date in the current culture's short
        /// format.
        /// </summary>
        public override XmlElement CreateDefaultMsmntDescription()
        {
            // The plugin version and the application version/build are joined into the Version
            // value, for example "1.2 [Daltalix x]".
            string xmlText = @"<MeasurementDescription>
                <Module critical='true' locked='true'><Value>NSA_FAR</Value></Module>
                <Version critical='true' locked='true'><Value>" + pluginVersion + string.Format(" [Daltalix {0}]", AppConstants.VERSION_AND_BUILD) + @"</Value></Version>
                <Standard critical='true' locked='true'><Value>CISPR 16-1-4 (Site Reference)</Value></Standard>
                <Title><Value></Value></Title>
                <Site><Value></Value></Site>
                <ReferenceNo><Value></Value></ReferenceNo>
                <ReportNo><Value></Value></ReportNo>                                   
                <Institute><Value></Value></Institute>
                        <Engineer><Value></Value></Engineer>
                        <Date><Value>" + DateTime.Today.ToShortDateString() + @"</Value></Date>
                        <Remark1><Value></Value></Remark1>                
                        <Remark2><Value></Value></Remark2>                
                        <Remark3><Value></Value></Remark3>
                </MeasurementDescription>";
            XmlDocument _xmlDocSiteDescription = new XmlDocument();
            _xmlDocSiteDescription.LoadXml(xmlText);
            // FirstChild is the MeasurementDescription element only because the text starts with
            // it directly; a declaration or comment placed before it would make this cast fail.
            return (XmlElement)_xmlDocSiteDescription.FirstChild;
        }


        /// <summary>
        /// Returns 31 names in a fixed order: "Direct", then for Center, Front, Right, Left and
        /// Back the horizontal Lower/Middle/Upper names followed by the vertical ones. This order
        /// must line up with the position IDs.
        /// </summary>
        protected virtual List<String> getPositionNames()
        {
            // The axis and height words get a leading space and the side words do not, so the
            // concatenations read as "Center Horizontal Lower" with single spaces.
            var h = " " + LanguageResource.GetString("Horizontal");
            var v = " " + LanguageResource.GetString("Vertical");
            var upper = " " + LanguageResource.GetString("Upper");
            var middle = " " + LanguageResource.GetString("Middle");
            var lower = " " + LanguageResource.GetString("Lower");

            var left = LanguageResource.GetString("Left");
            var right = LanguageResource.GetString("Right");
            var front = LanguageResource.GetString("Front");
            var back = LanguageResource.GetString("Back");
            var center = LanguageResource.GetString("Center");

            return new List<string>
            {
                LanguageResource.GetString("Direct"),

                center + h + lower,
                center + h + middle,
                center + h + upper,

                center + v + lower,
                center + v + middle,
                center + v + upper,

                front + h + lower,
                front + h + middle,
                front + h + upper,

                front + v + lower,
                front + v + middle,
                front + v + upper,

                right + h + lower,
                right + h + middle,
                right + h + upper,

                right + v + lower,
                right + v + middle,
                right + v + upper,

                left + h + lower,
                left + h + middle,
                left + h + upper,

                left + v + lower,
                left + v + middle,
                left + v + upper,

                back + h + lower,
                back + h + middle,
                back + h + upper,

                back + v + lower,
                back + v + middle,
                back + v + upper

            };
        }
	
		public XDataSet GetData()
		{
			// Reading Data already creates a default set when the field is null, so this branch
			// runs only if the Data getter is overridden.
			if (Data == null)
			{
				Data = CreateDefaultDataSet();
			}
			
			return Data;
		}


	}
}
