/*
 * Plain data holder pairing a mass and intensity with a resolution and noise value.
 */
namespace BrimerelFisher.CommonCore.Element
{
    internal class FitPoint
    {
        public int Resolution { get; set; }
        public double Noise { get; set; }
        public double Mass { get; set; }
        public double Intensity { get; set; }
    }
}
