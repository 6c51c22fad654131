/*
 * Provides the chromatogram form of the chart viewer, adding the bindable ChartViewModel and
 * IsDarkMode properties. Setting ChartViewModel goes through the property's change callback into
 * the base class handler, which detaches the viewer from the old view model and attaches it to the
 * new one. The static constructor makes WPF use a style keyed on this type, and that style's
 * template must supply the parts the base class looks up by name.
 */
using Welveza.SpectralViewing.ViewModels;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows;
using System.Windows.Controls;

namespace Welveza.SpectralViewing.Controls;

public class ChromatogramViewer : ChartViewerBase
{
    public static readonly DependencyProperty ChartViewModelProperty = DependencyProperty.Register(
        nameof(ChartViewModel), typeof(ChartViewModel), typeof(ChromatogramViewer), new PropertyMetadata(ChartViewModelChanged));

    public static readonly DependencyProperty IsDarkModeProperty = DependencyProperty.Register(
        nameof(IsDarkMode), typeof(bool), typeof(ChromatogramViewer), new PropertyMetadata(default(bool)));

    /// <summary>
    /// Overriding the default style key makes WPF look for a ChromatogramViewer style instead of
    /// one for a base type.
    /// </summary>
    static ChromatogramViewer()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(ChromatogramViewer),
            new FrameworkPropertyMetadata(typeof(ChromatogramViewer)));
    }

    public override ChartViewModel ChartViewModel
    {
        get => (ChartViewModel)GetValue(ChartViewModelProperty);
        set => SetValue(ChartViewModelProperty, value);
    }

    /// <summary>
    /// The callback is static, so it checks the sender's type before passing it on to the shared
    /// base handler.
    /// </summary>
    private static void ChartViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ChromatogramViewer viewer)
        {
            ChartViewerBase.ChartViewModelChanged(viewer, e);
        }
    }

    public bool IsDarkMode
    {
        get => (bool)GetValue(IsDarkModeProperty);
        set => SetValue(IsDarkModeProperty, value);
    }
}
