/*
 * Lists how a binary data array's bytes are compressed: none, zlib, one of three Numpress
 * encodings, or a Numpress encoding followed by zlib. Extra names share each of these values.
 */
namespace Welveza
{
    public enum BinaryDataCompressionType
    {
        None = 0,
        Zlib = 1,
        NumpressLinear = 2,
        NumpressPic = 3,
        NumpressSlof = 4,
        /// <summary>
        /// Each Numpress-then-zlib pairing has its own code rather than combining the bits of two
        /// members.
        /// </summary>
        NumpressLinearZlib = 5,
        NumpressPicZlib = 6,
        NumpressSlofZlib = 7,

        // Names the callers use for the members above.
        NoCompression = None,
        /// <summary>
        /// Names share values, so ToString on such a value may print any one of its names.
        /// </summary>
        Unspecified = None,
        ZLib = Zlib,
        ZlibCompression = Zlib,
        NumpressPIC = NumpressPic,
        NumpressSLOF = NumpressSlof,
        NumpressLinearZLib = NumpressLinearZlib,
        NumpressZlibLinear = NumpressLinearZlib,
        NumpressPicZLib = NumpressPicZlib,
        NumpressZlibPIC = NumpressPicZlib,
        NumpressSlofZLib = NumpressSlofZlib,
        NumpressZlibSLOF = NumpressSlofZlib,
        MSNumpressLinearPrediction = NumpressLinear,
        MSNumpressPositiveInteger = NumpressPic,
        MSNumpressShortLoggedFloat = NumpressSlof,
        MSNumpressLinearPredictionZlib = NumpressLinearZlib,
        MSNumpressPositiveIntegerZlib = NumpressPicZlib,
        MSNumpressShortLoggedFloatZlib = NumpressSlofZlib
    }
}
