// Stand-in for JCS.OSVersionInfo (CodeProject "OSVersionInfo" by JCS, not served by any registry): the static
// members the About box reads, taken from Environment.OSVersion and the process/OS bitness.
using System;

namespace JCS
{
	public enum SoftwareArchitecture
	{
		Unknown = 0,
		Bit32 = 1,
		Bit64 = 2
	}

	public static class OSVersionInfo
	{
		/// <summary>Name of the operating system, e.g. "Windows 10" or "Unix".</summary>
		public static string Name
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				if (os.Platform == PlatformID.Win32NT)
				{
					Version v = os.Version;
					if (v.Major == 10) return "Windows 10";
					if (v.Major == 6 && v.Minor == 3) return "Windows 8.1";
					if (v.Major == 6 && v.Minor == 2) return "Windows 8";
					if (v.Major == 6 && v.Minor == 1) return "Windows 7";
					if (v.Major == 6 && v.Minor == 0) return "Windows Vista";
					if (v.Major == 5) return "Windows XP";
					return "Windows NT";
				}
				if (os.Platform == PlatformID.MacOSX) return "Mac OS X";
				if (os.Platform == PlatformID.Unix) return "Unix";
				return os.Platform.ToString();
			}
		}

		/// <summary>Edition; the platform string where no edition is known.</summary>
		public static string Edition
		{
			get { return Environment.OSVersion.Platform.ToString(); }
		}

		public static string ServicePack
		{
			get { return Environment.OSVersion.ServicePack ?? string.Empty; }
		}

		public static string VersionString
		{
			get { return Environment.OSVersion.Version.ToString(); }
		}

		public static SoftwareArchitecture OSBits
		{
			get { return Environment.Is64BitOperatingSystem ? SoftwareArchitecture.Bit64 : SoftwareArchitecture.Bit32; }
		}

		public static SoftwareArchitecture ProgramBits
		{
			get { return Environment.Is64BitProcess ? SoftwareArchitecture.Bit64 : SoftwareArchitecture.Bit32; }
		}
	}
}
