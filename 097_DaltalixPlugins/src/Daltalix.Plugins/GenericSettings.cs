using System;
using Daltalix.Common;
using System.Xml;
using System.Drawing;

namespace Daltalix.Plugins
{
    public class GenericSettings
    {
        #region GenericSettings Members
        private string daltalixVersion;
        private string lastDaltalixFileFormatChangeVersion;
        public static readonly byte MEASUREMENT_DATA = 0;
        public static readonly byte MONITOR_DATA = 3;
        public static readonly byte RESULT_DATA = 1;

        protected string pluginVersion;

        /// <summary>
        /// User defined Name of Measurement
        /// </summary> 
        protected string customName;

        /// <summary>
        /// Measurement data
        /// </summary> 
        protected XDataSet data;

        private string defaultResultId; // what is displayed (actually this is instrtuction that have to be processed later, because XDataSet does not know about ResultDescriptor)

        /// <summary>
        /// The description gets stored with the settings
        /// </summary> 
        protected XmlElement description;

        private bool locked;

        /// <summary>
        /// Name of the Measurement. There cannot be more than one measurement with the same name.
        /// </summary>
        protected string name;

        /// <summary>
        /// Name of the dataset from which the settings have been loaded
        /// </summary>
        protected string recentFileName;

        private bool splitChartCollapsed;

        private int splitChartSplitterDistance;

        private bool splitLeftCollapsed;

        private int splitLeftSplitterDistance;

        private bool splitMainCollapsed;

        private int splitMainSplitterDistance;

        private Point windowLocation;

        private DateTime sessionDate;

        private bool configured = false;

        
        /// <summary>
        /// Defaults for a new instance. This sets Configured to true, replacing the false from the
        /// field initializer.
        /// </summary>
        public GenericSettings()
        {
            name = "Generic";
            recentFileName = string.Empty;
            splitMainSplitterDistance = 305;
            splitLeftSplitterDistance = 230;
            splitChartSplitterDistance = 233;
            configured = true;
            lastDaltalixFileFormatChangeVersion = "1.5.1";
        }

        public bool Configured
        {
            get { return configured; }
            set { configured = value; }
        }

        /// <summary>
        /// Default result id to be shown
        /// </summary>
        public string DefaultResultId
        {
            get { return defaultResultId; }
            set { defaultResultId = value; }
        }

        /// <summary>
        /// Flag indicating, if we have "Locked" Settings, i.e. Settings, which should not be changed by the user
        /// </summary> 
        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        /// <summary>
        /// The base version does nothing and leaves Locked unchanged. Subclasses that need locking
        /// behaviour override it.
        /// </summary>
        public virtual void SetSettingsLock(bool locked)
        {
        }
        
        /// <summary>
        /// Window Location of the Measurement Main Window
        /// </summary>
        public Point WindowLocation
        {
            get { return windowLocation; }
            set { windowLocation = value; }
        }

        /// <summary>
        /// The name of the Measurement. There cannot be more than one measurement with the same name
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// User defined Name of Measurement
        /// </summary> 
        public string CustomName
        {
            set { customName = value; }
            get { return customName; }
        }

        /// <summary>
        /// Name of the dataset from which the settings have been loaded
        /// </summary>
        public string RecentFileName
        {
            set { recentFileName = value; }
            get { return recentFileName; }
        }

        public XmlElement Description
        {
            set { description = value; }
            get
            {
                // Never returns null from the base implementation. If no description was set, a
                // default is built once and stored, so later reads return the same element.
                // Setting null makes the next read build a fresh default.
                return getMeasurementInfo();
            }
        }

        public XDataSet Data
        {
            get { return data; }
            set { data = value; }
        }

        public int SplitLeftSplitterDistance
        {
            set { splitLeftSplitterDistance = value; }
            get { return splitLeftSplitterDistance; }
        }

        public int SplitMainSplitterDistance
        {
            set { splitMainSplitterDistance = value; }
            get { return splitMainSplitterDistance; }
        }

        public int SplitChartSplitterDistance
        {
            set { splitChartSplitterDistance = value; }
            get { return splitChartSplitterDistance; }
        }

