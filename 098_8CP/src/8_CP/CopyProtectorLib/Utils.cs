/*
 * Lists disks from USBSerialNumber under readable keys and writes licence ID bytes into a folder,
 * returning false on null input or on a write error, which is reported through Messages.Error.
 */
using System;
using System.IO;

namespace CopyProtectorLib {
	public class Utils {
		public static System.Collections.Generic.SortedDictionary<string, DiskInfo> ReadDisks() {

			var disks = new System.Collections.Generic.SortedDictionary<string, DiskInfo>();
			var serial = new USBSerialNumber();
			var serialList = serial.GetDisks();
			foreach (var s in serialList) {
				// The key is the drive letter, a space and the bracketed volume label, and
				// SortedDictionary.Add throws on a repeated key.
				disks.Add(s.DriveLetter + " [" + s.VolumeLabel + "]", s);
			}
			return disks;
		}

		/// <summary>
		/// Writes IDLicence.
		/// </summary>
		/// <param name="serialNo">Serial number of flashcard.</param>
		/// <param name="path">Path to destination file.</param>
		public static bool WriteIDLicence(string serialNo, string path) {
			if (serialNo == null || path == null) {
				return false;
			}
			byte[] str;
			try {
				str = Crypto.CreateHash(Crypto.StringToBytes(serialNo));
				// path is joined without a separator, so it must end with one for licence.id to
				// land inside the folder.
				FileOperations.WriteBytesToFile(path + "licence.id", str);
				return true;
			} catch (Exception e) {
				Messages.Error(e.Message);
			}
			return false;
		}

		public static bool WriteIDLicence(byte[] serialNoHash, string path) {
			if (serialNoHash == null || path == null) {
				return false;
			}

			try {
				FileOperations.WriteBytesToFile(path + "licence.id", serialNoHash);
				return true;
			} catch (Exception e) {
				Messages.Error(e.Message);
			}
			return false;
		}

	}
}
