/*
 * Carries a progress percentage and the component it refers to. The constructor clamps the value
 * to the range 0 to 100.
 */
using System;

namespace Daltalix.Common
{
	/// <summary>
	/// Enum to identify the component the event is referring to
	/// </summary>

	public class ProgressEventArgs : EventArgs
	{
		private readonly ProgressComponent progresComponent;
		private int progress;

		public ProgressEventArgs(int progress) : this(progress, ProgressComponent.Other)
		{}

		public ProgressEventArgs(int progress, ProgressComponent progressComponent)
		{
			this.progresComponent = progressComponent;
			// The two steps clamp the value, so 150 becomes 100 and -5 becomes 0.
			this.progress = (progress < 100)? progress : 100;
			this.progress = (progress > 0)? this.progress : 0;
		}

		public int Progress 
		{
			get
			{
				return progress;
			}
			// Unlike the constructor, the setter stores the value without clamping.
			set
			{
				progress = value;
			}
		}

		public ProgressComponent ProgressComponent
		{
			get
			{
				return this.progresComponent;
			}
		}
	}
}
