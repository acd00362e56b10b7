namespace Agilent.Physics.Logging
{
    /// <summary>
    /// The data types of a level-5 MAT-file element tag.
    /// </summary>
    public enum MATFILE_DATATYPE
    {
        miINT8 = 1,
        miUINT8 = 2,
        miINT16 = 3,
        miUINT16 = 4,
        miINT32 = 5,
        miUINT32 = 6,
        miSINGLE = 7,
        miDOUBLE = 9,
        /// <summary>
        /// The byte count of the 1-by-N dimensions of an array.
        /// </summary>
        miMATRIX_SIZE = 8,
        miINT64 = 12,
        miUINT64 = 13,
        miMATRIX = 14
    }
}
