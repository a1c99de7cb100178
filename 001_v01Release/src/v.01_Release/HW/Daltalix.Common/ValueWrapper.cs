namespace Daltalix.Common
{
	/// <summary>
	/// A value held by reference, so that several objects share it: the parameter file dialog and the cell
	/// behaviours of its grid share one "modified" flag (new ValueWrapper(false), read as (bool)Value).
	/// </summary>
	public class ValueWrapper
	{
		private object value;

		public ValueWrapper(object value)
		{
			this.value = value;
		}

		public object Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}
	}
}
