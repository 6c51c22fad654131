namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Describes the reference used to determine the dynamic range
    /// </summary>
    public enum DynamicRangeMethod
    {
        /// <summary>
        /// Uses noise as the reference (typically newer instruments)
        /// </summary>
        Noise,
        /// <summary>
        /// Uses mass as the reference (typically older instruments)
        /// </summary>
        Mass,
    };

    /// <summary>
    /// Describes the quantities of an element or isotope
    /// </summary>
    public interface IElementQuantities
    {
        /// <summary>
        /// the element mne
        /// </summary>
        string Mnemonic { get; set; }

        /// <summary>
        /// the minimum occurance i.e. abundance
        /// </summary>
        double MinOccurrence { get; set; }

        /// <summary>
        /// the maximum occurance i.e. abundance
        /// </summary>
        double MaxOccurrence { get; set; }

        /// <summary>
        /// is ths element, or isotope occurance described as relative or absolute
        /// </summary>
        bool IsRelative { get; set; }
    }
}
