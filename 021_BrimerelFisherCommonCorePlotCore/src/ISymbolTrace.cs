/*
 * Declares the settable drawing style of a symbol trace: its symbol, colors and sizes in inches.
 */
namespace BrimerelFisher.CommonCore.PlotCore;

public interface ISymbolTrace
{
    PlotColor FillColor { get; set; }

    double SizeInInches { get; set; }

    PlotColor SymbolColor { get; set; }

    ISymbol SymbolToDraw { get; set; }

    double ThicknessInInches { get; set; }
}
