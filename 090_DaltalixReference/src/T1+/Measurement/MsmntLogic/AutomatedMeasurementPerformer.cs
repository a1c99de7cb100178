using System;
using System.Collections;
using System.Collections.Generic;

using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.MsmntLogic
{
    /// <summary>
    /// A class to use the measurement worker as an easy way for other software components
    /// to do measurements.
    /// </summary>
    public class AutomatedMeasurementPerformer
    {
        /// <summary>
        /// This event is fired when the data changes, i.e. the measurement is done
        /// and has generated relevant data. It is raised from the MeasurementWorker object.
        /// </summary>
        public event IntermediateDataEventHandler DataChanged;

        /// <summary>
        /// This event is fired when the MeasurementStatus of the MeasurementWorker changes.
        /// </summary>
        public event StatusChangedEventHandler StatusChanged;

        /// <summary>
        /// This event is fired when the MeasurementWorker believes the measurement is progressing.
        /// </summary>
        public event ProgressEvent ProgressResponse;

        /// <summary>
        /// This event is fired when the MeasurementWorker believes the measurement is completed.
        /// </summary>
        public event MeasurementCompletedEvent MeasurementCompleted;

        /// <summary>
        /// Occurs when a measurement has started.
        /// </summary>
        public event MeasurementStartedEvent MeasurementStarted;

        public event MeasurementCompletedEvent positionCompleted;

        /// <summary>
        /// the measurement worker instance
        /// </summary>
        private readonly MeasurementWorker msmntWorker;
        private readonly Queue<string> positionIDs;
        private int positionsMeasured = 0;
        private int positionsCount = 0;
        private string activeID;

        /// <summary>
        /// Creates the performer and attaches it to the events of the given worker.
        /// </summary>
        public AutomatedMeasurementPerformer(MeasurementWorker msmntWorker)
        {
            this.msmntWorker = msmntWorker;
            this.msmntWorker.DataChanged += new IntermediateDataEventHandler(this.RaiseDataChanged);
            this.msmntWorker.ProgressResponse += new ProgressEvent(this.msmntWorker_ProgressResponse);

            // Set and handle the status change event.
            this.msmntWorker.StatusChanged += new StatusChangedEventHandler(this.WorkerStatusChanged);

            // create the queue of position IDs.
            this.positionIDs = new Queue<string>();
			
            // handle the MeasurementCompleted event
            this.msmntWorker.MeasurementCompleted += new MeasurementCompletedEvent(msmntWorker_MeasurementCompleted);
        }

        /// <summary>
        /// Responds to a MeasurementComplete for any Child Position of this
        /// Automated measurement Performer
        /// </summary>
        /// <param name="e">Args</param>
        private void msmntWorker_MeasurementCompleted(object sender, MeasurementCompletedEventArgs e)
        {
            // With no MeasurementCompleted listener, the run stops here: the count is not advanced
            // and the next queued position is never started.
            if (MeasurementCompleted == null)
                return;

            if (e.Status == MeasurementStatus.Completed)
            {
                // Only successfully completed positions are counted.
                ++positionsMeasured;
            }

            // A position that does not complete ends the whole run and reports its status. Its
            // remaining IDs stay queued until the next StartMeasurement clears them. Listeners
            // only hear about the last completed position.
            if (e.Status != MeasurementStatus.Completed || positionIDs.Count == 0)
                MeasurementCompleted(this, e);
            else
                SendNextPositionID();
        }

        /// <summary>
        /// This method is responsive to a progress event, responsible for calculating
        /// the overall measurement progress for all its child measurements.
        /// </summary>
        ///<param name="e">Args</param>
        private void msmntWorker_ProgressResponse(object sender, ProgressEventArgs e)
        {
            if (ProgressResponse != null)
            {
                // Relies on the current ID already being dequeued, hence the extra -1. With 6
                // positions, the second position leaves 4 queued, giving (6-4-1)*100/6 = 16.
                int baseProgress = (int)((100.0 * (positionsCount - this.positionIDs.Count - 1)) / positionsCount);
                // The worker's 0-100 progress for one position is scaled to that position's share.
                // With 6 positions, 60 becomes 10, so the overall value is 16 + 10 = 26.
                int childProgress = (int)Math.Floor((double)e.Progress / positionsCount);

                e.Progress = baseProgress + childProgress;
                this.ProgressResponse(this, e);
            }
        }

        /// <summary>
        /// The new status of the worker.
        /// </summary>
        /// <param name="sender">The worker whose status changed.</param>
        private void WorkerStatusChanged(object sender)
        {
            // raise event if we have someone listening
            if (this.StatusChanged != null)
                this.StatusChanged(this);
        }

        /// <summary>
        /// You can call this method and every time you will have a data changed
        /// event. Do not forget to attach your listener before you call this
        /// method. 
        /// send a list of positions e.g. "C1-E1-X0-Y0"
        /// </summary>
        /// <param name="positionIDs">Args</param>
        public void StartMeasurement(ArrayList positionIDs) 
        {
            // prepare everything first
            this.positionsCount = 0;

            // Null or empty input starts nothing and leaves positionsCount at 0.
            if (positionIDs == null || positionIDs.Count <= 0)
                return;

            // Sorting first makes the two ends of the list meaningful, so a reverse simply walks
            // the positions from the other side.
            positionIDs.Sort();

            Generic genPos = this.msmntWorker.GetMeasurementLogic();
            if (genPos != null)
            {
                int activePos = genPos.getPositionerPosition();
                // A negative positioner position keeps the sorted order.
                if (activePos > -1)
                {
                    // start from the end of the list that is closest to the active position
                    int i = 0;
                    foreach (string id in positionIDs)
                    {
                        if (id.EndsWith(activePos.ToString()))
                        {
                            // Reverse when fewer IDs follow the match than precede it. With 5 IDs
                            // and a match at index 3, only 1 follows, so the run starts from the
                            // last ID.
                            if ((positionIDs.Count - i - 1) < i)
                                positionIDs.Reverse();
                            // Only the first matching ID decides the direction.
                            break;
                        }
                        i++;
                    }
                }
            }

            // Clears IDs left over from a run that ended early.
            this.positionIDs.Clear();
            this.positionsMeasured = 0;

            foreach (string id in positionIDs)
                this.positionIDs.Enqueue(id);

            // this means we modify the logic in order 
            // to use the Automation module
            this.msmntWorker.ShowCommentInputDialog = (positionIDs.Count <= 1) ? true : false;

            // the number of positions is used for the overall progress, so if
            // there are 6 positions the first one covers the range from 0 - 16%.
            this.positionsCount = this.positionIDs.Count;

            // start the first measurement
            SendNextPositionID();
        }

        private void SendNextPositionID(){
            // Dequeue throws on an empty queue. Both callers only reach here with at least one ID
            // queued.
            activeID = this.positionIDs.Dequeue();
            // Raised before the worker starts, so listeners learn the ID before any progress or
            // data arrives.
            if(MeasurementStarted != null){
                MeasurementStarted(this, new MeasurementStartedEventArgs(activeID));
            }
            this.msmntWorker.StartMeasurement(activeID);
        }

        /// <summary>
        /// Called when a new data is available and we have to process it. This method fires
        /// the event with the new data, handled by the listener functions.
        /// </summary>
        /// <param name="e">The new data.</param>
        private void RaiseDataChanged(object sender, IntermediateDataEventArgs e)
        {
            // raise event if we have someone listening
            if (this.DataChanged != null)
                this.DataChanged(this, e);
        }
    }
}
