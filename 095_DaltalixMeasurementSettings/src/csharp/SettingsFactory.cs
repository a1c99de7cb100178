/*
 * Builds default settings for a measurement setup: XML elements holding default values, Params
 * tables of per-frequency-segment device parameters, DeviceSettings for demo instruments, and
 * GenericPlugin objects with a description XML. getSettingsOfType is the entry point that takes a
 * template object, looks at its runtime type and its name, and hands back a freshly built default
 * of the matching kind, or null when nothing matches. Every builder creates new XmlDocument, table
 * and plugin objects on each call, so two calls never share an instance. The Params tables share
 * one layout: a segment number plus frequency start and stop columns captioned in MHz, followed by
 * device-specific columns, each with a default value and a unit in its caption.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;

namespace Daltalix.Measurement.Settings
{	
	public partial class SettingsFactory
	{
		/// <summary>
		/// These names are used both as Params.Name and as the table name in the builders, and
		/// getSettingsOfType compares Params.Name against them. Changing one constant therefore
		/// changes the builder output and the dispatch together.
		/// </summary>
		public static readonly string MAST_PARAMS = "MastParameters";
		public static readonly string RECEIVER_PARAMS = "ReceiverParameters";
		public static readonly string TRANSMITTER_PARAMS = "TransmitterParameters";
		public static readonly string LIMIT_PARAMS = "Limit";

		/// <summary>
		/// Field initializer, so the language resource is fetched once for each SettingsFactory
		/// instance that is created.
		/// </summary>
		private System.Resources.ResourceManager _resources = Daltalix.Common.Loader.getLanguageResource();

		//************************************

		public SettingsFactory()
		{									
			
		}
				
		/// <summary>
		/// Dispatches on the template's runtime type first and its name second, then returns a new
		/// default object of the same kind. For example, a Params whose Name is "Limit" yields
		/// getLimitParams(), and an XmlElement named "FrequencyRange" yields
		/// getFrequencyRangeSettings(). Any type or name without a branch falls through to the
		/// final null.
		/// </summary>
		public object getSettingsOfType(object o)
		{
			// Returning here keeps the GetType calls below from running on null.
			if (o == null)
			{
				return null;
			}

			// IsAssignableFrom lets subclasses of Params match. The DeviceSettings, GenericPlugin
			// and XmlElement branches below use exact type equality, so a subclass of those types
			// falls through to null.
			if (typeof(Params).IsAssignableFrom(o.GetType()))
			{
				Params p = (Params)o;


				// Plain string equality is case-sensitive, so "limit" does not match LIMIT_PARAMS.
				if (p.Name == TRANSMITTER_PARAMS)
				{
					return this.getTransmitterParams();
				}
				else if (p.Name == RECEIVER_PARAMS)
				{
					return this.getReceiverParams();
				}
				else if (p.Name == MAST_PARAMS)
				{
					return this.getMastParams();
				}
				else if (p.Name == LIMIT_PARAMS)
				{
					return this.getLimitParams();
				}
				else if (p.Name == "FrequencyStep")
				{
					// This literal must stay equal to the Name set in both
					// getFrequencyStepSettings overloads, or round-tripping a frequency-step
					// Params returns null.
					return this.getFrequencyStepSettings();
				}
            }
			else if (o.GetType() == typeof(DeviceSettings))
			{
				// The cast is safe because the branch condition checked for this exact type.
				DeviceSettings dev = (DeviceSettings)o;

				// These Type strings match the first argument the dummy builders pass to
				// DeviceSettings. "Positioner" has no branch, so getNonePositionerSettings is
				// reached only by calling it directly.
				if (dev.Type == "Transmitter")
				{
					return this.getDummyTransmitterSettings();
				}
				else if (dev.Type == "Receiver")
				{
					return this.getDummyReceiverSettings();
				}
				else if (dev.Type == "Mast")
				{
					return this.getDummyMastSettings();
				}
			}
			else if (o.GetType() == typeof(GenericPlugin))
			{
                GenericPlugin plugin = (GenericPlugin)o;
                // Names must match the setName values used in the builders below. "CableLoss"
                // dispatches to getCableLossSettings and not to getCableLossFactorSettings, and
                // "ReferenceAntennaFactor" has no branch here.
                if (plugin.getName() == "DualAntennaFactor")
                {
                    return this.getDualAntennaSettings();
                }
                else if (plugin.getName() == "ProtectiveAttenuator")
                {
					return this.getProtectiveAttenuatorSettings();
				}
				else if (plugin.getName() == "CableLoss")
				{
                    return this.getCableLossSettings();
                }
				else if (plugin.getName() == "TransmitAntennaFactor")
				{
					return this.getTransmitAntennaFactorSettings();
				}
				else if (plugin.getName() == "ReceiveAntennaFactor")
				{
					return this.getReceiveAntennaFactorSettings();
				}
				else if (plugin.getName() == "GeometrySpecificCorrectionFactor")
				{
					return this.getGSCFSettings();
				}
				else if (plugin.getName() == "SiteReferenceFactor")
				{
					return this.getSiteReferenceFactorSettings();
				}
				else if (plugin.getName() == "SiteReferenceFreeSpaceFactor")
				{
					return this.getSiteReferenceFreeSpaceFactorSettings();
				}
			}
			else if (o.GetType() == typeof(System.Xml.XmlElement))
			{
				// Matching uses the element's Name, so an element carrying a namespace prefix
				// would not match these unprefixed names.
				XmlElement xd = (XmlElement)o;
				if (xd.Name == "FrequencyRange")
				{
					return this.getFrequencyRangeSettings();
				}
				else if (xd.Name == "MeasurementDistance")
				{
					return this.getMeasurementDistanceSettings();
				}
				else if (xd.Name == "ReceiveAntenna")
				{
					return this.getReceiveAntennaSettings();
				}
				else if (xd.Name == "TransmitAntenna")
				{
					// The dispatch name is "TransmitAntenna", which matches the root element that
					// getTransmittAntennaSettings builds.
					return this.getTransmittAntennaSettings();
				}

			}

			return null;
		}
				
		/// <summary>
		/// Returns the transmitter antenna height settings
		/// one value only
		/// </summary>
		/// <returns></returns>
		public XmlElement getTransmittAntennaHeightSettings()
		{
			// Values are stored as text that carries its own unit, "2 m", next to a unit
			// attribute. Parsing that text happens elsewhere.
			XmlDocument doc = new XmlDocument();
            doc.LoadXml(@"
                    <TransmittAntennaHeight>
                        <Height unit='m' type='System.Double'>
                            <Value>2 m</Value>
                        </Height>
                    </TransmittAntennaHeight>");
            

			// With the default PreserveWhitespace of false, the leading whitespace in the literal
			// creates no node, so FirstChild is the root element. An XML declaration at the top of
			// the string would make FirstChild an XmlDeclaration and make this cast fail.
			return (XmlElement)doc.FirstChild;
		}
		
		/// <summary>
		/// Returns the height settings of the antenna located at the reveive site
		/// </summary>
		/// <returns></returns>
		public XmlElement getReceiveAntennaHeightSettings()
		{
			XmlDocument doc = new XmlDocument();
			// Unlike the transmit height, this one carries Max and Min bounds, 1 m to 8 m, around
			// the default Value of 2 m.
			doc.LoadXml(@"
                    <ReceiveAntennaHeight>
                        <Height unit='m' type='System.Double'>
                            <Max>8m</Max>
                            <Min>1m</Min>                            
                            <Value>2 m</Value>
                        </Height>
                    </ReceiveAntennaHeight>");

			return (XmlElement)doc.FirstChild;
		}

		/// <summary>
		/// Returns the transmitt antenna settings with default values in XmlElement
		/// </summary>
		/// <returns>transmitt antenna settings in Xml</returns>
		public XmlElement getTransmittAntennaSettings()
		{
			// Four heights, Hl, Hu, Vl and Vu, each in cm and marked editable='True'. The defaults
			// are 100, 200, 100 and 150 cm.
			string doc = @"
                    <TransmitAntenna>
                        <Hl unit='cm' type='System.Double' editable='True'>
                            <Value>100 cm</Value>
                        </Hl>
                        <Hu unit='cm' type='System.Double' editable='True'>
                            <Value>200 cm</Value>
                        </Hu>
                        <Vl unit='cm' type='System.Double' editable='True'>
                            <Value>100 cm</Value>
                        </Vl>
                        <Vu unit='cm' type='System.Double' editable='True'>
                            <Value>150 cm</Value>
                        </Vu>
                    </TransmitAntenna>
                    ";

			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(doc);
			return (XmlElement)xDoc.FirstChild;
		}
		
		/// <summary>
		/// Returns the receive antenna settings with default values in XmlElement
		/// </summary>
		/// <returns>receive antenna settings in Xml</returns>
		public XmlElement getReceiveAntennaSettings()
		{
			// Start and Stop are both bounded to 100–600 cm, with defaults of 100 and 400 cm.
			// HeightScan is a hidden boolean set to true. Movement offers a fixed list of choices,
			// Discrete or Continuous, with Discrete as the default Value.
			string doc = @"
                <ReceiveAntenna>
                    <Start unit='cm' type='System.Double'>
                        <Max>600cm</Max>
                        <Min>100cm</Min>
                        <Value>100 cm</Value>
                    </Start>
                    <Stop unit='cm' type='System.Double'>
                        <Max>600cm</Max>
                        <Min>100cm</Min>
                        <Value>400 cm</Value>
                    </Stop>
                    <HeightScan type='System.Boolean' hidden='true'>
                        <Value>true</Value>
                    </HeightScan>
                    <Movement>
                        <Values customval='false'>
                            <Val>Discrete</Val>
                            <Val>Continuous</Val>
                        </Values>               
                        <Value>Discrete</Value>
                    </Movement>
                </ReceiveAntenna>";

			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(doc);
			return (XmlElement)xDoc.FirstChild;
		}

        /// <summary>
        /// Returns the frequency range settings with default values in XmlElement
        /// </summary>
        /// <returns>frequency range settings in Xml</returns>
        public XmlElement getFrequencyRangeSettings()
        {
            // Start and Stop are flagged critical='true'. The default range is 30 MHz to 200 MHz.
            string doc = @"
            <FrequencyRange>
              <Start unit='MHz' type='System.Double' critical='true'>               
                <Value>30 MHz</Value>
              </Start>
              <Stop unit='MHz' type='System.Double' critical='true'>                
                <Value>200 MHz</Value>
              </Stop>
            </FrequencyRange>";

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(doc);
            return (XmlElement)xDoc.FirstChild;
        }
		
		/// <summary>
		/// Returns the measurement distance settings
		/// </summary>
		/// <returns></returns>
		public XmlElement getMeasurementDistanceSettings()
		{
			// The value text carries its own unit, "3 m", so any reader has to honour the text's
			// unit rather than assume the attribute's.
			string doc = @"
                    <MeasurementDistance>
                        <Distance unit='cm' type='System.Double'>
                            <Value>3 m</Value>
                        </Distance>
                    </MeasurementDistance>";

			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(doc);
			return (XmlElement)xDoc.FirstChild;
		}
		
		/// <summary>
		/// Returns the polarization configuration for the transmitted signal (vertical,horizontal ...)
		/// </summary>
		/// <returns></returns>
		public XmlElement getPolarizationSettings()
		{
			// The root and its child share the name Polarization, so a search by element name from
			// the document matches both levels. The choices are Horizontal and Vertical, with
			// Horizontal as the default.
			string doc = @"
                    <Polarization>
                        <Polarization>
                            <Values customval='false'>
                                <Val>Horizontal</Val>
                                <Val>Vertical</Val>
                            </Values>               
                            <Value>Horizontal</Value>
                        </Polarization>
                    </Polarization>";

			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(doc);
			return (XmlElement)xDoc.FirstChild;
		}

		
		//***************************************************
		//* Dummy instruments                               *
		//*	project specific    							*
		//***************************************************
		public DeviceSettings getDummyTransmitterSettings()
		{
            // The demo driver is instantiated only to read its description XML. GetDescription
            // must return a string whose first child parses to the root element, or the cast below
            // fails.
            Hardware.Drivers.Transmitter.Demo.Demo_Transmitter dt = new Hardware.Drivers.Transmitter.Demo.Demo_Transmitter();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(dt.GetDescription());
			// "Transmitter" must match the Type test in getSettingsOfType so the resulting object
			// can be dispatched again.
			DeviceSettings settings = new DeviceSettings("Transmitter", "Demo", (XmlElement)doc.FirstChild);
			// Each call attaches a newly built parameter table, so editing one DeviceSettings does
			// not affect another.
			settings.Parameters = this.getTransmitterParams();
			settings.Name = "Demo";				
			return settings;

		}
		
		/// <summary>
		/// Returns the receivers settings in XML form for the 
		/// demo receiver
		/// project specific    		
		/// </summary>
		/// <returns></returns>
		public DeviceSettings getDummyReceiverSettings()
		{
            Hardware.Drivers.Receiver.Demo.Demo_Receiver dt = new Hardware.Drivers.Receiver.Demo.Demo_Receiver();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(dt.GetDescription());
			// Same pattern as the transmitter: the description comes from the demo driver and the
			// parameters from getReceiverParams.
			DeviceSettings settings = new DeviceSettings("Receiver", "Demo", (XmlElement)doc.FirstChild);
			settings.Parameters = this.getReceiverParams();
			settings.Name = "Demo";
			return settings;
		}
		
		/// <summary>
		/// Returns the mast settings in XML form for the demo mast
		/// project specific    		
		/// </summary>
		/// <returns></returns>
		public DeviceSettings getDummyMastSettings()
		{
            Hardware.Drivers.Mast.Demo.Demo_Mast dt = new Hardware.Drivers.Mast.Demo.Demo_Mast();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(dt.GetDescription());
			// Same pattern again, with the mast parameter table attached.
			DeviceSettings settings = new DeviceSettings("Mast", "Demo", (XmlElement)doc.FirstChild);
			settings.Parameters = this.getMastParams();
			settings.Name = "Demo";
			return settings;
		}

		/// <summary>
		/// Unlike the three demo builders, this one assigns no Parameters, so the result keeps
		/// whatever default DeviceSettings gives that property.
		/// </summary>
		public DeviceSettings getNonePositionerSettings()
		{
            Hardware.Drivers.Positioner.SVSWRPositionerNone.SVSWRPositionerNone dt = new Hardware.Drivers.Positioner.SVSWRPositionerNone.SVSWRPositionerNone();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(dt.GetDescription());
			DeviceSettings settings = new DeviceSettings("Positioner", "[None]", (XmlElement)doc.FirstChild);			
			settings.Name = "[None]";
			return settings;
		}

		
		//***********************************************
		//* Device Parameters								*
		//***********************************************
		/// <summary>
		/// Returns the transmitter parameters
		/// project specific
		/// </summary>
		/// <returns></returns>
		public Params getTransmitterParams()
		{
			// Local column names. Rows below are indexed by these same strings, so a rename must
			// change both the column and the row assignments.
			string POWER = "PowerLevel";
			string DELAY = "Delay";

			Params param = new Params();
			// The file name is relative, and Dir is left empty for the caller to resolve.
			param.File = "transmitter.par";
			param.Dir = "";
            param.Name = TRANSMITTER_PARAMS;
			
			
			// Column order here sets the column order of the table: segment, start, stop, then the
			// device columns.
			XDataTable table = new XDataTable(TRANSMITTER_PARAMS);
			DataColumn dc_segment = new DataColumn(Params.SEGMENT_COL, typeof(int));
			// DefaultValue fills any cell a new row leaves unset, so a row added with only a
			// segment number still has numeric values everywhere.
			dc_segment.DefaultValue = 1;
			DataColumn dc_fstart = new DataColumn(Params.FREQSTART_COL, typeof(double));
			dc_fstart.DefaultValue = 0;
			dc_fstart.Caption = Params.FREQSTART_COL + "[MHz]";
			DataColumn dc_fstop = new DataColumn(Params.FREQSTOP_COL, typeof(double));
			dc_fstop.DefaultValue = 0;
			dc_fstop.Caption = Params.FREQSTOP_COL + "[MHz]";
			DataColumn dc_fpower = new DataColumn(POWER, typeof(double));
			dc_fpower.DefaultValue = 0;
			dc_fpower.Caption = POWER + "[dBm]";
			DataColumn dc_delay = new DataColumn(DELAY, typeof(double));
			dc_delay.Caption = DELAY + "[s]";
			dc_delay.DefaultValue = 0;

			table.Columns.Add(dc_segment);
			table.Columns.Add(dc_fstart);
			table.Columns.Add(dc_fstop);
			table.Columns.Add(dc_fpower);
			table.Columns.Add(dc_delay);

			// One segment covers 0.000001 MHz to 40000 MHz, which is 1 Hz to 40 GHz given the MHz
			// captions, at a power of 2 dBm and a 0.01 s delay.
			DataRow dr = table.NewRow();
			dr[Params.SEGMENT_COL] = 1;
			dr[Params.FREQSTART_COL] = 0.000001;
			dr[Params.FREQSTOP_COL] = 40000;
			dr[POWER] = 2;
			dr[DELAY] = 0.01;
			table.Rows.Add(dr);


			param.Data = table;
			return param;
		}
		
		/// <summary>
		/// Returns the receiver parameters
		/// </summary>
		/// <returns></returns>
		public Params getReceiverParams()
		{
			// Column names stay as written. Their units appear only in the captions: MHz for Rbw,
			// Vbw and Span, dB for the attenuator and s for SweepTime.
			string PRBW = "Rbw";									
			string CBW = "Vbw";			
            string SPAN = "Span";
			string ATT = "InputAttenuator";
			string SWT = "SweepTime";

			Params param = new Params();
			param.File = "receiver.par";
			param.Dir = "";
            param.Name = RECEIVER_PARAMS;

			XDataTable table = new XDataTable(RECEIVER_PARAMS);
			//Create the columns
            DataColumn dc_segment = new DataColumn(Params.SEGMENT_COL, typeof(int));
			dc_segment.DefaultValue = 1;
			DataColumn dc_fstart = new DataColumn(Params.FREQSTART_COL, typeof(double));
			dc_fstart.DefaultValue = 0;
			dc_fstart.Caption = Params.FREQSTART_COL + "[MHz]";
			DataColumn dc_fstop = new DataColumn(Params.FREQSTOP_COL, typeof(double));
			dc_fstop.DefaultValue = 0;
			dc_fstop.Caption = Params.FREQSTOP_COL + "[MHz]";
			DataColumn dc_prbw = new DataColumn(PRBW, typeof(double));
			dc_prbw.DefaultValue = 0;
			dc_prbw.Caption = PRBW + "[MHz]";
			DataColumn dc_cbw = new DataColumn(CBW, typeof(double));
			dc_cbw.DefaultValue = 0;
			dc_cbw.Caption = CBW + "[MHz]";
            DataColumn dc_span = new DataColumn(SPAN, typeof(double));
            dc_span.DefaultValue = 0;
            dc_span.Caption = SPAN + "[MHz]";
			// Despite its variable name, this column holds InputAttenuator in dB.
			DataColumn dc_spvar = new DataColumn(ATT, typeof(double));
			dc_spvar.DefaultValue = 0;
			dc_spvar.Caption = ATT + "[dB]";
			DataColumn dc_swt = new DataColumn(SWT, typeof(double));
			dc_swt.DefaultValue = 0;
			dc_swt.Caption = SWT + "[s]";


			table.Columns.Add(dc_segment);
			table.Columns.Add(dc_fstart);
			table.Columns.Add(dc_fstop);
			table.Columns.Add(dc_prbw);
			table.Columns.Add(dc_cbw);
            table.Columns.Add(dc_span);
			table.Columns.Add(dc_spvar);
			table.Columns.Add(dc_swt);

			// A single segment over 1 Hz to 40000 MHz with Rbw 0.202 MHz, Vbw 0.102 MHz, Span 5
			// MHz, 5 dB attenuation and a 1 s sweep time.
			DataRow dr = table.NewRow();
			dr[Params.SEGMENT_COL] = 1;
			dr[Params.FREQSTART_COL] = 0.000001;
			dr[Params.FREQSTOP_COL] = 40000;
			dr[PRBW] = 0.202;
			dr[CBW] = 0.102;
			dr[SPAN] = 5;
			dr[ATT] = 5;
			dr[SWT] = 1;
			table.Rows.Add(dr);


			param.Data = table;
			return param;
		}
		
		/// <summary>
		/// returns the mast parameters
		/// project specific
		/// </summary>
		/// <returns></returns>
		public Params getMastParams()
		{
			// The HeightScan column is captioned in cm and holds one value per frequency segment.
			string SW = "HeightScan";

			Params param = new Params();
			param.File = "mast.par";
			param.Dir = "";
			param.Name = MAST_PARAMS;

			
			XDataTable table = new XDataTable(MAST_PARAMS);
			DataColumn dc_segment = new DataColumn(Params.SEGMENT_COL, typeof(int));
			dc_segment.DefaultValue = 1;
			DataColumn dc_fstart = new DataColumn(Params.FREQSTART_COL, typeof(double));
			dc_fstart.DefaultValue = 0;
			dc_fstart.Caption = Params.FREQSTART_COL + "[MHz]";
			DataColumn dc_fstop = new DataColumn(Params.FREQSTOP_COL, typeof(double));
			dc_fstop.DefaultValue = 0;
			dc_fstop.Caption = Params.FREQSTOP_COL + "[MHz]";
			DataColumn dc_sw = new DataColumn(SW, typeof(double));
			dc_sw.Caption = SW + "[cm]";
			dc_sw.DefaultValue = 0;

			table.Columns.Add(dc_segment);
			table.Columns.Add(dc_fstart);
			table.Columns.Add(dc_fstop);
			table.Columns.Add(dc_sw);


			//*************************************************
			DataRow dr = table.NewRow();
			dr[Params.SEGMENT_COL] = 1;
			dr[Params.FREQSTART_COL] = 0.000001;
			dr[Params.FREQSTOP_COL] = 200;
			dr[SW] = 20;
			table.Rows.Add(dr);
			dr = table.NewRow();
			dr[Params.SEGMENT_COL] = 2;
			dr[Params.FREQSTART_COL] = 200;
			dr[Params.FREQSTOP_COL] = 10000;
			dr[SW] = 5;
			table.Rows.Add(dr);
			param.Data = table;
			return param;

		}
		
		/// <summary>
		/// Lower and upper limits in dB for each segment. The default is one segment from 1 Hz to
		/// 1000 MHz with limits of −4 dB and +4 dB.
		/// </summary>
		public Params getLimitParams()
		{						
			Params param = new Params();
			param.File = "limit.par";
			param.Dir = "";
			param.Name = LIMIT_PARAMS;

			
			XDataTable table = new XDataTable(LIMIT_PARAMS);
			DataColumn dc_segment = new DataColumn(Params.SEGMENT_COL, typeof(int));
			dc_segment.DefaultValue = 1;
			DataColumn dc_fstart = new DataColumn(Params.FREQSTART_COL, typeof(double));
			dc_fstart.DefaultValue = 0;
			dc_fstart.Caption = Params.FREQSTART_COL + "[MHz]";
			DataColumn dc_fstop = new DataColumn(Params.FREQSTOP_COL, typeof(double));
			dc_fstop.DefaultValue = 0;
			dc_fstop.Caption = Params.FREQSTOP_COL + "[MHz]";
			DataColumn dc_llimit = new DataColumn("LowerLimit", typeof(double));
			dc_llimit.DefaultValue = 0;
			dc_llimit.Caption = "LowerLimit[dB]";
			DataColumn dc_ups = new DataColumn("UpperLimit", typeof(double));
			dc_ups.Caption = "UpperLimit[dB]";
			dc_ups.DefaultValue = 0;

			table.Columns.Add(dc_segment);
			table.Columns.Add(dc_fstart);
			table.Columns.Add(dc_fstop);
			table.Columns.Add(dc_llimit);
			table.Columns.Add(dc_ups);

			DataRow dr = table.NewRow();
			dr[Params.SEGMENT_COL] = 1;
			dr[Params.FREQSTART_COL] = 0.000001;
			dr[Params.FREQSTOP_COL] = 1000;						
			dr["LowerLimit"] = -4;
			dr["UpperLimit"] = 4;
			table.Rows.Add(dr);			
			param.Data = table;
			return param;
		}    

		/// <summary>
		/// Static, so it can be used without an instance. It returns only the three shared columns
		/// and no rows, and callers append their own columns afterwards. Only the frequency-step
		/// builders use it; the other builders repeat the same columns inline.
		/// </summary>
		public static XDataTable getEmptyParametersTable(string name)
		{							
			//***************************************
			XDataTable table = new XDataTable(name);
			DataColumn dc_segment = new DataColumn(Params.SEGMENT_COL, typeof(int));
			dc_segment.DefaultValue = 1;
			DataColumn dc_fstart = new DataColumn(Params.FREQSTART_COL, typeof(double));
			dc_fstart.DefaultValue = 0;
			dc_fstart.Caption = Params.FREQSTART_COL + "[MHz]";
			DataColumn dc_fstop = new DataColumn(Params.FREQSTOP_COL, typeof(double));
			dc_fstop.DefaultValue = 0;
			dc_fstop.Caption = Params.FREQSTOP_COL + "[MHz]";
			
			table.Columns.Add(dc_segment);
			table.Columns.Add(dc_fstart);
			table.Columns.Add(dc_fstop);						
			return table;
		}


        /// <summary>
        /// Twelve segments from 1 Hz up to 40000 MHz. In the lower decades the step is one tenth of
        /// the segment's start; for example, segment 7 runs from 1 to 100 MHz in 1 MHz steps,
        /// giving 99 intervals. Above 100 MHz the steps are 5, 5, 10, 50 and 100 MHz.
        /// </summary>
        public Params getFrequencyStepSettings()
        {
            Params param = new Params();
            param.File = "frequencystep.par";
            param.Dir = "";
            param.Name = "FrequencyStep";
            // Marked critical, like the frequency range start and stop in
            // getFrequencyRangeSettings.
            param.Critical = true;

            // The table name must equal "FrequencyStep" so it matches param.Name.
            XDataTable table = getEmptyParametersTable("FrequencyStep");
            DataColumn dc_res = new DataColumn("FrequencyStep", typeof(double));
            dc_res.Caption = "FrequencyStep[MHz]";
            dc_res.DefaultValue = 0;
            
            table.Columns.Add(dc_res);

            // Each segment's stop equals the next segment's start, for example 1e-5 ends segment 1
            // and begins segment 2, so the segments tile the range without gaps.
            DataRow dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 1;
            dr[Params.FREQSTART_COL] = 1E-6;
            dr[Params.FREQSTOP_COL] = 1e-5;
            dr["FrequencyStep"] = 1e-6;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 2;
            dr[Params.FREQSTART_COL] = 1e-5;
            dr[Params.FREQSTOP_COL] = 0.0001;
            dr["FrequencyStep"] = 0.00001;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 3;
            dr[Params.FREQSTART_COL] = 0.0001;
            dr[Params.FREQSTOP_COL] = 0.001;
            dr["FrequencyStep"] = 0.0001;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 4;
            dr[Params.FREQSTART_COL] = 0.001;
            dr[Params.FREQSTOP_COL] = 0.01;
            dr["FrequencyStep"] = 0.001;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 5;
            dr[Params.FREQSTART_COL] = 0.01;
            dr[Params.FREQSTOP_COL] = 0.1;
            dr["FrequencyStep"] = 0.01;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 6;
            dr[Params.FREQSTART_COL] = 0.1;
            dr[Params.FREQSTOP_COL] = 1;
            dr["FrequencyStep"] = 0.1;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 7;
            dr[Params.FREQSTART_COL] = 1;
            dr[Params.FREQSTOP_COL] = 100;
            dr["FrequencyStep"] = 1;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 8;
            dr[Params.FREQSTART_COL] = 100;
            dr[Params.FREQSTOP_COL] = 200;
            dr["FrequencyStep"] = 5;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 9;
            dr[Params.FREQSTART_COL] = 200;
            dr[Params.FREQSTOP_COL] = 500;
            dr["FrequencyStep"] = 5;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 10;
            dr[Params.FREQSTART_COL] = 500;
            dr[Params.FREQSTOP_COL] = 1000;
            dr["FrequencyStep"] = 10;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 11;
            dr[Params.FREQSTART_COL] = 1000;
            dr[Params.FREQSTOP_COL] = 20000;
            dr["FrequencyStep"] = 50;
            table.Rows.Add(dr);

            dr = table.NewRow();
            dr[Params.SEGMENT_COL] = 12;
            dr[Params.FREQSTART_COL] = 20000;
            dr[Params.FREQSTOP_COL] = 40000;
            dr["FrequencyStep"] = 100;
            table.Rows.Add(dr);						
            
            param.Data = table;
            return param;
        }

        /// <summary>
        /// Builds the same table layout from imported triples. Each ValuesPair supplies a start
        /// (A), a stop (B) and a step (C), each with its own unit. An empty list yields a table
        /// with columns but no rows. It writes to a different file name than the default overload.
        /// </summary>
        public Params getFrequencyStepSettings(List<ValuesPair> list)
        {
            Params param = new Params();
            param.File = "frequencystep_imported.par";
            param.Dir = "";
            param.Name = "FrequencyStep";
            param.Critical = true;

            XDataTable table = getEmptyParametersTable("FrequencyStep");
            DataColumn dc_res = new DataColumn("FrequencyStep", typeof(double));
            dc_res.Caption = "FrequencyStep[MHz]";
            dc_res.DefaultValue = 0;

            table.Columns.Add(dc_res);

            // Converting each value through UnitConversion with its own unit lets a list that
            // mixes units end up in one common unit in the table.
            Daltalix.Common.UnitConversion conv = new Daltalix.Common.UnitConversion();
            // Segments are numbered 1, 2, 3… in list order, whatever order or overlap the imported
            // ranges have.
            int index = 1;
            foreach (ValuesPair pair in list)
            {
                DataRow dr = table.NewRow();
                dr[Params.SEGMENT_COL] = index;
                dr[Params.FREQSTART_COL] = conv.ConvertToBasicUnit(pair.A, pair.UnitA);
                dr[Params.FREQSTOP_COL] = conv.ConvertToBasicUnit(pair.B, pair.UnitB);
                dr["FrequencyStep"] = conv.ConvertToBasicUnit(pair.C, pair.UnitC);
                table.Rows.Add(dr);
                index++;
            }

            param.Data = table;
            return param;
        }

        //*****************************************
        public GenericPlugin getDualAntennaSettings()
        {
            // Plugins that describe a transmit and receive antenna pair share the pair description
            // built by getModelDescriptionXElement.
            GenericPlugin plugin = new GenericPlugin();
            plugin.setName("DualAntennaFactor");
            plugin.setCustomName("None");
            plugin.Settings.Description = this.getModelDescriptionXElement("DualAntennaFactor");
            return plugin;
        }		

        /// <summary>
        /// Returns the xml description for a transmit/receive antenna pair setting
        /// </summary>
        /// <param name="type">DualAntennaFactor, SiteReferenceFactor</param>
        /// <returns>xml description</returns>
        private XmlElement getModelDescriptionXElement(string type)
        {
            // type is spliced into the XML text unescaped, so it must be text that is valid inside
            // an element; a '<' or '&' would make LoadXml throw. Every field except Title and
            // FrequencyRange starts empty, and FrequencyRange is fixed text, not computed.
            string doc = @"
                <MeasurementDescription>
                    <Title><Value>" + type + @"</Value></Title>
                    <TXAntennaModel><Value></Value></TXAntennaModel>
                    <TXSerialNumber><Value></Value></TXSerialNumber>
                    <RXAntennaModel><Value></Value></RXAntennaModel>
                    <RXSerialNumber><Value></Value></RXSerialNumber>
                    <TXHeightHorizontalLower><Value></Value></TXHeightHorizontalLower>
                    <TXHeightHorizontalUpper><Value></Value></TXHeightHorizontalUpper>
                    <TXHeightVerticalLower><Value></Value></TXHeightVerticalLower>
                    <TXHeightVerticalUpper><Value></Value></TXHeightVerticalUpper>
                    <RXHeightLower><Value></Value></RXHeightLower>
                    <RXHeightUpper><Value></Value></RXHeightUpper>
                    <CalibrationDate><Value></Value></CalibrationDate>                    
                    <MeasurementDistance><Value></Value></MeasurementDistance>
                    <FrequencyRange><Value>20  MHz   to  300  MHz</Value></FrequencyRange>       
                    <Remark><Value></Value></Remark>
                </MeasurementDescription>";

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(doc);
            return (XmlElement)xDoc.FirstChild;
        }

		public GenericPlugin getTransmitAntennaFactorSettings()
		{
			// Single-antenna plugins use the shorter description from
			// getAntennaModelDescriptionXElement, with one model and one serial number.
			GenericPlugin plugin = new GenericPlugin();
			plugin.setName("TransmitAntennaFactor");
			plugin.setCustomName("None");
			plugin.Settings.Description = getAntennaModelDescriptionXElement("TransmitAntennaFactor");
			return plugin;
		}
			
		public GenericPlugin getReceiveAntennaFactorSettings()
		{
			GenericPlugin plugin = new GenericPlugin();
			plugin.setName("ReceiveAntennaFactor");		
			plugin.setCustomName("None");
			plugin.Settings.Description = getAntennaModelDescriptionXElement("ReceiveAntennaFactor");
			return plugin;
		}
			
		/// <summary>
		/// getSettingsOfType has no branch for "ReferenceAntennaFactor", so this is reached only by
		/// a direct call.
		/// </summary>
		public GenericPlugin getReferenceAntennaFactorSettings()
		{
			GenericPlugin plugin = new GenericPlugin();
			plugin.setName("ReferenceAntennaFactor");
			plugin.setCustomName("None");
			plugin.Settings.Description = getAntennaModelDescriptionXElement("ReferenceAntennaFactor");
			return plugin;
		}
			
		/// <summary>
		/// This builds a "CableLoss" plugin with the antenna description. getCableLossSettings
		/// builds a plugin with the same name using the cable description, and that second one is
		/// what getSettingsOfType returns.
		/// </summary>
		public GenericPlugin getCableLossFactorSettings()
		{
			GenericPlugin plugin = new GenericPlugin();
			plugin.setName("CableLoss");
			plugin.setCustomName("None");
			plugin.Settings.Description = getAntennaModelDescriptionXElement("CableLoss");
			return plugin;
		}

		/// <summary>
		/// Returns the xml description for a single antenna factor setting
		/// </summary>
		/// <param name="name">TransmitAntennaFactor, ReceiveAntennaFactor, ReferenceAntennaFactor</param>
		/// <returns>xml description</returns>
		private static XmlElement getAntennaModelDescriptionXElement(object name)
		{			
			string doc = @"
                <MeasurementDescription>
                    <Title><Value>" + name + @"</Value></Title>
                    <AntennaModel><Value></Value></AntennaModel>
                    <SerialNumber><Value></Value></SerialNumber>
                    <CalibrationDate><Value></Value></CalibrationDate>
                    <FrequencyRange><Value>20  MHz   to  300  MHz</Value></FrequencyRange>       
                    <Remark><Value></Value></Remark>                                        
                </MeasurementDescription>";

			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(doc);
			return (XmlElement)xDoc.FirstChild;
		}

		/// <summary>
		/// The description is built inline. Compared with the pair description it has the antenna
		/// models and heights but no serial numbers or calibration date.
		/// </summary>
		public GenericPlugin getGSCFSettings()
		{
			GenericPlugin plugin = new GenericPlugin();
			plugin.setName("GeometrySpecificCorrectionFactor");
			plugin.setCustomName("None");

			string doc = @"
                <MeasurementDescription>
                    <Title><Value>GeometrySpecificCorrectionFactor</Value></Title>
                    <TXAntennaModel><Value></Value></TXAntennaModel>
                    <RXAntennaModel><Value></Value></RXAntennaModel>
                    <TXHeightHorizontalLower><Value></Value></TXHeightHorizontalLower>
                    <TXHeightHorizontalUpper><Value></Value></TXHeightHorizontalUpper>
                    <TXHeightVerticalLower><Value></Value></TXHeightVerticalLower>
                    <TXHeightVerticalUpper><Value></Value></TXHeightVerticalUpper>
                    <RXHeightLower><Value></Value></RXHeightLower>
                    <RXHeightUpper><Value></Value></RXHeightUpper>
                    <MeasurementDistance><Value></Value></MeasurementDistance>
                    <FrequencyRange><Value>20  MHz   to  300  MHz</Value></FrequencyRange>       
                    <Remark><Value></Value></Remark>
                </MeasurementDescription>";

			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(doc);
			plugin.Settings.Description = (XmlElement)xDoc.FirstChild;
			return plugin;
		}
						
		public GenericPlugin getSiteReferenceFactorSettings()
		{
			GenericPlugin plugin = new GenericPlugin();
			plugin.setName("SiteReferenceFactor");
			plugin.setCustomName("None");
			plugin.Settings.Description = this.getModelDescriptionXElement("SiteReferenceFactor");
			return plugin;
		}
			
		/// <summary>
		/// The inline description keeps the models, serial numbers, calibration date and distance,
		/// but has no antenna height fields.
		/// </summary>
		public GenericPlugin getSiteReferenceFreeSpaceFactorSettings()
		{
			GenericPlugin plugin = new GenericPlugin();
			plugin.setName("SiteReferenceFreeSpaceFactor");
			plugin.setCustomName("None");

			string doc = @"
                <MeasurementDescription>
                    <Title><Value>SiteReferenceFreeSpaceFactor</Value></Title>
                    <TXAntennaModel><Value></Value></TXAntennaModel>
                    <TXSerialNumber><Value></Value></TXSerialNumber>
                    <RXAntennaModel><Value></Value></RXAntennaModel>
                    <RXSerialNumber><Value></Value></RXSerialNumber>                    
                    <CalibrationDate><Value></Value></CalibrationDate>                    
                    <MeasurementDistance><Value></Value></MeasurementDistance>
                    <FrequencyRange><Value>20  MHz   to  300  MHz</Value></FrequencyRange>       
                    <Remark><Value></Value></Remark>
                </MeasurementDescription>";

			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(doc);
			plugin.Settings.Description = (XmlElement)xDoc.FirstChild;
			return plugin;
		}
			
		public GenericPlugin getProtectiveAttenuatorSettings()
		{
			// Reuses the cable-loss description layout, with only the Title changed.
			GenericPlugin plugin = new GenericPlugin();
			plugin.setName("ProtectiveAttenuator");
			plugin.setCustomName("None");
			plugin.Settings.Description = this.getCableLossDescription("ProtectiveAttenuator");
			return plugin;
		}
			
		public GenericPlugin getCableLossSettings()
		{
            GenericPlugin plugin = new GenericPlugin();
			plugin.setName("CableLoss");
            plugin.setCustomName("None");
			plugin.Settings.Description = this.getCableLossDescription("CableLoss");
			return plugin;
        }
			
		/// <summary>
		/// Date is filled with today's date in the current culture's short format, so the same call
		/// gives different text on different days and locales. name is inserted unescaped and must
		/// be valid element text.
		/// </summary>
		public XmlElement getCableLossDescription(string name)
		{
			string doc = @"<MeasurementDescription>
                        <Title ><Value>" + name + @"</Value></Title>                
                        <Cable><Value></Value></Cable>                
                        <Institute><Value></Value></Institute>
                        <Engineer><Value></Value></Engineer>
                        <Date><Value>" + DateTime.Today.ToShortDateString() + @"</Value></Date>
                        <Remark1><Value></Value></Remark1>                
                        <Remark2><Value></Value></Remark2>                
                        <Remark3><Value></Value></Remark3>
                    </MeasurementDescription>";

			XmlDocument xd = new XmlDocument();
			xd.LoadXml(doc);
			return (XmlElement)xd.FirstChild;				
		}
    }
}
