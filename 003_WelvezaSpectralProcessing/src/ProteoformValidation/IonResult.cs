using Welveza.SpectralProcessing.IsotopicValidation;

namespace Welveza.SpectralProcessing.ProteoformValidation
{
    //Contains the original validation result and the new result
    public class IonResult
    {
        /// <summary>
        /// For a group of one, the same result is passed as both the original and the new result.
        /// </summary>
        public IonResult(IIsotopicValidationResult originalResult, IIsotopicValidationResult newResult, ConvolutedGroupResult convolutedGroupResult)
        {
            OriginalResult = originalResult;
            NewResult = newResult;
            ConvolutedResult = convolutedGroupResult;
        }

        /// <summary>
        /// Gets the original result from isotopic distribution validator
        /// </summary>
        public IIsotopicValidationResult OriginalResult { get; }

        /// <summary>
        /// Gets the "new" result in which the convoluted result is passed back into the validator with convolved peaks subtracted
        /// </summary>
        public IIsotopicValidationResult NewResult { get; }

        /// <summary>
        /// Gets the convoluted result that the result shares signal with
        /// </summary>
        public ConvolutedGroupResult ConvolutedResult { get; }
    }
}
