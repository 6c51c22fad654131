namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The DataScaler provides a service that converts data values to pixel positions in a control.
    /// </summary>
    public class DataScaler
    {
        #region constructors
        /// <summary>
        /// The default constructor.
        /// </summary>
        public DataScaler()
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets and sets the data value corresponding to position zero.
        /// </summary>
        public double DataLow { get; set; }

        /// <summary>
        /// Gets and sets the data value corresponding to the position corresponding to position DataHigh.
        /// </summary>
        public double DataHigh { get; set; }

        /// <summary>
        /// Gets and sets the pixel position corresponding to DataLow (leftmost pixel if across screen, bottom pixel if down the screen).
        /// </summary>
        public int LowDataPixel { get; set; }

        /// <summary>
        /// Gets and sets the multiplier used with the difference (in values) between DataValue and DataLow.
        /// </summary>
        public double ScaleFactor { get; set; }
        #endregion

        #region methods
        /// <summary>
        /// Takes a data value and translates it to a pixel value.
        /// </summary>
        /// <param name="data">Data value which is to be translated.</param>
        /// <returns>Pixel location on the display where data value is located.</returns>
        public int DataValueToPixel(double data)
        {
            // The result is truncated toward zero, not rounded; a negative ScaleFactor makes
            // pixels decrease as data grows, for example on a downward Y axis.
            return LowDataPixel + (int)((data - DataLow) * ScaleFactor);
        }
        #endregion   //methods
    }
}
