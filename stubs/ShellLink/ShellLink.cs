// Stand-in for the vbAccelerator ShellLink class (a COM wrapper around Windows' IShellLink, not served by any
// registry): the members dotNETUtils.FileIO.appShortcutToDesktop calls. Save writes a minimal .lnk file
// (MS-SHLLINK header plus the relative-path and working-directory strings).
using System;
using System.IO;
using System.Text;

namespace vbAccelerator.Components.Shell
{
    public class ShellLink : IDisposable
    {
        public enum LinkDisplayMode : uint { edmNormal = 1, edmMinimized = 7, edmMaximized = 3 }

        public string Target { get; set; }
        public string WorkingDirectory { get; set; }
        public LinkDisplayMode DisplayMode { get; set; } = LinkDisplayMode.edmNormal;

        public void Save(string linkFile)
        {
            const uint HasRelativePath = 0x08, HasWorkingDir = 0x10, IsUnicode = 0x80;
            using (BinaryWriter w = new BinaryWriter(File.Create(linkFile)))
            {
                w.Write(0x4C);                                                      // header size
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray()); // link CLSID
                w.Write(HasRelativePath | HasWorkingDir | IsUnicode);
                w.Write(0u);                                                        // file attributes
                w.Write(new byte[24]);                                              // creation/access/write times
                w.Write(0u);                                                        // file size
                w.Write(0);                                                         // icon index
                w.Write((uint)DisplayMode);
                w.Write((ushort)0);                                                 // hot key
                w.Write(new byte[10]);                                              // reserved
                WriteString(w, Target ?? "");
                WriteString(w, WorkingDirectory ?? "");
            }
        }

        private static void WriteString(BinaryWriter w, string s)
        {
            w.Write((ushort)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        public void Dispose()
        {
        }
    }
}
