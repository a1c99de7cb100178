using System.Windows.Forms;
using System.Management;

namespace Elvadex.Hardware.Visa
{
    /// <summary>
    /// Interface defining if a class can handle the status byte of a device
    /// </summary>
    public interface IStbHandler
    {
        /// <summary>
        /// Processes the specified status byte
        /// </summary>
        /// <param name="stb">The status byte.</param>
        /// <param name="conn">The device connection triggered the processing of the status byte.</param>
        void Process(int stb, DeviceConnection conn);
    }
}
