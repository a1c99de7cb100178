using System;

namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// This attribute is used to specifically inidcate whether a driver will be ignored by AttributeIntroscecter 
    /// on searching for drivers. The presence of this attribute causes the class to be ignored. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class IgnoreDriverAttribute : Attribute
    {
    }
}
