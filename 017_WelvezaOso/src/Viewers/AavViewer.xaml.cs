/*
 * Code-behind for a chart view that copies the chart to the clipboard as a PNG file. It hides the
 * major bands and grid lines on the X axis and the first Y axis, exports to a temp file, then
 * restores the axes. It also keeps the DataContext as an AavTabViewModel.
 */
using Welveza.Oso.ViewModels;
using SciChart.Charting.Visuals.Axes;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Welveza.Oso.Viewers
{
    public partial class AavViewer : UserControl
    {
        AavTabViewModel _viewModel;
        public AavViewer()
        {
            InitializeComponent();
            DataContextChanged += ToolsViewer_DataContextChanged;
        }

        private void ToolsViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The `as` cast leaves _viewModel null for any DataContext that is not an
            // AavTabViewModel.
            _viewModel = e.NewValue as AavTabViewModel;
        }

        private void exportToClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            var chart = (spectrum as Welveza.SpectralViewing.Controls.ChartViewerBase).GetChart();

            if (chart != null)
            {
                var originalMajorBands = chart.XAxis.DrawMajorBands;
                var originalMajorLines = chart.XAxis.DrawMajorGridLines;
                // Falls back to the first of YAxes when YAxis is unset. If there is no Y axis, the
                // true defaults are never used, because both the hide and the restore are skipped.
                IAxis yAxis = chart.YAxis ?? chart.YAxes?[0];
                var originalYMajorBands = yAxis?.DrawMajorBands ?? true;
                var originalYMajorLines = yAxis?.DrawMajorGridLines ?? true;

                chart.XAxis.DrawMajorBands = false;
                chart.XAxis.DrawMajorGridLines = false;
                if (yAxis != null)
                {
                    yAxis.DrawMajorBands = false;
                    yAxis.DrawMajorGridLines = false;
                }


                // Uses a random name in the temp folder with its extension changed to .png. The
                // clipboard holds only this path, so the file is left on disk for pasting.
                var tempPath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), ".png"));
                chart.ExportToFile(tempPath, SciChart.Core.ExportType.Png, true);
                Clipboard.SetFileDropList(new System.Collections.Specialized.StringCollection { tempPath });

                // Restores the axis settings captured before the export, so the on-screen chart
                // looks as it did before.
                chart.XAxis.DrawMajorBands = originalMajorBands;
                chart.XAxis.DrawMajorGridLines = originalMajorLines;

                if (yAxis != null)
                {
                    yAxis.DrawMajorBands = originalYMajorBands;
                    yAxis.DrawMajorGridLines = originalYMajorLines;
                }




            }
        }
    }
}
