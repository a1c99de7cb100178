using System;
using System.Data;

namespace Daltalix.Measurement.MsmntLogic {
    public static class NSAComputationsFAR {
        // Theoretical NSA of a fully anechoic room: no ground plane, so the free-space NSA of NSAComputationsSAC
        // (both heights 0), kept per position type and frequency in the dataset's Theoretical table as there
        public static double ComputeNSATheo(DataSet data, string postype, double frequency, double distance) {
            return NSAComputationsSAC.ComputeNSATheo(data, postype, frequency, distance, 0d, 0d, 0d, 0d, 0);
        }
    }
}
