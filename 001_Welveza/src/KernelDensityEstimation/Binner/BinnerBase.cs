/*
 * Accumulates kernel densities into a fixed array of bins spanning a min to max range for kernel
 * density estimation. BinnerBase owns the array and walks outward from a kernel's centre bin in
 * both directions. At each bin it adds density times intensity, and it stops when the density
 * falls below the kernel's cutoff or the walk reaches an array edge. Subclasses supply the mapping
 * between x and bin index. FixedSampleRateBinner spaces bins evenly in x, while PPMBinner spaces
 * them evenly in log x, so each bin has a constant relative width.
 */
using Welveza.KernelDensityEstimation.Kernels;
using Welveza.Tools;

namespace Welveza.KernelDensityEstimation.Binner
{
    public abstract class BinnerBase : IBinner
    {
        private int _binCount;
        protected double _minX;
        private double _maxX;
        private double _cutOffSigma;
        private double[] _binndedArray;

        protected abstract int GetIndex(double x);

        protected abstract double GetXFromIndex(int index);

        public BinnerBase(int binCount, double min, double max, double cutOffSigma)
        {
            _binCount = binCount;
            _minX = min;
            _maxX = max;
            _cutOffSigma = cutOffSigma;
            _binndedArray = new double[_binCount];
        }

        public void BinKernel(IKernel kernel, double intensity = 1)
        {
            var cutoff = kernel.GetCutoff(_cutOffSigma);
            // Both loops stop at the array edges. A centre far outside the range adds nothing, but
            // a centre index of -1 still reaches bin 0 through the second loop.
            var center = GetIndex(kernel.Center);
            var i = center;
            while (i >= 0 && i < _binndedArray.Length)
            {
                var x = GetXFromIndex(i);
                var y = kernel.Density(x);
                // The walk stops at the first bin under the cutoff, so only bins within about
                // cutOffSigma of the centre are filled.
                if (y < cutoff) break;
                Utility.AtomicDoubleAdd(ref _binndedArray[i], y * intensity);
                i--;
            }
            // Starting at center + 1 keeps the centre bin from being added twice.
            i = center + 1;
            while (i >= 0 && i < _binndedArray.Length)
            {
                var x = GetXFromIndex(i);
                var y = kernel.Density(x);
                if (y < cutoff) break;
                Utility.AtomicDoubleAdd(ref _binndedArray[i], y * intensity);
                i++;
            }
        }

        public void AddKernel(IKernel kernel, double intensity = 1) => BinKernel(kernel, intensity);

        public double[] GetXValues()
        {
            var binCount = _binCount;
            var xs = new double[binCount];
            for (int i = 0; i < binCount; i++)
            {
                xs[i] = GetXFromIndex(i);
            }

            return xs;
        }

        public double[] GetYValues()
        {
            // This returns the live array rather than a copy, so later BinKernel calls change
            // values that were already returned.
            return _binndedArray;
        }
    }

    /// <summary>
    /// The bin count is (max - min) / sampleRate, rounded. For example, min 0, max 10 and rate 0.1
    /// give 100 bins at x = 0, 0.1, ..., 9.9, so x = 10 maps to index 100 and falls outside the
    /// array.
    /// </summary>
    public class FixedSampleRateBinner(double sampleRate, double min, double max, double cutOffSigma) : BinnerBase((int)System.Math.Round((max - min) / sampleRate, 0), min, max, cutOffSigma)
    {
        private readonly double _sampleRate = sampleRate;

        protected override int GetIndex(double x)
        {
            return (int)System.Math.Round((x - _minX) / _sampleRate, 0);
        }

        protected override double GetXFromIndex(int index)
        {
            return index * _sampleRate + _minX;
        }
    }

    public class PPMBinner : BinnerBase
    {
        private readonly double _ppm;
        private readonly double _logMinX;

        /// <summary>
        /// The bin count is ln(max/min) divided by ppm·1e-6. For example, 10 ppm from 1000 to 2000
        /// gives ln 2 / 1e-5 ≈ 69315 bins; min must be positive for the logarithm.
        /// </summary>
        public PPMBinner(double ppm, double min, double max, double cutOffSigma) : base((int)System.Math.Round((System.Math.Log(max) - System.Math.Log(min)) / (ppm * 1e-6), 0), min, max, cutOffSigma)
        {
            _ppm = ppm * 1e-6;
            _logMinX = System.Math.Log(_minX);
        }

        protected override int GetIndex(double x)
        {
            return (int)System.Math.Round((System.Math.Log(x) - _logMinX)        / _ppm, 0);
        }

        protected override double GetXFromIndex(int index)
        {
            return System.Math.Exp(index * _ppm + _logMinX);
        }
    }
}
