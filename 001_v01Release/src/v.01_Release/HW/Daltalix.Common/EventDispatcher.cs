using System;
using System.Collections.Generic;
using System.Threading;

namespace Daltalix.Common
{
	/// <summary>
	/// Event dispatcher handles the dispatching of events in a queue. It spawns a new thread on Start() to dispatch
	/// the queued events. When the method 'Start()' has been called, all events passed additionally with the 'AddEvent(args)'
	/// are implicitly added to the queue and dispatched by the started thread. To wait until all events are handled
	/// just call 'WaitUntilEventsAreHandled()' so the thread finishes and blocks the calling thread until done.
	/// </summary>
	public class EventDispatcher
	{
		/// <summary>
		/// The counter is shared by all instances, so the first dispatcher gets idNo 1, the next 2.
		/// </summary>
		private static int id = 0; //Used to count the number og event dispatcher objs
		private int idNo;

		protected System.Delegate eventHandlerDelegate;
		protected Queue<EventArgs> eventsQueue;

		protected bool exit;
		protected object parent;
		protected bool running;

		/// <summary>
		/// sender is the first handler argument and also the lock object for the queue, so it must
		/// not be null once events are queued.
		/// </summary>
		public EventDispatcher(object sender)
		{
			parent = sender;
			running = false;
			exit = false;
			eventsQueue = new Queue<EventArgs>();

			id++;
			idNo = id;
		}

		/// <summary>
		/// Method to start dispatching of events
		/// </summary>
		/// <param name="eventHandler">Event handler to be called</param>
		public void Start(System.Delegate eventHandler)
		{
			// A second Start while running is ignored, including its handler.
			if(running == false)
			{
				eventHandlerDelegate = eventHandler;
				running = true;
				exit = false;
				// The dispatch loop runs on a thread-pool thread, not on the caller's.
				if(!ThreadPool.QueueUserWorkItem(new WaitCallback(StartEventDispatching)))
				{
					Log.log.Error("EventDispatcher: \n No free thread in the thread pool");
				}
			}
		}

		protected virtual void StartEventDispatching(object stateInfo)
		{
			// Ends when Abort clears running, or when exit is set and the queue is empty. The 10
			// ms sleep after each event caps throughput at about 100 events per second.
			while(running)
			{
				// Only this loop dequeues, so a nonzero count still holds when the lock is taken.
				if(eventsQueue.Count > 0)
				{
					EventArgs eventArgument;
					lock(parent)
					{
						eventArgument = eventsQueue.Dequeue();
					}

					OnHandleEventMethod(parent, eventArgument);
				}
				else if(exit == true)
				{
					break;
				}

				Thread.Sleep(10);
			}
			running = false;
		}

		/// <summary>
		/// Adds an event to the events queue, only when the dispatcher is running.
		/// </summary>
		/// <param name="args"></param>
		public void AddEvent(EventArgs args)
		{
			//Ignore null events
			if(args == null)
			{
				return;
			}

			//If event handler wasn't started, immediately execute handler method
			if(!running)
			{
				// Before Start, or after the loop has ended, events run synchronously on the
				// caller's thread.
				OnHandleEventMethod(parent, args);
			}
			else
			{
				lock(parent)
				{
					eventsQueue.Enqueue(args);
				}
			}
		}

		/// <summary>
		/// Subscribers are invoked in order. The first exception skips the rest, stops the
		/// dispatcher and is logged, not rethrown.
		/// </summary>
		protected void OnHandleEventMethod(object parent, EventArgs args)
		{
			if(eventHandlerDelegate != null)
			{
				System.Delegate[] invokes = eventHandlerDelegate.GetInvocationList();

				try
				{
					for(int i = 0; i < invokes.Length; i++)
					{
						invokes[i].DynamicInvoke(new object[]{parent, args});
					}
				}
				catch (Exception exc)
				{
					Abort();
					Log.log.Error("Exception in event handler \n" , exc);
				}
			}
		}

		/// <summary>
		/// Stops the thread whether there are still event to be handled
		/// </summary>
		public void Abort()
		{
			// Queued events stay in the queue unhandled; a later Start dispatches them.
			running = false;
		}

		/// <summary>
		/// Tells the dispatcher that the data is finished collecting and it should stop when all events had been processed.
		/// This call is not blocking (asynchronous). If you want to wait until the events are handled, call WaitUntilEventsAreHandled(). With this
		/// method it's also possible to wait to show a query progress.
		/// </summary>
		public void WaitUntilEventsAreHandledAsync()
		{
			// Runs the blocking wait on a new thread so the caller returns at once.
			Thread waitThread = new Thread(new ThreadStart(WaitUntilEventsAreHandled));
			waitThread.Start();
		}

		/// <summary>
		/// Tells the dispatcher that the data is finished collecting and it should stop when all events had been processed
		/// The call blocks until the dispatching has stopped
		/// </summary>
		public void WaitUntilEventsAreHandled()
		{
			exit = true;

			// Returns at once if Start was never called.
			while(running)
			{
				Thread.Sleep(10);
			}
		}
	}
}
