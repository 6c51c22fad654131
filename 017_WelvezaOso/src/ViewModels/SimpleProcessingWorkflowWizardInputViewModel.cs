/*
 * Represents one input path, a file or a folder, in the processing workflow wizard. The
 * constructor records the path, derives a display name and picks an icon from the path's type, so
 * an unsupported input fails at construction. Calibration and options are not stored here but read
 * from the owning wizard on each call. Chart data, preview filters and running state are held per
 * input, and the running and progress properties raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.WindowsAPICodePack.Taskbar;
using Welveza.I2MS.Transients;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Welveza.Oso.ViewModels;

public class SimpleProcessingWorkflowWizardInputViewModel : ObservableObject, IProcessingWorkflowWizardInputViewModel
{
    /// <summary>
    /// Throws if the path does not exist, since GetImageName reads its file attributes. It also
    /// throws if the path is a file whose extension is not handled.
    /// </summary>
    public SimpleProcessingWorkflowWizardInputViewModel(string path, ProcessingWorkflowWizardViewModel processingWorkflowWizardViewModel)
    {
        FilePath = path;
        ProcessingWorkflowWizardViewModel = processingWorkflowWizardViewModel;
        // Name and ImageSource are computed once here, so setting FilePath later does not update
        // them.
        Name = Path.GetFileName(path);
        PreviewFilters = [];

        // The icon file name comes from GetImageName and is loaded from a relative /Images URI.
        ImageSource = new BitmapImage(new Uri($"/Images/{GetImageName()}", UriKind.Relative));
    }

    public string FilePath { get; set; }
    public ProcessingWorkflowWizardViewModel ProcessingWorkflowWizardViewModel { get; }
    public string Name { get; set; }
    public List<IFilterViewModel> PreviewFilters { get; set; }
    public XyDataSeries<int, double> PreprocessedChartData { get; set; }
    public XyDataSeries<int, double> PreprocessedChartDataTrend { get; set; }
    public XyDataSeries<double, double> SpectralData { get; set; }
    public AnnotationCollection ChromatogramAnnotations { get; set; }
    public ImageSource ImageSource { get; set; }

    string GetImageName()
    {
        // Directories are detected by the Directory attribute bit and always get the folder icon,
        // before any extension is looked at.
        bool isDirectory = (File.GetAttributes(FilePath) & FileAttributes.Directory) == FileAttributes.Directory;
        if (isDirectory) return "folder.png";

        // Lowercasing makes the match case-insensitive. For example, Sample.RAW yields .raw and
        // maps to raw2.png.
        var extension = Path.GetExtension(FilePath)?.ToLower();

        return extension switch
        {
            ".storx" => "stork-icon-256.png",
            ".raw" => "raw2.png",
            _ => throw new Exception($"Unknown file extension: '{extension}'"),
        };
    }

    /// <summary>
    /// Delegates to the shared UtilityService.Service instance with the current FilePath.
    /// </summary>
    public IStoriBytesProvider GetStoriBytesProvider() => UtilityService.Service.GetStoriBytesProvider(FilePath);

    public const string IsRunningPropertyName = nameof(IsRunning);
    bool _isRunning;
    public bool IsRunning
    {
        get => _isRunning;
        set
        {
            if (_isRunning == value) return;
            _isRunning = value;
            OnPropertyChanged(IsRunningPropertyName);
        }
    }

    public const string ProgressValuePropertyName = nameof(ProgressValue);
    double _progressValue;
    public double ProgressValue
    {
        get => _progressValue;
        set
        {
            if (_progressValue == value) return;
            _progressValue = value;
            OnPropertyChanged(ProgressValuePropertyName);
        }
    }

    /// <summary>
    /// Reads the parent wizard's selection at call time, so a calibration change in the wizard is
    /// seen by every input without copying.
    /// </summary>
    public CalibrationFileSummary? GetCalibration() => ProcessingWorkflowWizardViewModel.SelectedCalibrationFile;

    public OptionsViewModel GetOptions() => ProcessingWorkflowWizardViewModel.OptionsViewModel;

    public const string AllowIndividualFilteringPropertyName = nameof(AllowIndividualFiltering);
    bool _allowIndividualFiltering;
    public bool AllowIndividualFiltering
    {
        get => _allowIndividualFiltering;
        set
        {
            if (_allowIndividualFiltering == value) return;
            _allowIndividualFiltering = value;
            OnPropertyChanged(AllowIndividualFilteringPropertyName);
        }
    }

}
