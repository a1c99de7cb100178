/*
 * Produces empty XML elements that stand for plugin actions and for the supported or not-supported
 * replies to them, with the string constants serving as the element names. Each factory method
 * calls CreateElement on one shared static XmlDocument and returns a new element with no
 * attributes or children.
 */
using System.Xml;
using System.Windows.Forms;

namespace Daltalix.Plugins
{
	/// <summary>
	/// Provides an object that allows actions to be passed between the plugins, and the
	/// main application.  Actions are translated to XML.
	/// </summary>
	public static class Actions
	{
		public const string ACTIONNOTSUPPORTED_RESPONSE = "ACTIONNOTSUPPROTED";
		public const string ACTIONSUPPORTED_RESPONSE = "ACTIONSUPPROTED";
		public const string IMPORTMEASUREMENT = "IMPORTMEASUREMENT";
		public const string DETECTEDEVICES = "DETECTEDEVICESACTION";
		public const string RECALCULATERESULTS = "RECALCULATERESULTS";
		public const string REPORT = "REPORTACTION";
		public const string SAVEASACTIVETRACES = "SAVEASACTIVETRACESONLYACTION";
		public const string SHOWMSMNTINFO = "SHOWMSMNTINFO";
		public const string UNLOCK_SETTINGS = "UNLOCKSETTINGS";
		public const string EXPORT_HEIGHTSCANDATA = "EXPORTHEIGHTSCANDATA";

		/// <summary>
		/// Shared owner document for every element built here. CreateElement does not insert the
		/// node into it, so returned elements have no parent, and another XmlDocument must import
		/// one before appending it.
		/// </summary>
		private static readonly XmlDocument xmldoc = new XmlDocument();

		public static XmlElement ImportMeasurement()
		{
			return xmldoc.CreateElement(IMPORTMEASUREMENT);
		}

		public static XmlElement ExportHeightScanData()
		{
			return xmldoc.CreateElement(EXPORT_HEIGHTSCANDATA);
		}

		public static XmlElement Report()
		{
			return xmldoc.CreateElement(REPORT);
		}

		public static XmlElement SaveAsActiveTracesOnly()
		{
			return xmldoc.CreateElement(SAVEASACTIVETRACES);
		}

		public static XmlElement DetectDevices()
		{
			return xmldoc.CreateElement(DETECTEDEVICES);
		}

		public static XmlElement UnlockSettings()
		{
			return xmldoc.CreateElement(UNLOCK_SETTINGS);
		}

		public static XmlElement ShowMeasurementInfo()
		{
			return xmldoc.CreateElement(SHOWMSMNTINFO);
		}

		public static XmlElement RecalculateResults()
		{
			return xmldoc.CreateElement(RECALCULATERESULTS);
		}

		/// <summary>
		/// Reply elements come from the same document as action elements, so both kinds are built
		/// and passed around the same way.
		/// </summary>
		public static XmlElement NotSupportedResponse()
		{
			return xmldoc.CreateElement(ACTIONNOTSUPPORTED_RESPONSE);
		}

		public static XmlElement SupportedResponse()
		{
			return xmldoc.CreateElement(ACTIONSUPPORTED_RESPONSE);
		}

	}
}
