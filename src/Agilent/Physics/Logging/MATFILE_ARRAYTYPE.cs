namespace Agilent.Physics.Logging
{
    /// <summary>
    /// The array classes of a level-5 MAT-file and the complex flag that is added to them. These are
    /// constants, not an enum, so that a class and a flag can be added.
    /// </summary>
    public static class MATFILE_ARRAYTYPE
    {
        public const int mxCELL_CLASS = 1;
        public const int mxSTRUCT_CLASS = 2;
        public const int mxDOUBLE_CLASS = 6;
        public const int mxSINGLE_CLASS = 7;
        public const int mxINT8_CLASS = 8;
        public const int mxUINT8_CLASS = 9;
        public const int mxINT16_CLASS = 10;
        public const int mxUINT16_CLASS = 11;
        public const int mxINT32_CLASS = 12;
        public const int mxUINT32_CLASS = 13;
        public const int mxINT64_CLASS = 14;
        public const int mxUINT64_CLASS = 15;
        public const int mxCOMPLEX = 0x0800;
    }
}
