/*
 * Reads disk serial numbers, drive letters and volume labels through WMI queries. GetDisks walks
 * each disk drive to its partitions and then to their logical disks, building one DiskInfo per
 * drive letter, and GetDisks(bool) keeps that list in a static cache.
 * getSerialNumberFromDriveLetter normalises the letter into a field, then FindSerialNumber reads
 * that field and stores its result in another, so the two must run in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace CopyProtectorLib
{
    public class USBSerialNumber
    {
        /// <summary>
        /// Static, so every instance reads and replaces the same list.
        /// </summary>
        private static List<DiskInfo> _cachedDisks = new List<DiskInfo>();
        private string _driveletter;
        private string _serialnumber;

        /// <summary>
        /// Keys are drive letters in sorted order; any type other than 1 or 2 yields an empty
        /// dictionary, and every disk WMI reports is included, not only USB ones.
        /// </summary>
        public SortedDictionary<string, string> getAllUSBSerialNumbers(byte type)
        {
            // type - 1 - get SW serial number
            //type - 2 - get HW serial number

            var info = new SortedDictionary<string, string>();
            // Queries WMI afresh instead of using the cache.
            foreach (var disk in GetDisks())
            {
                switch (type)
                {
                    case 1:
                        info.Add(disk.DriveLetter, disk.SWSerial);
                        break;
                    case 2:
                        info.Add(disk.DriveLetter, disk.HWSerial);
                        break;
                }
            }

            return info;
        }

        public static string GetSWSerialFromDrive(ManagementObject drive)
        {
            if (drive != null)
            {

                // Only the object's path text is used here, via ToString, and CutSerialNumber
                // takes the tail of that text.
                var obj = new ManagementObject("Win32_PhysicalMedia.Tag='" +
                                               drive["PNPDeviceID"] + "'");
                return (string)CutSerialNumber(obj.ToString());
            }
            return string.Empty;

        }

        public static string GetHWSerialFromDrive(ManagementObject drive)
        {
            if (drive != null)
            {
                var obj = new ManagementObject("Win32_PhysicalMedia.Tag='" +
                                               drive["DeviceID"] + "'");
                return (obj["SerialNumber"]).ToString();
            }

            return string.Empty;
        }

        public static string GetVolumeLabelFromDriveLetter(string driveLetter)
        {
            var result = string.Empty;
            if (driveLetter != null)
            {
                // Backslashes and single quotes are escaped so the letter can sit inside the
                // quoted WQL string; if several rows match, the last row's VolumeName wins.
                var searcher = new ManagementObjectSearcher("SELECT * From Win32_LogicalDisk where Name='" + driveLetter.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator =
                    searcher.Get().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    result = enumerator.Current["VolumeName"].ToString();
                }
            }

            }
            return result;
        }

        public List<DiskInfo> GetDisks(bool useCache)
        {
            // Rebuilds when caching is off, when the cache is empty, or when any cached drive
            // letter no longer exists as a directory.
            if (!useCache || _cachedDisks.Count == 0)
            {
                _cachedDisks = GetDisks();
            }
            else
            {
                foreach (var di in _cachedDisks)
                {
                    if (!Directory.Exists(di.DriveLetter))
                    {
                        _cachedDisks = GetDisks();
                        break;
                    }
                }
            }
            return _cachedDisks;
        }

        public List<DiskInfo> GetDisks()
        {
            var resultList = new List<DiskInfo>();

            var wdSearcher = new ManagementObjectSearcher("select * from Win32_DiskDrive");
            foreach (ManagementObject wdManagementObject in wdSearcher.Get())
            {
                var pdSearcher =
                    new ManagementObjectSearcher(
                        "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + wdManagementObject["DeviceID"] +
                        "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                foreach (ManagementObject pdManagementObject in pdSearcher.Get())
                {
                    var ldSearcher =
                        new ManagementObjectSearcher(
                            "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + pdManagementObject["DeviceID"] +
                            "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                    
                    foreach (ManagementBaseObject ldManagementObject in ldSearcher.Get())
                    {
                        // One entry per logical disk, so a physical disk with two volumes gives
                        // two DiskInfo objects built from the same drive object.
                        var driveLetter = ((ManagementObject) ldManagementObject)["Name"].ToString();
                        resultList.Add(new DiskInfo(wdManagementObject, driveLetter));
                    }
                    
                }
            }
            return resultList;
        }

        private static string CutSerialNumber(object sn)
        {
            // Takes the segment after the last backslash and cuts it at the first '&', e.g.
            // "USBSTOR\DISK&VEN_A\1234&0" gives "1234&0", then "1234".
            var snLen = ((string)sn).Split('\\').Length - 1;
            return ((string)((string)sn).Split('\\')[snLen]).Split('&')[0];
        }

        public string getSerialNumberFromDriveLetter(string driveLetter)
       {
	        // Upper-cased and given a colon, e.g. "e" becomes "E:", to match the logical disk
	        // names compared in FindSerialNumber.
	        _driveletter = driveLetter.ToUpper();
	
	        if (!_driveletter.Contains(":"))
	        {
		        _driveletter += ":";
	        }

	        FindSerialNumber();

	        // Only assigned on a match, so this is the last serial this instance found, or null
	        // before any.
	        return _serialnumber;
       }

        private void FindSerialNumber()
        {
	        ManagementObjectSearcher
		        searcherB = new ManagementObjectSearcher(
			        "SELECT * FROM Win32_LogicalDiskToPartition");

	        foreach (ManagementObject obj in searcherB.Get())
	        {
		        // For a reference such as Win32_LogicalDisk.DeviceID="E:" this yields E:.
		        var dependent = ExtractQuoted(obj["Dependent"].ToString());

		        // A partition such as "Disk #1, Partition #0" keeps "Disk #1" before the comma,
		        // and dropping the six-character "Disk #" prefix leaves the index "1".
		        var drive = (ExtractQuoted(obj["Antecedent"].ToString()).Split(',')[0])
			        .Remove(0, 6).Trim();

		        if (dependent == _driveletter)
		        {
			        ManagementObjectSearcher
				        searcherA = new ManagementObjectSearcher(
					        "SELECT * FROM Win32_DiskDrive");

			        foreach (ManagementObject obj2 in searcherA.Get())
			        {
				        // Needs the physical drive with that index and a USB interface; both tests
				        // run, since & does not short-circuit.
				        if ((obj2["Name"].ToString() == "\\\\.\\PHYSICALDRIVE" + drive)
					        & (obj2["InterfaceType"].ToString() == "USB"))
				        {
					        _serialnumber = (string)CutSerialNumber(obj2["PNPDeviceID"].ToString());
				        }
			        }
		        }
	        }
        }

        private string ExtractQuoted(string text)
        {
	        // Returns the text between the first two double quotes; input without two of them
	        // makes Substring throw.
	        var start = text.IndexOf("\"");
	        var end = text.IndexOf("\"", start + 1);
	        return text.Substring(start + 1, end - start - 1);
        }
    }
}
