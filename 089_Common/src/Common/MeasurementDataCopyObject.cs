/*
 * Collects position objects in a list created once in the constructor. AddPosition quietly skips
 * null, and the property hands out that same live list, so callers can change it directly.
 */
using System.Collections.Generic;


namespace Daltalix.Measurement.Common
{
    public class MeasurementDataCopyObject
    {
        protected readonly List<PositionCopyObject> positionObjects;
        public MeasurementDataCopyObject()
        {
            positionObjects = new List<PositionCopyObject>();
        }

        public void AddPosition(PositionCopyObject trace)
        {
            if (trace == null) return;
            positionObjects.Add(trace);
        }

        public List<PositionCopyObject> PositionObjects
        {
            get { return positionObjects; }
        }
    }
}
