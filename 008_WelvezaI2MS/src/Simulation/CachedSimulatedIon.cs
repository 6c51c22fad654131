/*
 * Samples another ISimulatedIon once at evenly spaced times and serves later reads from that
 * array, while the ion properties still read through to the wrapped instance. GetSignal(double)
 * snaps to a neighbouring sample or blends two of them linearly, and GetSignal(int) indexes the
 * array directly.
 */
using System;

namespace Welveza.I2MS.Simulation;
public class CachedSimulatedIon : ISimulatedIon, IHasMz
{
    private CachedSimulatedIon(ISimulatedIon original, double sampleRate, double[] cache)
    {
        _original = original;
        _sampleRate = sampleRate;
        _cache = cache;
    }


    public double Mz => _original.Mz;
    public double Frequency => _original.Frequency;
    public double PhaseShift => _original.PhaseShift;
    public double Intensity => _original.Intensity;
    public Func<double, double> ScalingFunction => _original.ScalingFunction;

    public static CachedSimulatedIon Create(ISimulatedIon original, double sampleRate, double length)
    {
        // sampleRate is the time step between samples: length 1.0 with step 0.3 gives floor(3.33)
        // = 3 samples, at times 0, 0.3 and 0.6.
        var cacheLength = (int)Math.Floor(length / sampleRate);
        var cachedFunction = new double[cacheLength];

        for (int i = 0; i < cacheLength; i++)
        {
            var time = i * sampleRate;
            cachedFunction[i] = original.GetSignal(time);
        }

        return new CachedSimulatedIon(original, sampleRate, cachedFunction);
    }

    public double GetSignal(double time)
    {
        // Needs at least one cached sample. At 2.7 steps rounding gives index 3 and rem −0.3, so
        // the result is 0.7·cache[3] + 0.3·cache[2].
        var preciseSampleIndex = Math.Max(0.0, Math.Min(time / _sampleRate, _cache.Length - 1));

        var sampleIndex = (int)Math.Round(preciseSampleIndex);

        if (Math.Abs(preciseSampleIndex - sampleIndex) < 0.01)
        {
            return _cache[sampleIndex];
        }
        else
        {
            var rem = preciseSampleIndex - sampleIndex;
            if (rem > 0)
            {
                // Interpolates toward the next sample. Times beyond the cache, or negative
                // times, are held at the last or first sample.
                return _cache[sampleIndex] * (1.0 - rem) + _cache[sampleIndex + 1] * rem;
            }
            else
            {
                return _cache[sampleIndex] * (1.0 + rem) + _cache[sampleIndex - 1] * -rem;
            }
        }
    }

    /// <summary>
    /// Unlike the time-based overload, the index is not clamped.
    /// </summary>
    public double GetSignal(int index)
    {
        return _cache[index];
    }

    private ISimulatedIon _original;
    private double _sampleRate;
    private double[] _cache;
}
