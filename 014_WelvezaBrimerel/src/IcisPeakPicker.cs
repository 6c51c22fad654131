using BrimerelFisher.CommonCore.PeakDetect;

namespace Welveza.Brimerel
{
    public class IcisPeakPicker : BrimerelPeakPickerBase
    {
        /// <summary>
        /// Peak picker using the ICIS integrator from CommonCore PeakDetect.
        /// </summary>
        public IcisPeakPicker()
            : base(new ICIS())
        {
        }
    }
}
