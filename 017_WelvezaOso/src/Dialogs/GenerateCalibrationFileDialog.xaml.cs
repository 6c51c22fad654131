/*
 * Code-behind for the calibration file dialog. It closes with a true result once the bound view
 * model raises Saved. It exports the spectrum chart as a PNG, with or without a background, and
 * passes dropped files to the view model.
 */
using Welveza.Oso.ViewModels;
using SciChart.Charting.Visuals.Axes;

using Syncfusion.Windows.Tools.Controls;

using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class GenerateCalibrationFileDialog
{
	public GenerateCalibrationFileDialog()
	{
		InitializeComponent();
		DataContextChanged += GenerateCalibrationFileDialog_DataContextChanged;

	}

	private void GenerateCalibrationFileDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (e.NewValue is GenerateCalibrationFileViewModel viewModel)
		{
			viewModel.Saved += (s, _) =>
			{
				DialogResult = true;
				Close();
			};
		}
	}

	private void ExportBackgroundPng(object sender, RoutedEventArgs e)
	{
		UtilityService.Service.ExportPng(spectrum, true);
	}

	private void ExportNoBackgroundPng(object sender, RoutedEventArgs e)
	{
		UtilityService.Service.ExportPng(spectrum, false);
	}

    private void GrdBody_OnDrop(object sender, DragEventArgs e)
    {
        // Drops in any format other than files are ignored; passing true to GetData lets data that
        // can be converted count as a file list.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

            (DataContext as GenerateCalibrationFileViewModel).HandleFiles(files);
        }
    }

}
