using System.Data;
using System.Windows.Forms;
using Daltalix.Measurement.Base;
using Xunit;

namespace Daltalix.Tests
{
    public class SettingsBaseTests
    {
        [Fact]
        public void DefaultsPassTheCheckAndAStepTableThatMissesTheRangeOpensItsDialog()
        {
            MeasurementSettingsMast settings = new MeasurementSettingsMast();
            bool passed = false;
            // Cancel answers every box, so an empty list means the default settings open none.
            Assert.Empty(TestSupport.Answering(DialogResult.Cancel, () => passed = settings.CheckSettings()));
            Assert.True(passed);
            Assert.Equal("Demo", settings.Mast.Name);

            DataTable steps = settings.FrequencyStep.Data;
            // Dropping every step whose Stop reaches 30 leaves the step table short of the range,
            // so the check must now fail.
            foreach (DataRow row in steps.Select("Stop >= 30"))
                steps.Rows.Remove(row);
            // the range error, then the parameter table to mend
            Assert.Equal(new[] { "Error", "Frequency step" }, TestSupport.Answering(DialogResult.Cancel, () => passed = settings.CheckSettings()));
            Assert.False(passed);

            settings.Locked = true;
            Assert.True(settings.Transmitter.Locked);
        }
    }
}
