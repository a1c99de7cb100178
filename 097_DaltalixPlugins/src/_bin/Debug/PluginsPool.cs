/*
 * Builds, and can persist, a list of measurement plugin descriptions. The two-argument constructor
 * scans each immediate subdirectory of a root directory for DLLs whose names start with
 * "Daltalix.Measurement.Plugins". For each one it loads the assembly, creates the first
 * non-abstract type that has MeasurementAttribute and implements IMeasurement, passing it the
 * parent application, and records the plugin's name, version, description, path and licence flag.
 * The static ProgressEvent reports the percentage of subdirectories scanned. The whole pool can be
 * written to and read back from a file with BinaryFormatter; the parent reference is left out of
 * that data.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Resources;
using System.IO;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using log4net;


namespace Daltalix.Plugins
{
    /// <summary>
    /// Pool of the measurement plugins, held as PluginDescription instances.
    /// Attention! Pool could be serialized entirely at disk.
    /// </summary>
    [Serializable()]
    public partial class PluginsPool
    {
        //Non serialized field of PluginsPool class
        [NonSerialized()]
        private IBaseApplication pluginsParent = null;
        //serialized field of PluginsPool class
        // List of plugin descriptions

        private List<PluginDescription> pluginsPool;
        // Resource manager, presents localized resources
        private readonly ResourceManager resourceManager;
        //Root plugins directory
        private string pluginsRootDir;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public PluginsPool()
        {
			// Only the list is created; the parent, root directory and resource manager stay
			// unset, so the pool starts empty.
			pluginsPool = new List<PluginDescription>();
		}
        /// <summary>
        /// Creates instance of the PluginsPool class and read Measurement plugins in specify directory.
        /// </summary>
        /// <param name="pluginsRootDir">Directory to which plugin files are read</param>
        /// <param name="parent">Reference to the parent object</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PluginsPool(string pluginsRootDir, IBaseApplication parent)
        {
			// Set before scanning because each plugin found receives pluginsParent as its
			// constructor argument.
			pluginsParent = parent;
			this.pluginsRootDir = pluginsRootDir;
			// Must be assigned before ReadMeasurementTypes, since the scan's error messages read
			// localized strings from it.
			resourceManager = Loader.getLanguageResource();
			// The scan runs synchronously, so ProgressEvent handlers are called while the
			// constructor is still running.
			pluginsPool = ReadMeasurementTypes(pluginsRootDir);
		}
        /// <summary>
        /// Gets or sets the list of the plugin descriptions
        /// </summary>
        public List<PluginDescription> PluginList
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return pluginsPool;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Replaces the list reference itself; the pool keeps whatever list the caller
                // passes.
                pluginsPool = value;
            }
        }
        /// <summary>
        /// Gets or sets the plugins root directory
        /// </summary>
        public string PluginsDir
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return pluginsRootDir;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Changing the directory does not rescan; the descriptions read at construction
                // stay as they are.
                pluginsRootDir = value;
            }
        }
        /// <summary>
        /// Event, that occures on countinue measurement directory work
        /// </summary>
        public static event ProgressEvent ProgressEvent;
		//Read all plugins files from directory

        // Reads plugins affected to specify directory
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<PluginDescription> ReadMeasurementTypes(string msmntdir)
        {
			List<PluginDescription> mplugins = new List<PluginDescription>();
			// A missing root and a root with no subdirectories both show the same localized error
			// and yield an empty list.
			if(!Directory.Exists(msmntdir))
			{
				Messages.Error(resourceManager.GetString("errMsmntPluginsNotFound"));
				return mplugins;
			}
			// Only immediate subdirectories are searched; DLLs placed directly in the root, or
			// nested deeper, are never examined.
			string[] dirlist = Directory.GetDirectories(msmntdir);
			if(dirlist.Length == 0)
			{
				Messages.Error(resourceManager.GetString("errMsmntPluginsNotFound"));
				return mplugins;
			}
			int count = 0;
			foreach(string first in dirlist)
			{
				string [] filelist = Directory.GetFiles(first);
				int pluginCount = 0;
				foreach(string second in filelist)
				{
					// Both the extension and the name prefix are compared case-sensitively, so a
					// file ending in ".DLL" is skipped.
					if(second.EndsWith(".dll") && Path.GetFileName(second).
						StartsWith("Daltalix.Measurement.Plugins"))
					{
						PluginDescription plugin = GetMeasurementDescription(second);
						// A null description means loading failed; such files are left out, so the
						// list holds only plugins that were successfully instantiated.
						if(plugin != null)
						{
							mplugins.Add(plugin);
							pluginCount++;
						}
					}
				}
				count++;
				// Progress counts folders, not files; 100f forces float math and the cast
				// truncates, so with 3 subdirectories the reported values are 33, 66 and 100.
				int percent = (int)(100f * count / dirlist.Length);
				
				// The event is static, so subscribers receive progress from every pool instance's
				// scan; the null check covers the case with no handlers.
				if (ProgressEvent != null)
					ProgressEvent(this, new ProgressEventArgs(percent, ProgressComponent.Plugins));
            }
            return mplugins;
        }
		// Reads plugin description from specified file and creates PluginDescription class instance
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private PluginDescription GetMeasurementDescription(string file)
        {
            string version;
            // Create instanse of plugin from specified file
            IMeasurement plugin = CreateMeasurementInstanceFromFile(file, pluginsParent);

            if (plugin != null)
            {
				// The version is taken from the plugin's measurement info; only these values are
				// copied, and the plugin instance itself is not stored in the pool.
				version = Daltalix.Measurement.Settings.Utility.GetPluginVersion(plugin.getMeasurementInfo());
            }
            else
            {
                return null;
            }
            // The licence check runs once here, so the stored flag reflects the licence state at
            // scan time.
            return new PluginDescription(plugin.getName(), version, plugin.getDescription(), file, plugin.IsLicenceValid());
        }


		// Loads measurement plugin from specify of file
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IMeasurement CreateMeasurementInstanceFromFile(string file, IBaseApplication pluginParent)
        {
            try
            {
                // When the file is missing, assembly stays null and the invalid-assembly branch
                // below also runs, giving two log entries and one message box.
                Assembly assembly = null;
                Type pluginType = null;
                if (File.Exists(file))
                {
                    // A file that is not a .NET assembly throws BadImageFormatException, which is
                    // handled by the matching catch below.
                    assembly = Assembly.LoadFrom(file);
                }
                else
                {
                    Log.log.Error(string.Format("The file '{0}' does not exist.", file));
                }
                if (assembly != null)
                {
                    // If dependent types fail to load, GetTypes throws, and the general Exception
                    // handler catches it.
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (type.IsAbstract)
                            continue;
                        // Inheritance is honoured, so the attribute on a base class counts; the
                        // first match in GetTypes order wins and any other plugin types in the
                        // same assembly are ignored.
                        bool isMsmntAtr = type.IsDefined(typeof(MeasurementAttribute), true);
                        bool isIMsmntSupport = typeof(IMeasurement).IsAssignableFrom(type);
                        if (isMsmntAtr && isIMsmntSupport)
                        {
                            pluginType = type;
                            break;
                        }
                    }
                    if (pluginType != null)
                    {

                        return CreateMeasurementInstanceFromType(pluginType, pluginParent);
                    }
                    else
                    {
                        // An assembly with no qualifying type returns null with no log entry or
                        // message.
                        return null;
                    }
                }
                else
                {
                    Log.log.Error(string.Format("Invalid assembly file '{0}'", file));
                   Messages.Error(string.Format(resourceManager.GetString("errAssemblyFile"), file));

                }
            }
            catch (InvalidCastException ex)
            {
                Log.log.Error(string.Format("The '{0}' object does not implement the correct interface.", 
                    file), ex);
                Messages.Error(string.Format(resourceManager.GetString("errPluginInterface"), file));

            }
            catch (BadImageFormatException ex)
            {
                Log.log.Error(string.Format("Invalid assembly file '{0}'", file), ex);
                Messages.Error(string.Format(resourceManager.GetString("errAssemblyFile"), file));
            }
            catch (Exception ex)
            {
               // The user sees the full exception text, stack trace included.
               Messages.Error(ex.ToString());
                Log.log.Error(ex.ToString(), ex);
            }
            // Every failure path, after logging, ends here.
            return null;
        }
        // Create Instance of Measurement class
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static IMeasurement CreateMeasurementInstanceFromType(Type type, IBaseApplication pluginParent)
        {
            IMeasurement plugin;
            // create instanse of plugin using specified type

            try
            {
                // The interface check is repeated so the method stands on its own for any type
                // passed in; a non-implementing type yields null.
                if (typeof(IMeasurement).IsAssignableFrom(type))
                {
					// Needs a public constructor taking one IBaseApplication-compatible argument;
					// without one, CreateInstance throws and the catch turns that into null.
					plugin = Activator.CreateInstance(type, new object[] { pluginParent })
                        as IMeasurement;
					if (plugin == null)
					{
						return null;
					}
					return plugin;
				}
                else
                {
                    return null;
                }
            }
			catch(Exception err)
            {
                // This failure is only logged, with no message box, unlike the file-level errors
                // above.
                Log.Error("Error loading plugin from type", err);
                return null;
            }
        }
        // Loads plugin pool from specifed file  	
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static PluginsPool LoadFromFile(string file)
        {
            Stream stream = null;
            try
            {
                // FileMode.Open requires an existing file; a missing file throws and ends in the
                // catch, which returns null.
                stream = File.Open(file, FileMode.Open);
                // Constructors are not run during deserialization, and pluginsParent is
                // NonSerialized, so the loaded pool has no parent.
                PluginsPool pool = (PluginsPool)new BinaryFormatter().Deserialize(stream);
                stream.Close();
                return pool;
            }
            catch (Exception err)
            {
                string exmessage = "Plugins pool load from file error: " + file;
                Log.Error(exmessage, err);
                 Messages.Error(exmessage);
            }
            return null;
        }
        //Save PluginsPool to specifed file
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SaveToFile(string file)
        {
            try
            {
                // FileMode.Create overwrites any existing file at this path.
                Stream stream = new FileStream(file, FileMode.Create);
                // The whole object graph is written, so every PluginDescription must be
                // serializable; otherwise the exception is logged and reported below.
                new BinaryFormatter().Serialize(stream, this);
                stream.Close();
            }
            catch (Exception err)
            {
                Log.Error("Plugins pool save to file error: " + file, err);
                // Unlike LoadFromFile, the user-facing text here comes from the localized
                // resources.
                Messages.Error(resourceManager.GetString("errPluginsPoolSave") + ": " + file);
            }
        }
    }
}
