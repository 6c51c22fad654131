using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Composition search by mass alone, with no isotope pattern fit.
    /// </summary>
    internal class TraditionalElementalCompositionCalculator : ElementalCompositionCalculator
    {
        /// <summary>
        /// Initializes a new instance of the TraditionalElementalCompositionCalculator class.
        /// </summary>
        /// <param name="spectrumData">Spectrum extension of Scan class, which contains ms, ms2 ... or emsn scans in a single collection</param>
        /// <param name="parameters">Contains parameters used for computing output i.e. search results list</param>
        /// <param name="customElementTable">Custom Element List. If set to null, default Composition Calculator Element list is used</param>
        internal TraditionalElementalCompositionCalculator(Scan spectrumData, ElementalCompositionParameters parameters,
                                                           IElementTable customElementTable)
        {
            InitializeSearchParameters(parameters, customElementTable);
            Spectrum = spectrumData;
        }

        /// <summary>
        /// Loads the list of elemental compositions based on the mass.
        /// </summary>
        /// <param name="mass">The mass used to search for possible elemental compositions.</param>
        /// <returns>The list of possible elemental compositions.</returns>
        private ItemCollection<ElementalCompositionResult> LoadElementalCompositionForMass(double mass)
        {
            // Get the mass to compute elemental composition.
            if (Parameters.UseMonoIsotopicMass)
            {
                // The given mass is swapped for the mass of its monoisotopic point.
                // GetMonoIsotopicMassSpectralPoint can return null, which the spectral fit path
                // checks for, and here that would throw a NullReferenceException.
                mass = GetMonoIsotopicMassSpectralPoint(mass).Mass;
            }

            // Search for elemental formula for the given mass.
            CompositionCalculator.CalculateComposition(mass);

            // Populate elemental composition object.
            return ElementalCompositionResults(CompositionCalculator.ResultList);
        }

        /// <summary>
        /// Returns collection of all possible composition for the mass.
        /// </summary>
        /// <param name="mass">The mass used to compute the elemental composition for.</param>
        /// <returns>The collection of all possible elemental compositions for the given mass.</returns>
        internal override ItemCollection<ElementalCompositionResult> CalculateCompositionForMass(double mass)
        {
            ItemCollection<ElementalCompositionResult> compositionResults = new ItemCollection<ElementalCompositionResult>();
            // Without parameters the search is skipped and an empty collection is returned.
            if (Parameters != null)
            {
                compositionResults = LoadElementalCompositionForMass(mass);
            }

            return compositionResults;
        }

        /// <summary>
        /// Returns collection of all possible composition for the base peak.
        /// </summary>
        /// <returns>The collection of all possible base peak compositions.</returns>
        internal override ItemCollection<ElementalCompositionResult> CalculateCompositionForBasePeak()
        {
            ItemCollection<ElementalCompositionResult> compositionResults = new ItemCollection<ElementalCompositionResult>();
            // Both parameters and a spectrum are needed, because the base peak mass is read from
            // the spectrum.
            if (Parameters != null && Spectrum != null)
            {
                compositionResults = LoadElementalCompositionForMass(Spectrum.PreferredBasePeakMass);
            }

            return compositionResults;
        }
    }
}
