using System;
using Daltalix.Common;

// Members the host (frmMain), the GUI layout and the plug-ins call on the plug-in contract but that no file wrote;
// each one is written from its callers and maps onto a member that exists.
namespace Daltalix.Plugins
{
	public partial class PluginBase
	{
		// BasicMeasurementGUILayout(IBaseApplication parent) : base(parent), and the plug-ins built by PluginsPool
		public PluginBase(IBaseApplication parent) : this()
		{
			baseApplication = parent;
		}
	}

	public partial class GenericPlugin
	{
		// frmMain peeks at a .cmf: FromFile(xml), then WrappedObject names the measurement it holds
		public void FromFile(string file)
		{
			LoadFromXml(file);
		}

		public string WrappedObject
		{
			get { return Settings.Name; }
		}
	}

	public partial class PluginsPool
	{
		// frmMain.CheckLicences: an instance of the named plug-in, or null
		public IMeasurement GetPlugin(string name, IBaseApplication parent)
		{
			foreach (PluginDescription description in pluginsPool)
			{
				if (description.Name == name)
				{
					return CreateMeasurementInstanceFromFile(description.Dllpath, parent);
				}
			}
			return null;
		}
	}

	public partial class PluginDescription
	{
		public string PluginName
		{
			get { return name; }
		}

		// the measurement name a .cmf is compared with
		public string Classname
		{
			get { return name; }
		}

		public bool Enable
		{
			get { return licenceValid; }
			set { licenceValid = value; }
		}
	}

	public partial class BaseApplicationProperties
	{
		// appprops.dat as written by frmMain (Serialize.Save)
		public static object GetPropertiesFromDocument(string file)
		{
			return Serialize.Load(file);
		}

		public ApplicationVersion GetApplicationVersion()
		{
			return AppVersion;
		}
	}

	public partial class ApplicationVersion
	{
		public int CompareTo(ApplicationVersion o)
		{
			return compareTo(o);
		}
	}
}
