/*
 * Packs measurement files into a zip archive and unpacks one archive into temporary files. The
 * Encode overloads write with ZipStorer and Deflate, while Encode_old and DecodeToTemp use
 * Ionic.Zip. ZipFiles passes a folder's matching files to the multi-file Encode. DecodeToTemp
 * hands back the temp files it creates and leaves their cleanup to the caller.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace Daltalix.Common
{
    /// <summary>
    /// Encode and Decode methods for the C11 files
    /// </summary>
    public class Zip
    {
        private const string MSMNTFILE_C11_IN_ARCHIVE = "measurement_c11.cmf";

        /// <summary>
        /// The entry is always named "measurement", whatever the input file is called;
        /// FileShare.ReadWrite lets other processes keep writing the file while it is read.
        /// </summary>
        public static void Encode(String inFile, String outFile)
        {
            using (System.IO.FileStream fileToZip = new System.IO.FileStream(inFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                using (dotNETUtils.ZipStorer zip = dotNETUtils.ZipStorer.Create(outFile, "Daltalix 10 measurement"))
                {
                    zip.AddStream(
                        dotNETUtils.ZipStorer.Compression.Deflate,
                        "measurement",
                        fileToZip,
                        DateTime.Now,
                        "Measurement file");
                }
            }
        }

        /// <summary>
        /// Entries are named by each path exactly as passed in, and each input is closed after its
        /// AddStream call, so only one input file is open at a time.
        /// </summary>
        public static void Encode(String[] inFiles, String outFile)
        {
            using (dotNETUtils.ZipStorer zip = dotNETUtils.ZipStorer.Create(outFile, "Daltalix 10 measurement"))
            {
                foreach (String fileName in inFiles)
                {
                    using (System.IO.FileStream fileToZip = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        zip.AddStream(
                            dotNETUtils.ZipStorer.Compression.Deflate,
                            fileName,
                            fileToZip,
                            DateTime.Now,
                            null);
                    }
                }
            }
        }

        /// <summary>
        /// Matches only the folder's top level; the returned paths include the folder, so entry
        /// names include it too.
        /// </summary>
        public static void ZipFiles(String folder, String pattern, String outFile)
        {
            Encode(Directory.GetFiles(folder, pattern), outFile);
        }

        /// <summary>
        /// Ionic reads an added stream only during Save, so the stream is closed in finally, after
        /// Save.
        /// </summary>
        public static void Encode_old(String inFile, String outFile)
        {
            System.IO.FileStream fileToZip = new System.IO.FileStream(inFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("measurement", fileToZip);
                    zip.Save(outFile);
                }
            }
            finally
            {
                fileToZip.Close();
            }
        }

        /// <summary>
        /// Every stream stays open in openFiles until Save has read them all; null paths are
        /// skipped, and finally closes whatever was opened even if something throws.
        /// </summary>
        public static void Encode_old(String[] inFiles, String outFile)
        {
            List<Stream> openFiles = new List<Stream>();
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    foreach (String fileName in inFiles)
                    {
                        if (fileName != null)
                        {
                            System.IO.FileStream fileToZip = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                            openFiles.Add(fileToZip);
                            zip.AddEntry(fileName, fileToZip);
                        }
                    }
                    zip.Save(outFile);
                }
            }
            finally
            {
                foreach (Stream file in openFiles)
                {
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Throws on an empty archive or on any directory entry; otherwise returns one temp path
        /// per entry, in archive order.
        /// </summary>
        public static String[] DecodeToTemp(String inFile)
        {
            using (var zip = ZipFile.Read(inFile))
            {
                if (zip.Count == 0)
                {
                    throw new IOException("Error reading Daltalix file, no entries found.");
                }
                string[] tempfiles = new string[zip.Count];
                int i = 0;
                foreach (var entry in zip)
                {
                    if (entry.IsDirectory)
                    {
                        throw new Exception("Directory in the Daltalix zip file");
                    }
                    else
                    {
                        // GetTempFileName creates an empty file, so opening it with
                        // FileMode.Truncate succeeds; the stream is closed before the next entry
                        // is extracted.
                        string tempname = System.IO.Path.GetTempFileName();
                        FileStream outstream = new FileStream(tempname, FileMode.Truncate);
                        entry.Extract(outstream);
                        outstream.Close();
                        tempfiles[i++] = tempname;
                    }
                }
                return tempfiles;
            }
        }
    }
}
