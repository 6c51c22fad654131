namespace Welveza
{
    /// <summary>
    /// The values combining Numpress with Zlib apply both encodings to one array.
    /// </summary>
    public enum BinaryDataCompressionType
    {
        None = 0,
        Zlib = 1,
        NumpressLinear = 2,
        NumpressPic = 3,
        NumpressSlof = 4,
        NumpressLinearZlib = 5,
        NumpressPicZlib = 6,
        NumpressSlofZlib = 7
    }
}
