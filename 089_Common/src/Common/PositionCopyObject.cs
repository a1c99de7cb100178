using System.Collections.Generic;

namespace Daltalix.Measurement.Common
{
    public class PositionCopyObject
    {
        /// <summary>
        /// List of <see cref="TraceCopyObject"/>.
        /// </summary>
        protected readonly List<TraceCopyObject> traceObjects;
        /// <summary>
        /// Identification string.
        /// </summary>
        private string positionID;


        /// <summary>
        /// Constructor.
        /// </summary>
        public PositionCopyObject()
        {
            // The parameterless constructor leaves PositionID null.
            traceObjects = new List<TraceCopyObject>();
        }

        /// <summary>
        /// Chains to the default constructor, so the trace list exists whichever constructor is
        /// used.
        /// </summary>
        public PositionCopyObject(string positionID) : this()
        {
            this.positionID = positionID;
        }

        /// <summary>
        /// List of <see cref="TraceCopyObject"/>.
        /// </summary>
        public List<TraceCopyObject> TraceObjects
        {
            get { return traceObjects; }
        }

        /// <summary>
        /// Identification string.
        /// </summary>
        public string PositionID
        {
            get { return positionID; }
            set { positionID = value; }
        }

        /// <summary>
        /// Adds a <see cref="TraceCopyObject"/> to the list.
        /// </summary>
        /// <param name="trace"></param>
        public void AddTrace(TraceCopyObject trace)
        {
            // Null traces are dropped silently. Traces added straight through TraceObjects skip
            // this check.
            if (trace == null) return;

            traceObjects.Add(trace);
        }
    }
}
