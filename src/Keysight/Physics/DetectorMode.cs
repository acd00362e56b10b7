namespace Keysight.Physics
{
    /// <summary>
    /// The detector of a trace, as BandNoise and AutoExcursionThreshold read it.
    /// </summary>
    public enum DetectorMode
    {
        Peak,
        NegativePeak,
        NormalDetector,
        Sample,
        SampleBlank,
        QuasiPeak,
        EmiPeak,
        EmiAverage,
        RmsAverage,
        RmsCispr,
        ZeroSpan
    }
}
