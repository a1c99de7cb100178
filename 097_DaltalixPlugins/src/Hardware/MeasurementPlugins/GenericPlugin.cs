using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Data;

using CopyProtectorLib;
using Daltalix.Common;
using Daltalix.Hardware;
using Daltalix.Hardware.Communication;
using System.Xml.Schema;

namespace Daltalix.Plugins
{
	/// <summary>
	/// Generic measurement plugin.
	/// It can be used as a basis plugin for some other hardware.
	/// In fact it's minimalistic implementation of IMeasurement interface,
	/// which does next things:
	/// 1) Supports Name, Description and Recent save file generic properties;
	/// 2) Supports loading/saving its settings to/from XML files via serialization.
	/// </summary>
	[Measurement]
	public partial class GenericPlugin : IMeasurement
	{
		#region Variables
		///<summary>
		/// Version of the plugin
		///</summary>
		protected const string versionNo = "0.1";

		///<summary>
		/// Plugin settings
		///</summary>
		protected GenericSettings settings;
		#endregion Variables

		#region Constructor
		/// <summary>
		/// Plugin's constructor
		/// </summary>
		public GenericPlugin()
		{
			// Reading Settings here creates the default settings object before the name is set.
			this.Settings.Name = "Generic";
		}
		#endregion Constructor

		#region IMeasurement Members

		/// <summary>
		/// Generic settings for plugin
		/// </summary>
		public GenericSettings Settings
		{
			get
			{
				// The getter never returns null. A null stored through the setter is replaced by
				// fresh default settings on the next read.
				if (this.settings == null)
				{
					this.settings = new GenericSettings();
				}
				return this.settings;
			}
			set
			{
				this.settings = value;
				this.updateUI();
			}
		}

		/// <summary>
		/// Sets plugin equal to given one
		/// </summary>
		/// <param name="source">Source plugin</param>
		public void SetEqualTo(GenericPlugin source)
		{
			if (source != null)
			{
				this.setRecentSaveFile(source.getRecentSaveFile());
				// This assigns the source's settings object itself, so both plugins then share one
				// instance. Clone makes a copy instead.
				this.Settings = source.Settings;
			}
		}

		/// <summary>
		/// Cloning the plugin
		/// </summary>
		/// <returns>Cloned plugin object</returns>
		public System.Object Clone()
		{
			GenericPlugin tmp = new GenericPlugin();
			if (this.Settings != null)
			{
				// The name "Generic" set by the new plugin's constructor is replaced along with
				// the rest of the settings.
				tmp.Settings = (GenericSettings)this.Settings.Clone();
			}
			else
			{
				tmp.Settings = null;
			}
			return tmp;
		}

		/// <summary>
		/// Returns name of the plugin
		/// </summary>
		/// <returns>Plugin's name</returns>
		public string getName()
		{
			return this.Settings.Name;
		}
		/// <summary>
		/// Sets new name for the plugin
		/// </summary>
		/// <param name="name">New name to be set for plugin</param>
		public void setName(string name)
		{
			this.Settings.Name = name;
		}

		/// <summary>
		/// Returns description of the plugin
		/// </summary>
		/// <returns>Plugin's description string</returns>
		public string getDescription()
		{
			return "This is generic measurement abstraction";
		}

		public XmlElement getMeasurementInfo()
		{
			return this.Settings.Description;
		}

		public XmlElement requestAction(XmlElement action, bool probe)
		{
			return null;
		}

		/// <summary>
		/// Returns results of measurement
		/// </summary>
		/// <returns>Measurement data</returns>
		public DataSet getData()
		{
			// This returns the stored DataSet directly, so changes made by the caller affect the
			// settings.
			return this.Settings.Data;
		}

		/// <summary>
		/// Plugin's version string
		/// </summary>
		/// <returns>Version string</returns>
		public virtual string getVersion()
		{
			return versionNo;
		}

