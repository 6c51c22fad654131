using System.Collections.Generic;

using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Element {
    /// <summary>
    /// SpectralDistance is similar to ChargeDistance except for the heavy use of
    /// advanced statistics for the final calculations.
    /// </summary>
    public class SpectralDistance {
        #region Constructors

        /// <summary>
        /// This initializes a new instance of the SpectralDistance class.
        /// </summary>
        public SpectralDistance() {
            // set the isotope window to default 10/20
            this.IsotopeWindowBelow = 10.0;
            // These windows are copied into each calculator when it is created. Changing them
            // later affects only calls made afterwards.
            this.IsotopeWindowAbove = 20.0;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the window, in Daltons, above the precursor.
        /// </summary>
        public double IsotopeWindowAbove { get; set; }

        /// <summary>
        /// Gets or sets the window, in Daltons, below the precursor.
        /// </summary>
        public double IsotopeWindowBelow { get; set; }
        #endregion Public Properties

        /// <summary>
        /// Calculates the elemental compositions based on a full scan.
        /// </summary>
        /// <param name="parameters">Search parameters</param>
        /// <param name="mass">Mass value to use</param>
        /// <param name="noise">Signal to noise value</param>
        /// <param name="scan">Scan containing the data</param>
        /// <param name="tuningParameters">Performance tuning</param>
        /// <param name="customElementTable">Custom element and isotope data</param>
        /// <returns>List of composition results</returns>
       public ItemCollection<ElementalCompositionResult> GetElementalComposition(
            ElementalCompositionParameters parameters, double mass, double noise, Scan scan,
            SpectralDistanceTuningParameters tuningParameters = null, IElementTable customElementTable=null) {

            // A null argument is replaced with default tuning, so callers can leave it out.
            tuningParameters ??= new SpectralDistanceTuningParameters();
            SpectralDistanceCompositionCalculator spectralDistanceCalculator = new(scan, parameters, customElementTable)

            {
                IsotopeWindowAbove = this.IsotopeWindowAbove,
                IsotopeWindowBelow = this.IsotopeWindowBelow
            };

            // This path uses only the full-scan isotope pattern and does not use MS/MS data.
            return spectralDistanceCalculator.CalculateComposition(mass, noise, tuningParameters);
        }

        /// <summary>
        /// Calculates the elemental compositions based on a full scan.
        /// </summary>
        /// <param name="parameters">
        /// Search parameters
        /// </param>
        /// <param name="mass">
        /// Mass value to use
        /// </param>
        /// <param name="noise">
        /// Signal to noise value
        /// </param>
        /// <param name="scan">
        /// Scan containing the data
        /// </param>
        /// <param name="msmsScan">
        /// MSMS Scan containing the data
        /// </param>
        /// <param name="tuningParameters">
        /// Performance tuning
        /// </param>
        /// <param name="customElementTable">
        /// Custom element and isotope data
        /// </param>
        /// <returns>
        /// List of composition results
        /// </returns>
        public ItemCollection<ElementalCompositionResult> GetElementalComposition(
            ElementalCompositionParameters parameters, double mass, double noise, Scan scan, Scan msmsScan,
            SpectralDistanceTuningParameters tuningParameters = null, IElementTable customElementTable = null) {

            tuningParameters ??= new SpectralDistanceTuningParameters();

            // Without a fragment scan, this falls back to the full-scan-only search with the same
            // tuning and element table.
            if (msmsScan is null) {
                return this.GetElementalComposition(parameters, mass, noise, scan, tuningParameters, customElementTable);
            }

            SpectralDistanceCompositionCalculator spectralDistanceCalculator = new(scan, msmsScan, parameters, customElementTable)

            {
                IsotopeWindowAbove = this.IsotopeWindowAbove,
                IsotopeWindowBelow = this.IsotopeWindowBelow
            };

            // This uses Calculate, the MS/MS path, and not CalculateComposition.
            return spectralDistanceCalculator.Calculate(mass, noise, tuningParameters);
        }
    }
}
