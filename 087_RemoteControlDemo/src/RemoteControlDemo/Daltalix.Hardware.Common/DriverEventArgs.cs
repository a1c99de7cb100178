/*
 * Carries one XML element as event data; the Xml property returns the same reference given to the
 * constructor.
 */
using System;
using System.Xml;

namespace Daltalix.Hardware.Common
{
    public class DriverEventArgs : EventArgs
    {
        private readonly XmlElement _xml;

        public DriverEventArgs(XmlElement xml)
        {
            _xml = xml;
        }

        public XmlElement Xml
        {
            get { return _xml; }
        }
    }
}
