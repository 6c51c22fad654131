namespace Welveza.Oso;

/// <summary>
/// A peak fitted on the spectrum: its centre, top, width and area, and the spectrum points it was
/// fitted to (so the fit can be drawn again when it is selected).
/// </summary>
public class FitMass
{
    public double Center { get; set; }

    public double Top { get; set; }

    public double FWHM { get; set; }

    public double AUC { get; set; }

    public double[] XValues { get; set; }

    public double[] YValues { get; set; }
}
