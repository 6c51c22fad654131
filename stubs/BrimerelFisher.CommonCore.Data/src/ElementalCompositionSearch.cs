// Stands in for the vendor data library: elemental composition search types.
namespace BrimerelFisher.CommonCore.Data.ElementalCompositionSearch
{
    /// <summary>An elemental composition search fragment.</summary>
    public class MsMsFragment
    {
        public MsMsFragment(double mass, string formula, double error, double intensity, double signalToNoise)
        {
            Mass = mass;
            Formula = formula;
            Error = error;
            Intensity = intensity;
            SignalToNoise = signalToNoise;
        }

        public double Mass { get; }
        public string Formula { get; }
        public double Error { get; }
        public double Intensity { get; }
        public double SignalToNoise { get; }
    }
}
