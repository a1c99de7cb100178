/*
 * Wraps reflection calls as static helpers that take plain object parameters and cast them to
 * Module, MemberInfo, MethodInfo, FieldInfo or Assembly inside. The static constructor stores this
 * assembly's manifest module in manifestModule, which is the kind of Module that ResolveType and
 * ResolveMethod expect when turning a metadata token into a type or method. CreateDelegate then
 * binds a resolved method to a delegate type, and SetFieldValue stores the result into a field.
 * Both constructors first call EnsureInitialized, which forwards to ModuleInitializer.Initialize.
 */
namespace DelegateBinding
{
	using System;
	using System.Windows.Forms;
	using Daltalix.Common;
	using Daltalix.Plugins;
	using Daltalix.Measurement.Common;
	using Daltalix.Hardware.Common;
	using Daltalix.Measurement.Settings;
	using System.Reflection; internal partial class DelegateFieldBinder
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public DelegateFieldBinder()
{
EnsureInitialized();
KljHeXTQ903JgxP2Tfu(this);
}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]static DelegateFieldBinder()
{
EnsureInitialized();
// The type handle becomes a Type, and the manifest module of that Type's assembly is stored,
// because tokens passed to ResolveType and ResolveMethod only resolve within the module that
// defines them.
manifestModule = GetManifestModule(GetTypeFromHandle(typeof(DelegateFieldBinder).TypeHandle).Assembly);
}


		/// <summary>
		/// A non-Module e throws InvalidCastException, and a token that does not name a type in
		/// that module makes Module.ResolveType throw.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static Type ResolveType(object e,int o)
{
return ((Module)e).ResolveType(o);
}


		/// <summary>
		/// A token read here maps back to the same member through ResolveType or ResolveMethod, but
		/// only on the member's own module.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static int GetMetadataToken(object e)
{
return ((MemberInfo)e).MetadataToken;
}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static object ResolveMethod(object e,int o)
{
return ((Module)e).ResolveMethod(o);
}


		/// <summary>
		/// o must be a MethodInfo whose signature fits delegate type e; a constructor returned by
		/// ResolveMethod fails the cast, and a mismatched signature makes CreateDelegate throw.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static object CreateDelegate(Type e,object o)
{
return Delegate.CreateDelegate(e,(MethodInfo)o);
}


		/// <summary>
		/// A null target o assigns a static field.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static void SetFieldValue(object e,object o,object w)
{
((FieldInfo)e).SetValue(o,w);
}


		internal delegate void ObjectCallback(object o);

		/// <summary>
		/// NoInlining keeps the JIT from inlining these calls, so a caller cannot fold their
		/// results into constants.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static bool AlwaysTrue()
{
return true;
}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static bool AlwaysFalse()
{
return false;
}


		/// <summary>
		/// Typed as object and assigned only by the static constructor.
		/// </summary>
		internal static object manifestModule;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static void EnsureInitialized()
{
ModuleInitialization.ModuleInitializer.Initialize();
}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static Type GetTypeFromHandle(RuntimeTypeHandle e)
{
return Type.GetTypeFromHandle(e);
}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static object GetManifestModule(object e)
{
return ((Assembly)e).ManifestModule;
}


	}


}

namespace ModuleInitialization
{
	using System;
	using System.CodeDom.Compiler;
	using System.Windows.Forms;
	using System.IO; using Daltalix.Hardware.Common;
	using Daltalix.Common;
	using Daltalix.Plugins;
	using Daltalix.Measurement.Settings;
	using Daltalix.Measurement.Common; using System.Reflection; internal partial class ModuleInitializer
	{
		private static bool initialized;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static void Initialize()
{
}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public ModuleInitializer()
{
SnWcQATBrfAi1Q49RHF(this);
}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]static ModuleInitializer()
{
}


	}


}
