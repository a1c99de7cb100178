using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    // The missing piece of DeviceSettings: the constructor SettingsFactory and Clone call.
    public partial class DeviceSettings
    {
        public DeviceSettings(string type, string name, XmlElement description)
        {
            resourceManager = Loader.getLanguageResource();
            Type = type;
            Name = name;
            Description = description;
        }
    }
}
