/*
 * Plugin helpers that save a measurement by serializing it to XML and zipping that XML first with
 * any extra data files, then load it back by unzipping and handing the first entry to the plugin
 * as XML and the rest as data files. The helpers also do raw XmlSerializer reads and writes, and
 * search the drives for a licence file that validates against a public key and each disk's serial.
 * The disk list is kept in a static field, filled on the first licence lookup and reused after
 * that.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using CopyProtectorLib;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
                
namespace Daltalix.Plugins
{
    /// <summary>
    /// plugin utility methods
    /// </summary>
    public class Utils
    {
        public const string MSMNTLOADTMP_FILE = "loadmsmnt.tmp";
        public const string MSMNTSAVETMP_FILE = "savemsmnt.tmp";
        public const string TARGET_LICENCES_DIR = "licences";
        public const string LICENCE_FILE_EXTENSION = "lic";

        /// <summary>
        /// Filled by the first call to GetValidLicence with a non-empty key, then reused, so later
        /// calls scan the same disk list.
        /// </summary>
        private static List<DiskInfo> cachedDisks;

        /// <summary>
        /// Reports UTF-8 as its encoding, so XmlSerializer writes encoding="utf-8" in the XML
        /// declaration instead of the UTF-16 a plain StringWriter reports.
        /// </summary>
        public class StringWriterUtf8: StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        /// <summary>
        /// Only PluginBase instances are saved; other IMeasurement implementations are ignored.
        /// </summary>
        public static void AutoSave(IMeasurement plugin)
        {
            if (plugin is PluginBase)
            {
                PluginBase pluginBase = plugin as PluginBase;
                pluginBase.isModified = true;
                string dir = Daltalix.Common.Paths.SESSION_DIR;
                // The file name comes from the plugin's position in the loaded list: index 2 gives
                // "measurement_2.cmf", and a plugin not in the list gives "measurement_-1.cmf".
                int plugIndex = PluginInfo.LoadedMeasurements.IndexOf(plugin);
                // Plain concatenation, so SESSION_DIR must already end with a directory separator.
                string file = dir + "measurement_" + plugIndex + ".cmf";
                SavePluginToZipFile(plugin, file);
                // Records the write time of the file just written, so the session date matches the
                // saved archive.
                pluginBase.GetGenericSettings().SessionDate = File.GetLastWriteTimeUtc(file);
            }
        }

        /// <summary>
        /// Returns the plugin's SaveToXml code; only 0 leads to an archive being written, and the
        /// temporary XML file is deleted whether or not it succeeded.
        /// </summary>
        public static byte SavePluginToZipFile(IMeasurement plugin, string file)
        {
            string tmpSave = Path.GetTempFileName();
            byte result = plugin.SaveToXml(tmpSave);
            if (result == 0)
            {
                string[] additionals = plugin.GetAdditionalDataFiles();
                if (additionals != null)  // check to avoid exception
                {
                    // The XML goes first in the archive because LoadPluginFromZipFile treats entry
                    // 0 as the XML and every later entry as an additional data file.
                    string[] srcFiles = new string[additionals.Length + 1];
                    srcFiles[0] = tmpSave;
                    Array.Copy(additionals, 0, srcFiles, 1, additionals.Length);
                    Zip.Encode(srcFiles, file);
                }
                else
                {
                    Zip.Encode(tmpSave, file);
                }
            }

            File.Delete(tmpSave);
            return result;
        }

        /// <summary>
        /// loads measurement from passed zip file
        /// </summary>
        /// <param name="plugin">plugin that loads the measurement</param>
        /// <param name="file">name of zip file</param>
        public static void LoadPluginFromZipFile(IMeasurement plugin, string file)
        {
            if (plugin != null)
            {
                string[] allFiles = Zip.DecodeToTemp(file);
                if ((allFiles != null) && (allFiles.Length > 0))
                {
                    plugin.LoadFromXml(allFiles[0]);
                    // Additional data files are only passed back when the archive holds more than
                    // the XML entry.
                    if (allFiles.Length > 1)
                    {
                        string[] adds = new string[allFiles.Length - 1];
                        Array.Copy(allFiles, 1, adds, 0, allFiles.Length - 1);
                        plugin.SetAdditionalDataFiles(adds);
                    }
                }
            }
        }

        /// <summary>
        /// serialize to Xml
        /// </summary>
        public static void SaveToXml(string file, Object objectToSave, Type objectToSaveType)
        {
            StringWriter s = null;

            XmlSerializer xx = new XmlSerializer(objectToSaveType);
            s = new StringWriterUtf8();

            xx.Serialize(s, objectToSave);
            
            // strip leading and trailing whitespace of each line
            string outputRaw = s.ToString();
            // In multiline mode this removes whitespace runs at line starts and line ends, such as
            // the serializer's indentation.
            Regex rNoverlap = new Regex(@"^\s+|\s+$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            string outputAll = "";
            // outputAll stays empty unless the pattern matched.
            if (rNoverlap.IsMatch(outputRaw))
            {
                outputAll = rNoverlap.Replace(outputRaw, "");
            }

            // SAVE WITH FILE STREAM
            StreamWriter fw = new StreamWriter(file);
            try
            {
                // The StreamWriter(path) constructor writes UTF-8, which agrees with the encoding
                // named in the declaration from StringWriterUtf8.
                char[] bwrite = outputAll.ToCharArray();
                fw.Write(bwrite, 0, bwrite.Length);
                fw.Close();
            }
            finally
            {
                if (fw != null)
                {
                    ((IDisposable)fw).Dispose();
                }
            }
        }

        /// <summary>
        /// deserialize object directly from xml file
        /// </summary>
        [Obsolete()]
        private static object deserializeFromInvalidFile(Object file, Type objectTypeToLoad)
        {
            XmlSerializer xx = new XmlSerializer(objectTypeToLoad);

            // LOAD WITH FILE STREAM
            StreamReader srw = new StreamReader((string)file);
            // Reads the XML straight from the file with no cleaning, unlike LoadFromXml, which
            // filters the text first.
            object fromFile;
            try
            {
                fromFile = xx.Deserialize(srw);
                srw.Close();
            }
            finally
            {
                if (srw != null)
                {
                    ((IDisposable)srw).Dispose();
                }
            }
            return fromFile;
        }
        
        /// <summary>
        /// deserialize from Xml
        /// </summary>
        public static object LoadFromXml(string file, Type objectTypeToLoad)
        {
            string s;

            // LOAD WITH TEXT READER
            StreamReader r = new StreamReader(file);
            // The whole file is read into a string so that character references can be removed
            // before the XML is parsed.
            s = r.ReadToEnd();
            r.Close();

            // check for other illegal chars
            s = s.Replace("&#x8;", "");
            s = s.Replace("&#x13;", "");

            return new XmlSerializer(objectTypeToLoad).Deserialize(new StringReader(s));
        }

        /// <summary>
        /// Check to see whether there is a valid licence file available. If there is, this method returns it. If not it returns null
        /// </summary>
        public static Licence GetValidLicence(string publicKey)
        {
            // A null or empty key skips the search and returns null.
            if (publicKey != null && publicKey != string.Empty)
            {
                // get any licences inserted USB memory sticks
                USBSerialNumber sn = new USBSerialNumber();
                // Get all disks including Disks that are not USB
                if (cachedDisks == null)
                {
                    cachedDisks = sn.GetDisks(true);
                }
                sn = null;
                // Scan all the disks
                foreach (DiskInfo d in cachedDisks)
                {
                    // find any dir licences if so then validate them till you find
                    // a correct licence or note found
                    string target_licences = d.DriveLetter + Path.DirectorySeparatorChar + TARGET_LICENCES_DIR + Path.DirectorySeparatorChar;
                    if (Directory.Exists(target_licences))
                    {
                        string[] files = Directory.GetFiles(target_licences, "*.lic");
                        Licence l;
                        for (int i = 0; i < files.Length; i++)
                        {
                            // Each file is checked against this disk's serial and the public key;
                            // the first one that yields a licence is returned, and the search goes
                            // through disks in the order GetDisks returned them.
                            l = Licence.ValidateLicenceFile(files[i], d.SWSerial, publicKey);
                            if (l != null)
                            {
                                return l;
                            }
                        }
                    }
                }
            }
            return null;
        }


    }
}
