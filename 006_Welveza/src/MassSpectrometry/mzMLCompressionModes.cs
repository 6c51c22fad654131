namespace Welveza.MassSpectrometry
{
    /// <summary>
    /// How binary spectrum arrays are compressed: not at all, with zlib, with MS-Numpress (linear
    /// for m/z, short logged float for the other arrays), or with MS-Numpress followed by zlib.
    /// </summary>
    public enum mzMLCompressionModes
    {
        Uncompressed = 0,
        Zlib = 1,
        Numpress = 2,
        Zlib_Numpress = 3,

        // Names the callers use for the members above.
        None = Uncompressed,
        NumpressPic = Numpress
    }
}
