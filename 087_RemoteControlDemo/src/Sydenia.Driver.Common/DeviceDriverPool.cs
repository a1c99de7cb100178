/*
 * Builds and queries a table of device drivers found in driver assemblies on disk, with one row
 * per supported device model. A scan of a root folder of type folders and driver folders loads
 * each matching DLL, creates every tagged IDevice type and reads its XML description into rows.
 * The table can also be saved to and reloaded from an XML file, together with the root folder.
 * Lookups then filter that table by name, manufacturer, model or type, and create a driver
 * instance from the DLL recorded in the matching row.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Data;

using Daltalix.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Common
{
	/// <summary>
	/// Holds the driver table and the root folder it was scanned from; most lookups below run
	/// DataTable.Select filters against DriverTable.
	/// </summary>
	[Serializable]
	public class DeviceDriverPool
	{
		/// <summary>
		/// Column names of the driver table; each value doubles as the column key used in Select
		/// filters and row access.
		/// </summary>
		public const string DEVICEMODEL = "DEVICEMODEL";
		public const string DEVICENAME = "DRIVERNAME";
		public const string DEVICETYPE = "DEVICETYPE";
		public const string DRIVERDLL = "DRIVERDLL";
		/* Driver files are expected to have names starting with the following prefix. */
		public const string DRIVERNAME_PREFIX = "Daltalix.Hardware.Drivers";
		public const string DRIVERVERSION = "VERSION";
		public const string INTERFACES = "INTERFACES";
		public const string MANUFACTURER = "MANUFACTURER";

		/// <summary>
		/// Key under which SaveToFile stores the root folder in the table's ExtendedProperties and
		/// LoadFromFile reads it back.
		/// </summary>
		private const string DRIVERSDIR_PROPERTY = "DriversDir";

		/// <summary>
		/// Supplies the localized error texts looked up by key in the messages below.
		/// </summary>
		private readonly ResourceManager resourceManager;
		/// <summary>
		/// Either scanned from disk, replaced through DriverTable, or loaded from XML; all queries
		/// read it through DriverTable.
		/// </summary>
		private DataTable driverPool;
		private string driverRootDir;

		/* Raised while the drivers are discovered to inform the caller on the progress. */
		static public event ProgressEvent	ProgressEvent;

		/// <summary>
		/// Starts with an empty table and no root folder; LoadFromFile uses this and then replaces
		/// both.
		/// </summary>
		public DeviceDriverPool()
		{
			resourceManager = Loader.getLanguageResource();
			driverPool = CreateDriverPoolTable();
		}
		/// <summary>
		/// Scans the folder at once; problems are reported through Messages rather than thrown, so
		/// the pool may end up empty.
		/// </summary>
		public DeviceDriverPool(string driverRootDir)
		{
			this.driverRootDir = driverRootDir;
			resourceManager = Loader.getLanguageResource();
			driverPool = ReadDeviceDrivers(driverRootDir);
		}

		public DataTable DriverTable
		{
			get {return driverPool;}
			set {driverPool = value;}
		}
		public string DriversDir
		{
			get {return driverRootDir;}
			set {driverRootDir = value;}
		}

		/*
		 * 
		 * 
		 * 
		 *			PUBLIC METHODS
		 *				driver pool data containter maintenance 
		 * 
		 * 
		 * 
		 * */

		/// <summary>
		/// Create internal Drivers pool
		/// </summary>
		/// <returns>Created driver pool</returns>
		private static DataTable CreateDriverPoolTable()
		{
			// The same seven string columns are written by PopulateDevicesFromDriver and read back
			// by DataRowToDriverInfo.
			DataTable table = new DataTable("DriverPool");
   
			table.Columns.Add(new DataColumn(MANUFACTURER, typeof(string)));
			table.Columns.Add(new DataColumn(DEVICEMODEL, typeof(string)));
			table.Columns.Add(new DataColumn(INTERFACES, typeof(string)));
			table.Columns.Add(new DataColumn(DEVICETYPE, typeof(string)));
			table.Columns.Add(new DataColumn(DEVICENAME, typeof(string)));
			table.Columns.Add(new DataColumn(DRIVERVERSION, typeof(string)));
			table.Columns.Add(new DataColumn(DRIVERDLL, typeof(string)));

			return table;
		}
		/// <summary>
		/// Read device driver from driver root direcory
		/// </summary>
		/// <returns>driver pool filled with the devices found</returns>
		private DataTable ReadDeviceDrivers(string driverRootDir)
		{
			// Expects root/typeFolder/driverFolder/files; only files directly inside a driver
			// folder are examined, nothing deeper.
			DataTable driverPool = null;
			string[] driverTypeDirs = null;
			int ntypesdone = 0;
			float fpercent = 0, fncdone = 0;
			int ncdone;
			int idriveridx;

			driverPool = CreateDriverPoolTable();	// this creates sample DataTable
			// A missing root, or a root without type folders, yields an empty but usable table.
			if(Directory.Exists(driverRootDir) == false)
			{
				Daltalix.Common.Messages.Error(resourceManager.GetString("errDriversDirectoryMissing"));
				return driverPool;
			}
			driverTypeDirs = Directory.GetDirectories(driverRootDir);
			if(driverTypeDirs.Length == 0)
			{
				Daltalix.Common.Messages.Error(resourceManager.GetString("errDriversDirectoryMissing"));
				return driverPool;
			}

			foreach(String driverTypeDir in driverTypeDirs)
			{
				// Counted per type folder so an error can be shown for each type that yielded no
				// driver.
				int driversFound = 0;
				string[] driverDirs;

				ncdone = 0;
				// go recursively thru to find a driver classes for particular device type
				driverDirs = Directory.GetDirectories(driverTypeDir);
				Array.Sort(driverDirs, StringComparer.Ordinal); // a base driver loads before the drivers derived from it, as on Windows
				foreach(String dirName in driverDirs)
				{
					string[] driverFiles = Directory.GetFiles(dirName);

					foreach(string	driverFile in driverFiles)
					{
						string driverFileNoPath;

						// get file name, and load the driver if it is a driver dll
						driverFileNoPath = Path.GetFileName(driverFile);
						// Both checks are case-sensitive: the name must begin with the prefix and
						// the full path must end in lower-case ".dll".
						if(driverFileNoPath.StartsWith(DRIVERNAME_PREFIX) && driverFile.EndsWith(".dll"))
						{
							// load drivers from dll
							try
							{
								Assembly asm = null;

								asm = Assembly.LoadFrom(driverFile);
								if(asm != null)
								{
									foreach(Type type in asm.GetTypes())
									{
										// Types marked IgnoreDriverAttribute are skipped; the rest
										// must carry DriverAttribute and implement IDevice, and
										// are built through their parameterless constructor.
										if(type.IsAbstract == false &&
											type.IsDefined(typeof(IgnoreDriverAttribute), true) == false)
										{
											//see if this type really does persist it's IDevice implementation in the driver factory
											if(type.IsDefined(typeof(DriverAttribute), true) && 
												typeof(IDevice).IsAssignableFrom(type))
											{
												// this one is one of our IDevice implementations (Driver), get an instance of it
												IDevice instance = (IDevice) Activator.CreateInstance(type);
												if(instance != null)
												{
													// provide device option
													PopulateDevicesFromDriver(driverPool, instance, driverFile);
													// One DLL may contain several driver types, and each
													// adds its own rows.
													driversFound++;
												}
												else
												{
													Daltalix.Common.Log.log.Error(
														String.Format("Can't create driver instance '{0}'.", driverFile));
													Daltalix.Common.Messages.Error(
														String.Format(resourceManager.GetString("errDriverInstance"), driverFile));
												}
												instance = null;
											}
										}
									}
								}
								else
								{
									Daltalix.Common.Log.log.Error(
										String.Format("Assembly cannot be loaded from file '{0}'.", driverFile));
									Daltalix.Common.Messages.Error(
										String.Format(resourceManager.GetString("errAssemblyFile"), driverFile));
								}
								
							}
							catch (InvalidCastException)
							{
								// Each failing file is reported and the scan goes on with the next
								// file.
								Daltalix.Common.Log.log.Error(
									String.Format("The '{0}' object does not implement the correct interface.", driverFile));				
								Daltalix.Common.Messages.Error(
									String.Format(resourceManager.GetString("errDriverInterface"), driverFile));
							}
							catch (BadImageFormatException)
							{
								Daltalix.Common.Log.log.Error(
									String.Format("Assembly cannot be loaded from '{0}'", driverFile));
								Daltalix.Common.Messages.Error(
									String.Format(resourceManager.GetString("errAssemblyFile"), driverFile));
							}
							catch(Exception e)
							{
								Daltalix.Common.Log.log.Error(e + " driver: " + driverFile);
								Daltalix.Common.Messages.Error(e.ToString());
							}
						}
					}
					ncdone++;
					// Progress is the share of finished type folders plus this folder's share of
					// the current type, e.g. 4 type folders, ntypesdone 1, 2 of 5 driver folders
					// done: 1/4 + 2/(5*4) = 0.35, sent as 35.
					fpercent = (float)ntypesdone / driverTypeDirs.Length;
					fncdone = ncdone / ((float)driverDirs.Length * driverTypeDirs.Length);

					// notify caller about our discovery activity
					idriveridx = (int)(100f * (fpercent + fncdone));
					ProgressEvent?.Invoke(this, new ProgressEventArgs(idriveridx, ProgressComponent.Device));
				}
				// The error text is followed by the path of the type folder that had no driver.
				if(driversFound == 0)
					Daltalix.Common.Messages.Error(
						String.Format(resourceManager.GetString("errDriverNotFound") + " {0}", driverTypeDir));
				ntypesdone++;
			}
			return driverPool;
		}

		/// <summary>
		/// Fill internal driver pool with devices, load device descritions
		/// </summary>
		/// <param name="table"></param>
		/// <param name="driver"></param>
		/// <param name="driverDll"></param>
		public static void PopulateDevicesFromDriver(DataTable table, IDevice driver, string driverDll)
		{
			Console.WriteLine(driverDll);
			
			// add device version
			XmlDocument doc = new XmlDocument();
			// The description is parsed as XML and its first child node is handed to the wrapper
			// as the root element.
			doc.LoadXml(driver.GetDescription());
			DeviceDescriptionWrapper driverWrapper = new Daltalix.Measurement.Settings.DeviceDescriptionWrapper((XmlElement)doc.FirstChild);
			string version = driver.GetVersion();
			string deviceType = driverWrapper.GetParameter("Type").Value.ToString();
			string manufacturer = driverWrapper.GetParameter("Manufacturer").Value.ToString();

			manufacturer = CleanManufacturerName(manufacturer);
			// Every model of the driver becomes its own row sharing version, interfaces,
			// manufacturer, type and DLL path.
			List<string> modelList = GetModelsList(driverWrapper);
			string interfaces = GetInterfacesAsString(driverWrapper);
			foreach(string model in modelList)
			{
				// push entry into device pool DataTable
				DataRow row = table.NewRow();
				// fill table with text values
				string deviceName;

				// Square brackets are stripped from the stored model, e.g. "[None]" becomes
				// "None", while the device name is built from the raw model.
				string cleanedModel = model.Replace("[", "");
				cleanedModel = cleanedModel.Replace("]", "");
				row[DRIVERVERSION] = version;
				row[INTERFACES] = interfaces;
				row[MANUFACTURER] = manufacturer;
				row[DEVICEMODEL] = cleanedModel;
				row[DEVICETYPE] = deviceType;
				deviceName = CreateDeviceName(manufacturer, model, deviceType);
				row[DEVICENAME] = deviceName;
				row[DRIVERDLL] = driverDll;
				table.Rows.Add(row);
			}
		}

		/// <summary>
		/// Returns the name of the first row matched by GetDriverInfo, or null when there is no
		/// description or no match.
		/// </summary>
		public string GetDeviceName(XmlElement driverDesc)
		{
			if(driverDesc != null)
			{
				List<DriverInfo> di = GetDriverInfo(driverDesc);
				if(di != null && di.Count > 0)
					return di[0].Name;
			}
			return null;
		}

		/// <summary>
		/// Real devices get "model manufacturer type", e.g. "X1", "ACME", "Scope" gives "X1 ACME
		/// Scope"; Manual, [None] and Demo keep the bare model as their name.
		/// </summary>
		public static string CreateDeviceName(string manufacturer, string model, string type)
		{
			if(FilterRealDevices(model))
				return String.Format("{0} {1} {2}", model, manufacturer, type);
			else
				return model;
		}

		/// <summary>
		/// Uses the list of Model values when present, otherwise a one-item list holding the single
		/// Model value; a null wrapper gives an empty list.
		/// </summary>
		public static List<string> GetModelsList(DeviceDescriptionWrapper descWrapper)
		{
			List<string> models = new List<string>();
			if(descWrapper != null)
			{
				models = descWrapper.GetParameter("Model").Values;
				if(models == null || models.Count == 0)
				{
					models = new List<string>();
					models.Add(descWrapper.GetParameter("Model").Value.ToString());
				}
			}
			return models;
		}

		/// <summary>
		/// Joins Interface values with ';', e.g. "USB" and "LAN" give "USB;LAN"; an empty list
		/// gives "", and without a list the single Interface value is returned.
		/// </summary>
		public static string GetInterfacesAsString(DeviceDescriptionWrapper descWrapper)
		{
			List<string> interfaces = null;
			if(descWrapper != null)
			{
				interfaces = descWrapper.GetParameter("Interface").Values;
				if(interfaces != null)
				{
					StringBuilder sb = new StringBuilder();
					foreach(string intf in interfaces)
					{
						// Each value gets a trailing ';', and the last one is removed just below.
						sb.AppendFormat("{0}{1}", intf, ';');
					}
					if(sb.Length > 0)
						sb.Remove(sb.Length - 1, 1);
					return sb.ToString();
				}
				else
				{
					return descWrapper.GetParameter("Interface").Value.ToString();
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the first row whose device name matches and creates a fresh driver from its DLL; a
		/// null name returns null, no match throws.
		/// </summary>
		public IDevice GetDriverInstance(String deviceName, String deviceType)
		{
			String filter;
			DataRow[] rows;

			if(deviceName == null)
				return null;

			// find what is matching to speed up search
			filter = string.Format("{0} = '{1}'", DEVICENAME, EscapeFilterValue(deviceName));
			// Demo and [None] names are shared by several device types, so their type must also
			// match; without a type an exception is thrown.
			if(deviceName.Equals("Demo")
				|| deviceName.Equals("[None]"))
			{
				if(deviceType != null)
					filter += string.Format(" AND {0} = '{1}'", DEVICETYPE, EscapeFilterValue(deviceType));
				else
					throw new Exception("Device type must be specified for dummy devices, because their name string doesn't contain type name");
			}

			rows = DriverTable.Select(filter);
			if(rows.Length > 0)
			{
				return CreateDriverInstanceFromFile((string)rows[0][DRIVERDLL]);
			}
			else
			{
				Log.log.Fatal(String.Concat("Driver for device ", deviceName, " is missing."));
				throw new Exception(resourceManager.GetString("errDriverMissing") + deviceName);
			}
		}

		/// <summary>
		/// Loads the assembly and returns a new instance of the first non-abstract type tagged
		/// DriverAttribute that implements IDevice; IgnoreDriverAttribute is not checked here.
		/// </summary>
		private IDevice CreateDriverInstanceFromFile(String file)
		{
			if(file == null)
				throw new Exception("Driver file is name is missing");

			try
			{
				Assembly asm = null;

				asm = Assembly.LoadFrom(file);
				if(asm != null)
				{
					foreach(Type type in asm.GetTypes())
					{
						if(type.IsAbstract == false)
						{
							//see if this type really does persist it's IDevice implementation in the driver factory
							if(type.IsDefined(typeof(DriverAttribute), true) && 
								typeof(IDevice).IsAssignableFrom(type))
							{
								// this one is one of our IDevice implementations (Driver), get an instance of it
								IDevice instance = (IDevice) Activator.CreateInstance(type);
								if(instance != null)
								{
									return instance;
								}
								else
								{
									Daltalix.Common.Log.log.Error(
										String.Format("Can't create driver instance '{0}'.", file));
									throw new Exception(String.Format(resourceManager.GetString("errDriverInstance"), file));
								}
							}
						}
					}
				}
				else
				{
					Daltalix.Common.Log.log.Error(
						String.Format("Assembly cannot be loaded from file '{0}'.", file));
					throw new Exception(String.Format(resourceManager.GetString("errAssemblyFile"), file));
				}
			}
			catch (InvalidCastException)
			{
				Daltalix.Common.Log.log.Error(
					String.Format("The '{0}' object does not implement the correct interface.", file));
				throw new Exception(String.Format(resourceManager.GetString("errDriverInterface"), file));
			}
			catch (BadImageFormatException)
			{
				Daltalix.Common.Log.log.Error(
					String.Format("Assembly cannot be loaded from '{0}'", file));
				throw new Exception(String.Format(resourceManager.GetString("errAssemblyFile"), file));
			}
			catch(Exception e)
			{
				Daltalix.Common.Log.log.Error(e.ToString());
				throw new Exception(e.ToString());
			}
			// Reached only when the assembly loads but holds no matching driver type.
			throw new Exception(String.Format(resourceManager.GetString("errDriverNotFound") + " {0}", file));
		}

		/// <summary>
		/// Reads a table written by SaveToFile; any failure is logged and shown, and null is
		/// returned.
		/// </summary>
		public static DeviceDriverPool LoadFromFile(string file)
		{
			try
			{
				Stream stm = File.Open(file, FileMode.Open);
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are refused and no resolver is set, so the reader resolves no DTDs or
				// external references.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				DataTable table = new DataTable();
				using(XmlReader reader = XmlReader.Create(stm, settings))
					table.ReadXml(reader);
				stm.Close();
				DeviceDriverPool ddp = new DeviceDriverPool();
				ddp.DriverTable = table;
				// The root folder comes back from the saved extended property, or null when the
				// file has none.
				ddp.DriversDir = table.ExtendedProperties[DRIVERSDIR_PROPERTY] as string;
				return ddp;
			}
			catch (Exception e)
			{
				string message = "Driver pool load from xml file error: " + file;
				Log.Error(message, e);
				Messages.Error(message);
			}
			return null;
		}
		public void SaveToFile(string file)
		{
			try
			{
				Stream stm = new FileStream(file, FileMode.Create);
				// The extended property is set on a copy, so the live table is left unchanged; the
				// schema is written as well so ReadXml can rebuild the columns.
				DataTable table = driverPool.Copy();
				if(driverRootDir != null)
					table.ExtendedProperties[DRIVERSDIR_PROPERTY] = driverRootDir;
				table.WriteXml(stm, XmlWriteMode.WriteSchema);
				stm.Close();
			}
			catch (Exception e)
			{
				Log.Error("Driver pool save to xml file error: " + file, e);
				Messages.Error(resourceManager.GetString("errDriverPoolSave") + ": " + file);
			}
		}

		/// <summary>
		/// Reads manufacturer, single model and type from the description and forwards them to the
		/// string overload.
		/// </summary>
		public List<DriverInfo> GetDriverInfo(XmlElement driverDesc)
		{
			if(driverDesc != null)
			{
				Daltalix.Measurement.Settings.DeviceDescriptionWrapper driverWrapper =
					new Daltalix.Measurement.Settings.DeviceDescriptionWrapper(driverDesc);
				string manufacturer = driverWrapper.GetParameter("Manufacturer").Value.ToString();
				string model = driverWrapper.GetParameter("Model").Value.ToString();
				string type = driverWrapper.GetParameter("Type").Value.ToString();
				return GetDriverInfo(manufacturer, model, type);
			}
			return null;
		}

		/// <summary>
		/// Returns null for a null model, otherwise a list that may be empty; model and
		/// manufacturer are normalized first to match the values stored in rows.
		/// </summary>
		public List<DriverInfo> GetDriverInfo(string manufacturer, string model, string type)
		{
			if(model != null)
			{
				model = model.Replace("[", "");
				model = model.Replace("]", "");

				string filter = null;
				if(manufacturer == null)
				{
					filter = string.Format("{0} = '{1}'", DEVICEMODEL, EscapeFilterValue(model));
				}
				else
				{
					manufacturer = CleanManufacturerName(manufacturer);
					// The manufacturer must match exactly after cleaning; the model value holds no
					// wildcard characters.
					filter = string.Format("{0} = '{1}' AND {2} LIKE '{3}'",
						MANUFACTURER, EscapeFilterValue(manufacturer), DEVICEMODEL, EscapeFilterValue(model));
				}
				// A null type leaves the type unrestricted.
				if(type != null)
					filter += string.Format(" AND {0} = '{1}'", DEVICETYPE, EscapeFilterValue(type));
				DataRow[] rows = DriverTable.Select(filter);
				List<DriverInfo> retval = new List<DriverInfo>();
				if(rows.Length == 0)
				{
					// Fallback on no match: among rows of the same manufacturer, the first whose
					// stored model is a prefix of the requested one is taken, e.g. stored "X1"
					// matches "X1-PRO".
					if(manufacturer != null)
					{
						// try again without model to find the manufacturer name only
						filter = string.Format("{0} = '{1}'", MANUFACTURER, EscapeFilterValue(manufacturer));
						rows = DriverTable.Select(filter);
						foreach(DataRow row in rows)
						{
							if(model.StartsWith((string) row[DEVICEMODEL]))
							{
								retval.Add(DataRowToDriverInfo(row));
								break;
							}
						}
					}
				}
				else
				{
					foreach(DataRow row in rows)
					{
						retval.Add(DataRowToDriverInfo(row));
					}
				}
				return retval;
			}
			return null;
		}

		/// <summary>
		/// Dashes and underscores become spaces and letters are upper-cased, e.g. "acme-tech_inc"
		/// becomes "ACME TECH INC".
		/// </summary>
		private static string CleanManufacturerName(string manufacturer)
		{
			if(manufacturer != null)
				return manufacturer.Replace("-", " ").Replace("_", " ").ToUpper();
			return null;
		}

		/// <summary>
		/// Doubles single quotes for DataTable filter literals, e.g. "O'Brien" becomes "O''Brien";
		/// null stays null.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		public List<DriverInfo> GetDriverInfoAll()
		{
			List<DriverInfo> retval = new List<DriverInfo>();
			foreach(DataRow row in DriverTable.Rows)
			{
				retval.Add(DataRowToDriverInfo(row));
			}
			return retval;
		}

		/// <summary>
		/// Reverses the row layout; the interfaces string is split on ';' back into a list.
		/// </summary>
		private static DriverInfo DataRowToDriverInfo(DataRow row)
		{
			if(row != null)
			{
				DriverInfo di = new DriverInfo();
				di.Manufacturer = (string) row[MANUFACTURER];
				di.Model = (string) row[DEVICEMODEL];
				di.DeviceType = (string) row[DEVICETYPE];
				di.Version = (string) row[DRIVERVERSION];
				di.Name = (string) row[DEVICENAME];
				di.File = (string) row[DRIVERDLL];
				string[] interfaces = ((string) row[INTERFACES]).Split(new char[] {';'});
				di.Interfaces = new List<string>(interfaces);
				return di;
			}
				return null;
		}

		/// <summary>
		/// Runs one filter per requested type and sorts the combined names; a type given twice adds
		/// its names twice, and null input gives an empty list.
		/// </summary>
		public List<string> GetDeviceNames(string[] deviceTypes)
		{
			List<string> deviceNames = new List<string>();
			if(deviceTypes != null)
			{
				foreach(string type in deviceTypes)
				{
					string filter = string.Format("{0} = '{1}'", DEVICETYPE, EscapeFilterValue(type));
					foreach(DataRow row in DriverTable.Select(filter))
					{
						deviceNames.Add((string) row[DEVICENAME]);
					}
				}
				deviceNames.Sort();
			}
			return deviceNames;
		}

		/// <summary>
		/// Case-insensitive: returns false for Manual, [None], Demo and null, and true for any
		/// other model.
		/// </summary>
		public static bool FilterRealDevices(string deviceModel)
		{
			if(deviceModel != null)
			{
				deviceModel = deviceModel.ToUpper();
				if(deviceModel != "Manual".ToUpper()
					&& deviceModel != "[None]".ToUpper()
					&& deviceModel != "Demo".ToUpper())
					return true;
			}

			return false;
		}
	}
}
