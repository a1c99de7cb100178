using System;
using Microsoft.Win32;

namespace Daltalix
{
    /// <summary>
    /// Versions of installed runtimes as the registry records them (About box, NI-VISA check at start).
    /// </summary>
    public static class SystemRegistry
    {
        private static readonly string[] VISA_KEYS =
        {
            @"SOFTWARE\National Instruments\NI-VISA\CurrentVersion",
            @"SOFTWARE\WOW6432Node\National Instruments\NI-VISA\CurrentVersion"
        };

        private const string DOTNET_KEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        /// <summary>
        /// Version of the installed NI-VISA runtime ("18.0.0"), or null when it is not installed.
        /// </summary>
        public static string GetVISAVersion()
        {
            foreach (string keyName in VISA_KEYS)
            {
                string version = ReadValue(keyName, "Version");
                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }
            }
            return null;
        }

        /// <summary>
        /// Version of the installed .NET Framework 4 (the running CLR's version where the registry has none).
        /// </summary>
        public static string GetDotNetVersion()
        {
            string version = ReadValue(DOTNET_KEY, "Version");
            if (string.IsNullOrEmpty(version))
            {
                version = Environment.Version.ToString();
            }
            return version;
        }

        private static string ReadValue(string keyName, string valueName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    return key == null ? null : key.GetValue(valueName) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
