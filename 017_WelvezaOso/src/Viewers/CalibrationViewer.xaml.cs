/*
 * Code-behind for a chart view that only keeps its DataContext in _viewModel when it is a
 * CalibrationTabViewModel; any other data context leaves it null.
 */
using Welveza.Oso.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Welveza.Oso.Viewers
{
    public partial class CalibrationViewer : UserControl
    {
        CalibrationTabViewModel _viewModel;
        public CalibrationViewer()
        {
            InitializeComponent();
            DataContextChanged += CalibrationViewer_DataContextChanged;
        }

        private void CalibrationViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _viewModel = e.NewValue as CalibrationTabViewModel;
        }
    }
}
