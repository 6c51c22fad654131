using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The DataSeries class contains a set of data values to be plotted (DataValues). It defines various properties of the plot. 
    /// Both symbols and lines can be set to visible by field. Visiblity can also be allowed by the Size to be greater than 0.
    /// </summary>
    public class DataSeries
    {
        #region constructors
        /// <summary>
        /// The default constructor.
        /// </summary>
        public DataSeries()
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets and sets the name of the series.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Gets and sets the array of values. 
        /// </summary>
        /// <remarks>
        /// The DataValues field contains a set of values to be plotted. 
        /// The left most value is assigned the left-most X-axis value;
        /// similarly, the right-most value is assigned the right-most X-axis value, with the values in between being 
        /// placed at the X-axis value in proportion to the total number of values. 
        /// Consequently, if you have 2 values (ie. size of the array is 2), they will be plotted at the points indicated 
        /// by the X-axis units for those points. If there are 3, the middle data point will be plotted at the half-way 
        /// X-axis value of all 3 points.
        /// </remarks>
        public double[] DataValues { get; set; }
        /// <summary>
        /// Gets or sets the width of the line used to connect the data in a graph.
        /// This is in units of pixels.
        /// </summary>
        public int LineThickness { get; set; }
        /// <summary>
        /// Gets and sets the color used to draw the connecting lines between data as described in LineThickness.
        /// </summary>
        public Color LineColor { get; set; }
        /// <summary>
        /// Gets and sets the style used to draw the lines between points in the series.
        /// </summary>
        public DashStyle LineStyle { get; set; }
        /// <summary>
        /// Gets and sets the type of the symbol used to show data points in the series.
        /// </summary>
        public Symbol.SymbolType Symbol { get; set; }
        /// <summary>
        /// Gets and sets the color used to draw the symbols on the graph in the series.
        /// </summary>
        public Color SymbolColor { get; set; }
        /// <summary>
        /// Gets and sets the size of the symbols used to show a data point. The default is 0.
        /// </summary>
        /// <remarks>
        /// The size of the Symbol used on the plot (in pixels), where a setting of 0 disables the
        /// display of the symbol. By setting the symbol and size, you determine whether values 
        /// are shown with lines, with lines and symbols, with symbols only or no points at all.
        /// With no symbols or size of 0 and no lines, there will be no data series shown.
        /// </remarks>
        public double SymbolSize { get; set; }
        /// <summary>
        /// Gets and sets a value indicating whether the symbol drawn at each point will be filled in (with the SymbolColor),
        /// if it can be filled. For example, a Triangle will be filled in if this property is true.
        /// If it is false the symbol outline will be drawn with the SymbolColor. The default is false.
        /// </summary>
        public bool SymbolFilled { get; set; }
        #endregion
    }
}
