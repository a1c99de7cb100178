/*
 * Gives subclasses a deep copy through Utility.DeepCloneXml, and a way to copy every property
 * value from another object onto this one.
 */
using System;
using System.ComponentModel;

namespace Daltalix.Common
{
	public class CloneableObject
	{
		public object Clone()
		{
			return Utility.DeepCloneXml(this);
		}

		public void setEqual<T>(T source)
		{
			// The copy only runs when this object's type is T or derives from it. Otherwise an
			// ArgumentException names "source".
			if(typeof(T).IsAssignableFrom(this.GetType()))
			{
				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(source);

				for(int i = 0; i < properties.Count; i++)
				{
					properties[i].SetValue(this, properties[i].GetValue(source));
				}
				return;
			}
			throw new ArgumentException("The source object and target object type must be the same.", "source");
		}
	}
}
