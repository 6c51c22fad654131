/*
 * Simulates a time-domain transient whose ions may change frequency and amplitude over time. It
 * then Fourier transforms the transient and records, for each ion, the spectrum around its
 * starting frequency. Phase is accumulated per ion by the trapezoidal rule, so frequency drift is
 * integrated rather than sampled.
 */
using MathNet.Numerics.Distributions;
using MathNet.Numerics.IntegralTransforms;
using Welveza.I2MS.Transients;
using Welveza.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Welveza.I2MS.Simulation
{
    public class SimulateTransientsVVariedFreq
    {
        public TransientInfoWithTransient SimulateTransient(IList<SimulatedIonParameters> simulatedIons, double sampleRate, double length, int ftSectionWidth, double calB, double calC,
            IContinuousDistribution noise, ParallelOptions parallelOptions)
        {
            // sampleRate is the time between samples: length 0.5 with sampleRate 1e-6 gives 500000
            // points.
            int transientSize = (int)Math.Floor(length / sampleRate);
            double[] transient = new double[transientSize];

            // Seeding with the frequency at time 0 makes the first step add sampleRate × f(0), so
            // phase is not zero at sample 0.
            double[] lastFreq = new double[simulatedIons.Count];
            for (int j = 0; j < simulatedIons.Count; j++)
            {
                SimulatedIonParameters simulatedIon = simulatedIons[j];
                lastFreq[j] = simulatedIon.TimeToFrequency(0);
            }

            double[] phases = new double[simulatedIons.Count];

            for (int i = 0; i < transientSize; i++)
            {
                var realTime = i * sampleRate;

                // Add noise
                if (noise != null)
                {
                    // Noise is assigned before the ions add to the sample, so each sample starts
                    // from one noise draw or from zero.
                    transient[i] = noise.Sample();
                }

                for (int j = 0; j < simulatedIons.Count; j++)
                {
                    SimulatedIonParameters simulatedIon = simulatedIons[j];

                    // Calculate frequency                    
                    var freq = simulatedIon.TimeToFrequency(realTime);
                    // Phase is counted in cycles: a step of 1e-6 with frequencies 100000 and
                    // 100002 adds 0.100001 cycles.
                    var lastF = lastFreq[j];
                    var phase = phases[j];

                    // Riemann sum
                    phase += sampleRate / 2.0 * (freq + lastF);
                    lastFreq[j] = freq;

                    phases[j] = phase;
                    
                    // Calculate amplitude
                    var amp = simulatedIon.TimeToAmplitude(realTime);
                    // Cycles become radians here, so PhaseShift is subtracted in radians.
                    var val = amp * Math.Sin(2.0 * Math.PI * phase - simulatedIon.PhaseShift);

                    // Add to transient
                    transient[i] += val;
                };  
            }

            Complex[] ft = GetFT(transient);
            // Bin spacing is 1/(sampleRate × N): 1e-6 and 500000 samples give 2 per bin.
            double freqRate = 1.0 / sampleRate / ft.Length;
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

            // 0.5 divided by sampleRate, e.g. 500000 for 1e-6.
            double intensitySlope = 0.5f / sampleRate;

            return new TransientInfoWithTransient(transientInfo, transient, sampleRate, intensitySlope);
        }

        private FTPeak GetFTPeak(double[] transient, double sampleRate, Complex[] fourierTransform, double freqRate, SimulatedIonParameters simulatedIon, int ftSectionWidth)
        {
            // The bin is chosen from the frequency at time 0, so a drifting ion's peak may lie
            // elsewhere.
            double fIndex = FreqToIndex(simulatedIon.TimeToFrequency(0), freqRate);
            int fFloor = (int)Math.Floor(fIndex);
            int fCeil = (int)Math.Ceiling(fIndex);

            double maxFFT;
            // When the index is a whole number, one bin is read; otherwise the larger magnitude of
            // the two neighbouring bins is kept.
            if (fFloor == fCeil)
            {
                maxFFT = fourierTransform[fFloor].Magnitude;
            }
            else
            {
                maxFFT = Math.Max(fourierTransform[fFloor].Magnitude, fourierTransform[fCeil].Magnitude);
            }

            // The section starts half a width below the lower bin: index 1234.6 and width 64 give
            // begin 1202 and a relative index of 32.6. Skip ignores a negative count and Take
            // stops at the end, so near the edges fewer bins are taken.
            var ftSectionBegin = fFloor - ftSectionWidth / 2;
            FTPeak ftPeak = new FTPeak(0, (float)simulatedIon.Mz, (float)simulatedIon.TimeToFrequency(0),
                new FTSection(fourierTransform.Skip(ftSectionBegin).Take(ftSectionWidth).ToArray(), fIndex - ftSectionBegin), 0.0f, 0.0f, maxFFT, ftSectionBegin, (float)maxFFT, null);
            
            return ftPeak;
        }

        private Complex[] GetFT(double[] transient)
        {
            var ft = transient.Select(d => new Complex(d, 0)).ToArray();
            // NoScaling leaves magnitudes growing with transient length.
            Fourier.Forward(ft, MathNet.Numerics.IntegralTransforms.FourierOptions.NoScaling);

            return ft;
        }

        private double FreqToIndex(double frequency, double freqRate)
        {
            return frequency / freqRate;
        }

        /// <summary>
        /// Ion description for the varying-frequency simulator; frequency and amplitude are
        /// functions of the time in the same units as sampleRate.
        /// </summary>
        public class SimulatedIonParameters {
            public SimulatedIonParameters(double mz, Func<double, double> timeToFrequency, Func<double, double> timeToAmplitude, double phaseShift)
            {
                this.Mz = mz;
                this.TimeToFrequency = timeToFrequency;
                this.TimeToAmplitude = timeToAmplitude;
                this.PhaseShift = phaseShift;
            }

            public double Mz { get; set; }
            public Func<double, double> TimeToFrequency { get; set; }
            public Func<double, double> TimeToAmplitude { get; set; }
            public double PhaseShift { get; set; }
        }
    }
}
