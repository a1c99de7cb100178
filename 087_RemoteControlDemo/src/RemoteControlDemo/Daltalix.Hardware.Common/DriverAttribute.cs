using System;

namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// This attribute is used indicate whether a class library should be loaded at start-up.  
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class DriverAttribute : Attribute
    {
    }
}
