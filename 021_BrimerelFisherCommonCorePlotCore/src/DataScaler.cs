using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Convenience structure for scaling data to plot pixel values.
    /// </summary>
    public class DataScaler 
    {
        /// <summary>
        /// Data values for the lower range of the axis to be plotted.
        /// </summary>
        public double DataLow { get; set; }
        /// <summary>
        /// Data values for the higher range of the axis to be plotted.
        /// </summary>
        public double DataHigh { get; set; }
        /// <summary>
        /// Pixel coordinate of the pixel at the lower end of the axis to be plotted.
        /// </summary>
        public int LowDataPixel { get; set; }
        /// <summary>
        /// Number of pixels per unit of data.
        /// </summary>
        public double ScaleFactor { get; set; }

        /// <summary>
        /// Convert a data value using the scaler
        /// </summary>
        /// <param name="data">The value to convert.</param>
        /// <returns>An integer representation of the data as pixels.</returns>
        public int DataValueToPixel(double data)
        {
            // No clamping, so data outside DataLow to DataHigh maps to pixels beyond the axis. For
            // example, DataLow 200, ScaleFactor 0.5, LowDataPixel 40, data 305 gives 40 +
            // (int)52.5 = 92. The cast truncates toward zero.
            return LowDataPixel + (int)((data - DataLow) * ScaleFactor);
        }

        /// <summary>
        /// Convert a data value to pixels using the scaler, in a floating point format rather than 
        /// an integer format. Used to obtain smooth curves on low resolution data.
        /// </summary>
        /// <param name="data">The value to convert.</param>
        /// <returns>A floating point value representation of the data as pixels.</returns>
        public double DataValueToPixelExact(double data)
        {
            // Same formula without truncation, so the same example gives 92.5.
            return LowDataPixel + ((data - DataLow) * ScaleFactor);
        }

    }
}
