using System;
using System.Collections.Generic;
using System.Linq;

namespace Welveza.SpectralProcessing.PeakPicking;

/// <summary>
/// Convolves a trace with a Gaussian kernel or one of its derivatives. The weights are centred:
/// weight i applies to the point i - halfWidth places away.
/// </summary>
public class PwizGaussianSmoother
{
    private double[] _weights = { 1.0 };

    /// <summary>
    /// Sets the weights to the Gaussian of standard deviation <paramref name="sd"/> (derivative 0)
    /// or its first or second derivative, sampled at whole points out to four standard deviations.
    /// </summary>
    public void SetGaussWeights(float sd, int derivative)
    {
        int halfWidth = Math.Max(1, (int)Math.Ceiling(4 * sd));
        _weights = new double[2 * halfWidth + 1];
        double variance = (double)sd * sd;
        for (int i = -halfWidth; i <= halfWidth; i++)
        {
            double gauss = Math.Exp(-i * i / (2 * variance)) / (sd * Math.Sqrt(2 * Math.PI));
            _weights[i + halfWidth] = derivative switch
            {
                0 => gauss,
                1 => -i / variance * gauss,
                2 => (i * i / variance - 1) / variance * gauss,
                _ => throw new ArgumentOutOfRangeException(nameof(derivative)),
            };
        }
    }

    /// <summary>
    /// Negates the weights, so a second derivative comes out positive under a peak.
    /// </summary>
    public void InvertWeights()
    {
        for (int i = 0; i < _weights.Length; i++)
            _weights[i] = -_weights[i];
    }

    /// <summary>
    /// Drops weights from both ends while their magnitude is below <paramref name="fraction"/> of
    /// the largest magnitude, keeping the kernel centred.
    /// </summary>
    public void TrimWeightsByFracMax(float fraction)
    {
        double limit = _weights.Max(Math.Abs) * fraction;
        int trim = 0;
        int halfWidth = _weights.Length / 2;
        while (trim < halfWidth && Math.Abs(_weights[trim]) < limit && Math.Abs(_weights[_weights.Length - 1 - trim]) < limit)
            trim++;
        _weights = _weights.Skip(trim).Take(_weights.Length - 2 * trim).ToArray();
    }

    /// <summary>
    /// Convolves the values with the weights; points beyond either end take the end value.
    /// </summary>
    public IList<double> SmoothVect(IList<double> values)
    {
        int count = values.Count;
        int halfWidth = _weights.Length / 2;
        var result = new double[count];
        for (int i = 0; i < count; i++)
        {
            double sum = 0;
            for (int k = -halfWidth; k <= halfWidth; k++)
            {
                int j = Math.Clamp(i + k, 0, count - 1);
                sum += _weights[k + halfWidth] * values[j];
            }
            result[i] = sum;
        }
        return result;
    }
}
