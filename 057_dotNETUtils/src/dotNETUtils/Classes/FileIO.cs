/*
 * Static helpers for local file work: extracting a zip archive through ZipStorer, saving and
 * loading objects with BinaryFormatter, copying a file in chunks with optional progress and
 * cancellation, writing desktop shortcuts, and copying directory trees. The methods share no
 * state, and each one opens and closes its own streams or handles. The nested CurrentMillis class
 * gives milliseconds since the Unix epoch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using vbAccelerator.Components.Shell;
using System.Net.Cache;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;

namespace dotNETUtils
{
    public class FileIO
    {

        #region zip files
        /// <summary>
        /// Reads the archive's central directory once, then walks the entries in order. Folder
        /// entries become directories and file entries are extracted under targetDir. The archive
        /// is closed only after the loop.
        /// </summary>
        public static void unzip(string zipfile, string targetDir)
        {
            // unzip files
            ZipStorer zip = ZipStorer.Open(zipfile, FileAccess.Read);
            List<ZipStorer.ZipFileEntry> dir = zip.ReadCentralDir();
            string rootDir;

            foreach (ZipStorer.ZipFileEntry entry in dir)
            {
                rootDir = Path.GetFullPath(Path.Combine(targetDir, entry.FilenameInZip));
                // Both paths are normalized, and the target gets exactly one trailing separator
                // before the prefix test. For example, with targetDir C:\out an entry ..\a.txt
                // resolves to C:\a.txt, which lacks the C:\out\ prefix, so that entry is skipped.
                if (!rootDir.StartsWith(Path.GetFullPath(targetDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) continue;
                if (String.IsNullOrEmpty(Path.GetFileName(entry.FilenameInZip))) // no file name - is directory
                {
                    Directory.CreateDirectory(rootDir);
                }
                else
                {
                    Console.WriteLine("Extracting: " + rootDir);
                    zip.ExtractFile(entry, rootDir);
                }
            }
            zip.Close();
        }
        #endregion


        #region writing objects itself
        /// <summary>
        /// FileMode.Create truncates an existing file, so the file ends up holding only the
        /// serialized graph of o.
        /// </summary>
        public static void writeObjectToFile(Object o, string file)
        {
            Stream s = File.Open(file, FileMode.Create);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(s, o);
            s.Close();
        }
        public static Object readObjectFromFile(string file)
        {
            Stream s = File.Open(file, FileMode.Open);
            BinaryFormatter bf = new BinaryFormatter();
            // Type resolution during deserialization goes through KnownTypesBinder instead of the
            // formatter's default lookup.
            bf.Binder = new KnownTypesBinder();
            Object o = bf.Deserialize(s);
            s.Close();
            return o;
        }
        #endregion


        #region transfer files
        /// <summary>
        /// Returns silently when either path is null. Any existing destination is deleted first,
        /// because FileMode.CreateNew cannot open an existing file.
        /// </summary>
        public static void transferFile(string fi, string fo, TaskMonitor pd)
        {
            if (fi == null || fo == null)
                return;
            if (File.Exists(fo))
                File.Delete(fo);
            using (FileStream fSource = new FileStream(fi, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fDestination = new FileStream(fo, FileMode.CreateNew))
                {
                    byte[] buffer = new byte[8 * 1024]; // 8 * 1024 = 8192
                    int bytesRead;
                    int doneLength = 0;
                    // Progress is cumulative: for a 20000-byte source the monitor sees 8192,
                    // 16384, then 20000 out of 20000.
                    while ((bytesRead = fSource.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        fDestination.Write(buffer, 0, bytesRead);
                        doneLength += bytesRead;
                        if (pd != null)
                        {
                            // Cancellation is checked only after a chunk is written, so the
                            // destination keeps every byte copied so far.
                            if (pd.IsCanceled())
                                break;
                            pd.UpdateProgress(doneLength, fSource.Length);
                        }
                    }
                }
            }
        }
        #endregion



        #region desktop shortcuts
        public static void appShortcutToDesktop(string linkName, string app)
        {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Deleting an existing .lnk first means Save writes a fresh shortcut with these
            // settings.
            string shortcutName = desktopPath + @"\" + linkName + @".lnk";
            if (File.Exists(shortcutName))
                File.Delete(shortcutName);
            using (ShellLink shortcut = new ShellLink())
            {
                shortcut.Target = app;
                shortcut.WorkingDirectory = Path.GetDirectoryName(app);
                shortcut.DisplayMode = vbAccelerator.Components.Shell.ShellLink.LinkDisplayMode.edmNormal;
                shortcut.Save(shortcutName);
            }
        }

        /// <summary>
        /// Writes a minimal Internet Shortcut file. Because append is false, it replaces any
        /// desktop file of the same name.
        /// </summary>
        void urlShortcutToDesktop(string linkName, string linkUrl)
        {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            using (StreamWriter writer = new StreamWriter(desktopPath + @"\" + linkName + @".url", false))
            {
                writer.WriteLine("[InternetShortcut]");
                writer.WriteLine("URL=" + linkUrl);
                writer.Flush();
            }
        }
        #endregion



        #region folder operations 
        public static class CurrentMillis
        {
            private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            /// <summary>
            /// The cast drops the fractional milliseconds.
            /// </summary>
            public static long Millis { get { return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds; } }
        }

        /// <summary>
        /// Throws if the source is missing, creates the destination when needed, and copies the
        /// top-level files. When recursively is true, it repeats this for each subfolder into a
        /// same-named destination subfolder.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool recursively)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // if no destination
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // copy the files
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo f in files)
            {
                string temppath = Path.Combine(destDirName, f.Name);
                // Passing true overwrites files that already exist in the destination.
                f.CopyTo(temppath, true);
            }

            // if recursive copy subfolders
            if (recursively)
            {
                DirectoryInfo[] dirsinfo = dir.GetDirectories();
                foreach (DirectoryInfo dirinfo in dirsinfo)
                {
                    string temppath = Path.Combine(destDirName, dirinfo.Name);
                    DirectoryCopy(dirinfo.FullName, temppath, recursively);
                }
            }
        }
        #endregion
    }
}
