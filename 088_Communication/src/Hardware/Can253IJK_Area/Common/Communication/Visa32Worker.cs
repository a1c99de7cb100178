/*
 * Routes instrument I/O to one of two backends: a VisaCommunication created in the constructor and
 * always present, and a DeviceConnection created only when OpenConnection(string, string) names a
 * non-serial interface. Every read, write, SRQ, status-byte and property member checks _visaDevice
 * and forwards to it when set, otherwise to _Device. Nothing shown sets _visaDevice back to null,
 * so once created it keeps taking all routed calls, even after CloseConnection or a later serial
 * or DeviceResource open.
 */
using System;
using System.Windows.Forms;
using Daltalix.Common;

using Elvadex.Hardware.Visa;
using FallbackDrivers;

using NationalInstruments.VisaNS; //For VISA.NET 1.1
using NationalInstruments;

namespace Daltalix.Hardware.Communication
{
    public class Visa32Worker : ICommunication
    {
        /// <summary>
        /// Fallback backend, and the source of the termination settings copied onto a new
        /// DeviceConnection at open.
        /// </summary>
        private readonly VisaCommunication _Device;
        /// <summary>
        /// Null until a non-serial string open; while non-null it takes precedence in every routed
        /// member.
        /// </summary>
        private DeviceConnection _visaDevice;

        #region Constructor
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Visa32Worker()
        {

            _Device = new VisaCommunication();
        }
        #endregion

        #region ICommunication Members

        /// <summary>
        /// Resource search always goes through _Device, whichever backend is active.
        /// </summary>
        public ResourcesPool SearchForResources(string filter)
        {
            return _Device.SearchForResources(filter);
        }

        /// <summary>
        /// Opens through _Device only and leaves _visaDevice untouched, so if it was already set,
        /// later calls still go to it.
        /// </summary>
        public bool OpenConnection(DeviceResource resource)
        {
            return _Device.OpenConnection(resource);
        }

