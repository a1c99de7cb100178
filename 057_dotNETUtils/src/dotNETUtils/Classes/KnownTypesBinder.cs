using System;
using System.Runtime.Serialization;

namespace dotNETUtils
{
    /// <summary>
    /// Lets a BinaryFormatter create only the types that the program's own files and messages hold: the program's
    /// classes, primitives, strings, enums, dates, arrays and generic collections of these, and System.Drawing's
    /// images and values. Any other type named in a file is refused before it is created.
    /// </summary>
    public class KnownTypesBinder : SerializationBinder
    {
        private static readonly string[] KnownGenericTypes =
        {
            "System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2",
            "System.Collections.Generic.SortedList`2", "System.Collections.Generic.KeyValuePair`2",
            "System.Collections.Generic.GenericEqualityComparer`1", "System.Collections.Generic.ObjectEqualityComparer`1",
            "System.Collections.Generic.EnumEqualityComparer`1", "System.Collections.Generic.GenericComparer`1",
            "System.Collections.Generic.ObjectComparer`1"
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsKnown(type))
                throw new SerializationException("The type " + typeName + " is not one that this file may hold");
            return type;
        }

        private static bool IsKnown(Type type)
        {
            if (type.IsArray)
                return IsKnown(type.GetElementType());
            if (type.IsGenericType)
                return Array.IndexOf(KnownGenericTypes, type.GetGenericTypeDefinition().FullName) >= 0 && Array.TrueForAll(type.GetGenericArguments(), IsKnown);
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan))
                return true;
            string assembly = type.Assembly.GetName().Name;
            return assembly.StartsWith("Daltalix") || assembly == "dotNETUtils" || type.Namespace == "System.Drawing";
        }
    }
}
