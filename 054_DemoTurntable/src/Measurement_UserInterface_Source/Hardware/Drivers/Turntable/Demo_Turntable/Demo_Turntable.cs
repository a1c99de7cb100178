/*
 * Stands in for a turntable without touching any hardware: it reports a fixed XML device
 * description and only logs to the console when initialized or started. The host gets the
 * description from GetDescription, then passes a parameter wrapper to InitDevice and
 * StartMeasurement. Interrupt and Deinit do nothing, so the driver keeps no state between calls.
 */
using System;
using System.Xml;

using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Turntable.Demo
{
	[Driver]
	public class Demo_Turntable : DeviceDriver
	{
		public Demo_Turntable()
		{
			version = "0.9";
			name = "Demo";
		}

        public override string GetDescription()
        {
            // Builds the description as one literal XML string: an empty Parameters block and a
            // DeviceInfo block whose fields are all marked non-editable. Interface is None because
            // no connection is opened.
            return "<Devicedescription>\r\n" +
                               "                               <Parameters>                                                                          \r\n" +
                               "                               </Parameters>\r\n" +
                               "                               <DeviceInfo>                                      \r\n" +
                                   "                                   <Manufacturer editable='false'>\r\n" +
                                       "                                       <Value>Contoso Instruments</Value>\r\n" +
                                   "                                   </Manufacturer>                                                                                                                                                                                                       \r\n" +
                                       "                                   <Model editable='false'>\r\n" +
                                       "                                       <Value>Demo</Value>\r\n" +
                                   "                                   </Model>\r\n" +
                                   "                                   <Type editable='false'>\r\n" +
                                       "                                       <Value>Turntable</Value>\r\n" +
                                   "                                   </Type>                                  \r\n" +
                                   "                                   <Interface editable='false'>  \r\n" +
                                       "                                       <Value>None</Value>\r\n" +
                                   "                                   </Interface>\r\n" +
                               "                               </DeviceInfo>                                        \r\n" +
                          "                          </Devicedescription>";
        }

		public override void InitDevice(DeviceDescriptionWrapper parameters)
		{
			// Prints a banner first so the parameter dump below can be found in the console
			// output.
			Console.WriteLine("*** TURNTABLE INITIALIZED ***");

			// Writes the wrapped XML element that the caller passed in to the console, indented
			// one element per line, so the settings can be checked by eye.
			XmlTextWriter writer = new XmlTextWriter(Console.Out);
			writer.Formatting = Formatting.Indented;
			parameters.WrappedElement.WriteTo(writer);
			// Closing the writer flushes the dumped XML to the console.
			writer.Close();
		}

		protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
		{
            // Only logs the start, since there is no device to move.
            Console.WriteLine("*** TURNTABLE STARTED ***");
		}

		public override void Interrupt()
		{
		}

		public override void Deinit()
		{
		}
	}
}
