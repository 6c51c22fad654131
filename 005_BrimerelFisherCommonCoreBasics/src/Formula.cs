namespace BrimerelFisher.CommonCore.Basics
{
    /// <summary>
    /// This is the class that provide some MS related Protein Chemical natures. 
    /// </summary>
    public sealed class Formula
    {
        /// <summary>
        /// The mass of a proton
        /// </summary>
        public const double ProtonMass = 1.00727663;

        /// <summary>
        /// Average C12 C13 interval.
        /// </summary>
        public const double DeltaC13Mass = 1.0023;

        /// <summary>
        /// Lower bound of the not-too-small interval of the C12 C13 interval.
        /// </summary>
        public const double DeltaC13LowMass = 1.0020;

        /// <summary>
        /// Upper bound of the not-too-large interval of the C12 C13 interval.
        /// </summary>
        public const double DeltaC13HighMass = 1.00275;

        /// <summary>
        /// List of adduct elements
        /// </summary>
        public enum AdductElement
        {
            /// <summary>
            /// Hydrogen
            /// </summary>
            H = 1,
            /// <summary>
            /// Sodium
            /// </summary>
            Na = 11,
            /// <summary>
            /// Potassium
            /// </summary>
            K = 19,
            /// <summary>
            /// Proton: the same adduct as hydrogen
            /// </summary>
            Proton = H
        }

        /// <summary>
        /// The mass of adduct elements.
        /// </summary>
        /// <param name="adductElement">Value of Adduct elements list.</param>
        /// <returns>System.Double.</returns>
        public static double AdductMass(AdductElement adductElement)
        {
            // Each adduct carries one positive charge, so an electron mass is removed from its
            // atomic mass. Example: for H, 1.00782503 - 0.0005484 ≈ 1.00727663, which equals
            // ProtonMass.
            var electronMass = BioFormula.ElectronMass;

            // The monoisotopic mass is taken as standard.
            double hydrogenMass = BioFormula.GetMassOfH(true);
            double sodiumMass = 22.9897697;
            double potassiumMass = 38.9637069;

            // Any value outside the enum falls back to hydrogen.
            var adductMass = hydrogenMass; 
            switch (adductElement)
            {
                case AdductElement.H:
                    adductMass = hydrogenMass;
                    break;
                case AdductElement.Na:
                    adductMass = sodiumMass;
                    break;
                case AdductElement.K:
                    adductMass = potassiumMass;
                    break;
            }
            adductMass -= electronMass;
            return adductMass;
        }
    }
}
