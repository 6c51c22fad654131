namespace Welveza.I2MS.Transients
{
    /// <summary>
    /// An enum to represent various shapes produced from transients as a result of <see cref="IClassifyStoriShape"/>.
    /// </summary>
    public enum StoriPlotShape
    {
        /// <summary>
        /// Represents that an enum was not classified.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The shape of a typical intact ion.
        /// </summary>
        NoDecay = 1,

        /// <summary>
        /// A shape of a transient that starts as a typical intact ion, but partially decays at the end.
        /// </summary>
        PartialDecay = 2,

        /// <summary>
        /// A shape of a transient that starts as a typical intact ion, but completely decays at the end.
        /// </summary>
        CompleteDecay = 3,

        /// <summary>
        /// A shape of a transient that starts off as 1 or many highly-charged ions but falls apart during the measurement.
        /// </summary>
        DecayProduct = 4,

        /// <summary>
        /// An ion of zero signal.
        /// </summary>
        ZeroSignal = 5,

        /// <summary>
        /// A more complex shape, typically a shape that was not obviously one of the ones previously identified.
        /// </summary>
        Complex = 6,

        /// <summary>
        /// Another shape, typically one that does not adhere to the usual fft graph of a typical intact ion.
        /// </summary>
        Other = 7,
    }
}
