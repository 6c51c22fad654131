/*
 * A Savitzky-Golay smoother fits a polynomial of the given order by least squares to each window
 * of 2·sidePoints+1 samples. Create builds the coefficient matrix once. Smooth then applies it to
 * a trace's intensities and returns new data that shares the input's Times and Scans arrays. The
 * first and last sidePoints samples are fitted from the first and last full windows, not from a
 * shrunken window. Results below zero are clamped to 0 unless onlyPositive is false.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Welveza.SpectralProcessing.PeakPicking;

public class SavitzkyGolayFilter : IChromatogramSmoother
{
    public static SavitzkyGolayFilter Create(int sidePoints, int polynomialOrder, bool onlyPositive = true) {
        Matrix<double> coefficients = SetupCoefficients(sidePoints, polynomialOrder);
        return new SavitzkyGolayFilter(sidePoints: sidePoints, onlyPositive: onlyPositive, coefficients: coefficients);
    }

    #region Private Methods

    private readonly int _sidePoints;
    private readonly bool _onlyPositive;
    private Matrix<double> _coefficients;

    private SavitzkyGolayFilter(int sidePoints, bool onlyPositive, Matrix<double> coefficients) {
        _sidePoints = sidePoints;
        _onlyPositive = onlyPositive;
        _coefficients = coefficients;
    }

    #endregion Private Methods

    #region ISmoother implementation

    public ITimeScanIntensityData Smooth(ITimeScanIntensityData chromatogram) {
        return Smooth(chromatogram.GetFullData());
    }

    public ITimeScanIntensityFullData Smooth(ITimeScanIntensityFullData chromatogram) {
        double[] newIntensities = Process(chromatogram.Intensities, _onlyPositive);
        return new TimeScanIntensityFullData(chromatogram.Times, chromatogram.Scans, newIntensities, chromatogram.TraceType);
    }

    private double[] Process(double[] samples, bool onlyPositive) {
        int arrayLength = samples.Length;
        double[] ys = new double[arrayLength];
        int totalSidePoints = (2 * _sidePoints) + 1;

        // If there are not enough points to smooth underlying data, return original.       
        if (totalSidePoints > arrayLength) {
            return samples;
        }

        double[] dataChunk = new double[totalSidePoints];

        Array.Copy(samples, dataChunk, totalSidePoints);

        // Column i of the matrix evaluates the first window's fit at offset i, so the leading
        // points still get a fitted value.
        for (int i = 0; i < _sidePoints; i++) {
            ys[i] = _coefficients.Column(i).DotProduct(Vector<double>.Build.DenseOfArray(dataChunk));
        }

        for (int i = _sidePoints; i < arrayLength - _sidePoints; i++) {
            Array.ConstrainedCopy(samples, i - _sidePoints, dataChunk, 0, totalSidePoints);
            // The centre column gives the fitted value at the middle of the sliding window.
            ys[i] = _coefficients.Column(_sidePoints).DotProduct(Vector<double>.Build.DenseOfArray(dataChunk));
        }

        Array.ConstrainedCopy(samples, arrayLength - totalSidePoints, dataChunk, 0, totalSidePoints);
        for (int i = 0; i < _sidePoints; i++) {
            // Columns sidePoints+1 and later evaluate the last window's fit at the trailing
            // positions.
            ys[arrayLength - _sidePoints + i] = _coefficients.Column(_sidePoints + 1 + i).DotProduct(Vector<double>.Build.Dense(dataChunk));
        }

        if (onlyPositive) {
            for (int i = 0; i < ys.Length; i++) {
                if (ys[i] < 0) {
                    ys[i] = 0;
                }
            }
        }

        return ys;
    }

    private static Matrix<double> SetupCoefficients(int sidePoints, int polynomialOrder) {
        double[,] values = new double[(sidePoints * 2) + 1, polynomialOrder + 1];
        for (int i = -sidePoints; i <= sidePoints; i++) {
            for (int j = 0; j <= polynomialOrder; j++) {
                values[i + sidePoints, j] = Math.Pow(i, j);
            }
        }

        Matrix<double> A = Matrix<double>.Build.DenseOfArray(values);

        // A is the Vandermonde matrix of offsets -sidePoints to sidePoints raised to powers 0 to
        // polynomialOrder. A(AᵀA)⁻¹Aᵀ projects a window onto its least-squares polynomial fit, and
        // its column k gives the fitted value at offset k - sidePoints.
        return A.Multiply(A.TransposeThisAndMultiply(A).Inverse()).Multiply(A.Transpose());
    }

    #endregion ISmoother implementation
}
