/*
 * Peak finder that detects chromatogram peaks using an AvalonIntegrator through the base.
 */
using BrimerelFisher.CommonCore.PeakDetect;

namespace Welveza.Brimerel
{
    public class AvalonPeakPicker : BrimerelPeakPickerBase
    {
        public AvalonPeakPicker()
            : base(new AvalonIntegrator())
        {
        }
    }
}
