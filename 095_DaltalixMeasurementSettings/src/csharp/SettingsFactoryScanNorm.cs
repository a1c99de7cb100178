using System;
using System.Xml;

namespace Daltalix.Measurement.Settings
{
    public partial class SettingsFactory
    {
        /// <summary>
        /// Gets the scan norm settings (the NSA standards NSA_SAC measures by).
        /// </summary>
        /// <returns></returns>
        public XmlElement getScanNormSettings()
        {
            String newSettings = @"
                    <Scan>
                        <Standard editable='True'>
                            <Values>
                                <Val>CISPR 16-1-4 (clause 5.7.1)</Val>
                                <Val>ANSI C63.4 (swept frequency)</Val>
                                <Val>ANSI C63.5 (GSCF)</Val>
                                <Val>EN 50147-2</Val>
                                <Val>Site Reference Method</Val>
                                <Val>ARC Dual Antenna Factor Method</Val>
                            </Values>
                            <Value>ANSI C63.4 (swept frequency)</Value>
                        </Standard>
                    </Scan>
                    ";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(newSettings);
            return (XmlElement)doc.FirstChild;
        }
    }
}
