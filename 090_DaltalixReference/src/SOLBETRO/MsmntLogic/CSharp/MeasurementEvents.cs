/*
 * Delivers measurement progress, result data, intermediate data and completion events to
 * subscribers. MeasurementEventsAsync posts each event through an AsyncOperation, so handlers run
 * on the synchronization context captured when InitEventObjects creates it. The posted callbacks
 * are base-class methods that raise the public events or queue result data on the event
 * dispatcher. InitEventObjects must run before any Send...Async call. An optional background loop
 * emits cycling progress values until it is stopped or the measurement finishes.
 */
#pragma warning disable CS1591

using System.ComponentModel;
using System.Threading;
using System;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.MsmntLogic
{
	public class MeasurementEventsAsync : MeasurementEvents
	{
		/// <summary>
		/// Null until InitEventObjects creates it, so posting earlier fails.
		/// </summary>
		AsyncOperation asyncOp;

		/// <summary>
		/// Callbacks are cached once in the constructor, and each one points at the base-class
		/// method that raises the matching event.
		/// </summary>
		SendOrPostCallback onIntermediateDataAvailableDelegate;
		SendOrPostCallback onDataAvailableDelegate;
		SendOrPostCallback onProgressReportDelegate;
		SendOrPostCallback onMeasurementCompletedDelegate;

		/// <summary>
		/// Read and cleared across threads: StopIntermediateProgress clears it, and the loop also
		/// clears it when the measurement finishes.
		/// </summary>
		bool intermediateProgressThreadRunning;

		public MeasurementEventsAsync()
		{
			onIntermediateDataAvailableDelegate = SendIntermediateData;
			onDataAvailableDelegate = SendMeasurementData;
			onProgressReportDelegate = ReportProgress;
			onMeasurementCompletedDelegate = MeasurementCompleted;
		}

		protected void InitEventObjects()
		{
			base.InitEventObjects ();

			asyncOp = AsyncOperationManager.CreateOperation(Daltalix.Common.Utility.GetUniqueKeyx());
		}

		protected void SendMeasurementProgressAsync(int progress)
		{
			ProgressEventArgs e = new ProgressEventArgs (progress);
			asyncOp.Post(this.onProgressReportDelegate, e);
		}

		protected void SendMeasurementDataAsync(ResultDataEventArgs data)
		{
			// Result data arriving after the measurement thread has finished is dropped.
			if (!measurementThreadFinished) 
			{
				asyncOp.Post (onDataAvailableDelegate, data);
			}
		}

		protected void SendIntermediateDataAsync(IntermediateDataEventArgs data)
		{
			asyncOp.Post(onIntermediateDataAvailableDelegate, data);
		}
		protected void SendMeasurementCompletedAsync(MeasurementCompletedEventArgs args)
		{
			asyncOp.Post(onMeasurementCompletedDelegate, args);
		}

		protected void StartIntermediateProgress()
		{
			// Prevents a second loop thread from starting while one is already running.
			if ( !intermediateProgressThreadRunning)
			{
				intermediateProgressThreadRunning = true;
				Thread t = new Thread(this.EventGenerationLoop);
				t.Start();
			}
		}

		protected void StopIntermediateProgress()
		{
			intermediateProgressThreadRunning = false;
			SendMeasurementProgressAsync (100);
		}

		protected void EventGenerationLoop()
		{
			// Progress cycles 0, 5, …, 95 and back to 0, because 95 + 5 = 100 resets it. A value
			// of 100 is posted only once measurementThreadFinished is set, and that post is the
			// loop's last.
			int progress = 0;
			while (intermediateProgressThreadRunning)
			{
				if ( measurementThreadFinished)
				{
					progress = 100;
					intermediateProgressThreadRunning = false;
				}

				SendMeasurementProgressAsync (progress);

				progress += 5; 
				Thread.Sleep (50);

				if (progress >= 100)
					progress = 0;
			}
		}
	}


	public class MeasurementEvents
	{
		protected bool measurementThreadFinished = false;

		public event ProgressEvent MeasurementProgressEvent;

		public event MeasurementCompletedEvent MeasurementCompletedEvent;

		public event ResultDataEventHandler DataAvailableEvent;

		public event IntermediateDataEventHandler IntermediateDataAvailableEvent;

		public MeasurementEvents()
		{
			eventDispatcher = new EventDispatcherAsync(this);
		}

		protected EventDispatcher eventDispatcher;
		protected void InitEventObjects()
		{
			// Passes the delegate value, so the dispatcher gets the handlers subscribed at this
			// moment.
			eventDispatcher.Start(DataAvailableEvent);
		}

		protected void SendIntermediateData(object data)
		{
			IntermediateDataEventArgs e = data as IntermediateDataEventArgs;
			if (IntermediateDataAvailableEvent != null)
			{
				IntermediateDataAvailableEvent(this, e);
			}
		}

		protected void SendMeasurementData(object data)
		{
			EventArgs e = data as EventArgs;
			// Result data is queued on the dispatcher instead of being raised directly.
			eventDispatcher.AddEvent(e);
		}

		protected void ReportProgress(object state)
		{
			ProgressEventArgs e = state as ProgressEventArgs;
			if (MeasurementProgressEvent != null)
			{
				MeasurementProgressEvent(this, e);
			}
		}

		protected void MeasurementCompleted(object operationState)
		{
			MeasurementCompletedEventArgs e = operationState as MeasurementCompletedEventArgs;
			if (MeasurementCompletedEvent != null)
			{
				MeasurementCompletedEvent(this, e);
			}
		}
	}
}
