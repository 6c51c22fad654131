/*
 * Holds alpha, level and saturation-enhance settings for color brightness, defaulting to 92, 2 and
 * 4.
 */
namespace BrimerelFisher.CommonCore.PlotCore
{
    public class ColorBrightnessOptions
    {
        public byte Alpha { get; set; }

        public int Level { get; set; }

        public int SaturationEnhance { get; set; }

        public ColorBrightnessOptions()
        {
            Alpha = 92;
            Level = 2;
            SaturationEnhance = 4;
        }
    }
}
