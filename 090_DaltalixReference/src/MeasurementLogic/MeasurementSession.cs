/*
 * Holds a session's identifier, fixed when it is constructed, and a height-scan value that a
 * caller can read or replace.
 */
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.MsmntLogic
{
    public class MeasurementSession
    {
        string id = "uninitialized";

        private double heightScanValue;

        public MeasurementSession(string id)
        {
            this.id = id;

            // NaN marks that no height scan has been stored yet.
            this.heightScanValue = double.NaN;
        }

        public string SessionID
        {
            get { return this.id; }
        }

        public double HeightScanValue
        {
            get { return this.heightScanValue; }
            set { this.heightScanValue = value; }
        }
    }
}
