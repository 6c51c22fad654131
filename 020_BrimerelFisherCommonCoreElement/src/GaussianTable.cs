using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Contains constants and functions that would be declared as part of an ExtendedList class
    /// </summary>
    internal static class GaussianTable
    {
        /// <summary>
        /// mass at which the gaussian table reaches .5, this is where sigma = maxMass / 2 * sqrt(ln(2))
        /// </summary>
        private const double IndexOf50Percent = 744.6594822118068;

        /// <summary>
        /// the limit of the gaussian table
        /// </summary>
        private static readonly double FinalX;

        /// <summary>The number of points in the table</summary>
        private const int PointsInGaussianEnv = 10000;

        /// <summary>
        /// the relative intensity of the points in the gaussian table
        /// </summary>
        internal static readonly double[] GaussianPeakShape;

        /// <summary>
        /// the differences between the consecutive values of the gaussian table, these are used in the polynomial fit
        /// in generating the envelope points, which are then interpolated
        /// </summary>
        internal static readonly double[] GaussianDelta;

        /// <summary>amount to add to the index, which is just scanNumber to get to the next value</summary> 
        private static readonly double PointNumberToX;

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
            // Gives the x range so that exp(-x²) = 0.5 at table index IndexOf50Percent. Here
            // sqrt(ln 2) ≈ 0.8326, and 0.8326*10000/744.66 ≈ 11.18.
            return Math.Sqrt(Math.Log(2d)) * PointsInGaussianEnv / indexOf50Percent;
        }

        static GaussianTable()
        {
            // The order matters: PointNumberToX must be set before ComputeGaussianTable runs, and
            // the table must exist before the 5% index is computed.
            FinalX = FindFinalX(IndexOf50Percent);
            GaussianPeakShape = new double[PointsInGaussianEnv];
            GaussianDelta = new double[PointsInGaussianEnv];
            PointNumberToX = FinalX / PointsInGaussianEnv;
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
            GaussianPeakShape[0] = 1.0;
            // GaussianDelta[i-1] holds entry i minus entry i-1, so the last delta slot stays 0.
            for (int i = 1; i < PointsInGaussianEnv; i++)
            {
                double x1 = i * PointNumberToX;
                // the spacing of entries is constant, so no need to subtract (i - 1) * pointNumberToX
                // Use previously calculated values to calculate the success.    
                GaussianDelta[i - 1] = ( GaussianPeakShape[i] = Math.Exp(-x1 * x1) ) - GaussianPeakShape[i - 1];
            }
        }


        /// <summary>
        /// Computes the gaussian table index.
        /// </summary>
        /// <param name="intensity">The intensity that is compared to the probability result</param>
        /// <returns>value in the gaussian table corresponding to the value of the passed isotope intensity</returns>
        internal static int ComputeGaussianTableIndex(double intensity)
        {
            // Inverts exp(-x²) = intensity and truncates. With x step ≈ 0.001118, intensity 0.05
            // gives sqrt(2.996)/0.001118 ≈ 1548.
            return (int)( Math.Sqrt(Math.Log(1 / intensity)) / PointNumberToX );
        }

        /// <summary>
        /// Utility that will compute the gaussian scale corresponding to a desired charge state.
        /// The table will be referenced based on the radius of the Peak shape, and the charge at the apex of the Peak.
        /// </summary>
        /// <param name="currentCharge">The desired charge</param>
        /// <param name="peakOfChargeDist">The center of the charge distribution.</param>
        /// <param name="widthOfChargeDist">The half-Width, 0.5 intensity, of the charge distribution.</param>
        /// <returns>The Gaussian scale that should be to a charge of currentCharge</returns>
        public static double GetChargeDistScale(int currentCharge, int peakOfChargeDist, int widthOfChargeDist)
        {
            bool posMode = peakOfChargeDist > 0;
            bool negMode = peakOfChargeDist < 0;

            // The range is clipped so it never crosses zero charge; for example peak 2 with width
            // 3 gives a range of 1..5.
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
            // When the clipped range holds one charge, every charge scales to 1.0. Because the
            // condition is checked first, a zero width with peak 0 also returns index 0 rather
            // than dividing by zero.
            if (peakHigh - peakLow + 1 > 1)
            {
                // A charge one width away from the peak lands at 5% intensity.
                indexIntoTable = (int)(IndexOfFivePercent * ((double)Math.Abs(currentCharge - peakOfChargeDist)
                                        / widthOfChargeDist));
            }
            else
            {
                indexIntoTable = 0;
            }

            // we would have a problem only if we had so many peaks that they were nearly invisible,
            // like a few thousand peaks, this is at intensity 1E-6, so a peak at a 'normal' height of 1E9 is only has an
            // intensity of 1000.
            indexIntoTable = Math.Min(Math.Abs(indexIntoTable), PointsInGaussianEnv - 1);
            return GaussianPeakShape[indexIntoTable];
        }
    }
}