        public object getSession()
        {
            // The cast to object lets both branches of the conditional share one type; callers get
            // the DeviceConnection itself rather than a session taken from it.
            return _visaDevice != null ? (object)_visaDevice : _Device.getSession();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// Open
        /// </summary>
        /// <param name="address">GPIB address or TCPIP</param>
        /// <param name="type">ENUM (GPIB, TCPIP)</param>
        /// <returns></returns>
        public bool OpenConnection(string address, string type)
        {
            Comunication.Interfaces ctype;

            // Case-insensitive, so "tcpip" gives TCPIP; Enum.TryParse also accepts numeric
            // strings, so "4" gives Serial. An unknown name throws instead of returning false.
            if (!Enum.TryParse<Comunication.Interfaces>(type, true, out ctype))
            {
                throw new ArgumentException("Unable to parse interface " + type);
            }

            // Only Serial goes to _Device; GPIB, TCPIP, USB, None and ASRL all build a
            // DeviceConnection.
            if (ctype.Equals(Comunication.Interfaces.Serial))
            {
                return _Device.OpenConnection(address,type);
            }
            else
            {
                _visaDevice = new DeviceConnection(ctype, address, null);
                _visaDevice.Open();
                try
                {
                    // Runs after Open, so termination settings made through the properties while
                    // _visaDevice was still null, and therefore stored on _Device, carry over to
                    // the new connection.
                    _visaDevice.TerminationCharacterEnabled = _Device.TerminationCharacterEnabled;
                    _visaDevice.TerminationCharacter = _Device.TerminationCharacter;
                }
                catch (Exception ex)
                {
                    // A failure here is only written to the console; the connection stays open and
                    // the method still returns true.
                    Console.WriteLine(ex);
                }
            }

            // For non-serial interfaces the result is true whenever construction and Open did not
            // throw.
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Write(string command)
        {
            // Only the DeviceConnection call gets the extra true argument. The command is returned
            // unchanged as an echo, whichever backend wrote it.
            if (this._visaDevice != null )
                this._visaDevice.Write(command,true);
            else
                this._Device.Write(command);

            return command;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public byte[] Read(int length)
        {
            // The requested length goes unchanged to whichever backend is active.
            if(this._visaDevice == null)
                return this._Device.Read(length);
            else
                return this._visaDevice.Read(length);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int ReadInt()
        {
            if(this._visaDevice == null)
                return this._Device.ReadInt();
            else
                return this._visaDevice.ReadInt();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string ReadString(bool ignoretimeout = false)
        {
            // The ignoretimeout flag is forwarded unchanged to either backend.
            if (this._visaDevice == null)
                return this._Device.ReadString(ignoretimeout);
            else
                return this._visaDevice.ReadString(ignoretimeout);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// Reads status byte of service request
        /// </summary>
        /// <returns></returns>
        public int ReadSTB()
        {
            // Which status byte is read depends only on the active backend at the time of the
            // call.
            if(this._visaDevice == null)
                return this._Device.ReadSTB();
            else
                return this._visaDevice.ReadSTB();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// Enables SRQ event on any event
        /// </summary>
        public void EnableSRQ()
        {
            if (this._visaDevice == null)
                this._Device.EnableSRQ();
            else
                _visaDevice.EnableSRQ();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// Enable SRQ based on any event defined by SRE and ESE
        /// </summary>
        /// <param name="sre">Define Service Request Enable Register</param>
        /// <param name="ese">Define Event Status Enable Register</param>
        public void EnableSRQ(int sre, int ese)
        {
            // The sre and ese values go through as given; no range check is made here.
            if (this._visaDevice == null)
                this._Device.EnableSRQ(sre,ese);
            else
                _visaDevice.EnableSRQ(sre, ese);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// Specify time to wait for SRQ Event
        /// </summary>
        /// <param name="sec"></param>
        public void SetSRQTimeout(int sec)
        {
            // The value goes through unchanged; per the summary it is a count of seconds.
            if (this._visaDevice == null)
                this._Device.SetSRQTimeout(sec);
            else
                _visaDevice.SetSRQTimeout(sec);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// Waits for event specified by enable method
        /// </summary>
        public void WaitForSRQ()
        {
            // Waits on the backend active now, so the enable call and this wait must happen with
            // no backend switch between them.
            if (this._visaDevice == null)
            {
                this._Device.WaitForSRQ();
            }
            else
            {
                this._visaDevice.WaitForSRQ();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool CloseConnection()
        {
            if (this._visaDevice == null)
                return this._Device.CloseConnection();
            else
            {
                // Returns true whenever Close does not throw; _visaDevice keeps its reference, so
                // later calls still reach the closed connection.
                _visaDevice.Close();
                return true;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// Sets status byte filter
        /// </summary>
        /// <param name="val"></param>
        public void SetSTBFilter(int val)
        {
            // Set and get go to the same backend only as long as _visaDevice is unchanged between
            // them.
            if (this._visaDevice == null)
                this._Device.SetSTBFilter(val);
            else
                _visaDevice.SetSTBFilter(val);

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// Read status byte filter
        /// </summary>
        /// <returns></returns>
        public int GetSTBFilter()
        {
            if (this._visaDevice == null)
                return this._Device.GetSTBFilter();
            else
                return this._visaDevice.GetSTBFilter();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set before a non-serial open, the value lands on _Device and is then copied to the new
        /// connection during OpenConnection.
        /// </summary>
        public bool TerminationCharacterEnabled
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (this._visaDevice == null)
                    return this._Device.TerminationCharacterEnabled;
                else
                    return _visaDevice.TerminationCharacterEnabled;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (this._visaDevice == null)
                    _Device.TerminationCharacterEnabled = value;
                else
                    _visaDevice.TerminationCharacterEnabled = value;
            }
        }

        /// <summary>
        /// Unlike the termination settings, Timeout is not copied at open, so a value set before a
        /// non-serial open stays on _Device and the new connection keeps its own.
        /// </summary>
        public int Timeout
        {

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (this._visaDevice == null)
                    return this._Device.Timeout;
                else
                    return _visaDevice.Timeout;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (this._visaDevice == null)
                    _Device.Timeout = value;
                else
                    _visaDevice.Timeout = value;

            }
        }

        /// <summary>
        /// Routed like TerminationCharacterEnabled; both are copied from _Device at a non-serial
        /// open.
        /// </summary>
        public byte TerminationCharacter
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (this._visaDevice == null)
                    return _Device.TerminationCharacter;
                else
                    return _visaDevice.TerminationCharacter;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (this._visaDevice == null)
                    _Device.TerminationCharacter = value;
                else
                    _visaDevice.TerminationCharacter = value;
            }
        }
        #endregion
    }

    public class Comunication
    {
        public enum Interfaces
        {
            /// <summary>
            /// Names are matched against the type string in OpenConnection; declaration order gives
            /// the numeric values, GPIB 0 through ASRL 5.
            /// </summary>
            GPIB, TCPIP, USB, None, Serial, ASRL
        }

    }
}
