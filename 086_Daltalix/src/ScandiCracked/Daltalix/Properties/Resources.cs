using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Daltalix.Properties;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal class Resources
{
	private static object resourceMan;

	private static object resourceCulture;

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	internal static ResourceManager ResourceManager
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			if (resourceMan == null)
			{
				resourceMan = new ResourceManager("Daltalix.Properties.Resources", typeof(Resources).Assembly);
			}
			return (ResourceManager)resourceMan;
		}
	}

	[SpecialName]
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static CultureInfo GetCulture()
	{
		return (CultureInfo)resourceCulture;
	}

	[SpecialName]
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetCulture(object culture)
	{
		resourceCulture = culture;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal Resources()
	{
	}
}
