// Stand-in for the SingleInstancing library (CodeProject, not served by any registry): the interface a form
// implements to receive what a second start of the program hands over, and the message it gets.
using System;

namespace SingleInstancing
{
	/// <summary>Implemented by the window of the first instance: told of messages from later instances.</summary>
	public interface ISingleInstanceEnforcer
	{
		void OnMessageReceived(MessageEventArgs e);

		void OnNewInstanceCreated(EventArgs e);
	}

	/// <summary>The object (usually a file name) that a later instance hands to the first one.</summary>
	[Serializable]
	public class MessageEventArgs : EventArgs
	{
		private readonly object message;

		public MessageEventArgs(object message)
		{
			this.message = message;
		}

		public object Message
		{
			get { return message; }
		}
	}
}
