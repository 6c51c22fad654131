using System.Linq;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Series of Y axis data so we can have more than one set of data.
    /// </summary>
        public class DataSeries
    {
        /// <summary>
        /// Read/Write Property for the Y axis series data.
        /// </summary>
        public double[] DataValues { get; set; }

        /// <summary>
        /// Read/Write Property for the width of the line.
        /// </summary>
        public int LineThickness { get; set; }

        /// <summary>
        /// Read/Write Property for the colour of the line.
        /// </summary>
        public PlotColor LineColor { get; set; }

        /// <summary>
        /// Read/Write Property to set the line style.
        /// </summary>
        public PlotDashStyle LineStyle { get; set; }

        /// <summary>
        /// Read/Write Property to set the type of symbol.
        /// </summary>
        public Symbol.SymbolType Symbol { get; set; }

        /// <summary>
        /// Read/Write Property to set the colour of the symbol.
        /// </summary>
        public PlotColor SymbolColor { get; set; }

        /// <summary>
        /// Read/Write Property to set the size of the symbol.
        /// </summary>
        public double SymbolSize { get; set; }

        /// <summary>
        /// Read/write Property to determine whether or not the symbol is filled.
        /// </summary>
        public bool SymbolFilled { get; set; }

        /// <summary>
        /// Indication of whether any of the data is negative for the determination of logarithmic 
        /// scaling.
        /// </summary>
        /// <returns>True or False depending on whether any value in the trace is lower than zero.</returns>
        public bool HasNegativeData()
        {
            // An empty array gives false, and zero does not count as negative. NaN values fail the
            // comparison and are not counted. A null DataValues makes Enumerable.Any throw
            // ArgumentNullException.
            return DataValues.Any(dataValue => (dataValue < 0));
        }

        /// <summary>
        /// Read/Write Property for the title of the series.
        /// </summary>
        public string Title { get; set; } = string.Empty;
    }
}