		/// <summary>
		/// Sets recently used save file path
		/// </summary>
		/// <param name="file">File path to be used as recent save file name</param>
		public void setRecentSaveFile(string file)
		{
			this.Settings.RecentFileName = file;
		}
		/// <summary>
		/// Returns recently used save file path
		/// </summary>
		/// <returns>Recently used save file path</returns>
		public string getRecentSaveFile()
		{
			return this.Settings.RecentFileName;
		}

		/// <summary>
		/// Custom name of the plugin,
		/// which is used as a way to identify certain plugin in UI
		/// </summary>
		/// <param name="name">Custom name</param>
		public void setCustomName(string name)
		{
			this.Settings.CustomName = name;
		}
		/// <summary>
		/// Returns custom name of the plugin
		/// </summary>
		/// <returns>Custom plugin's name</returns>
		public string getCustomName()
		{
			return this.Settings.CustomName;
		}
		#endregion IMeasurement Members

		#region Public methods
		/// <summary>
		/// Implements updating user interface if any
		/// </summary>
		public void updateUI()
		{
		}
		#endregion Public methods

		#region XML settings
		/// <summary>
		/// Save plugin settings to XML file
		/// </summary>
		/// <param name="file">Name of file to be used</param>
		/// <returns>Result of saving</returns>
		public byte SaveToXml(string file)
		{
			string xml;
			string trimmed = "";

			XmlSerializer serializer = new XmlSerializer(typeof(GenericSettings));
			StringWriter buffer = new StringWriter();
			serializer.Serialize(buffer, this.Settings);
			// Multiline makes ^ and $ match at every line, so indentation and line breaks are
			// stripped and the XML is written as one run of text. For example, "
			// <Name>Generic</Name>" followed by a line break becomes "<Name>Generic</Name>".
			Regex regex = new Regex("^\\s+|\\s+$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			xml = buffer.ToString();
			if (regex.IsMatch(xml))
			{
				trimmed = regex.Replace(xml, "");
			}
			StreamWriter file2 = new StreamWriter(file);
			char[] chars = trimmed.ToCharArray();
			file2.Write(chars, 0, chars.Length);
			file2.Close();

			// Always returns 0. Serialization or file errors surface as exceptions instead.
			return 0;
		}
		/// <summary>
		/// Load plugin settings from XML file
		/// </summary>
		/// <param name="file">Path to file</param>
		public void LoadFromXml(string file)
		{
			string xml;
			StreamReader file2 = new StreamReader(file);
			xml = file2.ReadToEnd();
			file2.Close();

			// Files whose root element is PluginSettings are renamed to GenericSettings before
			// deserializing, since the serializer here expects that root name.
			xml = xml.Replace("<PluginSettings ", "<GenericSettings ");
			// These two character references are removed from the raw text before it reaches the
			// deserializer.
			xml = xml.Replace("&#x13;", "");
			xml = xml.Replace("&#x8;", "");
			xml = xml.Replace("</PluginSettings>", "</GenericSettings>");

			System.IO.TextReader reader = new System.IO.StringReader(xml);
			XmlSerializer deserializer = new XmlSerializer(typeof(GenericSettings));

			// Going through the Settings setter means updateUI runs after a load.
			this.Settings = (GenericSettings)deserializer.Deserialize(reader);
		}
		#endregion XML settings

		#region Other methods
		public void SetAdditionalDataFiles(string[] files)
		{
		}

		public string[] GetAdditionalDataFiles()
		{
			return null;
		}

		public void ImportFromFile(string file)
		{
		}

		public void register(IBaseApplication parent)
		{
		}

		public void unregister()
		{
		}

		public bool IsLicenceValid()
		{
			return true;
		}

		public Licence getLicence()
		{
			return null;
		}

		public virtual void Configure(bool force)
		{
		}

		public Form GetGUI()
		{
			return null;
		}
		#endregion Other methods
	}
}
