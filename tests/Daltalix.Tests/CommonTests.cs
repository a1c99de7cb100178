using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Common.Algorithms;
using Daltalix.Measurement.Settings;
using Xunit;

namespace Daltalix.Tests
{
    public class CommonTests
    {
        [Fact]
        public void UnitConversionGivesBasicUnitsAsTheDriversUseThem()
        {
            UnitConversion units = new UnitConversion();
            // "10 kHz" in MHz is 10 / 1000 = 0.01.
            Assert.Equal(0.01, units.ConvertToBasicUnit("10 kHz", "MHz"), 9);
            // A bare number is taken as already being in the basic unit.
            Assert.Equal(30.0, units.ConvertToBasicUnit("30", "MHz"), 9);
            Assert.Equal(200.0, units.ConvertToBasicUnit("2 m", "cm"), 9);
            // The unit may follow the number without a space: 20 ms = 0.02 s.
            Assert.Equal(0.02, units.ConvertToBasicUnit("20ms", "s"), 9);
            Assert.Equal(1.5e9, units.ConvertFrequency("1.5 GHz", "Hz"), 3);
            Assert.Equal("k", UnitConversion.GetUnit("10k"));
            string header = "AF[dB/m]";
            // The bracketed unit is returned, and the header is cut down to the name through ref.
            Assert.Equal("dB/m", UnitConversion.GetUnitString(ref header));
            Assert.Equal("AF", header);
            // An unknown unit throws rather than being ignored.
            Assert.Throws<FormatException>(() => units.ConvertToBasicUnit("10 parsecs", "MHz"));
        }

        [Fact]
        public void StringToDoubleReadsInstrumentAnswersWhateverTheCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // de-AT uses a comma as its decimal separator, so reading with the current culture
            // would misread instrument answers.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-AT");
            try
            {
                // This is scientific notation with a sign and a trailing newline, as instruments
                // send it: 1.234 × 10^-1 = 0.1234.
                Assert.Equal(0.1234, Daltalix.Common.Utility.StringToDouble("+1.234E-001\n"), 9);
                // A comma answer is read as a decimal point too, and surrounding blanks are
                // ignored.
                Assert.Equal(0.5, Daltalix.Common.Utility.StringToDouble(" 0,5 "), 9);
                Assert.Equal(-47.25, Daltalix.Common.Utility.StringToDouble("-47.25"), 9);
                // Text after the number is not dropped; it throws.
                Assert.Throws<FormatException>(() => Daltalix.Common.Utility.StringToDouble("10 MHz"));
                double value;
                // Empty input is reported as false by the out overload instead of throwing.
                Assert.False(Daltalix.Common.Utility.StringToDouble("", out value));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void ParameterWrappersReadBackWhatTheyWrote()
        {
            DeviceDescriptionWrapper description = new DeviceDescriptionWrapper();
            description.AddParameter("Start", "30 MHz", typeof(double), "MHz");
            description.AddParameter("Detector", "Peak");
            description.AddDataPoint(30, -12.5);

            XmlDocument copy = new XmlDocument();
            // Reading back from a copy of the XML shows that every value lives in the element, not
            // in the wrapper object.
            copy.LoadXml(description.WrappedElement.OuterXml);
            DeviceDescriptionWrapper read = new DeviceDescriptionWrapper(copy.DocumentElement);

            Assert.Equal("Peak", read.GetParameter("Detector").Value.ToString());
            SettingsParameterWrapper start = read.GetParameter("Start");
            Assert.Equal("MHz", start.Unit);
            // ConvertedValue is the value in the parameter's own unit, MHz.
            Assert.Equal(30.0, start.ConvertedValue, 9);
            Assert.Single(read.DataPoints);
            Assert.Equal(-12.5, read.DataPoints[0].Y, 9);
        }

        [Fact]
        public void SmoothingAveragesTheNeighboursOfATraceOfEvenSteps()
        {
            // a 30 .. 31 MHz trace in 0.1 MHz steps (not all bit-equal) is smoothed as one span: 50 % averages 5 points
            TraceCopyObject trace = new TraceCopyObject();
            for (int i = 0; i <= 10; i++)
                trace.Add(30 + i * 0.1, i == 5 ? 1.0 : 0.0);
            // The single 1.0 at index 5 is averaged with four zero neighbours: 1 / 5 = 0.2.
            Assert.Equal(0.2, Smoothing.compute(trace, 50).YData[5], 9);
        }
    }
}
