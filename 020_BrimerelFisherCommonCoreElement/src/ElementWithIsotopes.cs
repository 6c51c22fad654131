namespace BrimerelFisher.CommonCore.Element
{
    internal class ElementWithIsotopes : ElementQuantities
    {
        /// <summary>
        /// Collect the isotope abundance values into an array
        /// </summary>
        public double[] Abundance { get; set; }

        /// <summary>
        /// Collect the isotope mass values into an array
        /// </summary>
        public double[] ExactMass { get; set; }

        /// <summary>
        /// Collect the current counts for each isotope of the element into an array
        /// </summary>
        public int[] Count { get; set; }

        /// <summary>
        /// Gets or sets the nominal mass.
        /// </summary>
        public int NominalMass { get; set; }

        /// <summary>
        /// This copies the name and the limits only; the isotope arrays and NominalMass stay unset.
        /// </summary>
        public ElementWithIsotopes(IElementQuantities element)
        {
            Mnemonic = element.Mnemonic;
            MinOccurrence = element.MinOccurrence;
            MaxOccurrence = element.MaxOccurrence;
            IsRelative = element.IsRelative;
        }
    }
}
