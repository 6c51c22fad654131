using System.Collections.Generic;
using Welveza.SpectralProcessing.IsotopicValidation;

namespace Welveza.SpectralProcessing.ProteoformValidation
{
    /// <summary>
    /// Holds the validation of the combined envelope of a group, and one IonResult per member.
    /// </summary>
    public class ConvolutedGroupResult
    {
        public ConvolutedGroupResult(IIsotopicValidationResult convolutedResult)
        {
            ConvolutedResult = convolutedResult;
            Results = new List<IonResult>();
        }

        /// <summary>
        /// The list is stored as given, not copied.
        /// </summary>
        public ConvolutedGroupResult(IIsotopicValidationResult convolutedResult, IList<IonResult> results)
        {
            ConvolutedResult = convolutedResult;
            Results = results;
        }

        /// <summary>
        /// Gets the convoluted result (deconvoluted from original rawResults)
        /// </summary>
        public IIsotopicValidationResult ConvolutedResult { get; }

        /// <summary>
        /// Gets the rawResults that were convoluted together
        /// </summary>
        public IList<IonResult> Results { get; }
    }
}
