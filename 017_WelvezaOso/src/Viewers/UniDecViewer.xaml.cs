/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout.
 */
using Microsoft.Win32;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows.Controls;
using TopDown.SpectralViewing.Controls;

namespace Welveza.Oso.Viewers;

public partial class UniDecViewer : UserControl
{
    public UniDecViewer()
    {
        // Builds the XAML-declared element tree; named elements stay null until this call runs.
        InitializeComponent();
    }

}
