/*
 * Holds one logical drive's letter, volume label and two serial strings read from the physical
 * disk behind it. The constructor fills the serials and label through the static WMI helpers of
 * USBSerialNumber, but only when a drive object is passed; with null, those stay empty and only
 * the letter is kept.
 */
using System.Management;

namespace CopyProtectorLib
{
    public class DiskInfo
    {
        readonly string _driveLetter = string.Empty;
        readonly string _volumeLabel = string.Empty;

        ManagementObject _drive;
        string _hwSerial = string.Empty;
        string _swSerial = string.Empty;

        /// <summary>
        /// Afterwards the serials can still be set, while the letter and the label are fixed here.
        /// </summary>
        public DiskInfo(ManagementObject drive, string driveLetter)
        {
            if (drive != null)
            {
                _drive = drive;
                _hwSerial = (string)USBSerialNumber.GetHWSerialFromDrive(drive);
                _swSerial = (string)USBSerialNumber.GetSWSerialFromDrive(drive);
                _volumeLabel = (string) USBSerialNumber.GetVolumeLabelFromDriveLetter(driveLetter);
            }

            _driveLetter = driveLetter;
        }

        public string HWSerial
        {
            get { return _hwSerial; }
            set { _hwSerial = value; }
        }

        public string SWSerial
        {
            get { return _swSerial; }
            set { _swSerial = value; }
        }

        public string VolumeLabel
        {
            get { return _volumeLabel; }
        }

        public string DriveLetter
        {
            get { return _driveLetter; }
        }
    }
}
