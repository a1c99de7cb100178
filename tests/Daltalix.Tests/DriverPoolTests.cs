using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Daltalix.Hardware.Common;
using Xunit;

namespace Daltalix.Tests
{
    public class DriverPoolTests
    {
        /// <summary>bin/drivers of the repo, found from the test assembly (tests/Daltalix.Tests/bin/ -> ../../../bin).</summary>
        internal static string DriversDir
        {
            get
            {
                // CodeBase is where the assembly was built even when the runner shadow-copies it,
                // so the relative path reaches the repo's bin.
                string here = Path.GetDirectoryName(new Uri(typeof(DriverPoolTests).Assembly.CodeBase).LocalPath);
                string dir = Path.GetFullPath(Path.Combine(here, "..", "..", "..", "bin", "drivers"));
                Assert.True(Directory.Exists(dir), dir + " is missing: build the driver projects first");
                return dir;
            }
        }

        [Fact]
        public void EveryDriverAssemblyIsFoundWithTheModelsItsDescriptionNames()
        {
            string dir = DriversDir;
            DeviceDriverPool pool = new DeviceDriverPool(dir);
            string[] dlls = Directory.GetFiles(dir, "Daltalix.Hardware.Drivers*.dll", SearchOption.AllDirectories);
            // A floor rather than an exact count, so added drivers do not break the test.
            Assert.True(dlls.Length >= 43, "driver assemblies found: " + dlls.Length);

            foreach (string dll in dlls)
            {
                // Plain string equality: the pool must store DRIVERDLL spelled as
                // Directory.GetFiles returns it under the same directory.
                List<string> found = pool.DriverTable.Rows.Cast<System.Data.DataRow>()
                    .Where(r => (string)r[DeviceDriverPool.DRIVERDLL] == dll)
                    .Select(r => (string)r[DeviceDriverPool.DEVICEMODEL]).OrderBy(m => m).ToList();
                Assert.True(found.Count > 0, "the pool lists no device of " + dll);
                Assert.Equal(DescribedModels(dll), found);
            }
        }

        // The models the driver's own description names (Model/Values/Val, else Model/Value), without [ ].
        private static List<string> DescribedModels(string dll)
        {
            // Single throws unless the assembly holds exactly one concrete IDevice type carrying
            // DriverAttribute, inherited or declared.
            Type type = Assembly.LoadFrom(dll).GetTypes().Single(t => !t.IsAbstract
                && t.IsDefined(typeof(DriverAttribute), true) && typeof(IDevice).IsAssignableFrom(t));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(((IDevice)Activator.CreateInstance(type)).GetDescription());
            XmlNodeList models = doc.SelectNodes("//DeviceInfo/Model/Values/Val");
            // A description with one model has no Values list, only Model/Value.
            if (models.Count == 0) models = doc.SelectNodes("//DeviceInfo/Model/Value");
            // Both lists are sorted, so the order of models in the description does not matter.
            return models.Cast<XmlNode>().Select(n => n.InnerText.Replace("[", "").Replace("]", "")).OrderBy(m => m).ToList();
        }
    }
}
