/*
 * Simulates a transient by summing each ion's per-sample signal, scaling by a base amplitude and
 * adding optional noise. It then takes a real FFT and records each ion's spectrum near its fixed
 * frequency. Samples are computed in parallel, one array slot per iteration, so no two iterations
 * write the same element.
 */
using MathNet.Numerics.Distributions;
using Welveza.I2MS.Transients;
using Welveza.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using MathNet.Numerics;

namespace Welveza.I2MS.Simulation
{
    public class TransientSimulator
    {
        private double _baseAmplitude;

        public TransientSimulator(double baseAmplitude)
        {
            _baseAmplitude = baseAmplitude;
        }

        public TransientInfoWithTransient SimulateTransient(IList<SimulatedIonParameters> simulatedIons, double sampleRate, double length, int ftSectionWidth, double calB, double calC,
            IContinuousDistribution noise, ParallelOptions parallelOptions)
        {
            var transientSize = (int)Math.Floor(length / sampleRate);
            double[] transient = new double[transientSize];

            // Order matters: noise is added after scaling, so the base amplitude affects only the
            // ion signal.
            Parallel.For(0, transientSize, parallelOptions, i =>
            {
                for (int j = 0; j < simulatedIons.Count; j++)
                {
                    SimulatedIonParameters simulatedIon = simulatedIons[j];
                    transient[i] += simulatedIon.SimulatedIon.GetSignal(i);
                }
                transient[i] *= _baseAmplitude;

                if (noise != null)
                {
                    transient[i] += noise.Sample();
                }
            });

            Complex[] ft = GetFT(transient);
            // Uses the sample count, not the FT array length, which here is two longer.
            double freqRate = 1.0 / sampleRate / transient.Length;
            var peaks = simulatedIons.Select(s => GetFTPeak(transient, sampleRate, ft, freqRate, s, ftSectionWidth)).ToList();

            TransientInfo transientInfo = new TransientInfo { Peaks = peaks };
            transientInfo.CalB = calB;
            transientInfo.CalC = calC;
            transientInfo.DeltaFrequencyKhz = freqRate / 1000f;
            transientInfo.DigitizationRate = 1.0 / sampleRate;
            transientInfo.PaddedTransientSize = transient.Length;
            transientInfo.Peaks = peaks;
            transientInfo.ScanNumber = 0;
            transientInfo.TransientSize = transient.Length;

            // Scaled by base amplitude, e.g. sampleRate 1e-6 and amplitude 2 give 1000000.
            double intensitySlope = (0.5f / sampleRate) * _baseAmplitude;

            return new TransientInfoWithTransient(transientInfo, transient, sampleRate, intensitySlope);
        }

        private FTPeak GetFTPeak(double[] transient, double sampleRate, Complex[] fourierTransform, double freqRate, SimulatedIonParameters simulatedIon, int ftSectionWidth)
        {
            // Unlike the varying-frequency simulator, the bin comes from the ion's fixed
            // Frequency.
            double fIndex = FreqToIndex(simulatedIon.SimulatedIon.Frequency, freqRate);
            int fFloor = (int)Math.Floor(fIndex);
            int fCeil = (int)Math.Ceiling(fIndex);

            double maxFFT;
            if (fFloor == fCeil)
            {
                maxFFT = fourierTransform[fFloor].Magnitude;
            }
            else
            {
                maxFFT = Math.Max(fourierTransform[fFloor].Magnitude, fourierTransform[fCeil].Magnitude);
            }

            // Same section layout as the other simulator: half a width below the lower bin,
            // clipped at the array edges.
            var ftSectionBegin = fFloor - ftSectionWidth / 2;
            FTPeak ftPeak = new FTPeak(0, (float)simulatedIon.SimulatedIon.Mz, (float)simulatedIon.SimulatedIon.Frequency,
                new FTSection(fourierTransform.Skip(ftSectionBegin).Take(ftSectionWidth).ToArray(), fIndex - ftSectionBegin), 0.0f, 0.0f, maxFFT, ftSectionBegin, (float)maxFFT, null);

            return ftPeak;
        }

        private Complex[] GetFT(double[] transient)
        {
            // Copy data to output array. Double size to accommodate FFT packing.
            double[] complex = new double[transient.Length + 2];
            Array.Copy(transient, complex, transient.Length);

            // ForwardReal stores the spectrum of N real samples as interleaved real and imaginary
            // pairs in the N+2-value buffer.
            MathNet.Numerics.IntegralTransforms.Fourier.ForwardReal(complex, transient.Length, MathNet.Numerics.IntegralTransforms.FourierOptions.NoScaling);

            // Create complex array view for mirroring.
            Complex[] fourierMirror = new Complex[complex.Length];
            
            // Pair i/2 holds bin k = i/2, and its conjugate is written at (N + i)/2: with N = 8, i
            // = 2 puts bin 1 at index 1 and its conjugate at 5. Index N/2 first gets the conjugate
            // of bin 0, then is overwritten by the bin-N/2 pair.
            for (int i = 0; i < complex.Length; i += 2)
            {
                fourierMirror[i / 2] = new Complex(complex[i], complex[i + 1]);
                fourierMirror[(transient.Length + i) / 2] = new Complex(complex[i], -complex[i + 1]); // mirror
            }

            return fourierMirror;
        }

        private double FreqToIndex(double frequency, double freqRate)
        {
            return frequency / freqRate;
        }
    }
}
