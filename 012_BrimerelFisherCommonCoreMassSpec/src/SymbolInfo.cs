using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Interface for plotting a symbol
    /// </summary>
    public interface ISymbol
    {
        /// <summary>
        /// Draw the symbol. The symbol must be centered on x, y
        /// </summary>
        /// <param name="graphics">Graphics to use for drawing</param>
        /// <param name="pen">Pen to use for drawing edges</param>
        /// <param name="brush">Brush used for drawing fill</param>
        /// <param name="x">X value of center</param>
        /// <param name="y">Y value of center</param>
        void Draw(Graphics graphics, Pen pen, Brush brush, int x, int y);

        /// <summary>
        /// HitTest a point to check if it hits the symbol
        /// </summary>
        /// <param name="point">Location of the point to check</param>
        /// <param name="centerX">center x of symbol</param>
        /// <param name="centerY">center y of symbol</param>
        /// <returns>True if the point hits the symbol</returns>
        bool HitTest(Point point, int centerX, int centerY);

        /// <summary>
        /// Gets or sets the diameter of the symbol, in pixels.
        /// </summary>
        /// 
        int Diameter { get; set; }
    }

    /// <summary>
    /// Interface for a trace which is drawn with symbols
    /// </summary>
    public interface ISymbolTrace
    {
        /// <summary>
        /// Gets or sets the symbol to draw
        /// </summary>
        ISymbol SymbolToDraw { get; set; }

        /// <summary>
        /// Gets or sets the color of the symbol edges
        /// </summary>
        Color SymbolColor { get; set; }

        /// <summary>
        /// Gets or sets the fill color of the symbol
        /// </summary>
        Color FillColor { get; set; }

        /// <summary>
        /// Gets or sets the size of the symbol, in inches
        /// </summary>
        double SizeInInches { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the symbol edges, in inches
        /// </summary>
        double ThicknessInInches { get; set; }
    }
}
