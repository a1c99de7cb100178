/*
 * Holds a driver's descriptive details as a serializable record: name, device type, manufacturer,
 * model, version, file and a list of interface names. Manufacturer and model are stored
 * upper-cased when assigned, so reads return that normalized form.
 */
using System;
using System.Collections.Generic;

namespace Daltalix.Hardware.Common
{
    [Serializable]
    public class DriverInfo
    {
        private string manufacturer;
        private string model;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }
        
        public String Manufacturer
        {
            get { return manufacturer; }
            set 
            { 
                // ToUpper uses the current culture, so "abc" is stored as "ABC"; assigning null
                // throws, since ToUpper is called on the value.
                manufacturer = value.ToUpper();
            }
        }

        public String Model
        {
            get { return model; }
            set
            {
                model = value.ToUpper();             
            }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public List<string> Interfaces
        {
            get { return interfaces; }
            set { interfaces = value; }
        }

        public string File
        {
            get { return file; }
            set { file = value; }
        }

        private string version;
        private string deviceType;
        private string name;
        private List<string> interfaces;
        private string file;

        public DriverInfo()
        {
            // Starts with an empty list so callers can add interface names without a null check.
            interfaces = new List<string>();
        }
    }
}
