using System;
using System.IO;
using System.Reflection;

namespace Daltalix.Common
{
	/// <summary>
	/// AppDomain.AssemblyResolve handler. Plugins and drivers are loaded from their own folders (Assembly.LoadFrom),
	/// so a later load by name (XmlSerializer reading settings, Type.GetType) does not find them or the assemblies
	/// beside them. This answers with the assembly already loaded under that name, else with the file of that
	/// name beside the assembly that asks.
	/// </summary>
	public class HandlerAssemblyResolveHandler
	{
		public Assembly assemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName wanted;
			try
			{
				wanted = new AssemblyName(args.Name);
			}
			catch (Exception)
			{
				return null;
			}

			// satellite resource assemblies: let the resource fallback work
			if (wanted.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}

			Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in loaded)
			{
				if (assembly.FullName == args.Name)
				{
					return assembly;
				}
			}
			foreach (Assembly assembly in loaded)
			{
				if (string.Equals(assembly.GetName().Name, wanted.Name, StringComparison.OrdinalIgnoreCase))
				{
					return assembly;
				}
			}

			Assembly requesting = args.RequestingAssembly;
			if (requesting != null && !requesting.IsDynamic && !string.IsNullOrEmpty(requesting.Location))
			{
				string file = Path.Combine(Path.GetDirectoryName(requesting.Location), wanted.Name + ".dll");
				if (File.Exists(file))
				{
					try
					{
						return Assembly.LoadFrom(file);
					}
					catch (Exception e)
					{
						Log.Error("Can't load " + file, e);
					}
				}
			}
			return null;
		}
	}
}
