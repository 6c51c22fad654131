/*
 * Backs a wizard for real-time processing, where the user picks a folder, a parameter template, a
 * calibration file and an optional mass range, and which holds chart models for spectra and
 * chromatograms. InitializeSync gets the utility service and builds the chart objects and the
 * folder command. InitializeAsync then fills the template and calibration lists from that service
 * and restores the selections saved in application settings. Each setter skips equal values and
 * raises change notifications by name. Derived flags such as CanRun and HasTemplateChangeWarnings
 * are re-announced from the setters they depend on.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Welveza.Oso.Properties;
using Welveza.SpectralViewing.ViewModels;
using Welveza.Windows;
using SciChart.Charting.Model.ChartSeries;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Welveza.Oso.ViewModels;

public class RealTimeProcessingWizardViewModel : ViewModelInitializeBase
{
    /// <summary>
    /// Assigned only in InitializeSync and read by InitializeTemplates and
    /// InitializeCalibrationFiles, so those need InitializeSync to have run first or the service
    /// call throws a NullReferenceException.
    /// </summary>
    private UtilityService _utilityService;

    #region Public Properties

    /// <summary>
    /// These name constants are the strings the setters pass to OnPropertyChanged, so listeners can
    /// compare against the same values.
    /// </summary>
    public const string FolderPathPropertyName = nameof(FolderPath);
    string _folderPath;

    public const string TemplatesPropertyName = nameof(Templates);
    ObservableCollection<ParameterTemplate> _templates;

    public const string SelectedTemplatePropertyName = nameof(SelectedTemplate);
    ParameterTemplate _selectedTemplate;

    public const string CalibrationFilesPropertyName = nameof(CalibrationFiles);
    ObservableCollection<CalibrationFileSummary> _calibrationFiles;

    public const string SelectedCalibrationFilePropertyName = nameof(SelectedCalibrationFile);
    CalibrationFileSummary? _selectedCalibrationFile;

    public const string MinimumMassPropertyName = nameof(MinimumMass);
    double? _minimumMass;

    public const string MaximumMassPropertyName = nameof(MaximumMass);
    double? _maximumMass;

    public const string StatusPropertyName = nameof(Status);
    string? _status;

    #endregion

    #region Chart Properties

    public const string SpectralChartViewModelPropertyName = nameof(SpectralChartViewModel);
    SpectralChartViewModel _spectralChartViewModel;

    public const string ChromatogramRenderableSeriesPropertyName = nameof(ChromatogramRenderableSeries);
    ObservableCollection<IRenderableSeriesViewModel> _chromatogramRenderableSeries;

    #endregion

    #region Project Constructors

    /// <summary>
    /// Do NOT delete this
    /// </summary>
    public RealTimeProcessingWizardViewModel()
    {
        Initialize();
    }

    #endregion

    #region Initialize Methods

    protected override void InitializeSync()
    {
        // Note - do not change the order of these method calls.

        base.InitializeSync();
        _utilityService = App.GetUtilityService();

        // Starts as an empty collection rather than null, so chart bindings have a series list to
        // observe from the start.
        ChromatogramRenderableSeries = [];

        SpectralChartViewModel = new SpectralChartViewModel
        {
            StrokeThickness = 1,
            BandsAndLinesOn = true,
            XAxisTitle = "Mass (Da)",
            ShowLegend = false
        };

        InitializeCommands();
    }

    protected override async Task InitializeAsync()
    {
        // Templates are loaded before calibration files, and neither list depends on the other.
        InitializeTemplates();
        InitializeCalibrationFiles();
    }

    void InitializeTemplates()
    {
        // Builds a new ObservableCollection from the service result and replaces the whole list,
        // so the Templates setter raises a single notification.
        Templates = [.. _utilityService.GetTemplateFiles()];

        // Restores the last template saved in settings by an exact, case-sensitive match on
        // FullPath. For example, a saved path that differs from a listed one only in letter case
        // finds no match and falls through to the first template.
        var selectedTemplate = Templates.Where(x => x.FullPath == Settings.Default.ParameterTemplate).FirstOrDefault();
        if (selectedTemplate is not null)
        {
            SelectedTemplate = selectedTemplate;
            return;
        }

        // First throws InvalidOperationException if the service returns no templates.
        SelectedTemplate = Templates.First(); // there's always at least one option selected
    }

    void InitializeCalibrationFiles()
    {
        // The flag passed here asks the service to leave auto-calibration out of the list.
        CalibrationFiles = [.. _utilityService.GetCalibrationFiles(includeAutoCalibration: false)];

        // Uses the same restore rule as templates: the saved path must equal an entry's FullPath
        // exactly, otherwise the first file is chosen, and an empty list makes First throw.
        var selectedCalibrationFile = CalibrationFiles.Where(x => x.FullPath == Settings.Default.CalibrationFile).FirstOrDefault();
        if (selectedCalibrationFile is not null)
        {
            SelectedCalibrationFile = selectedCalibrationFile;
            return;
        }

        SelectedCalibrationFile = CalibrationFiles.First(); // there's always at least one option selected
    }

    #endregion

    #region Command Initialize

    void InitializeCommands()
    {
        // AddFolderCommand is assigned only here, so it stays null until InitializeSync runs.
        AddFolderCommand = new RelayCommand(AddFolderCommandAux);
    }

    public RelayCommand AddFolderCommand { get; set; }

    /// <summary>
    /// Shows a single-folder picker. FolderPath changes only when the user confirms with OK, so
    /// cancelling keeps any earlier folder.
    /// </summary>
    async void AddFolderCommandAux()
    {
        var dialog = new CommonOpenFileDialog()
        {
            Title = "Open Folder",
            IsFolderPicker = true,
            AddToMostRecentlyUsedList = false,
            AllowNonFileSystemItems = false,
            EnsureFileExists = true,
            EnsurePathExists = true,
            EnsureReadOnly = false,
            EnsureValidNames = true,
            Multiselect = false,
            ShowPlacesList = true
        };

        if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
        {
            // With IsFolderPicker set, FileName holds the chosen folder's path. Assigning it
            // through the setter also refreshes CanRun.
            FolderPath = dialog.FileName;
        }
    }

    #endregion

    public string? FolderPath
    {
        get => _folderPath;
        set
        {
            // Every setter here returns early on an equal value, so listeners hear only of real
            // changes.
            if (_folderPath == value) return;
            _folderPath = value;
            OnPropertyChanged(FolderPathPropertyName);
            // CanRun is computed from FolderPath and has no setter of its own, so its change must
            // be announced here or bindings to it would never update.
            OnPropertyChanged(nameof(CanRun));
        }
    }

    /// <summary>
    /// True as soon as any path is set. Whether the folder still exists is not checked here.
    /// </summary>
    public bool CanRun => FolderPath != null;

    public ObservableCollection<ParameterTemplate> Templates
    {
        get => _templates;
        set
        {
            if (_templates == value) return;
            _templates = value;
            OnPropertyChanged(TemplatesPropertyName);
        }
    }

    public ParameterTemplate SelectedTemplate
    {
        get => _selectedTemplate;
        set
        {
            if (_selectedTemplate == value) return;
            _selectedTemplate = value;
            OnPropertyChanged(SelectedTemplatePropertyName);
        }
    }

    public ObservableCollection<CalibrationFileSummary> CalibrationFiles
    {
        get => _calibrationFiles;
        set
        {
            if (_calibrationFiles == value) return;
            _calibrationFiles = value;
            OnPropertyChanged(CalibrationFilesPropertyName);
        }
    }

    public CalibrationFileSummary SelectedCalibrationFile
    {
        get => _selectedCalibrationFile;
        set
        {
            if (_selectedCalibrationFile == value) return;
            // A change notification is raised here, so bindings see changes made in code
            // after the first read.
            _selectedCalibrationFile = value;
            OnPropertyChanged(SelectedCalibrationFilePropertyName);
        }
    }

    public double? MinimumMass
    {
        get => _minimumMass;
        set
        {
            if (_minimumMass == value) return;
            _minimumMass = value;
            OnPropertyChanged(MinimumMassPropertyName);
        }
    }

    public double? MaximumMass
    {
        get => _maximumMass;
        set
        {
            if (_maximumMass == value) return;
            _maximumMass = value;
            OnPropertyChanged(MaximumMassPropertyName);
        }
    }


    public string? Status
    {
        get => _status;
        set
        {
            if (_status == value) return;
            _status = value;
            OnPropertyChanged(StatusPropertyName);
        }
    }

    public SpectralChartViewModel? SpectralChartViewModel
    {
        get => _spectralChartViewModel;
        set
        {
            if (_spectralChartViewModel == value) return;
            _spectralChartViewModel = value;
            OnPropertyChanged(SpectralChartViewModelPropertyName);
        }
    }

    public ObservableCollection<IRenderableSeriesViewModel>? ChromatogramRenderableSeries 
    {
        get => _chromatogramRenderableSeries;
        set
        {
            if (_chromatogramRenderableSeries == value) return;
            _chromatogramRenderableSeries = value;
            OnPropertyChanged(ChromatogramRenderableSeriesPropertyName);
        }
    }

    public const string TemplateChangeWarningsPropertyName = nameof(TemplateChangeWarnings);
    ObservableCollection<string>? _templateChangeWarnings;
    public ObservableCollection<string>? TemplateChangeWarnings
    {
        get => _templateChangeWarnings;
        set
        {
            if (_templateChangeWarnings == value) return;
            _templateChangeWarnings = value;
            OnPropertyChanged(TemplateChangeWarningsPropertyName);
            // HasTemplateChangeWarnings depends only on this field, so it is re-announced whenever
            // the collection reference changes.
            OnPropertyChanged(nameof(HasTemplateChangeWarnings));
        }
    }

    /// <summary>
    /// True for any non-null collection, even an empty one. Adding or removing items never changes
    /// it; only replacing the collection with null does.
    /// </summary>
    public bool HasTemplateChangeWarnings => TemplateChangeWarnings is not null;
}
