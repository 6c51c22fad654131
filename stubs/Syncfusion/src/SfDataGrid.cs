// Stand-in for Syncfusion's SfDataGrid: the plain WPF DataGrid, with AllowDeleting handed on to CanUserDeleteRows.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>
    /// Unlike Syncfusion's SfDataGrid, this stub is a WPF DataGrid subclass, so DataGrid behaviour
    /// applies.
    /// </summary>
    public class SfDataGrid : DataGrid
    {
        public static readonly DependencyProperty AllowDeletingProperty = DependencyProperty.Register(
            nameof(AllowDeleting), typeof(bool), typeof(SfDataGrid),
            new PropertyMetadata(false, (d, e) => ((SfDataGrid)d).CanUserDeleteRows = (bool)e.NewValue));

        public SfDataGrid()
        {
            CanUserDeleteRows = false;
        }

        public bool AllowDeleting
        {
            get => (bool)GetValue(AllowDeletingProperty);
            set => SetValue(AllowDeletingProperty, value);
        }
    }
}
