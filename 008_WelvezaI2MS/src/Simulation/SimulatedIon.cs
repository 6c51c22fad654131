/*
 * Models one ion's signal as a sine wave at Frequency, delayed by PhaseShift and scaled by
 * Intensity times ScalingFunction taken at the same time.
 */
using System;

namespace Welveza.I2MS.Simulation;
public class SimulatedIon : ISimulatedIon, IHasMz
{
    public SimulatedIon(double mz, double frequency, double phaseShift, double intensity, Func<double, double> scalingFunction, double sampleRate)
    {
        Mz = mz;
        Frequency = frequency;
        PhaseShift = phaseShift;
        Intensity = intensity;
        ScalingFunction = scalingFunction;
        SampleRate = sampleRate;
    }

    public double Mz { get; set; }

    public double Frequency { get; set; }

    public double PhaseShift { get; set; }

    public double Intensity { get; set; }
    public Func<double, double> ScalingFunction { get; set; }
    public double SampleRate { get; set; }

    public double GetSignal(double time)
    {
        return Intensity * ScalingFunction(time) * Math.Sin(2.0 * Math.PI * Frequency * time - PhaseShift);
    }

    /// <summary>
    /// SampleRate acts as the time step: index 4 with SampleRate 0.5 reads the signal at time 2.0.
    /// </summary>
    public double GetSignal(int index)
    {
        return GetSignal(index * SampleRate);
    }
}
