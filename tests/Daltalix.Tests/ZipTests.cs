using System.IO;
using Daltalix.Common;
using Xunit;

namespace Daltalix.Tests
{
    public class ZipTests
    {
        [Fact]
        public void EncodeThenDecodeGivesBackTheFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string a = Path.Combine(dir, "a.xml"), b = Path.Combine(dir, "b.png"), cmf = Path.Combine(dir, "m.cmf");
            File.WriteAllText(a, "<PluginSettings><Name>CableLoss</Name></PluginSettings>");
            // Raw bytes with zeros check that binary content comes back unchanged.
            File.WriteAllBytes(b, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0, 1, 2 });

            Zip.Encode(new[] { a, b }, cmf);
            // Files come back in the order given to Encode: index 0 is a.xml, index 1 is b.png.
            string[] files = Zip.DecodeToTemp(cmf);

            Assert.Equal(2, files.Length);
            Assert.Equal(File.ReadAllText(a), File.ReadAllText(files[0]));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(files[1]));
        }
    }
}
