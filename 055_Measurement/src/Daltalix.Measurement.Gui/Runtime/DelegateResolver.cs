/*
 * Fills static delegate fields through reflection. The static constructor stores the assembly's
 * manifest module first. Resolve adds a fixed offset to typemdt to resolve a type. For each public
 * field of that type, it resolves a method from the field's metadata token plus another offset. It
 * then assigns the field a delegate of that type bound to the method.
 */
using System;
using System.Reflection;

namespace Daltalix.Measurement.Gui.Runtime
{
    class DelegateResolver
    {

        internal static object manifestModule;

        internal delegate void ProxyCallback(object o);

        internal static void Resolve(int typemdt)
        {
            Type delegateType = ((Module)manifestModule).ResolveType(33554432 + typemdt);
            FieldInfo[] fields = delegateType.GetFields();

            for (int n = 0; n < fields.Length; n++)
            {
                FieldInfo fieldInfo = fields[n];
                MethodInfo methodInfo = (MethodInfo)((Module)manifestModule).ResolveMethod(fieldInfo.MetadataToken + 100663296);

                // A null target is passed, so each field must be static.
                fieldInfo.SetValue(null, Delegate.CreateDelegate(delegateType, methodInfo));
            }
        }

        public DelegateResolver() 
        {
            ModuleInitializer.Initialize();
        }

        static DelegateResolver() 
        {
            ModuleInitializer.Initialize();
            
            manifestModule = typeof(DelegateResolver).Assembly.ManifestModule;
        }
    }
}
