/*
 * Code-behind for the summary tab that keeps the SummaryTabViewModel set as DataContext in a
 * field.
 */
using System.Windows;
using System.Windows.Controls;
using Welveza.Oso.ViewModels;

namespace Welveza.Oso.Viewers
{
  /// <summary>
  /// Interaction logic for SummaryViewer.xaml
  /// </summary>
  public partial class SummaryViewer : UserControl
  {
    private SummaryTabViewModel _viewModel;
    public SummaryViewer()
    {
      InitializeComponent();
      DataContextChanged += SummaryViewer_DataContextChanged;
    }
    private void SummaryViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // A DataContext of any other type, or null, sets the field to null.
      _viewModel = e.NewValue as SummaryTabViewModel;
    }
  }
}
