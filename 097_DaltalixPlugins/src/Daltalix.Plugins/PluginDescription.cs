/*
 * Holds the identity, file location, feature set and licence state of one plugin in plain mutable
 * properties. The constructor fills five of them; the feature set keeps its empty default and the
 * licence object stays null until their setters are used.
 */
using System;

using CopyProtectorLib;
 

namespace Daltalix.Plugins
{
    /// <summary>
    /// Description of the Plugin
    /// </summary>
    [Serializable()]
    public partial class PluginDescription
    {
        /// <summary>
        /// These empty-string defaults only survive where the constructor leaves a field unset; a
        /// null constructor argument still replaces them.
        /// </summary>
        protected string name = "";
        protected string version = "";
        protected string description = "";
        protected string dllpath = "";
        /// <summary>
        /// Stored flag, set apart from the licence field; nothing here checks the two against each
        /// other.
        /// </summary>
        protected bool licenceValid = false;
        protected string featureset = "";
        /// <summary>
        /// No initializer, so it is null until the Licence setter runs.
        /// </summary>
        protected Licence licence;

        public PluginDescription(string name, string version, string description, string dllpath,bool isLicenceValid)
        {
            this.name = name;
            this.version = version;
            this.description = description;
            this.dllpath = dllpath;
            this.licenceValid = isLicenceValid;
        }


        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public string Description
        {
            get { return description; }
            set { description= value; }
        }

        public string FeatureSet
        {
            get { return featureset; }
            set { featureset = value; }
        }

        public string Dllpath
        {
            get { return dllpath; }
            set { dllpath = value; }
        }


        public bool IsLicenceValid
        {
            get { return licenceValid; }
            set { licenceValid = value; }
        }

        public Licence Licence
        {
            get { return licence; }
            set { licence = value; }
        }


    }
}
