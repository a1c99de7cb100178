/*
 * Serializes an XmlElement as XML text, either indented to the console between blank lines or into
 * a returned string.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Xml;

namespace Daltalix.Common
{
    public static class XmlOutput
    {
        public static void WriteToConsole(XmlElement xmlElement)
        {
            Console.Out.WriteLine();
            Console.Out.WriteLine();
            XmlTextWriter xmlTextWriter = new XmlTextWriter(Console.Out);
            xmlTextWriter.Formatting = Formatting.Indented;
            xmlElement.WriteTo(xmlTextWriter);
            // Closing the writer flushes the XML before the trailing blank lines are written.
            xmlTextWriter.Close();
            Console.Out.WriteLine();
            Console.Out.WriteLine();
        }

        /// <summary>
        /// Unlike the console version, no Formatting is set here, so the string is not indented.
        /// </summary>
        public static string WriteToString(XmlElement xmlElement)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xmlTextWriter = new XmlTextWriter(sw);
            xmlElement.WriteTo(xmlTextWriter);
            return sw.ToString();
        }
    }
}
