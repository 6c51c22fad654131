/*
 * Reports a peak group's intensity as its trapezoid-rule area, ignoring the sum flag and the
 * fitted apex height.
 */
using Welveza.SpectralProcessing;



namespace Welveza.SpectralProcessing
{
    public class AreaCentroider : Centroider
    {
        protected override double CalculateIntensity(PeakGroup group, double[] mz, double[] intensity, bool sumCentroidIntensities, double intensityPeak)
        {
            double intensityReturn = 0;

            for (int i = group.StartIndex, mzEndIndex = group.EndIndex - 1; i <= mzEndIndex; i++)
            {
                // E.g. intensities 4 and 6 at m/z 100.0 and 100.1 add 0.5.
                intensityReturn += ((intensity[i] + intensity[i + 1]) / 2) * (mz[i + 1] - mz[i]);
            }

            return intensityReturn;
        }
    }
}
