using System;
using System.Windows.Forms;
using System.Management;
using System.Threading;

namespace Daltalix.Hardware.Communication
{
    /// <summary>
    /// Defines the communication with an instrument.
    /// </summary>
    public interface ICommunication
    {
        /// <summary>
        /// Searches the instruments by filter
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        ResourcesPool SearchForResources(string filter);
        /// <summary>
        /// Opens the connection to the device.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        bool OpenConnection(String address, String type);
        /// <summary>
        /// Opens the connection to the specifie device.
        /// </summary>
        /// <param name="resource">The instruments resource.</param>
        /// <returns></returns>
        bool OpenConnection(DeviceResource resource);
        /// <summary>
        /// Gets the communication session.
        /// </summary>
        /// <returns></returns>
        object getSession();
        /// <summary>
        /// Writes the specified command to the instruments.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        string Write(string command);
        /// <summary>
        /// Reads specified amount of bytes from the instruments.
        /// </summary>
        /// <param name="length">the number of bytes.</param>
        /// <returns></returns>
        byte[] Read(int length);
        /// <summary>
        /// Reads the integer from the instruments.
        /// </summary>
        /// <returns></returns>
        int ReadInt();
        /// <summary>
        /// Reads the string from the instruments.
        /// </summary>
        /// <param name="ignoreTimeout">if set to <c>true</c> [ignore timeout].</param>
        /// <returns></returns>
        string ReadString(bool ignoreTimeout = false);
        /// <summary>
        /// Reads STB from the instruments.
        /// </summary>
        /// <returns></returns>
        int ReadSTB();
        /// <summary>
        /// Activates SRQ. 
        /// </summary>
        /// <remarks>Resets the Device Clear Complete, and Query Error bits in the Standard Event register of the status reporting mechanism.</remarks>
        void EnableSRQ();
        /// <summary>
        /// Activates SRQ interrupt based on the supplied Service Request Enable mask and Standard Event Enable mask
        /// </summary>
        /// <param name="sre">The Service request enable mask.</param>
        /// <param name="ese">The Standard event enable mask. </param>
        void EnableSRQ(int sre, int ese);
        /// <summary>
        /// Changes SRQ timeout 
        /// </summary>
        /// <param name="sec">The new timeout in seconds.</param>
        void SetSRQTimeout(int sec);
        /// <summary>
        /// Sets the thread into waiting state until the SRQ will be raised.
        /// </summary>
        void WaitForSRQ();
        /// <summary>
        /// Closes the device connection.
        /// </summary>
        /// <returns></returns>
        bool CloseConnection();
        /// <summary>
        /// Sets the STB filter.
        /// </summary>
        /// <param name="val">The mask.</param>
        /// <remarks> The value is combination of Visa.StbFilter values e.g Visa.StbFilter.MEB0_Enabled & Visa.StbFilter.MEB2
        /// The instruments that are connected are monitored for change of status byte regularly(with period equal to timeout/2). 
        /// The status of the device is read via Visa.QUESTIONABLE:CONDITION:EVENT/ENABLE commands. If the read values differs from the values
        /// specified in the filter the event CommunicationEvent is called by the connection that listens for the event.
        /// Check  for the change of Status byte is lost when a message is send to the instrument.
        /// </remarks>
        void SetSTBFilter(int val);
        /// <summary>
        /// Gets the STB filter.
        /// </summary>
        /// <returns></returns>
        int GetSTBFilter();

        /// <summary>
        /// Gets or sets a value indicating whether [termination character enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [termination character enabled]; otherwise, <c>false</c>.
        /// </value>
        bool TerminationCharacterEnabled { get; set; }
        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>Gets or sets the communication timeout for read operation .
        /// The default value of <i>infinite</i> is returned when THE Visa.TMO_INFINITE is set to 0xFFFFFFFF
        /// </value>
        int Timeout { get; set; }
        /// <summary>
        /// Gets or sets the termination character.
        /// </summary>
        /// <value>
        /// The termination character.
        /// </value>
        byte TerminationCharacter { get; set; }
    }
}
