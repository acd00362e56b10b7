namespace Keysight.Physics
{
    /// <summary>
    /// How a trace averages successive sweeps, as AutoExcursionThreshold reads it.
    /// </summary>
    public enum ImageProtectedTraceMode
    {
        SampleAverage,
        SampleAverage2,
        SampleAverage4,
        FIRmsThreeFourthSampleAverage
    }
}
