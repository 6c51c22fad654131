/*
 * Registers the constant key as SciChart's runtime license key through one static call.
 */
using SciChart.Charting.Visuals;

namespace Welveza.SpectralViewing
{
    public static class LicensingUtility
    {
        private const string SciChartLicense = @"YOUR-SCICHART-LICENSE-KEY";
        public static void LicenseSciChart()
        {
            SciChartSurface.SetRuntimeLicenseKey(SciChartLicense);
        }
    }
}