        public bool SplitChartCollapsed
        {
            set { splitChartCollapsed = value; }
            get { return splitChartCollapsed; }
        }

        public bool SplitLeftCollapsed
        {
            set { splitLeftCollapsed = value; }
            get { return splitLeftCollapsed; }
        }

        public bool SplitMainCollapsed
        {
            set { splitMainCollapsed = value; }
            get { return splitMainCollapsed; }
        }

        public DateTime SessionDate
        {
            set { sessionDate = value; }
            get { return sessionDate; }
        }

        /// <summary>
        /// Lazily fills description the first time it is read. Reading Description therefore
        /// changes the object's state.
        /// </summary>
        protected virtual XmlElement getMeasurementInfo()
        {
            if (description == null)
            {
                description = CreateDefaultMsmntDescription();
            }
            return description;
        }

        public virtual XmlElement CreateDefaultMsmntDescription()
        {
            // The date uses the current culture's short format and the day the default is first
            // built, so the text varies by machine and day. The other values start empty.
            string desXml = @"<MeasurementDescription>
                <Title ><Value>Measurement</Value></Title>
                <Room><Value></Value></Room>                   
                <Institute><Value></Value></Institute>
                        <Engineer><Value></Value></Engineer>
                        <Date><Value>" + DateTime.Today.ToShortDateString() + @"</Value></Date>
                        <Remark1><Value></Value></Remark1>                
                        <Remark2><Value></Value></Remark2>                
                        <Remark3><Value></Value></Remark3>
                </MeasurementDescription>";

            XmlDocument doc = new XmlDocument();

            doc.LoadXml(desXml);
            // FirstChild is the root element only because the string starts directly with the
            // element. A leading XML declaration or comment would make this cast throw. The
            // element stays owned by this XmlDocument, so adding it to another document needs
            // ImportNode.
            return (XmlElement)doc.FirstChild;
        }
        /// <summary>
        /// Indicates the version of the Daltalix Software, this file was created by
        /// </summary>
        public string DaltalixVersion
        {
            get { return daltalixVersion; }
            set { daltalixVersion = value; }
        }

        /// <summary>
        /// Version of Plugin
        /// </summary>
        public string PluginVersion
        {
            // Read-only here. Only subclasses can assign pluginVersion, so it is null on a plain
            // GenericSettings.
            get
            {
                return pluginVersion;
            }
        }

        /// <summary>
        /// Indicates the version which included the last Daltalix File Format change
        /// </summary>
        public string LastDaltalixFileFormatChangeVersion
        {
            get { return lastDaltalixFileFormatChangeVersion; }
            set { lastDaltalixFileFormatChangeVersion = value; }
        }

        public object Clone()
        {
            // Always produces a plain GenericSettings, even when called on a subclass. Only the
            // properties assigned below are copied; everything else keeps the constructor
            // defaults.
            GenericSettings genericSettings = new GenericSettings();
            // String.Clone returns the same instance, so this only copies the reference.
            genericSettings.CustomName = CustomName != null ? CustomName.Clone() as string : null;
            genericSettings.Data = this.Data != null ? Utility.DeepCloneXml<XDataSet>(this.Data) : null;
            genericSettings.DefaultResultId = this.defaultResultId != null ? this.defaultResultId.Clone() as string : null;
            // Reading Description goes through getMeasurementInfo, so the null branch is never
            // taken in the base class. A default is created on the source if it had none.
            // XmlNode.Clone is a deep copy that keeps the same owner document.
            genericSettings.Description = this.Description != null ? this.Description.Clone() as XmlElement : null;
            genericSettings.Name = this.Name != null ? this.Name.Clone() as string : null;
            genericSettings.RecentFileName = this.RecentFileName != null ? this.RecentFileName.Clone() as string : null;
            // Point is a struct, so the clone holds its own copy of the coordinates.
            genericSettings.WindowLocation = new Point(this.WindowLocation.X, this.WindowLocation.Y);
            return genericSettings;
        }

        #endregion
    }
}
