using System;
using System.ComponentModel;
using System.Threading;

namespace Daltalix.Common
{
	/// <summary>
	/// event dispatcher handles the dispatching of events in a queue. It spawns a new thread on Start() to
	/// dispatch the queued events. When the method called Start() is called, all events passed additionally with 
	/// AddEvent(args) are implicitly added to the queue and dispatched by the started thread.
	/// To wait until all events are handled just call 'WaitUntilEventsAreHandled()' so the thread finishes and blocks the calling thread until done.
	/// </summary>
	public class EventDispatcherAsync : EventDispatcher
	{
		/// <summary>
		/// Captures the synchronization context of the thread that constructs the dispatcher;
		/// handlers run there.
		/// </summary>
		private readonly AsyncOperation asyncOpt;
		private readonly SendOrPostCallback onHandleEvent;

		public EventDispatcherAsync(object sender) : base(sender)
		{
			asyncOpt = AsyncOperationManager.CreateOperation(Utility.GetUniqueKeyx());
			onHandleEvent = HandleEventMethod;
		}

		protected override void StartEventDispatching(object stateInfo)
		{
			while(running)
			{
				if(eventsQueue.Count > 0)
				{
					EventArgs eventArgument;
					lock(parent)
					{
						eventArgument = eventsQueue.Dequeue();
					}
					//In order to dispatch the event in the SynchronisationContext
					//in the main thread (GUI thread), the EventDispatcher have to be
					//started in the main thread (GUI thread) and then the events should
					//be posted through a SendOrPostMethodDelegate
					asyncOpt.Post(onHandleEvent, eventArgument);
				}
				else if(exit == true)
				{
					break;
				}

				// Sleep(0) only yields, so an empty queue is polled in a tight loop until exit is
				// set.
				Thread.Sleep(0);
			}
			
			running = false;
		}

		private void HandleEventMethod(object args)
		{
			// State is always an EventArgs dequeued by the loop.
			EventArgs eventArgument = args as EventArgs;
			OnHandleEventMethod(parent, eventArgument);
		}
	}
}
