namespace Keysight.Physics
{
    /// <summary>
    /// The scale on which the video bandwidth filter averages.
    /// </summary>
    public enum VBWAverageType
    {
        Log,
        Voltage,
        Power
    }
}
