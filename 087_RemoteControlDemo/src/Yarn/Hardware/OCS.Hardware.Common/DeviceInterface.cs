/*
 * Declares an event-handler delegate and a device contract whose members take XML elements,
 * strings or DeviceDescriptionWrapper objects, and return strings, a bool, wrappers or a Windows
 * Forms window.
 */
using System.Windows.Forms;
using System.Xml;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// Has the usual .NET event-handler shape: a sender object plus a DriverEventArgs payload.
    /// </summary>
    public delegate void DriverResponse(object sender, DriverEventArgs e);
    public interface IDevice
    {
        string GetDescription();
        void SetDescription(string desc);
        string GetName();
        string GetVersion();
        void PreInit(string interf, string address, string slot);
        bool Init(XmlElement parameters);
        void InitDevice(DeviceDescriptionWrapper parameters);
        void Start(XmlElement parameters);
        void Stop(XmlElement parameters);
        /// <summary>
        /// Results come back as the same wrapper type that carries the command.
        /// </summary>
        DeviceDescriptionWrapper request(DeviceDescriptionWrapper command);
        DeviceDescriptionWrapper send(DeviceDescriptionWrapper command);
        Form getControllerGui(DeviceDescriptionWrapper command);

    }


}
