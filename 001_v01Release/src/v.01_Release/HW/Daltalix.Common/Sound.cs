using System;
using System.Media;
using System.Threading;

namespace Daltalix.Common
{
	public class Sound
	{
		/// <summary>
		/// Plays the system beep (end of a measurement) without holding up the caller
		/// </summary>
		public static void PlayBeepAsync()
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					SystemSounds.Beep.Play();
				}
				catch (Exception e)
				{
					// no sound device: nothing to tell the user
					Log.log.Debug("Beep failed: " + e.Message);
				}
			});
		}
	}
}
