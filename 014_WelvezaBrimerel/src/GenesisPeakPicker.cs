using BrimerelFisher.CommonCore.PeakDetect;

namespace Welveza.Brimerel
{
    public class GenesisPeakPicker : BrimerelPeakPickerBase
    {
        /// <summary>
        /// Peak picker using the Genesis integrator from CommonCore PeakDetect.
        /// </summary>
        public GenesisPeakPicker()
            : base(new Genesis())
        {
        }
    }
}
