using System.Windows.Media;

namespace Welveza.Oso;

/// <summary>
/// Hands out distinct colours for overlaid series: the program's colour scheme first, then the
/// same colours again, round and round.
/// </summary>
public class ColorGenerator
{
    private static readonly string[] ColorKeys = ["MainColor", "DefaultColorScheme100", "DefaultColorScheme75", "DefaultColorScheme50", "DefaultColorScheme25", "FWHMColor", "SpectrumFitColor", "MainColorDark"];

    private int _next;

    public Color GetNextColor()
    {
        var color = App.GetColor(ColorKeys[_next % ColorKeys.Length]);
        _next++;
        return color;
    }
}
