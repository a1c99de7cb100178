using System;

namespace Daltalix.Plugins
{
	/// <summary>
	/// Class attribute (metadata) that marks class as meassurement plugin
	/// </summary>
	[global::System.AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]  
	public sealed class MeasurementAttribute : Attribute
	{
		/// <summary>
		/// Default constructor - intentionally doesn't initialize anything
		/// </summary>
		public MeasurementAttribute() {}
	}
}
