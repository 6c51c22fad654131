namespace Welveza.I2MS.Simulation
{
    using System;

    /// <summary>
    /// An ion that you can get a voltage from.
    /// </summary>
    public interface ISimulatedIon : IHasMz
    {
        /// <summary>
        /// Gets the frequency.
        /// </summary>
        double Frequency { get; }

        /// <summary>
        /// Gets the phase shift.
        /// </summary>
        double PhaseShift { get; }

        /// <summary>
        /// Gets the intensity.
        /// </summary>
        double Intensity { get; }

        /// <summary>
        /// The function that is going to be applied to all voltages.
        /// </summary>
        Func<double, double> ScalingFunction { get; }

        /// <summary>
        /// Gets the signal value at a specific time.
        /// </summary>
        /// <param name="time">The time. In seconds.</param>
        /// <returns>The signal at the time.</returns>
        double GetSignal(double time);

        /// <summary>
        /// Gets the signal value at a specific index.
        /// </summary>
        /// <param name="index">The index. Uses the default frequency to calculate index given a starting point. Negative time doesn't make sense, so the index cannot be lower than 1.</param>
        /// <returns>The signal at the time.</returns>
        double GetSignal(int index);
    }
}
