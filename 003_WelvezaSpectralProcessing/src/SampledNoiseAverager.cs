/*
 * Combines sampled noise curves from several scans into one curve. Each input is wrapped in a
 * forward-only interpolator. A common m/z grid is stepped using a power-law spacing model fitted
 * to one input's first and last spacings. At each grid point, the positive interpolated levels and
 * baselines are summed and divided by the scan count. The level is then pulled toward the baseline
 * by 1/sqrt(scan count). Inputs that all have a single point skip the grid and are averaged
 * directly.
 */
using System;
using Welveza.MassSpectrometry;
using System.Collections.Generic;
using System.Linq;
using Welveza.Tools;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing;

public class SampledNoiseAverager
{
    public ISampledNoise Average(IList<ISampledNoise> mzSpectra)
    {
        InterpolatedSpectrum[] interpolatedSpectra = mzSpectra.Select(m => new InterpolatedSpectrum(m)).ToArray();
        int numScans = interpolatedSpectra.Length;

        // Edge case: every ISampledNoise has a Length of 1
        // First mz *should* be really close
        if (mzSpectra.All(s => s.Length == 1))
        {
            double mz = mzSpectra.Average(s => s.FirstMz);
            double baseline = mzSpectra.Average(s => s.GetBaseline()[0]);
            double singleNoiseLevel = mzSpectra.Average(s => s.GetIntensity()[0]);
            singleNoiseLevel -= baseline;
            // Shrinks the level's distance from the baseline by the square root of the count; for
            // 4 scans with level 30 and baseline 10, this gives 10 + 20/2 = 20.
            singleNoiseLevel /= Math.Sqrt(mzSpectra.Count);
            singleNoiseLevel += baseline;

            return new SampledNoise(new[] { mz }, new[] { singleNoiseLevel }, new[] { baseline });
        }

        // Only inputs with at least two points are used, because MzSpacingCalculator reads the
        // first two and last two m/z values.
        MzSpacingCalculator densestSpacingCalculator = interpolatedSpectra
            .Where(m => m.Length > 1)
            .Select(m => new MzSpacingCalculator(m))
            .FirstWithMin(s => s.Constant);

        double lowMz = interpolatedSpectra.Min(m => m.FirstMz);
        double highMz =  interpolatedSpectra.Max(m => m.LastMz);
        double minScanSpacing = Math.Min(densestSpacingCalculator.GetSpacingAtMz(lowMz), densestSpacingCalculator.GetSpacingAtMz(highMz));
        // Upper bound on grid points using the smaller spacing at either end; the arrays below are
        // allocated at twice this size for headroom.
        int maxPossibleSize = (int)((highMz - lowMz) / minScanSpacing + 1);
        // Extends the end by one spacing so the grid reaches the last input point.
        highMz += densestSpacingCalculator.GetSpacingAtMz(highMz);

        double[] mzArray = new double[maxPossibleSize * 2];
        double[] noiseLevel = new double[maxPossibleSize * 2];
        double[] noiseBaseline = new double[maxPossibleSize * 2];

        // One of the things being assumed here
        // is that the data should have a lot of points in the tails of the mz spacing distribution.
        int i = 0;
        // The step is recomputed at each point, so the grid spacing follows the fitted power law
        // across the range.
        for (double mz = lowMz; mz < highMz; mz += densestSpacingCalculator.GetSpacingAtMz(mz))
        {
            double rawTotalIntensity = 0;
            double totalBaseline = 0;

            for (int j = 0; j < interpolatedSpectra.Length; j++)
            {
                double currentScanIntensity = interpolatedSpectra[j].GetIntensity(mz);
                // Negative interpolated values are dropped, but the division below still counts
                // every scan.
                if (currentScanIntensity > 0) rawTotalIntensity += currentScanIntensity;

                double currentBaseline = interpolatedSpectra[j].GetBaseline(mz);
                if (currentBaseline > 0) totalBaseline += currentBaseline;
            }

            mzArray[i] = mz;
            noiseLevel[i] = rawTotalIntensity / (numScans);
            noiseBaseline[i] = totalBaseline / (numScans);

            //We scale down by number of scans to detect smaller differences
            //We then shift up by scale factor so that we are in the correct range.
            noiseLevel[i] -= noiseBaseline[i];
            noiseLevel[i] /= Math.Sqrt(numScans);
            noiseLevel[i] += noiseBaseline[i];
            i++;
        }

        System.Array.Resize(ref mzArray, i);
        System.Array.Resize(ref noiseLevel, i);
        System.Array.Resize(ref noiseBaseline, i);

        return new SampledNoise(mzArray, noiseLevel, noiseBaseline);
    }

    /// <summary>
    /// Linear interpolator over one noise curve, using a cursor that only moves forward. Queries to
    /// GetIntensity and GetBaseline must therefore come with non-decreasing m/z; the grid loop
    /// calls both with the same m/z each step.
    /// </summary>
    private class InterpolatedSpectrum : IMzIntensityData
    {
        private readonly double[] _mz;
        private readonly double[] _intensity;
        private readonly double[] _baseline;

        private int _currentIndex;

        public InterpolatedSpectrum(ISampledNoise noise)
        {
            _mz = noise.GetMz();
            _intensity = noise.GetIntensity();
            _baseline = noise.GetBaseline();
        }

        public int Length => _mz.Length;

        public double FirstMz => _mz[0];

        public double LastMz => _mz[^1];

        public double GetIntensity(double mz)
        {
            // Advances until the next point is no longer below mz, leaving the target in the
            // interval from _currentIndex to _currentIndex + 1.
            while (_currentIndex < _mz.Length - 1
                   && _mz[_currentIndex + 1] < mz)
            {
                _currentIndex++;
            }

            // Queries at or below the first point return the first value, with no extrapolation.
            if (_currentIndex == 0 && mz <= _mz[0])
            {
                return _intensity[0];
            }

            // Queries past the last point return the last value.
            if (_currentIndex == _mz.Length - 1)
            {
                return _intensity[_currentIndex];
            }

            // For example, points (500, 10) and (600, 20) queried at 550 give 15.
            return MathUtility.LinearInterpolationToFindY(
                mz, _mz[_currentIndex], _intensity[_currentIndex],
                _mz[_currentIndex + 1], _intensity[_currentIndex + 1]);
        }

        public double GetBaseline(double mz)
        {
            while (_currentIndex < _mz.Length - 1
                   && _mz[_currentIndex + 1] < mz)
            {
                _currentIndex++;
            }

            if (_currentIndex == 0 && mz <= _mz[0])
            {
                return _baseline[0];
            }

            if (_currentIndex == _mz.Length - 1)
            {
                return _baseline[_currentIndex];
            }

            return MathUtility.LinearInterpolationToFindY(
                mz, _mz[_currentIndex], _baseline[_currentIndex],
                _mz[_currentIndex + 1], _baseline[_currentIndex + 1]);
        }

        public double[] GetMz() => _mz;

        public double[] GetIntensity() => _intensity;
    }
}
