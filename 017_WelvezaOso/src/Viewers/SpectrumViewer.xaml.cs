/*
 * Code-behind for a spectrum tab that initializes the SpectrumTabViewModel given as DataContext
 * and exports the spectrum element's chart as a PNG from two handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Welveza.Oso.ViewModels;

namespace Welveza.Oso.Viewers
{
  /// <summary>
  /// Interaction logic for SpectrumViewer.xaml
  /// </summary>
  public partial class SpectrumViewer : UserControl
  {
    private SpectrumTabViewModel _viewModel;

    public SpectrumViewer()
    {
      InitializeComponent();
      DataContextChanged += SpectrumViewer_DataContextChanged;
    }

    private void SpectrumViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // OnInitialized runs on every change to a SpectrumTabViewModel; any other DataContext clears
      // the field and calls nothing.
      _viewModel = e.NewValue as SpectrumTabViewModel;
      _viewModel?.OnInitialized();
    }

    /// <summary>
    /// The two export handlers differ only in the final flag, which is true here and false below.
    /// </summary>
    private void ExportBackgroundPng(object sender, RoutedEventArgs e)
    {
      UtilityService.Service.ExportPng(spectrum.ChartViewModel,
                                       spectrum.GetChart(),
                                       true);
    }

    private void ExportNoBackgroundPng(object sender, RoutedEventArgs e)
    {
      UtilityService.Service.ExportPng(spectrum.ChartViewModel,
                                       spectrum.GetChart(),
                                       false);
    }
  }
}
