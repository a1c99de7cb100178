/*
 * Supplies the settings object for the NSA_SAC plugin: measurement settings, grid status and an
 * XDataSet of user data, each created on first access if its field is null. The default data set
 * adds a "_dsa" table of column defaults and fills the shared "Positions" table by pairing
 * position IDs with localized names in list order. The default measurement description is an XML
 * template stamped with the plugin and application versions and today's date. The constructor must
 * set resourceManager before building the data set, because building position names reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Resources;
using Daltalix.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Plugins;
using System.Data;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Hardware.Common;
using System.Xml;
using System.Windows.Forms;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    /// <summary>
    /// Assigns the inherited name, version and data fields and adds plugin-specific defaults on top
    /// of GenericSettings.
    /// </summary>
    public class PluginSettings : GenericSettings
    {
        /// <summary>
        /// Source of the localized position name parts read in getPositionNames.
        /// </summary>
        private readonly ResourceManager resourceManager;

        /// <summary>
        /// Left null by the constructor and created by the MeasurementGridStatus getter on first
        /// read.
        /// </summary>
        private StandardMeasurementGridStatus measurementGridStatus;           
        private MeasurementSettings measurementSettings;

        #region Constructors

        public PluginSettings()
        {
            //ATTENTION - Plugin version
            pluginVersion = "1.2";
            name = "NSA_SAC";
            customName = "NSA_SAC";

            // Must run before CreateDefaultDataSet, which reaches getPositionNames and would call
            // GetString on a null resourceManager.
            resourceManager = (ResourceManager)Loader.getLanguageResource();

            measurementSettings = new MeasurementSettings();

            data = CreateDefaultDataSet();
        }

        #endregion

        #region Properties

        public MeasurementSettings MeasurementSettings
        {
            get
            {
                // Setting the property to null does not stick, since the next read creates fresh
                // default settings.
                if (measurementSettings == null)
                    measurementSettings = new MeasurementSettings();
                return measurementSettings;
            }

            set
            {
                measurementSettings = value;
            }
        }

        /// <summary>
        /// Locking is delegated through the property, so it works even if the field was set to
        /// null.
        /// </summary>
        public override void SetSettingsLock(bool locked)
        {
            MeasurementSettings.LockFields(locked);
        }

        public XDataSet Data
        {
            get
            {
                // Same lazy default as GetData, so both ways of reading the data return the same
                // instance.
                if (data == null)
                    data = CreateDefaultDataSet();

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
                    measurementGridStatus = new StandardMeasurementGridStatus();

                return measurementGridStatus;
            }

            set
            {
                measurementGridStatus = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts from the common data set and adds the plugin's own table and position rows; a new
        /// default is built on every call.
        /// </summary>
        public XDataSet CreateDefaultDataSet()
        {
            //ATTENTION
            //All Data properties stored in XDataSet which is inherit from DataSet
            //must also be created here to provide default values for user
            //settings creation, loading initiation and XML-templates creation
            XDataSet ds = (XDataSet)Daltalix.Measurement.Settings.Data.CreateDataSet();

            // Columns with a DefaultValue fill new rows automatically; for example, a new row gets
            // no 0, default true, selected false and units MHz and dB.
            DataTable table = new DataTable("_dsa");

            DataColumn column;

            column = new DataColumn("id");
            table.Columns.Add(column);

            column = new DataColumn("no", typeof(int));
            column.DefaultValue = 0;
            table.Columns.Add(column);

            column = new DataColumn("comment");
            table.Columns.Add(column);

            column = new DataColumn("default", typeof(bool));
            column.DefaultValue = true;
            table.Columns.Add(column);

            column = new DataColumn("selected", typeof(bool));
            column.DefaultValue = false;
            table.Columns.Add(column);

            column = new DataColumn("color", typeof(int));
            // ToArgb turns the color into a packed int so it fits the int column.
            column.DefaultValue = System.Drawing.Color.Violet.ToArgb();
            table.Columns.Add(column);

            column = new DataColumn("stroke", typeof(int));
            column.DefaultValue = 0;
            table.Columns.Add(column);

            column = new DataColumn("pattern", typeof(int));
            column.DefaultValue = 0;
            table.Columns.Add(column);

            column = new DataColumn("xunit", typeof(string));
            column.DefaultValue = "MHz";
            table.Columns.Add(column);

            column = new DataColumn("yunit", typeof(string));
            column.DefaultValue = "dB";
            table.Columns.Add(column);

            ds.Tables.Add(table);

            // Expects the common data set to already hold a Positions table with id, position and
            // finished columns.
            table = (DataTable)ds.Tables["Positions"];

            foreach (KeyValuePair<string, string> posNames in GetPositionsDictionary())
            {
                DataRow row = table.NewRow();

                // Each position starts as not finished.
                row["id"] = posNames.Key;
                row["position"] = posNames.Value;
                row["finished"] = false;

                table.Rows.Add(row);
            }
            
            return ds;
        }

        /// <summary>
        /// Pairs IDs with names by index and stops at the shorter list; for example, with 25 IDs
        /// and the 21 names below, only the first 21 IDs get rows. A repeated ID makes Add throw.
        /// </summary>
        public Dictionary<string, string> GetPositionsDictionary()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            List<string> posIds = Constants.getPositionIDs();           
            List<string>  posNames =  getPositionNames();
           
            IEnumerator<string> iteratorPosId = posIds.GetEnumerator();
            IEnumerator<string> iteratorPosName = posNames.GetEnumerator();

            while (iteratorPosId.MoveNext() && iteratorPosName.MoveNext())
            {
                dict.Add(iteratorPosId.Current, iteratorPosName.Current);
            }

            return dict;
        }

        /// <summary>
        /// Module, Version and Standard are marked critical and locked, and the other fields start
        /// empty. The Version value reads "1.2 [Daltalix ...]" with the application version and
        /// build filled in.
        /// </summary>
        public override XmlElement CreateDefaultMsmntDescription()
        {

            string defaultMsmntDescription =

@"<MeasurementDescription>
                <Module critical='true' locked='true'><Value>NSA_SAC</Value></Module>
                <Version critical='true' locked='true'><Value>" + pluginVersion + String.Format(" [Daltalix {0}]", AppConstants.VERSION_AND_BUILD) + @"</Value></Version>
                <Standard critical='true' locked='true'><Value>ANSI C63.4 (swept frequency)</Value></Standard>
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

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(defaultMsmntDescription);
            // With no XML declaration in the string, FirstChild is the MeasurementDescription
            // element. It belongs to this new XmlDocument, so another document needs ImportNode
            // before it can take it.
            return (XmlElement)doc.FirstChild;
        }

        /// <summary>
        /// Returns 21 names: Direct, then each face in the order center, front, right, left, back,
        /// each with horizontal lower, horizontal upper, vertical lower and vertical upper. This
        /// order must match the order of the position IDs, since the two lists are paired by index.
        /// </summary>
        protected virtual List<string> getPositionNames()
        {           
            // The leading spaces separate the parts, so center+horizontal+lower is the Center
            // text, a space, the Horizontal text, a space, then the Lower text.
            string horizontal = " "+resourceManager.GetString("Horizontal");     
            string vertical = " "+resourceManager.GetString("Vertical"); ;           
            string upper = " "+resourceManager.GetString("Upper"); ;                       
            string lower = " "+resourceManager.GetString("Lower");                    
            string left = resourceManager.GetString("Left"); ;                        
            string right = resourceManager.GetString("Right"); ;
            string front = resourceManager.GetString("Front"); ;
            string back = resourceManager.GetString("Back"); ;
            string center = resourceManager.GetString("Center");            

            return new List<string>() { resourceManager.GetString("Direct"), center+horizontal+lower, center+horizontal+upper, center+vertical+lower, center+vertical+upper, front+horizontal+lower, 
                front+horizontal+upper, front+vertical+lower, front+vertical+upper, right+horizontal+lower, right+horizontal+upper, right+vertical+lower, right+vertical+upper,
                left+horizontal+lower, left+horizontal+upper, left+vertical+lower, left+vertical+upper, back+horizontal+lower, back+horizontal+upper, back+vertical+lower, back+vertical+upper };            
        }
        #region Data.Get & Data.Set Methods

        /// <summary>
        /// Same lazy default as the Data getter.
        /// </summary>
        public XDataSet GetData()
        {
            if (data == null)
                data = CreateDefaultDataSet();

            return data;
        }
        #endregion

        #endregion
    }
}
