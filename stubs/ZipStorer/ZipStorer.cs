// Stand-in for the single-file ZipStorer class that dotNETUtils named (not served by any registry):
// the members Daltalix calls, handing the zip work on to DotNetZip (Ionic.Zip).
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace dotNETUtils
{
    public class ZipStorer : IDisposable
    {
        public enum Compression : ushort { Store = 0, Deflate = 8 }

        public struct ZipFileEntry
        {
            public Compression Method;
            public string FilenameInZip;
            public DateTime ModifyTime;
            public string Comment;
            public long FileSize;
        }

        private ZipFile zip;
        private string path;
        private bool writing;

        public static ZipStorer Create(string filename, string comment)
        {
            ZipStorer storer = new ZipStorer();
            storer.zip = new ZipFile();
            storer.zip.Comment = comment;
            storer.path = filename;
            storer.writing = true;
            return storer;
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            ZipStorer storer = new ZipStorer();
            storer.zip = ZipFile.Read(filename);
            storer.path = filename;
            storer.writing = access != FileAccess.Read;
            return storer;
        }

        public void AddStream(Compression method, string filenameInZip, Stream source, DateTime modTime, string comment)
        {
            // the caller may close the source before the archive is written, so its bytes are taken now
            MemoryStream copy = new MemoryStream();
            source.CopyTo(copy);
            copy.Position = 0;
            ZipEntry entry = zip.AddEntry(filenameInZip, copy);
            entry.CompressionMethod = method == Compression.Store ? CompressionMethod.None : CompressionMethod.Deflate;
            entry.LastModified = modTime;
            entry.Comment = comment;
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> entries = new List<ZipFileEntry>();
            foreach (ZipEntry e in zip)
            {
                entries.Add(new ZipFileEntry
                {
                    Method = e.CompressionMethod == CompressionMethod.None ? Compression.Store : Compression.Deflate,
                    FilenameInZip = e.FileName,
                    ModifyTime = e.LastModified,
                    Comment = e.Comment,
                    FileSize = e.UncompressedSize
                });
            }
            return entries;
        }

        public bool ExtractFile(ZipFileEntry entry, string filename)
        {
            ZipEntry e = zip[entry.FilenameInZip];
            if (e == null)
                return false;
            string dir = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            using (FileStream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
                e.Extract(output);
            return true;
        }

        public void Close()
        {
            if (zip == null)
                return;
            if (writing)
                zip.Save(path);
            zip.Dispose();
            zip = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
