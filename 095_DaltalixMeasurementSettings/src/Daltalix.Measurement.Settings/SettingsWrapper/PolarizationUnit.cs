namespace Daltalix.Measurement.Settings
{
    // PolarizationWrapper.Value: 1 = horizontal, 2 = vertical (as TransmittAntennaPositionWrapper and NSAComputationsSAC read it)
    public enum PolarizationUnit : byte
    {
        Horizontal = 1,
        Vertical = 2
    }
}
