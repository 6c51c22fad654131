using System;
using System.Collections.Generic;
using Welveza.Tools;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing;

/// <summary>
/// And object that takes a mz spectrum and returns an estimation of the mass axis density at any point along the mz axis.
/// We find the log-log space in which mz spacing increases linearly with mz.
/// where spacing = Constant * mz^power
/// </summary>
internal class MzSpacingCalculator
{
    /// <summary>
    /// This is the constant part of the spacing equation: Spacing = Constant * mz^power
    /// </summary>
    private readonly double _constant;

    /// <summary>
    /// This is the power part of the spacing equation: Spacing = Constant * mz^power
    /// </summary>
    private readonly double _power;

    /// <summary>
    /// Calculates the spacing constant and power parts of the equation: spacing at x = _constant * x^_power
    /// </summary>
    /// <param name="mzSpectrum">
    /// Profile or centroid data.
    /// </param>
    public MzSpacingCalculator(IMzIntensityData mzSpectrum)
    {
        double[] mz = mzSpectrum.GetMz();

        // The fit is anchored on the first and last gaps only, so at least two points are needed;
        // fewer throws on the index.
        double firstSpacing = mz[1] - mz[0];
        double lastSpacing = mz[mzSpectrum.Length - 1] - mz[mzSpectrum.Length - 2];

        if (lastSpacing == firstSpacing)
        {
            // Equal end gaps mean uniform spacing, and skipping the log avoids log base 1 when the
            // end mzs also match.
            _power = 0;
        }
        else
        {
            // Power is log base (last mz / first mz) of (last gap / first gap). Example: gaps 0.01
            // at mz 100 and 0.04 at mz 400 give power 1.
            _power = Math.Log(lastSpacing / firstSpacing, mz[mzSpectrum.Length - 2] / mz[0]);
        }

        // Solving spacing = constant * mz^power at the first point makes the curve pass exactly
        // through the first gap.
        _constant = firstSpacing / Math.Pow(mz[0], _power);
    }

    /// <summary>
    /// This is what the constructor *should* do but the data doesn't always fit quite right. Power calculation would be weird.
    /// </summary>
    private (double Constant, double Power) SetByRegression(IMzIntensityData mzSpectrum)
    {
        double[] mz = mzSpectrum.GetMz();

        double[] spacings = new double[mz.Length - 1];
        double[] mzs = new double[mz.Length - 1];

        for (int i = 0; i < spacings.Length; i++)
        {
            spacings[i] = mz[i + 1] - mz[i];
            mzs[i] = mz[i];
        }

        // We build a list of (spacing, mz) pairs sorted based on spacing.
        List<double> filteredSpacings = new List<double>();
        List<double> filteredMzs = new List<double>();

        // Walks from high mz down, keeping only gaps that strictly shrink, so the kept series is
        // monotonic for the power fit.
        for (int k = spacings.Length - 1; k >= 0; k--)
        {
            // When signal is stronger, there is more noise towards the tips of the peaks
            // leading to spacings are smaller than expected compared to low in-range values
            // We filter out any large spacings
            if (spacings[k] >= 1)
            {
                continue;
            }

            if (filteredSpacings.Count == 0)
            {
                filteredSpacings.Add(spacings[k]);
                filteredMzs.Add(mz[k]);
                continue;
            }

            // We add the point if and only if it helps us build an intelligently
            // sorted series, so that regression results aren't ridiculous.
            if (spacings[k] >= filteredSpacings[filteredSpacings.Count - 1])
            {
                continue;
            }

            filteredSpacings.Add(spacings[k]);
            filteredMzs.Add(mz[k]);
        }

        // Fit.Power returns (a, b) for y = a * x^b, which maps onto (Constant, Power).
        return MathNet.Numerics.Fit.Power(filteredMzs.ToArray(), filteredSpacings.ToArray(),
            MathNet.Numerics.LinearRegression.DirectRegressionMethod.NormalEquations);
    }

    /// <summary>
    /// The spacing constant in the equation: spacing at x = _constant * x^_power
    /// </summary>
    public double Constant => _constant;

    /// <summary>
    /// Spacing* = _constant * mz^_power
    /// </summary>
    /// <param name="mz">m/z</param>
    /// <returns>The mz spacing at the provided mz</returns>
    public double GetSpacingAtMz(double mz)
    {
        return _constant * Math.Pow(mz, _power);
    }
}
