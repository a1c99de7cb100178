using System;
using System.IO;
using Daltalix.Common;
using Ionic.Zip;

namespace Daltalix
{
    /// <summary>
    /// Reading a measurement file (.cmf) for frmMain: the archive's entries as temp files, and the name check between
    /// the measurement a file holds and an installed plug-in.
    /// </summary>
    public static class DaltalixHelpers
    {
        /// <summary>
        /// The entry Daltalix 11 (Elvadex) puts its measurement under; a Daltalix 10 file never holds it.
        /// </summary>
        private const string MSMNTFILE_C11_IN_ARCHIVE = "measurement_c11.cmf";

        /// <summary>
        /// Extracts every entry of the .cmf archive to a temp file (the settings XML first, then the additional data
        /// files). A file written by Daltalix 11 raises ElvadexLoadException.
        /// </summary>
        public static string[] ElvadexLoad(string file)
        {
            using (ZipFile zip = ZipFile.Read(file))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (Path.GetFileName(entry.FileName) == MSMNTFILE_C11_IN_ARCHIVE)
                    {
                        throw new ElvadexLoadException(file);
                    }
                }
            }
            return Zip.DecodeToTemp(file);
        }

        /// <summary>
        /// Whether the measurement name of an installed plug-in is the one a file was written by.
        /// </summary>
        public static bool IsSameClassname(string pluginName, string measurementName)
        {
            return string.Equals(pluginName, measurementName, StringComparison.Ordinal);
        }
    }
}
