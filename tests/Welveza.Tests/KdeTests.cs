using Welveza.KernelDensityEstimation;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.KernelDensityEstimation.Kernels;
using Xunit;

namespace Welveza.Tests;

public class KdeTests
{
    [Fact]
    public void KernelDensityOnFixedAndPpmGrids()
    {
        // Peak of a normal density: 1 / (sigma * sqrt(2 pi)).
        Assert.Equal(1 / (2 * Math.Sqrt(2 * Math.PI)), new NormalKernel(0, 2).Density(0), 12);

        // Two points, far apart: each bump holds half of the density and peaks at 0.5 / (0.5 sqrt(2 pi)).
        var kde = KdeCreator.CreateKde(new[] { -5.0, 5.0 }, bandwidth: 0.5);
        double step = kde.X[1] - kde.X[0];
        Assert.Equal(1.0, kde.Y.Sum() * step, 2);
        Assert.Equal(1 / Math.Sqrt(2 * Math.PI), kde.Y.Max(), 2);

        // A 10 ppm grid: neighbouring bins differ by a factor exp(1e-5); the kernel lands at 1000.
        var ppm = KdeCreator.CreateKde(new[] { 1000.0 }, new PPMBinner(10, 990, 1010, 4), x => new NormalKernel(x, 0.05));
        Assert.Equal(Math.Exp(1e-5), ppm.X[1] / ppm.X[0], 12);
        Assert.Equal(1000.0, ppm.X[Array.IndexOf(ppm.Y, ppm.Y.Max())], 2);
    }

    [Fact]
    public void DataWithoutSpreadGivesOneBumpOfTheGivenBandwidth()
    {
        // Identical values and a single value have no spread; the grid then still spans the kernel in 100 steps.
        foreach (var data in new[] { new[] { 3.0, 3.0, 3.0 }, new[] { 3.0 } })
        {
            var kde = KdeCreator.CreateKde(data, bandwidth: 0.5);
            Assert.Equal(100, kde.X.Length);
            Assert.Equal(3.0, kde.X[Array.IndexOf(kde.Y, kde.Y.Max())], 6);
            Assert.Equal(1 / (0.5 * Math.Sqrt(2 * Math.PI)), kde.Y.Max(), 6);
        }
    }

    [Fact]
    public void FixedSampleRateBinnerIgnoresKernelsOutsideItsRange()
    {
        var binner = new FixedSampleRateBinner(0.1, 0, 10, 4);
        Assert.Equal(100, binner.GetXValues().Length);
        binner.BinKernel(new NormalKernel(50, 0.1));
        Assert.All(binner.GetYValues(), y => Assert.Equal(0, y));
    }
}
