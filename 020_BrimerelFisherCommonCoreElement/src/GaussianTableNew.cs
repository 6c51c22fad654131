using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Contains constants and functions that would be declared as part of an ExtendedList class
    /// </summary>
    internal static class GaussianTableNew
    {
        /// <summary>
        /// mass at which the gaussian table reaches .5, this is where sigma = maxMass / 2 * sqrt(ln(2))
        /// </summary>
        private const double IndexOf50PercentNew = 1200.0;

        /// <summary>The number of points in the table</summary>
        private const int PointsInGaussianEnv = 10000;

        /// <summary>
        /// the limit of the gaussian table
        /// </summary>
        private static readonly double FinalX;

        /// <summary>amount to add to the index, which is just scanNumber to get to the next value</summary> 
        private static readonly double PointNumberToX;

        /// <summary>
        /// the relative intensity of the points in the gaussian table
        /// </summary>
        internal static readonly double[] GaussianPeakShapeNew;

        /// <summary>
        /// the differences between the consecutive values of the gaussian table, these are used in the polynomial fit
        /// in generating the envelope points, which are then interpolated
        /// </summary>
        internal static readonly double[] GaussianDeltaNew;

        /// <summary>Index of point that is 5%</summary> 
        private static int IndexOfFivePercent;

        /// <summary>
        /// with the maximum mass at which the gaussian table reaches .5, this computes the
        /// limit of the gaussian table
        /// </summary>
        /// <param name="indexOf50Percent">mass at which the gaussian table reaches .5
        /// </param>
        /// <returns>the limit of the gaussian table
        /// </returns>
        private static double FindFinalX(double indexOf50Percent)
        {
            // With a 50% index of 1200, the x range is 0.8326*10000/1200 ≈ 6.94, so the step is ≈
            // 0.000694.
            return Math.Sqrt(Math.Log(2d)) * PointsInGaussianEnv / indexOf50Percent;
        }

        /// <summary>
        /// Initializes static members of the <see cref="GaussianTableNew"/> class.
        /// </summary>
        static GaussianTableNew()
        {
            FinalX = FindFinalX(IndexOf50PercentNew);
            PointNumberToX = FinalX / PointsInGaussianEnv;
            GaussianPeakShapeNew = new double[PointsInGaussianEnv];
            GaussianDeltaNew = new double[PointsInGaussianEnv];
            ComputeGaussianTable();
            IndexOfFivePercent = ComputeGaussianTableIndex(0.05);
        }

        /// <summary>
        /// computes the values of the gaussian table.  To make it go faster, it computes the
        /// gaussian entry for a given entry using the data already computed.
        /// </summary>
        internal static void ComputeGaussianTable()
        {
            // the first calculation equation : exp(-x^2) = exp(-0^2) = exp(0) = 1, is inaccurately done.
            GaussianPeakShapeNew[0] = 1.0;
            for (int j = 1; j < PointsInGaussianEnv; j++)
            {
                double x = j * PointNumberToX;
                // the spacing of entries is constant, so no need to subtract (i - 1) * pointNumberToX
                // Use previously calculated values to calculate the success.    
                GaussianDeltaNew[j - 1] = ( GaussianPeakShapeNew[j] = Math.Exp(-x * x) ) - GaussianPeakShapeNew[j - 1];
            }
        }

        /// <summary>
        /// Gets the Gaussian Table Index
        /// </summary>
        /// <param name="intensity">
        /// The desired intensity.
        /// </param>
        /// <returns>
        /// The index of the intensity computed
        /// </returns>
        internal static int ComputeGaussianTableIndex(double intensity)
        {
            // Rounds to the nearest index, where GaussianTable truncates; for 0.05 this gives
            // about 2494.
            return (int)( Math.Sqrt(Math.Log(1 / intensity)) / PointNumberToX + 0.5 );
        }

        /// <summary>
        /// Gets the Charge Distribution Scale
        /// </summary>
        /// <param name="currentCharge">
        /// The desired charge state
        /// </param>
        /// <param name="peakOfChargeDist">
        /// The center of the charge distribution.
        /// </param>
        /// <param name="widthOfChargeDist">
        /// The width of the charge distribution.
        /// </param>
        /// <returns>
        /// The Gaussian scale that should be to a charge of currentCharge
        /// </returns>
        public static double GetChargeDistScale(int currentCharge, int peakOfChargeDist, int widthOfChargeDist)
        {
            bool posMode = peakOfChargeDist > 0;
            bool negMode = peakOfChargeDist < 0;

            int peakLow = peakOfChargeDist - widthOfChargeDist;
            int peakHigh = peakOfChargeDist + widthOfChargeDist;

            if (posMode)
            {
                peakLow = Math.Max(peakLow, 1);
            }
            else if (negMode)
            {
                peakHigh = Math.Min(peakHigh, -1);
            }

            int indexIntoTable;
            // A single-charge range gives scale 1.0. Width 0 with peak 0 is caught here before the
            // division.
            if (peakHigh - peakLow + 1 > 1)
            {
                indexIntoTable = (int)(IndexOfFivePercent * ( (double)Math.Abs(currentCharge - peakOfChargeDist)
                                        / widthOfChargeDist ));
            }
            else
            {
                indexIntoTable = 0;
            }

            // we would have a problem only if we had so many peaks that they were nearly invisible,
            // like a few thousand peaks, this is at intensity 1E-6, so a peak at a 'normal' height of 1E9 is only has an
            // intensity of 1000.
            indexIntoTable = Math.Min(Math.Abs(indexIntoTable), PointsInGaussianEnv - 1);
            return GaussianPeakShapeNew[indexIntoTable];
        }
    }
}
