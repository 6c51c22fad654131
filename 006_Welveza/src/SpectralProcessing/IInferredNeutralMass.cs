using TopDownProteomics.Chemistry;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// An inferred neutral mass with its charge states.
    /// </summary>
    public interface IInferredNeutralMass : IMassIntensityPair
    {
        /// <summary>
        /// Gets the Goodness-of-fit score of the match 
        /// for the inferred charge state to the mass.
        /// </summary>
        double Score { get; }

        /// <summary>
        /// Gets the mass type specified for the inferred spectrum.
        /// </summary>
        MassType MassType { get; }

        /// <summary>
        /// Gets the collection of inferred charge states for the given mass of this spectrum.
        /// </summary>
        ICollection<IInferredChargeState> ChargeStates { get; }

        /// <summary>
        /// Gets the sum of intensities for each match in the spectrum.
        /// </summary>
        double SumIntensity { get; }
    }
}
