namespace Keysight.Physics
{
    /// <summary>
    /// This enumeration defines a scale type used by most sweep one-port/spectrum analysis 
    /// applications to define the spacing of measurement points.
    /// </summary>
    public enum UserSweepTypeEnum
    {
        /// <summary>
        /// Invalid
        /// </summary>
        Invalid = -1,
        /// <summary>
        /// Normal
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Alternate
        /// </summary>
        Alternate = 1,
        /// <summary>
        /// Mix322_5
        /// </summary>
        Mix322_5 = 2,
        /// <summary>
        /// Mix9922_5
        /// </summary>
        Mix9922_5 = 3
    }
}
