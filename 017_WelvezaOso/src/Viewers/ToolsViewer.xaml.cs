/*
 * Code-behind for the tools tab that keeps the ToolsTabViewModel set as DataContext in a field.
 */
using System.Windows;
using System.Windows.Controls;
using Welveza.Oso.ViewModels;

namespace Welveza.Oso.Viewers
{
  /// <summary>
  /// Interaction logic for ToolsViewer.xaml
  /// </summary>
  public partial class ToolsViewer : UserControl
  {
    private ToolsTabViewModel _viewModel;
    public ToolsViewer()
    {
      InitializeComponent();
      DataContextChanged += ToolsViewer_DataContextChanged;
    }
    private void ToolsViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // A DataContext of any other type leaves the field null.
      _viewModel = e.NewValue as ToolsTabViewModel;
    }
  }
}
