/*
 * Previews a directory of transients as two live charts and turns the user's box selections on
 * them into include and exclude filters that can be saved as a JSON filter template. Preview runs
 * the transient reader on a worker task. Each completed transient appends a (scan number, peak
 * count) point to the chromatogram, refreshes its moving-average trend, and replaces the spectrum
 * with the latest ensemble. The create and "from annotation" commands add filter view models to
 * PreviewFilters, each owning its BoxAnnotations and Ranges. A property change on any filter
 * rebuilds that filter's boxes and ranges, and the four enabled flags keep one chart from holding
 * include and exclude filters together. The ion-count and m/z commands read the first chart series
 * with First(), so Preview must have built the series before they are used.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Welveza.I2MS.Database;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.Transients;
using Welveza.Json;
using Welveza.MassSpectrometry;
using Welveza.Oso.Properties;
using Welveza.SpectralViewing.ViewModels;
using Welveza.Tools;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.Filters;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.ViewportManagers;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.Oso.ViewModels;

/// <summary>
/// All filter state is shared through PreviewFilters, the two AnnotationCollections and the four
/// enabled flags, and every add or remove path updates all of them together.
/// </summary>
public class PreTransientProcessingFilterViewModel : ObservableObject
{
    #region Fields

    private string inputDirectory = string.Empty;
    /// <summary>
    /// Both brushes get 0.6 opacity in Initialize, and every include box and every exclude box
    /// reuses the matching instance, so the colour is what tells the two kinds apart on either
    /// chart.
    /// </summary>
    private SolidColorBrush _includeColor;
    private SolidColorBrush _excludeColor;

    #endregion

    #region Constructors

    /// <summary>
    /// Initialize runs before InitializeCommands, so the collections, brushes and handlers exist
    /// before any command can add a filter.
    /// </summary>
    public PreTransientProcessingFilterViewModel()
    {
        Initialize();
        InitializeCommands();
    }

    #endregion

    #region Initialization

    /// <summary>
    /// All four flags start enabled, so either kind of filter can be added to either chart until
    /// the first one is placed.
    /// </summary>
    private void Initialize()
    {
        ChromatogramIncludedIsEnabled = true;
        ChromatogramExcludedIsEnabled = true;
        SpectrumIncludedIsEnabled = true;
        SpectrumExcludedIsEnabled = true;

        _includeColor = new SolidColorBrush((App.GetColor("DefaultColorScheme100")));
        _includeColor.Opacity = 0.6;
        _excludeColor = new SolidColorBrush((App.GetColor("DefaultColorScheme25")));
        _excludeColor.Opacity = 0.6;

        // The CollectionChanged handler is attached right after the collection is created, before
        // any filter is added. Replacing PreviewFilters through its setter later does not carry
        // this subscription over to the new collection.
        PreviewFilters = new ObservableCollection<IFilterViewModel>();
        PreviewFilters.CollectionChanged += PreviewFilterCollectionChanged;
        // The annotation collections come from field initializers, so they already exist when
        // these handlers are attached here.
        ChromatogramAnnotations.CollectionChanged += ChromatogramAnnotationsAnnotations_CollectionChanged;
        SpectrumAnnotations.CollectionChanged += SpectrumAnnotations_CollectionChanged;

        ChromatogramRenderableSeries = new ObservableCollection<IRenderableSeriesViewModel>();
        ChromatogramViewportManager = new DefaultViewportManager();
        // X is the one-based running transient number and Y is that transient's peak count, stored
        // as a double. The ion-count code casts these values back to int and double.
        PreprocessedChartData = new XyDataSeries<int, double>()
        {
            SeriesName = "Raw Ions"
        };
        // Holds the moving average of PreprocessedChartData, and UpdateChromatogram rebuilds it
        // after every appended point.
        PreprocessedChartDataTrend = new XyDataSeries<int, double>()
        {
            SeriesName = "Raw Ions Trend"
        };

        SpectralData = new XyDataSeries<double, double>();
        SpectrumRenderableSeries = new ObservableCollection<IRenderableSeriesViewModel>();
        SpectrumViewportManager = new DefaultViewportManager();
    }

    /// <summary>
    /// RemovePreviewFilterCommand is the only generic command: it receives the filter to remove as
    /// its parameter, while the others act on the current chart state.
    /// </summary>
    private void InitializeCommands()
    {
        ProcessInputDirectoryCommand = new RelayCommand(ProcessInputDirectoryCommandAux);
        AddIncludeScanRangeFilterCommand = new RelayCommand(AddIncludeScanRangeFilterCommandAux);
        AddExcludeScanRangeFilterCommand = new RelayCommand(AddExcludeScanRangeFilterCommandAux);
        AddIncludeMinimumPeakCountFilterCommand = new RelayCommand(AddIncludeMinimumPeakCountFilterCommandAux);
        AddExcludeMinimumPeakCountFilterCommand = new RelayCommand(AddExcludeMinimumPeakCountFilterCommandAux);
        AddIncludeMzRangeFilterCommand = new RelayCommand(AddIncludeMzRangeFilterCommandAux);
        AddExcludeMzRangeFilterCommand = new RelayCommand(AddExcludeMzRangeFilterCommandAux);
        IncludeScanRangeCommand = new RelayCommand(IncludeScanRangeCommandAux);
        ExcludeScanRangeCommand = new RelayCommand(ExcludeScanRangeCommandAux);
        IncludeMinimumPeakCountCommand = new RelayCommand(IncludeMinimumPeakCountCommandAux);
        ExcludeMinimumPeakCountCommand = new RelayCommand(ExcludeMinimumPeakCountCommandAux);
        IncludeMzRangeCommand = new RelayCommand(IncludeMzRangeCommandAux);
        ExcludeMzRangeCommand = new RelayCommand(ExcludeMzRangeCommandAux);
        RemoveAllFiltersCommand = new RelayCommand(RemoveAllFiltersCommandAux);
        RemovePreviewFilterCommand = new RelayCommand<IFilterViewModel>(RemovePreviewFilterCommandAux);
        CreateFilterTemplateCommand = new RelayCommand(CreateFilterTemplateCommandAux);
    }

    #endregion

    #region Public Properties

    public string InputDirectory
    {
        get => inputDirectory;
        set
        {
            inputDirectory = value;
            OnPropertyChanged(nameof(InputDirectory));
        }
    }

    #region IViewPort Manager

    #region Chromatogram ChartData

    public const string ChromatogramRenderableSeriesPropertyName = "ChromatogramRenderableSeries";
    private ObservableCollection<IRenderableSeriesViewModel> _chromatogramRenderableSeries;

    /// <summary>
    /// Like the other bound properties here, the setter returns early when the new value equals the
    /// current one, so reassigning the same instance raises no PropertyChanged.
    /// </summary>
    public ObservableCollection<IRenderableSeriesViewModel> ChromatogramRenderableSeries
    {
        get
        {
            return _chromatogramRenderableSeries;
        }
        set
        {
            if (_chromatogramRenderableSeries == value)
            {
                return;
            }
            _chromatogramRenderableSeries = value;
            OnPropertyChanged(ChromatogramRenderableSeriesPropertyName);
        }
    }

    public const string PreprocessedChartDataPropertyName = "PreprocessedChartData";
    private XyDataSeries<int, double> _preprocessedChartData;

    /// <summary>
    /// Preview binds this series to the scatter series it adds first to
    /// ChromatogramRenderableSeries. The ion-count code reads its X and Y values through that first
    /// series.
    /// </summary>
    public XyDataSeries<int, double> PreprocessedChartData
    {
        get
        {
            return _preprocessedChartData;
        }
        set
        {
            if (_preprocessedChartData == value)
            {
                return;
            }
            _preprocessedChartData = value;
            OnPropertyChanged(PreprocessedChartDataPropertyName);
        }
    }

    public const string PreprocessedChartDataTrendPropertyName = "PreprocessedChartDataTrend";
    private XyDataSeries<int, double> _preprocessedChartDataTrend;

    public XyDataSeries<int, double> PreprocessedChartDataTrend
    {
        get
        {
            return _preprocessedChartDataTrend;
        }
        set
        {
            if (_preprocessedChartDataTrend == value)
            {
                return;
            }
            _preprocessedChartDataTrend = value;
            OnPropertyChanged(PreprocessedChartDataTrendPropertyName);
        }
    }

    #endregion

    #region Spectrum ChartData

    public const string SpectrumRenderableSeriesPropertyName = "SpectrumRenderableSeries";
    private ObservableCollection<IRenderableSeriesViewModel> _spectrumRenderableSeries;

    public ObservableCollection<IRenderableSeriesViewModel> SpectrumRenderableSeries
    {
        get
        {
            return _spectrumRenderableSeries;
        }
        set
        {
            if (_spectrumRenderableSeries == value)
            {
                return;
            }
            _spectrumRenderableSeries = value;
            OnPropertyChanged(SpectrumRenderableSeriesPropertyName);
        }
    }

    public const string SpectralDataPropertyName = "SpectralData";
    private XyDataSeries<double, double> _spectralData;

    /// <summary>
    /// UpdateSpectrum clears and refills this same instance for each transient instead of replacing
    /// it, so every spectrum series bound to it shows the latest ensemble.
    /// </summary>
    public XyDataSeries<double, double> SpectralData
    {
        get
        {
            return _spectralData;
        }
        set
        {
            if (_spectralData == value)
            {
                return;
            }
            _spectralData = value;
            OnPropertyChanged(SpectralDataPropertyName);
        }
    }

    #endregion

    #region Viewport Managers

    public const string ChromatogramViewportManagerPropertyName = "ChromatogramViewportManager";
    private IViewportManager _chromatogramViewportManager;

    public IViewportManager ChromatogramViewportManager
    {
        get
        {
            return _chromatogramViewportManager;
        }
        set
        {
            if (_chromatogramViewportManager == value)
            {
                return;
            }
            _chromatogramViewportManager = value;
            OnPropertyChanged(ChromatogramViewportManagerPropertyName);
        }
    }

    public const string SpectrumViewportManagerPropertyName = "SpectrumViewportManager";
    private IViewportManager _spectrumViewportManager;

    public IViewportManager SpectrumViewportManager
    {
        get
        {
            return _spectrumViewportManager;
        }
        set
        {
            if (_spectrumViewportManager == value)
            {
                return;
            }
            _spectrumViewportManager = value;
            OnPropertyChanged(SpectrumViewportManagerPropertyName);
        }
    }

    #endregion

    #region Axis

    public const string VisibleRangeYPropertyName = "VisibleRangeY";
    private IRange _VisibleRangeY;

    /// <summary>
    /// Preview first sets this from the validated m/z span, then UpdateSpectrum keeps its Min and
    /// moves Max to 1.1 times the latest maximum intensity.
    /// </summary>
    public IRange VisibleRangeY
    {
        get
        {
            return _VisibleRangeY;
        }
        set
        {
            if (_VisibleRangeY == value)
            {
                return;
            }

            _VisibleRangeY = value;
            OnPropertyChanged(VisibleRangeYPropertyName);
        }
    }

    #endregion

    public SpectralChartViewModel SpectrumChartViewModel
    {
        get => _SpectrumChartViewModel;
        set
        {
            if (_SpectrumChartViewModel == value)
            {
                return;
            }

            _SpectrumChartViewModel = value;
            OnPropertyChanged(SpectrumChartViewModelPropertyName);
        }
    }

    public const string SpectrumChartViewModelPropertyName = "SpectrumChartViewModel";
    private SpectralChartViewModel _SpectrumChartViewModel;

    #endregion

    #region Filters

    public const string SpectrumAnnotationssPropertyName = "SpectrumAnnotations";
    private AnnotationCollection _spectrumAnnotations = new AnnotationCollection();

    public AnnotationCollection SpectrumAnnotations
    {
        get { return _spectrumAnnotations; }
        set
        {
            if (_spectrumAnnotations == value)
            {
                return;
            }
            _spectrumAnnotations = value;
            OnPropertyChanged(SpectrumAnnotationssPropertyName);
        }
    }

    public const string ChromatogramAnnotationsPropertyName = "ChromatogramAnnotations";
    private AnnotationCollection _chromatogramAnnotations = new AnnotationCollection();

    public AnnotationCollection ChromatogramAnnotations
    {
        get { return _chromatogramAnnotations; }
        set
        {
            if (_chromatogramAnnotations == value)
            {
                return;
            }
            _chromatogramAnnotations = value;
            OnPropertyChanged(ChromatogramAnnotationsPropertyName);
        }
    }

    public const string PreviewFiltersPropertyName = "PreviewFilters";
    private ObservableCollection<IFilterViewModel>
        _previewFilters;

    public ObservableCollection<IFilterViewModel> PreviewFilters
    {
        get
        {
            return _previewFilters;
        }
        set
        {
            if (_previewFilters == value)
            {
                return;
            }
            _previewFilters = value;
            OnPropertyChanged(PreviewFiltersPropertyName);
        }
    }


    public const string SelectedPreviewFilterPropertyName = "SelectedPreviewFilter";
    private IFilterViewModel _selectedPreviewFilter;

    /// <summary>
    /// Setting a filter copies its Start and End straight into the backing fields, so SelectedStart
    /// and SelectedEnd raise no change notification of their own. A null selection leaves the
    /// previous values in place.
    /// </summary>
    public IFilterViewModel SelectedPreviewFilter
    {
        get
        {
            return _selectedPreviewFilter;
        }
        set
        {
            if (_selectedPreviewFilter == value)
            {
                return;
            }
            _selectedPreviewFilter = value;
            if (_selectedPreviewFilter != null)
            {
                _selectedStart = _selectedPreviewFilter.Start;
                _selectedEnd = _selectedPreviewFilter.End;
            }
            OnPropertyChanged(SelectedPreviewFilterPropertyName);
        }
    }

    public const string SelectedStartPropertyName = "SelectedStart";
    private double _selectedStart;

    public double SelectedStart
    {
        get
        {
            return _selectedStart;
        }
        set
        {
            if (_selectedStart == value)
            {
                return;
            }
            _selectedStart = value;
            OnPropertyChanged(SelectedStartPropertyName);
        }
    }

    public const string SelectedEndPropertyName = "SelectedEnd";
    private double _selectedEnd;

    public double SelectedEnd
    {
        get
        {
            return _selectedEnd;
        }
        set
        {
            if (_selectedEnd == value)
            {
                return;
            }
            _selectedEnd = value;
            OnPropertyChanged(SelectedEndPropertyName);
        }
    }

    public const string ChromatogramIncludedIsEnabledPropertyName = "ChromatogramIncludedIsEnabled";
    private bool _chromatogramIncludedIsEnabled;

    /// <summary>
    /// Becomes false once a chromatogram exclude filter is added. It is reset to true only when the
    /// chromatogram's annotation collection ends up empty after a removal, or by RemoveAllFilters.
    /// </summary>
    public bool ChromatogramIncludedIsEnabled
    {
        get
        {
            return _chromatogramIncludedIsEnabled;
        }
        set
        {
            if (_chromatogramIncludedIsEnabled == value)
            {
                return;
            }
            _chromatogramIncludedIsEnabled = value;
            OnPropertyChanged(ChromatogramIncludedIsEnabledPropertyName);
        }
    }

    public const string ChromatogramExcludedIsEnabledPropertyName = "ChromatogramExcludedIsEnabled";
    private bool _chromatogramExcludedIsEnabled;

    public bool ChromatogramExcludedIsEnabled
    {
        get
        {
            return _chromatogramExcludedIsEnabled;
        }
        set
        {
            if (_chromatogramExcludedIsEnabled == value)
            {
                return;
            }
            _chromatogramExcludedIsEnabled = value;
            OnPropertyChanged(ChromatogramExcludedIsEnabledPropertyName);
        }
    }

    public const string SpectrumIncludedIsEnabledPropertyName = "SpectrumIncludedIsEnabled";
    private bool _spectrumIncludedIsEnabled;

    /// <summary>
    /// The spectrum counterpart of the chromatogram flags: an m/z exclude filter clears it, and it
    /// returns to true when SpectrumAnnotations becomes empty or all filters are removed.
    /// </summary>
    public bool SpectrumIncludedIsEnabled
    {
        get
        {
            return _spectrumIncludedIsEnabled;
        }
        set
        {
            if (_spectrumIncludedIsEnabled == value)
            {
                return;
            }
            _spectrumIncludedIsEnabled = value;
            OnPropertyChanged(SpectrumIncludedIsEnabledPropertyName);
        }
    }

    public const string SpectrumExcludedIsEnabledPropertyName = "SpectrumExcludedIsEnabled";
    private bool _spectrumExcludedIsEnabled;

    public bool SpectrumExcludedIsEnabled
    {
        get
        {
            return _spectrumExcludedIsEnabled;
        }
        set
        {
            if (_spectrumExcludedIsEnabled == value)
            {
                return;
            }
            _spectrumExcludedIsEnabled = value;
            OnPropertyChanged(SpectrumExcludedIsEnabledPropertyName);
        }
    }

    public const string SelectedProcessingWorkflowWizardInputViewModelPropertyName =
        "SelectedProcessingWorkflowWizardInputViewModel";
    private IProcessingWorkflowWizardInputViewModel _selectedProcessingWorkflowWizardInputViewModel;

    /// <summary>
    /// Preview reads this to choose the transient source, and ExcludeMzRangeCommandAux also appends
    /// new exclude m/z filters to its PreviewFilters.
    /// </summary>
    public IProcessingWorkflowWizardInputViewModel SelectedProcessingWorkflowWizardInputViewModel
    {
        get
        {
            return _selectedProcessingWorkflowWizardInputViewModel;
        }
        set
        {
            if (_selectedProcessingWorkflowWizardInputViewModel == value)
            {
                return;
            }
            _selectedProcessingWorkflowWizardInputViewModel = value;
            OnPropertyChanged(SelectedProcessingWorkflowWizardInputViewModelPropertyName);
        }
    }

    public const string IsCreatingFilterTemplatePropertyName = "IsCreatingFilterTemplate";
    private bool _isCreatingFilterTemplate;

    public bool IsCreatingFilterTemplate
    {
        get
        {
            return _isCreatingFilterTemplate;
        }
        set
        {
            if (_isCreatingFilterTemplate == value)
            {
                return;
            }
            _isCreatingFilterTemplate = value;
            OnPropertyChanged(IsCreatingFilterTemplatePropertyName);
        }
    }

    #endregion

    #endregion

    #region Public Methods

    /// <summary>
    /// Replays every stored filter through AddFilter, so each one gets a new box and view model.
    /// Include versus exclude comes from the runtime type IncludeFilterViewModel, and the stored
    /// Ranges list instance is handed to the new filter as is.
    /// </summary>
    public void LoadPreviewFilters(IProcessingWorkflowWizardInputViewModel input)
    {
        foreach (var previewFilter in input.PreviewFilters)
        {
            AddFilter(previewFilter is IncludeFilterViewModel, previewFilter.Type, previewFilter.Start,
                previewFilter.End,
                previewFilter.Ranges);
        }
    }

    /// <summary>
    /// Template filters are rebuilt with one range from floored Start to floored End. An
    /// ion-count filter instead takes the scans whose plotted counts lie within its bounds when the
    /// chart already holds counts.
    /// </summary>
    public void LoadPreviewFilters(UtilityService.FilterTemplate filterTemplate)
    {
        // If no chromatogram series exists yet, FirstOrDefault gives null and the lifted
        // comparison with 0 is false, so ion-count filters fall back to the single floored range.
        // For a scan-range template with Start 2.7 and End 9.2, the range is (2, 9), while
        // AddIncludeScanRangeFilter then stores Start 2 and End 10.
        foreach (var previewFilter in filterTemplate.StoriGroupFilters)
        {
            AddFilter(previewFilter.IsInclude, previewFilter.Type, previewFilter.Start, previewFilter.End,
                previewFilter.Type == UtilityService.ScanIonCount && ChromatogramRenderableSeries.FirstOrDefault()?.DataSeries?.Count > 0
                    ? GetFilterRanges(previewFilter)
                    : new List<Range>()
                    {
                        new((int)Math.Floor(previewFilter.Start), (int)Math.Floor(previewFilter.End))
                    });
        }
    }

    /// <summary>
    /// Dispatches on the include flag and then on the type string. A type equal to none of
    /// ScanRange, ScanIonCount or MZ adds nothing and leaves every flag unchanged.
    /// </summary>
    private void AddFilter(bool isIncludeFilter, string filterType, double firstIndex, double lastIndex,
        List<Range> ranges)
    {
        if (isIncludeFilter)
        {
            if (filterType == UtilityService.ScanRange)
            {
                AddIncludeScanRangeFilter(firstIndex, lastIndex, ranges);
            }
            else if (filterType == UtilityService.ScanIonCount)
            {
                AddIncludeScanIonCountFilter(firstIndex, lastIndex, ranges);
            }
            else if (filterType == UtilityService.MZ)
            {
                AddIncludeMZFilter(firstIndex, lastIndex, ranges);
            }
        }
        else
        {
            if (filterType == UtilityService.ScanRange)
            {
                AddExludeScanRangeFilter(firstIndex, lastIndex, ranges);
            }
            else if (filterType == UtilityService.ScanIonCount)
            {
                AddExludeScanIonCountFilter(firstIndex, lastIndex, ranges);
            }
            else if (filterType == UtilityService.MZ)
            {
                AddExcludeMZFilter(firstIndex, lastIndex, ranges);
            }
        }
    }

    /// <summary>
    /// Picks every scan whose plotted count lies inside the filter's bounds, then merges those scan
    /// numbers into runs of consecutive scans.
    /// </summary>
    private List<Range> GetFilterRanges(IStoriGroupFilter previewFilter)
    {
        var scanSet = GetScanIndexesToInclude(previewFilter);

        return GetDisplayRanges(scanSet);
    }

    /// <summary>
    /// Start is floored and End is ceiled, so 3.4 to 7.2 becomes 3 to 8, and the box spans that
    /// widened interval. Ranges keeps whatever list the caller passed; it is not rebuilt from the
    /// rounded bounds.
    /// </summary>
    private void AddIncludeScanRangeFilter(double firstIndex, double lastIndex, List<Range> filterRanges)
    {
        var firstInt = (int)Math.Floor(firstIndex);
        var lastInt = (int)Math.Ceiling(lastIndex);

        var annotationList = new List<BoxAnnotation>();
        // The box runs from 0 up to 1e8 on Y, so it covers the whole plotted height of any
        // chromatogram whose counts stay below that.
        var includeScanRangeAnnotation = new BoxAnnotation
        {
            Background = _includeColor,
            X1 = firstInt,
            X2 = lastInt,
            Y1 = 100000000,
            Y2 = 0
        };
        ChromatogramAnnotations.Add(includeScanRangeAnnotation);
        annotationList.Add(includeScanRangeAnnotation);

        // The object initializer sets every property before PreviewFilters.Add attaches
        // PreviewFilterPropertyChanged, so these assignments do not trigger a rebuild of the box
        // just created.
        var include = new IncludeIntFilterViewModel()
        {
            Type = UtilityService.ScanRange,
            IsIncludeFilter = true,
            Name = "Include " + UtilityService.ScanRange,
            Start = firstInt,
            End = lastInt,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(include);
        // An include filter on the chromatogram disables adding chromatogram exclude filters.
        ChromatogramExcludedIsEnabled = false;
    }

    /// <summary>
    /// Mirror of AddIncludeScanRangeFilter with the exclude brush and view model type. It disables
    /// chromatogram include filters instead.
    /// </summary>
    private void AddExludeScanRangeFilter(double firstIndex, double lastIndex, List<Range> filterRanges)
    {
        var firstInt = (int)Math.Floor(firstIndex);
        var lastInt = (int)Math.Ceiling(lastIndex);

        var annotationList = new List<BoxAnnotation>();
        var excludeScanRangeAnnotation = new BoxAnnotation()
        {
            Background = _excludeColor,
            X1 = firstInt,
            X2 = lastInt,
            Y1 = 100000000,
            Y2 = 0
        };
        ChromatogramAnnotations.Add(excludeScanRangeAnnotation);
        annotationList.Add(excludeScanRangeAnnotation);

        var exclude = new ExcludeIntFilterViewModel()
        {
            Type = UtilityService.ScanRange,
            IsIncludeFilter = false,
            Name = "Exclude " + UtilityService.ScanRange,
            Start = firstInt,
            End = lastInt,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(exclude);
        ChromatogramIncludedIsEnabled = false;
    }

    /// <summary>
    /// Draws one box per range instead of one over Start to End. Ranges of (3,5) and (9,9) give two
    /// boxes, the second with X1 equal to X2, and an empty list leaves the filter with no box at
    /// all.
    /// </summary>
    private void AddIncludeScanIonCountFilter(double firstIndex, double lastIndex, List<Range> filterRanges)
    {
        // Start and End are count bounds here, but they are still floored and ceiled before being
        // stored on the filter.
        var firstInt = (int)Math.Floor(firstIndex);
        var lastInt = (int)Math.Ceiling(lastIndex);

        var annotationList = new List<BoxAnnotation>();

        foreach (var range in filterRanges)
        {
            var includeScanRangeAnnotation = new BoxAnnotation
            {
                Background = _includeColor,
                X1 = range.Min,
                X2 = range.Max,
                Y1 = 100000000,
                Y2 = 0
            };
            annotationList.Add(includeScanRangeAnnotation);
        }

        ChromatogramAnnotations.AddRange(annotationList);

        var includeIonCount = new IncludeIntFilterViewModel()
        {
            Type = UtilityService.ScanIonCount,
            IsIncludeFilter = true,
            Name = "Include " + UtilityService.ScanIonCount,
            Start = firstInt,
            End = lastInt,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(includeIonCount);
        ChromatogramExcludedIsEnabled = false;
    }

    /// <summary>
    /// Exclude counterpart of AddIncludeScanIonCountFilter: one exclude-coloured box per range, and
    /// chromatogram include filters are then disabled.
    /// </summary>
    private void AddExludeScanIonCountFilter(double firstIndex, double lastIndex, List<Range> filterRanges)
    {
        var firstInt = (int)Math.Floor(firstIndex);
        var lastInt = (int)Math.Ceiling(lastIndex);

        var annotationList = new List<BoxAnnotation>();

        foreach (var range in filterRanges)
        {
            var excludeScanRangeAnnotation = new BoxAnnotation()
            {
                Background = _excludeColor,
                X1 = range.Min,
                X2 = range.Max,
                Y1 = 100000000,
                Y2 = 0
            };
            annotationList.Add(excludeScanRangeAnnotation);
        }

        ChromatogramAnnotations.AddRange(annotationList);

        var excludeIonCount = new ExcludeIntFilterViewModel()
        {
            Type = UtilityService.ScanIonCount,
            IsIncludeFilter = false,
            Name = "Exlude " + UtilityService.ScanIonCount,
            Start = firstInt,
            End = lastInt,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(excludeIonCount);
        ChromatogramIncludedIsEnabled = false;
    }

    /// <summary>
    /// m/z bounds stay as doubles with no rounding. The box top of 1e12 is meant for spectrum
    /// intensities, which can far exceed chromatogram counts.
    /// </summary>
    private void AddIncludeMZFilter(double startIndex, double endIndex, List<Range> filterRanges)
    {
        var annotationList = new List<BoxAnnotation>();
        var includeMzRangeAnnotation = new BoxAnnotation
        {
            Background = _includeColor,
            X1 = startIndex,
            X2 = endIndex,
            Y1 = 1000000000000,
            Y2 = 0
        };
        SpectrumAnnotations.Add(includeMzRangeAnnotation);
        annotationList.Add(includeMzRangeAnnotation);

        var include = new IncludeDoubleFilterViewModel()
        {
            Type = UtilityService.MZ,
            IsIncludeFilter = true,
            Name = "Include " + UtilityService.MZ,
            Start = startIndex,
            End = endIndex,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(include);
        SpectrumExcludedIsEnabled = false;
    }

    /// <summary>
    /// Exclude counterpart of AddIncludeMZFilter. The box goes on the spectrum chart, and spectrum
    /// include filters are then disabled.
    /// </summary>
    private void AddExcludeMZFilter(double startIndex, double endIndex, List<Range> filterRanges)
    {
        var annotationList = new List<BoxAnnotation>();
        var excludeMzRangeAnnotation = new BoxAnnotation()
        {
            Background = _excludeColor,
            X1 = startIndex,
            X2 = endIndex,
            Y1 = 1000000000000,
            Y2 = 0
        };
        SpectrumAnnotations.Add(excludeMzRangeAnnotation);
        annotationList.Add(excludeMzRangeAnnotation);

        var exclude = new ExcludeDoubleFilterViewModel()
        {
            Type = UtilityService.MZ,
            IsIncludeFilter = false,
            Name = "Exclude " + UtilityService.MZ,
            Start = startIndex,
            End = endIndex,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(exclude);
        SpectrumIncludedIsEnabled = false;
    }

    /// <summary>
    /// Returns one-based scan numbers for points whose ion count lies within [Start, End]
    /// inclusive, taken directly from the X values; for example, X = 12 with count 340 and a
    /// filter of 300 to 400 yields 12.
    /// </summary>
    private HashSet<int> GetScanIndexesToInclude(IStoriGroupFilter previewFilter)
    {
        var scanSet = new HashSet<int>();
        // First() throws when ChromatogramRenderableSeries is empty, which is the case before
        // Preview runs. The first series is the raw scatter series, not the trend line.
        var xvalues = ((IList)ChromatogramRenderableSeries.First().DataSeries.XValues);
        var yValues = ((IList)ChromatogramRenderableSeries.First().DataSeries.YValues);
        // The loop is bounded by the Y count, and a scan number seen twice is stored once because
        // the result is a set.
        for (var i = 0; i < yValues.Count; i++)
        {
            if ((double)yValues[i] >= previewFilter.Start && (double)yValues[i] <= previewFilter.End)
            {
                scanSet.Add(((int)xvalues[i]));
            }
        }

        return scanSet;
    }

    #endregion

    #region Commands

    #region Annotations

    public void SpectrumAnnotations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
    }

    public void ChromatogramAnnotationsAnnotations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
    }

    #endregion

    #region PreviewFilters

    /// <summary>
    /// Each added filter is cast to INotifyPropertyChanged, and the cast throws for an item that
    /// does not implement it. Clear raises a Reset event with no OldItems, so filters removed by
    /// Clear are not unsubscribed here.
    /// </summary>
    private void PreviewFilterCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            foreach (var newItem in e.NewItems)
            {
                ((System.ComponentModel.INotifyPropertyChanged)newItem).PropertyChanged += PreviewFilterPropertyChanged;
            }
        }
        if (e.OldItems != null)
        {
            foreach (var oldItem in e.OldItems)
            {
                ((System.ComponentModel.INotifyPropertyChanged)oldItem).PropertyChanged -= PreviewFilterPropertyChanged;
            }
        }
    }

    /// <summary>
    /// e.PropertyName is not examined, so a change to any filter property rebuilds that filter's
    /// boxes and Ranges. The branch is chosen by the runtime type (include or exclude) and then by
    /// the Type string.
    /// </summary>
    private void PreviewFilterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is IncludeFilterViewModel)
        {
            IncludeFilterViewModel filter = (IncludeFilterViewModel)sender;
            if (filter.Type == UtilityService.ScanRange)
            {
                // For a scan-range edit the box uses the raw Start and End, while Ranges uses the
                // floored and ceiled values. Start 2.5 and End 6.2 give a box from 2.5 to 6.2 and
                // the range (2, 7).
                var annotationList = new List<BoxAnnotation>();
                var includeScanRangeAnnotation = new BoxAnnotation
                {
                    Background = _includeColor,
                    X1 = filter.Start,
                    X2 = filter.End,
                    Y1 = 100000000,
                    Y2 = 0
                };
                // Only the first box is removed, which matches the single box that scan-range
                // filters own.
                ChromatogramAnnotations.Remove(filter.Annotations.First());
                ChromatogramAnnotations.Add(includeScanRangeAnnotation);
                annotationList.Add(includeScanRangeAnnotation);

                filter.Annotations = annotationList;

                var rangeCollection = new List<Range>();
                var firstInt = (int)Math.Floor(filter.Start);
                var lastInt = (int)Math.Ceiling(filter.End);
                rangeCollection.Add(new Range(firstInt, lastInt));
                filter.Ranges = rangeCollection;
            }

            else if (filter.Type == UtilityService.ScanIonCount)
            {
                // Recomputes which scans fall inside the edited ion-count window, using one-based
                // scan numbers as in GetScanIndexesToInclude.
                var scanSet = new HashSet<int>();
                var xvalues = ((IList)ChromatogramRenderableSeries.First().DataSeries.XValues);
                var yValues = ((IList)ChromatogramRenderableSeries.First().DataSeries.YValues);
                for (var i = 0; i < yValues.Count; i++)
                {
                    if ((double)yValues[i] >= filter.Start && (double)yValues[i] <= filter.End)
                    {
                        scanSet.Add(((int)xvalues[i]));
                    }
                }

                var annotationList = new List<BoxAnnotation>();
                foreach (var range in GetDisplayRanges(scanSet))
                {
                    // The box heights are copied from the last chromatogram annotation, which may
                    // still be this filter's own old box because removal happens afterwards.
                    // Last() throws if the collection is empty.
                    var includeScanRangeAnnotation = new BoxAnnotation
                    {
                        Background = _includeColor,
                        X1 = range.Min,
                        X2 = range.Max,
                        Y1 = ChromatogramAnnotations.Last().Y1,
                        Y2 = ChromatogramAnnotations.Last().Y2
                    };
                    annotationList.Add(includeScanRangeAnnotation);
                }

                // Only this filter's previous boxes are removed, so the boxes of other
                // chromatogram filters stay on the chart.
                foreach (var annotation in filter.Annotations)
                {
                    ChromatogramAnnotations.Remove(annotation);
                }
                ChromatogramAnnotations.AddRange(annotationList);

                filter.Annotations = annotationList;
                // GetDisplayRanges is called again here, so Ranges gets a new list with the same
                // runs as the boxes drawn above.
                filter.Ranges = GetDisplayRanges(scanSet);
            }

            else if (filter.Type == UtilityService.MZ)
            {
                // For an m/z edit the box and the single range both use the unrounded Start and
                // End, and replace the filter's first spectrum box.
                var annotationList = new List<BoxAnnotation>();
                var includeMzRangeAnnotation = new BoxAnnotation
                {
                    Background = _includeColor,
                    X1 = filter.Start,
                    X2 = filter.End,
                    Y1 = 1000000000000,
                    Y2 = 0
                };
                SpectrumAnnotations.Remove(filter.Annotations.First());
                SpectrumAnnotations.Add(includeMzRangeAnnotation);
                annotationList.Add(includeMzRangeAnnotation);

                filter.Annotations = annotationList;
                List<Range> rangeList = new();
                double filterMin = filter.Start;
                double filterMax = filter.End;
                rangeList.Add(new Range(filterMin, filterMax));
                filter.Ranges = rangeList;
            }
        }

        else if (sender is ExcludeFilterViewModel)
        {
            // Exclude filters follow the same three branches as the include branch above, using
            // the exclude brush.
            ExcludeFilterViewModel filter = (ExcludeFilterViewModel)sender;
            if (filter.Type == UtilityService.ScanRange)
            {
                var annotationList = new List<BoxAnnotation>();
                var excludeScanRangeAnnotation = new BoxAnnotation()
                {
                    Background = _excludeColor,
                    X1 = filter.Start,
                    X2 = filter.End,
                    Y1 = 100000000,
                    Y2 = 0
                };
                ChromatogramAnnotations.Remove(filter.Annotations.First());
                ChromatogramAnnotations.Add(excludeScanRangeAnnotation);
                annotationList.Add(excludeScanRangeAnnotation);
                filter.Annotations = annotationList;

                var rangeCollection = new List<Range>();
                var firstInt = (int)Math.Floor(filter.Start);
                var lastInt = (int)Math.Ceiling(filter.End);
                rangeCollection.Add(new Range(firstInt, lastInt));
                filter.Ranges = rangeCollection;
            }

            else if (filter.Type == UtilityService.ScanIonCount)
            {
                // Same recount as the include branch: every scan whose count lies within [Start,
                // End] on the first chromatogram series.
                var scanSet = new HashSet<int>();
                var xvalues = ((IList)ChromatogramRenderableSeries.First().DataSeries.XValues);
                var yValues = ((IList)ChromatogramRenderableSeries.First().DataSeries.YValues);
                for (var i = 0; i < yValues.Count; i++)
                {
                    if ((double)yValues[i] >= filter.Start && (double)yValues[i] <= filter.End)
                    {
                        scanSet.Add(((int)xvalues[i]));
                    }
                }

                var annotationList = new List<BoxAnnotation>();
                foreach (var range in GetDisplayRanges(scanSet))
                {
                    var excludeScanRangeAnnotation = new BoxAnnotation()
                    {
                        Background = _excludeColor,
                        X1 = range.Min,
                        X2 = range.Max,
                        Y1 = ChromatogramAnnotations.Last().Y1,
                        Y2 = ChromatogramAnnotations.Last().Y2
                    };
                    annotationList.Add(excludeScanRangeAnnotation);
                }

                foreach (var annotation in filter.Annotations)
                {
                    ChromatogramAnnotations.Remove(annotation);
                }
                ChromatogramAnnotations.AddRange(annotationList);

                filter.Annotations = annotationList;
                filter.Ranges = GetDisplayRanges(scanSet);
            }

            else if (filter.Type == UtilityService.MZ)
            {
                // m/z exclude edits replace the first spectrum box and keep one unrounded range.
                var annotationList = new List<BoxAnnotation>();
                var excludeMzRangeAnnotation = new BoxAnnotation()
                {
                    Background = _excludeColor,
                    X1 = filter.Start,
                    X2 = filter.End,
                    Y1 = 1000000000000,
                    Y2 = 0
                };
                SpectrumAnnotations.Remove(filter.Annotations.First());
                SpectrumAnnotations.Add(excludeMzRangeAnnotation);
                annotationList.Add(excludeMzRangeAnnotation);

                filter.Annotations = annotationList;
                List<Range> rangeList = new();
                double filterMin = filter.Start;
                double filterMax = filter.End;
                rangeList.Add(new Range(filterMin, filterMax));
                filter.Ranges = rangeList;
            }
        }
    }

    public RelayCommand<IFilterViewModel> RemovePreviewFilterCommand { get; set; }

    /// <summary>
    /// Removing the filter from PreviewFilters first raises a Remove event, which detaches its
    /// PropertyChanged handler before its boxes are taken off the chart.
    /// </summary>
    private void RemovePreviewFilterCommandAux(IFilterViewModel filter)
    {
        PreviewFilters.Remove(filter);

        //remove annotation
        if (filter.Type.Contains("Scan"))
        {
            foreach (var annotation in filter.Annotations)
            {
                ChromatogramAnnotations.Remove(annotation);
            }
            // Also clears transparent boxes left on the chromatogram. The spectrum branch below
            // does not do this.
            var annotationsToRemove = GetAnnotationsToRemove(ChromatogramAnnotations);
            foreach (var annotation in annotationsToRemove)
            {
                ChromatogramAnnotations.Remove(annotation);
            }
            

            // The flags return only when no chromatogram boxes remain. With two include filters,
            // removing one keeps chromatogram exclude filters disabled.
            if (ChromatogramAnnotations.Count == 0)
            {
                ChromatogramExcludedIsEnabled = true;
                ChromatogramIncludedIsEnabled = true;
            }
        }
        else
        {
            foreach (var annotation in filter.Annotations)
            {
                SpectrumAnnotations.Remove(annotation);
            }

            if (SpectrumAnnotations.Count == 0)
            {
                SpectrumExcludedIsEnabled = true;
                SpectrumIncludedIsEnabled = true;
            }
        }
    }

    public RelayCommand RemoveAllFiltersCommand { get; set; }

    /// <summary>
    /// Each Clear has its own try block, so a failure in one is shown in a message box and the
    /// remaining collections are still cleared.
    /// </summary>
    private void RemoveAllFiltersCommandAux()
    {
        ChromatogramIncludedIsEnabled = true;
        ChromatogramExcludedIsEnabled = true;
        SpectrumIncludedIsEnabled = true;
        SpectrumExcludedIsEnabled = true;

        try
        {
            PreviewFilters.Clear();
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }

        try
        {
            ChromatogramAnnotations.Clear();
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }


        try
        {
            SpectrumAnnotations.Clear();
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }
    
    public RelayCommand CreateFilterTemplateCommand { get; set; }
    
    /// <summary>
    /// Nothing is written unless ShowDialog returns true; a cancelled or closed dialog returns
    /// false or null.
    /// </summary>
    private void CreateFilterTemplateCommandAux()
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.DefaultExt = ".json";
        saveFileDialog.InitialDirectory = Settings.Default.FilterTemplateFileDirectory;
        saveFileDialog.Filter = "JavaScript Object Notation (json)|*.json";
        var result = saveFileDialog.ShowDialog();
        if (result == true)
        {
            // GetPreprocessingFilters empties every filter's Annotations list, so the boxes are
            // copied out first. The finally block puts them back even if serialization throws. The
            // chart collections are never cleared by this, so the boxes stay visible throughout.
            var savedAnnotations = PreviewFilters
                .Select(f => (Filter: f, Annotations: f.Annotations.ToList())).ToList();
            try
            {
                UtilityService.SerializeFilterTemplate(saveFileDialog.FileName, GetPreprocessingFilters(PreviewFilters));
            }
            finally
            {
                foreach (var saved in savedAnnotations)
                {
                    foreach (var annotation in saved.Annotations)
                    {
                        saved.Filter.Annotations.Add(annotation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Produces one StoriGroupFilter per view model, plus one merged ScanFilter for all scan-range
    /// and ion-count filters and one merged MzFilter for all other types. Either merged filter
    /// stays null when no filter of that kind exists.
    /// </summary>
    private UtilityService.FilterTemplate GetPreprocessingFilters(ICollection<IFilterViewModel> previewFilters)
    {
        ScanFilter scanFilter = null;
        MzFilter mzFilter = null;

        var preprocessingFilters = new List<IStoriGroupFilter>();
        foreach (var filter in previewFilters)
        {
            // Clears the live filter's own list, so the view models placed in FilterViewModels
            // carry no boxes while they are serialized. CreateFilterTemplateCommandAux restores
            // them afterwards.
            filter.Annotations.Clear();

            // Placeholder filters created without Ranges get one unrounded Start-to-End range
            // here, and this change stays on the live filter. An untouched exclude scan-range
            // placeholder therefore contributes (0, 0).
            if (filter.Ranges == null)
            {
                filter.Ranges = new List<Range>(1) { new Range(filter.Start, filter.End) };
            }

            // Every entry gets -1 as its first constructor argument, whatever filter it came from.
            preprocessingFilters.Add(
                new StoriGroupFilter(-1, filter.Type, filter.IsIncludeFilter, filter.Start, filter.End));

            if (filter.Type == UtilityService.ScanRange || filter.Type == UtilityService.ScanIonCount)
            {
                if (scanFilter == null)
                {
                    scanFilter = new ScanFilter()
                    {
                        Ranges = new List<Range>(),
                    };
                }

                // Both branches append the ranges, and the merged IsIncludeFilter takes the value
                // of the last filter seen. An include range (10,20) followed by an exclude
                // ion-count filter yields an exclude ScanFilter holding both ranges.
                if (filter.IsIncludeFilter)
                {
                    scanFilter.IsIncludeFilter = true;
                    scanFilter.Ranges.AddRange(filter.Ranges);
                }
                else
                {
                    scanFilter.IsIncludeFilter = false;
                    scanFilter.Ranges.AddRange(filter.Ranges);
                }

            }
            else
            {
                if (mzFilter == null)
                {
                    mzFilter = new MzFilter()
                    {
                        Ranges = new List<Range>(),
                    };
                }

                if (filter.IsIncludeFilter)
                {
                    mzFilter.IsIncludeFilter = true;
                    mzFilter.Ranges.AddRange(filter.Ranges);
                }
                else
                {
                    mzFilter.IsIncludeFilter = false;
                    mzFilter.Ranges.AddRange(filter.Ranges);
                }
            }
        }

        // A new list holding the same filter instances as previewFilters.
        var modifiedFilters = new List<IFilterViewModel>();
        foreach (var previewFilter in previewFilters)
        {
            modifiedFilters.Add(previewFilter);
        }

        return new UtilityService.FilterTemplate()
        {
            StoriGroupFilters = preprocessingFilters,
            ScanFilter = scanFilter,
            MzFilter = mzFilter,
            FilterViewModels = modifiedFilters
        };
    }

    #endregion

    #region Create Chromatogram Filter Commands

    #region Include Scan Range

    public RelayCommand AddIncludeScanRangeFilterCommand { get; set; }

    /// <summary>
    /// Adds a placeholder with Start and End at 0 and a zero-width box at X 0. Later edits to Start
    /// or End go through PreviewFilterPropertyChanged, which replaces the box. Ranges starts as an
    /// empty list, so GetPreprocessingFilters does not substitute Start to End for it.
    /// </summary>
    public void AddIncludeScanRangeFilterCommandAux()
    {
        var filterRanges = new List<Range>();
        try
        {
            var annotationList = new List<BoxAnnotation>();
            var initialAnnotation = new BoxAnnotation
            {
                Background = _includeColor,
                X1 = 0,
                X2 = 0,
                Y1 = 100000000,
                Y2 = 0
            };
            ChromatogramAnnotations.Add(initialAnnotation);
            annotationList.Add(initialAnnotation);

            var filter = new IncludeIntFilterViewModel()
            {
                Type = UtilityService.ScanRange,
                IsIncludeFilter = true,
                Name = "Include " + UtilityService.ScanRange,
                Start = 0,
                End = 0,
                Ranges = filterRanges,
                Annotations = annotationList
            };
            PreviewFilters.Add(filter);
            ChromatogramExcludedIsEnabled = false;
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }

    public RelayCommand AddExcludeScanRangeFilterCommand { get; set; }

    /// <summary>
    /// Same placeholder as the include version, but Ranges is left unset, so a template made before
    /// any edit records (0, 0) for it.
    /// </summary>
    public void AddExcludeScanRangeFilterCommandAux()
    {
        try
        {
            var annotationList = new List<BoxAnnotation>();
            var includeScanRangeAnnotation = new BoxAnnotation
            {
                Background = _excludeColor,
                X1 = 0,
                X2 = 0,
                Y1 = 100000000,
                Y2 = 0
            };
            ChromatogramAnnotations.Add(includeScanRangeAnnotation);
            annotationList.Add(includeScanRangeAnnotation);

            var filter = new ExcludeIntFilterViewModel()
            {
                Type = UtilityService.ScanRange,
                IsIncludeFilter = false,
                Name = "Exclude " + UtilityService.ScanRange,
                Start = 0,
                End = 0,
                Annotations = annotationList
            };
            PreviewFilters.Add(filter);
            ChromatogramIncludedIsEnabled = false;
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }

    #endregion

    #region Exclude Minimum Peak Count

    public RelayCommand AddExcludeMinimumPeakCountFilterCommand { get; set; }

    /// <summary>
    /// Placeholder ion-count exclude filter with no try block. Its first Start or End edit recounts
    /// scans on the first chromatogram series, which needs Preview to have run.
    /// </summary>
    private void AddExcludeMinimumPeakCountFilterCommandAux()
    {
        var annotationList = new List<BoxAnnotation>();
        var includeScanRangeAnnotation = new BoxAnnotation
        {
            Background = _excludeColor,
            X1 = 0,
            X2 = 0,
            Y1 = 100000000,
            Y2 = 0
        };
        ChromatogramAnnotations.Add(includeScanRangeAnnotation);
        annotationList.Add(includeScanRangeAnnotation);

        var filter = new ExcludeIntFilterViewModel()
        {
            Type = UtilityService.ScanIonCount,
            IsIncludeFilter = false,
            Name = "Exclude " + UtilityService.ScanIonCount,
            Start = 0,
            End = 0,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        ChromatogramIncludedIsEnabled = false;
    }

    #endregion

    #region Include Minimum Peak Count

    public RelayCommand AddIncludeMinimumPeakCountFilterCommand { get; set; }

    /// <summary>
    /// Placeholder ion-count include filter. Ranges is left unset until an edit recomputes it from
    /// the plotted counts.
    /// </summary>
    private void AddIncludeMinimumPeakCountFilterCommandAux()
    {
        var annotationList = new List<BoxAnnotation>();
        var includeScanRangeAnnotation = new BoxAnnotation
        {
            Background = _includeColor,
            X1 = 0,
            X2 = 0,
            Y1 = 100000000,
            Y2 = 0
        };
        ChromatogramAnnotations.Add(includeScanRangeAnnotation);
        annotationList.Add(includeScanRangeAnnotation);

        var filter = new IncludeIntFilterViewModel()
        {
            Type = UtilityService.ScanIonCount,
            IsIncludeFilter = true,
            Name = "Include " + UtilityService.ScanIonCount,
            Start = 0,
            End = 0,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        ChromatogramExcludedIsEnabled = false;
    }

    #endregion

    #endregion

    #region Create Spectrum Filter Commands

    #region Include MZ Range

    public RelayCommand AddIncludeMzRangeFilterCommand { get; set; }

    /// <summary>
    /// First() throws when SpectrumRenderableSeries is empty, and the cast throws if its first
    /// series is not a line series, so this needs Preview to have run.
    /// </summary>
    private void AddIncludeMzRangeFilterCommandAux()
    {
        var annotationList = new List<BoxAnnotation>();
        var includeMzRangeAnnotation = new BoxAnnotation
        {
            Background = _includeColor,
            X1 = 0,
            X2 = 0,
            Y1 = 100000000,
            Y2 = 0
        };
        // This m/z placeholder box goes on the spectrum, and its 1e8 top matches the
        // chromatogram boxes.
        SpectrumAnnotations.Add(includeMzRangeAnnotation);
        annotationList.Add(includeMzRangeAnnotation);

        var lineRenderableSeriesViewModel =
            (LineRenderableSeriesViewModel)SpectrumRenderableSeries.First();

        var filter = new IncludeDoubleFilterViewModel()
        {
            Type = UtilityService.MZ,
            IsIncludeFilter = true,
            Name = "Include " + UtilityService.MZ,
            Start = 0,
            End = 0,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        SpectrumExcludedIsEnabled = false;
    }

    #endregion

    #region Exclude MZ Range

    public RelayCommand AddExcludeMzRangeFilterCommand { get; set; }

    /// <summary>
    /// Placeholder m/z exclude filter. Its box and range are replaced once Start or End is edited.
    /// </summary>
    private void AddExcludeMzRangeFilterCommandAux()
    {
        var annotationList = new List<BoxAnnotation>();
        var excludeMzRangeAnnotation = new BoxAnnotation()
        {
            Background = _excludeColor,
            X1 = 0,
            X2 = 0,
            Y1 = 100000000,
            Y2 = 0
        };
        SpectrumAnnotations.Add(excludeMzRangeAnnotation);
        annotationList.Add(excludeMzRangeAnnotation);

        var filter = new ExcludeDoubleFilterViewModel()
        {
            Type = UtilityService.MZ,
            IsIncludeFilter = false,
            Name = "Exclude " + UtilityService.MZ,
            Start = 0,
            End = 0,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        SpectrumIncludedIsEnabled = false;
    }

    #endregion

    #endregion

    #region Add Filter From Annotation

    #region Include Scan Range

    public RelayCommand IncludeScanRangeCommand { get; set; }

    /// <summary>
    /// The source is the most recently added chromatogram annotation, and all of its values are
    /// read before the transparent boxes are removed, since removal may take that source box away.
    /// Start and End are floored and ceiled but the range is not: X1 3.6 and X2 8.2 give Start 3,
    /// End 9 and the range (3.6, 8.2).
    /// </summary>
    public void IncludeScanRangeCommandAux()
    {
        var filterRanges = new List<Range>();
        // The casts to double throw if X1 or X2 do not hold boxed doubles, and Last() throws on an
        // empty collection.
        var firstInt = (int)Math.Floor((double)ChromatogramAnnotations.Last().X1);
        var lastInt = (int)Math.Ceiling((double)ChromatogramAnnotations.Last().X2);

        filterRanges.Add(new Range(
            (double)ChromatogramAnnotations.Last().X1,
            (double)ChromatogramAnnotations.Last().X2));

        var annotationList = new List<BoxAnnotation>();
        var includeScanRangeAnnotation = new BoxAnnotation
        {
            Background = _includeColor,
            X1 = ChromatogramAnnotations.Last().X1,
            X2 = ChromatogramAnnotations.Last().X2,
            Y1 = 100000000,
            Y2 = 0
        };

        foreach (var annotation in GetAnnotationsToRemove(ChromatogramAnnotations))
        {
            ChromatogramAnnotations.Remove(annotation);
        }

        ChromatogramAnnotations.Add(includeScanRangeAnnotation);
        annotationList.Add(includeScanRangeAnnotation);

        var filter = new IncludeIntFilterViewModel()
        {
            Type = UtilityService.ScanRange,
            IsIncludeFilter = true,
            Name = "Include " + UtilityService.ScanRange,
            Start = firstInt,
            End = lastInt,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        ChromatogramExcludedIsEnabled = false;
    }

    public RelayCommand ExcludeScanRangeCommand { get; set; }

    /// <summary>
    /// Same as IncludeScanRangeCommandAux, except that the new box copies Y1 and Y2 from the source
    /// annotation instead of using 0 to 1e8.
    /// </summary>
    public void ExcludeScanRangeCommandAux()
    {
        var filterRanges = new List<Range>();
        var firstInt = (int)Math.Floor((double)ChromatogramAnnotations.Last().X1);
        var lastInt = (int)Math.Ceiling((double)ChromatogramAnnotations.Last().X2);

        filterRanges.Add(new Range(
            (double)ChromatogramAnnotations.Last().X1,
            (double)ChromatogramAnnotations.Last().X2));

        var annotationList = new List<BoxAnnotation>();
        var includeScanRangeAnnotation = new BoxAnnotation
        {
            Background = _excludeColor,
            X1 = ChromatogramAnnotations.Last().X1,
            X2 = ChromatogramAnnotations.Last().X2,
            Y1 = ChromatogramAnnotations.Last().Y1,
            Y2 = ChromatogramAnnotations.Last().Y2
        };

        foreach (var annotation in GetAnnotationsToRemove(ChromatogramAnnotations))
        {
            ChromatogramAnnotations.Remove(annotation);
        }

        ChromatogramAnnotations.Add(includeScanRangeAnnotation);
        annotationList.Add(includeScanRangeAnnotation);

        var filter = new ExcludeIntFilterViewModel()
        {
            Type = UtilityService.ScanRange,
            IsIncludeFilter = false,
            Name = "Exclude " + UtilityService.ScanRange,
            Start = firstInt,
            End = lastInt,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        ChromatogramIncludedIsEnabled = false;
    }

    public RelayCommand IncludeMinimumPeakCountCommand { get; set; }

    /// <summary>
    /// The minimum count inside the selection becomes the threshold, and every scan in the whole
    /// run at or above it is included, not only scans in the selection. End is the run-wide maximum
    /// count.
    /// </summary>
    private void IncludeMinimumPeakCountCommandAux()
    {
        var filterRanges = new List<Range>();
        double minimumValue = double.MaxValue;

        var scanSet = new HashSet<int>();
        var xvalues = ((IList)ChromatogramRenderableSeries.First().DataSeries.XValues);
        var yValues = ((IList)ChromatogramRenderableSeries.First().DataSeries.YValues);
        // The maximum starts at 0, so an all-zero run leaves End at 0.
        double maximumValue = 0;

        try
        {
            foreach (var yValue in ChromatogramRenderableSeries.First().DataSeries.YValues)
            {
                if ((double)yValue >= maximumValue)
                {
                    maximumValue = (double)yValue;
                }
            }
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }


        // With counts [5,8,3,9,7,2] for scans 1 to 6 and a selection from 2.2 to 4.5, firstInt is
        // 2 and lastInt is 5. The loop then reads scans 2 to 4 (8, 3, 9), so the minimum is 3,
        // scans 1 to 5 qualify as range (1,5), and the filter spans 3 to 9.
        var firstInt = (int)Math.Floor((double)ChromatogramAnnotations.Last().X1);
        var lastInt = (int)Math.Ceiling((double)ChromatogramAnnotations.Last().X2);
        try
        {
            // The selection's X values are one-based scan numbers and point i holds scan i+1, so
            // each scan is read at index scanNumber - 1. Ceiling makes the loop stop before lastInt.
            for (int scanNumber = Math.Max(firstInt, 1); scanNumber < lastInt; scanNumber++)
            {
                if ((double)yValues[scanNumber - 1] < minimumValue)
                {
                    minimumValue = (double)yValues[scanNumber - 1];
                }
            }
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }

        // If the selection loop read nothing, minimumValue is still double.MaxValue, no scan
        // qualifies, and the filter gets empty ranges and no boxes. Each stage has its own try, so
        // later stages still run on whatever values were reached.
        try
        {
            for (var i = 0; i < yValues.Count; i++)
            {
                if ((double)yValues[i] >= minimumValue)
                {
                    // One-based scan numbers are kept here, as in GetScanIndexesToInclude, and
                    // scans at or below 0 are skipped.
                    if (((int)xvalues[i]) > 0)
                    {
                        scanSet.Add(((int)xvalues[i]));
                    }
                }
            }
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }


        try
        {
            var annotationList = new List<BoxAnnotation>();

            // Box heights are copied from Last() before the transparent boxes are removed, so they
            // come from the selection box.
            filterRanges = GetDisplayRanges(scanSet);
            foreach (var range in filterRanges)
            {
                var includeScanRangeAnnotation = new BoxAnnotation
                {
                    Background = _includeColor,
                    X1 = range.Min,
                    X2 = range.Max,
                    Y1 = ChromatogramAnnotations.Last().Y1,
                    Y2 = ChromatogramAnnotations.Last().Y2
                };
                annotationList.Add(includeScanRangeAnnotation);
            }

            foreach (var annotation in GetAnnotationsToRemove(ChromatogramAnnotations))
            {
                ChromatogramAnnotations.Remove(annotation);
            }

            ChromatogramAnnotations.AddRange(annotationList);

            var filter = new IncludeIntFilterViewModel()
            {
                Type = UtilityService.ScanIonCount,
                IsIncludeFilter = true,
                Name = "Include " + UtilityService.ScanIonCount,
                Start = minimumValue,
                End = maximumValue,
                Ranges = filterRanges,
                Annotations = annotationList
            };
            PreviewFilters.Add(filter);
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }

        // This runs even if creating the filter threw above, so chromatogram exclude filters are
        // disabled in either case.
        ChromatogramExcludedIsEnabled = false;
    }

    public RelayCommand ExcludeMinimumPeakCountCommand { get; set; }

    /// <summary>
    /// The maximum count inside the selection becomes the ceiling, and every scan in the whole run
    /// at or below it is excluded. Start is fixed at 0.
    /// </summary>
    private void ExcludeMinimumPeakCountCommandAux()
    {
        var filterRanges = new List<Range>();
        var xvalues = ((IList)ChromatogramRenderableSeries.First().DataSeries.XValues);
        var yValues = ((IList)ChromatogramRenderableSeries.First().DataSeries.YValues);
        var firstInt = (int)Math.Floor((double)ChromatogramAnnotations.Last().X1);
        var lastInt = (int)Math.Ceiling((double)ChromatogramAnnotations.Last().X2);

        // Counts [5,8,3,9,7,2] with a selection from 5 to 6 read only scan 5, so the maximum is 7.
        // Scans 1, 3, 5 and 6 qualify, giving ranges (1,1), (3,3) and (5,6). If the loop reads
        // nothing, the maximum stays double.MinValue and no scan qualifies.
        double maximumValue = double.MinValue;

        // Selection bounds are one-based scan numbers, read at index i - 1; a selection past the
        // data throws, since this method has no try block.
        for (int i = Math.Max(firstInt, 1); i < lastInt; i++)
        {
            if ((double)yValues[i - 1] >= maximumValue)
            {
                maximumValue = (double)yValues[i - 1];
            }
        }


        var scanSetToInclude = new HashSet<int>();
        for (var i = 0; i < yValues.Count; i++)
        {
            if ((double)yValues[i] <= maximumValue)
            {
                if (((int)xvalues[i]) > 0)
                {
                    scanSetToInclude.Add(((int)xvalues[i]));
                }
            }
        }

        var annotationList = new List<BoxAnnotation>();

        filterRanges = GetDisplayRanges(scanSetToInclude);
        foreach (var range in filterRanges)
        {
            var includeScanRangeAnnotation = new BoxAnnotation
            {
                Background = _excludeColor,
                X1 = range.Min,
                X2 = range.Max,
                Y1 = ChromatogramAnnotations.Last().Y1,
                Y2 = ChromatogramAnnotations.Last().Y2
            };
            annotationList.Add(includeScanRangeAnnotation);
        }

        foreach (var annotation in GetAnnotationsToRemove(ChromatogramAnnotations))
        {
            ChromatogramAnnotations.Remove(annotation);
        }

        ChromatogramAnnotations.AddRange(annotationList);

        var filter = new ExcludeIntFilterViewModel()
        {
            Type = UtilityService.ScanIonCount,
            IsIncludeFilter = false,
            Name = "Exclude " + UtilityService.ScanIonCount,
            Start = 0,
            End = maximumValue,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        ChromatogramIncludedIsEnabled = false;
    }

    #endregion

    #region Spectrum

    public RelayCommand IncludeMzRangeCommand { get; set; }

    /// <summary>
    /// X1 and X2 are read before the transparent boxes are removed. The range built after the Add
    /// reads Last(), which is then the new box, so it holds the same X1 and X2.
    /// </summary>
    private void IncludeMzRangeCommandAux()
    {
        var filterRanges = new List<Range>();
        double firstDouble = (double)SpectrumAnnotations.Last().X1;
        double lastDouble = (double)SpectrumAnnotations.Last().X2;

        var annotationList = new List<BoxAnnotation>();
        var includeMzRangeAnnotation = new BoxAnnotation
        {
            Background = _includeColor,
            X1 = SpectrumAnnotations.Last().X1,
            X2 = SpectrumAnnotations.Last().X2,
            Y1 = 1000000000000,
            Y2 = 0
        };
        foreach (var annotation in GetAnnotationsToRemove(SpectrumAnnotations))
        {
            SpectrumAnnotations.Remove(annotation);
        }

        SpectrumAnnotations.Add(includeMzRangeAnnotation);
        annotationList.Add(includeMzRangeAnnotation);


        filterRanges.Add(new Range(
            (double)SpectrumAnnotations.Last().X1,
            (double)SpectrumAnnotations.Last().X2));

        var filter = new IncludeDoubleFilterViewModel()
        {
            Type = UtilityService.MZ,
            IsIncludeFilter = true,
            Name = "Include " + UtilityService.MZ,
            Start = firstDouble,
            End = lastDouble,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        SpectrumExcludedIsEnabled = false;
    }

    public RelayCommand ExcludeMzRangeCommand { get; set; }

    /// <summary>
    /// Exclude version of IncludeMzRangeCommandAux. It additionally appends the filter to the
    /// selected input's PreviewFilters, so SelectedProcessingWorkflowWizardInputViewModel must be
    /// set before this runs.
    /// </summary>
    private void ExcludeMzRangeCommandAux()
    {
        var filterRanges = new List<Range>();
        double firstDouble = (double)SpectrumAnnotations.Last().X1;
        double lastDouble = (double)SpectrumAnnotations.Last().X2;

        var annotationList = new List<BoxAnnotation>();
        var includeMzRangeAnnotation = new BoxAnnotation
        {
            Background = _excludeColor,
            X1 = SpectrumAnnotations.Last().X1,
            X2 = SpectrumAnnotations.Last().X2,
            Y1 = 1000000000000,
            Y2 = 0
        };

        foreach (var annotation in GetAnnotationsToRemove(SpectrumAnnotations))
        {
            SpectrumAnnotations.Remove(annotation);
        }

        SpectrumAnnotations.Add(includeMzRangeAnnotation);
        annotationList.Add(includeMzRangeAnnotation);


        filterRanges.Add(new Range(
            (double)SpectrumAnnotations.Last().X1,
            (double)SpectrumAnnotations.Last().X2));

        var filter = new ExcludeDoubleFilterViewModel()
        {
            Type = UtilityService.MZ,
            IsIncludeFilter = false,
            Name = "Exclude " + UtilityService.MZ,
            Start = firstDouble,
            End = lastDouble,
            Ranges = filterRanges,
            Annotations = annotationList
        };
        PreviewFilters.Add(filter);
        // When this line runs, the filter is already in this view model's PreviewFilters with its
        // box on the spectrum chart.
        SelectedProcessingWorkflowWizardInputViewModel.PreviewFilters.Add(filter);
        SpectrumIncludedIsEnabled = false;
    }

    #endregion

    #endregion

    /// <summary>
    /// Gets the annotations in the collection that have a transparent background.
    /// Annotations created with the create commands are never returned.
    /// </summary>
    /// <param name="annotationCollection"></param>
    /// <returns></returns>
    private List<BoxAnnotation> GetAnnotationsToRemove(AnnotationCollection annotationCollection)
    {
        // Backgrounds are compared by string form rather than by reference, so any SolidColorBrush
        // whose colour is Transparent matches. The foreach casts every annotation to BoxAnnotation
        // and throws for any other annotation type.
        var emptyColor = new SolidColorBrush(Colors.Transparent);
        List<BoxAnnotation> annotationsToRemove = new(0);
        foreach (BoxAnnotation annotation in annotationCollection)
        {
            if (annotation.Background.ToString() == emptyColor.ToString())
            {
                annotationsToRemove.Add(annotation);
            }
        }
        return annotationsToRemove;
    }


    /// <summary>
    /// Sorts the scan numbers and merges consecutive ones into inclusive runs. {7,3,4,5,9,10}
    /// becomes (3,5), (7,7) and (9,10), and an empty set gives an empty list.
    /// </summary>
    public List<Range> GetDisplayRanges(HashSet<int> scanNumbers)
    {

        int[] ints = scanNumbers.ToArray();
        Array.Sort(ints);

        List<Range> ranges = new List<Range>();

        for (int i = 0; i < ints.Length; i++)
        {
            int rangeMin = ints[i];
            int rangeMax = rangeMin;

            // The inner loop advances the same i while the next number is exactly one higher, so
            // the outer i++ resumes just after the run's last element.
            for (; i < ints.Length - 1 && ints[i] - ints[i + 1] == -1; i++)
                rangeMax = ints[i + 1];

            ranges.Add(new Range(rangeMin, rangeMax));
        }
        return ranges;
    }

    /// <summary>
    /// Same run merging, formatted as text: [7,3,4,5,9,10] gives "3 - 5", "7" and "9 - 10". The
    /// caller's array is sorted in place.
    /// </summary>
    public string[] GetDisplayRanges(int[] ints)
    {
        Array.Sort(ints);

        List<string> rangeStrings = new();

        for (int i = 0; i < ints.Length; i++)
        {
            int rangeMin = ints[i];
            int rangeMax = rangeMin;

            for (; i < ints.Length - 1 && ints[i] - ints[i + 1] == -1; i++)
                rangeMax = ints[i + 1];

            rangeStrings.Add(string.Format(rangeMax == rangeMin ? "{0}" : "{0} - {1}", rangeMin, rangeMax));
        }

        return rangeStrings.ToArray();
    }

    public RelayCommand ProcessInputDirectoryCommand { get; set; }

    /// <summary>
    /// Because Preview is awaited inside the try, its exceptions, including the thrown exception
    /// for i2ms inputs, reach this handler and are shown in a message box instead of escaping the
    /// async void method.
    /// </summary>
    public async void ProcessInputDirectoryCommandAux()
    {
        try
        {
            await Preview();
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }

    #region Chart Stuff

    public async Task Preview()
    {
        // Only the chromatogram series are cleared. Each call appends one more spectrum line
        // series bound to the same SpectralData.
        ChromatogramRenderableSeries.Clear();
        SpectrumRenderableSeries.Add(new LineRenderableSeriesViewModel
        {
            DataSeries = SpectralData,
            Stroke = Colors.Black,
        });

        var trendColor = (Color)ColorConverter.ConvertFromString("#8434ba");
        // This scatter series is added first on purpose: the ion-count filter code reads
        // ChromatogramRenderableSeries.First() and expects the raw points there, not the trend
        // line.
        ChromatogramRenderableSeries.Add(new XyScatterRenderableSeriesViewModel()
        {
            DataSeries = PreprocessedChartData,
            PointMarker = new EllipsePointMarker()
            {
                Height = 5,
                Width = 5,
                Opacity = 1.0,
                Fill = trendColor,
                Stroke = trendColor,
            },
            Stroke = trendColor,
        });

        ChromatogramRenderableSeries.Add(new LineRenderableSeriesViewModel()
        {
            StrokeThickness = 1,
            AntiAliasing = true,
            DataSeries = PreprocessedChartDataTrend,
            Stroke = trendColor
        });

        // Transients are read only while SpectralData is empty, so a second call after data has
        // arrived rebuilds the chart series without reading again. Inputs other than
        // SimpleProcessingWorkflowWizardInputViewModel read nothing.
        if (SpectralData.Count == 0)
        {
            if (SelectedProcessingWorkflowWizardInputViewModel is I2MSInputFileViewModel)
            {
                throw new Exception("Can't preview i2ms files?");
            }

            var previewFileViewModel = SelectedProcessingWorkflowWizardInputViewModel;
            if (previewFileViewModel is SimpleProcessingWorkflowWizardInputViewModel simple)
            {
                // The reading runs on a thread-pool task. The using declaration disposes the
                // provider when the lambda ends, after PreviewTransients returns.
                await Task.Run(() =>
                {
                    var reader = new StoriBytesReader(null, null);
                    using var storiBytesProvider = simple.GetStoriBytesProvider();

                    var validationResult =
                        new TransientDirectoryProcessor(null).ValidateTransients(
                            storiBytesProvider,
                            reader, default, null, null);

                    // Sets the Y range from the m/z bounds with 10% headroom. For a maximum m/z of
                    // 2000 the top is 2200, and UpdateSpectrum later replaces Max with an
                    // intensity-based value.
                    VisibleRangeY = new DoubleRange(validationResult.MinimumMz,
                        validationResult.MaximumMz * 1.1);

                    var rollingTransientPreview = new RollingTransientPreview();
                    // The handler is attached before PreviewTransients starts, so the first
                    // completed transient is already delivered to Preview_TransientReadCompleted.
                    rollingTransientPreview.TransientReadCompleted += Preview_TransientReadCompleted;
                    // The m/z window is widened to whole numbers: 399.6 to 2000.2 becomes 399 to
                    // 2001.
                    rollingTransientPreview.PreviewTransients(storiBytesProvider, reader,
                        Math.Floor(validationResult.MinimumMz),
                        Math.Ceiling(validationResult.MaximumMz), default, null);
                });
            }
        }
    }

    /// <summary>
    /// Each completed transient is numbered by a running count starting at 1, which becomes the
    /// one-based scan X that the filters take as the scan number. count is never reset, so repeated
    /// previews continue the numbering.
    /// </summary>
    private void Preview_TransientReadCompleted(object sender, TransientPreviewEventArgs e)
    {
        count++;
        UpdateChromatogram(count, e.PeakCount);
        UpdateSpectrum(e.EnsembleSpectrum, e.MaxIntensity);
    }

    /// <summary>
    /// The whole trend is recomputed from every point so far and swapped in after each new point.
    /// The zoom-to-extents is queued on the viewport manager at render priority so the axes follow
    /// the growing data.
    /// </summary>
    private void UpdateChromatogram(int index, int preprocessedCount)
    {
        PreprocessedChartData.Append(index, preprocessedCount);
        var trendPoints = GenerateTrendPoints(PreprocessedChartData);
        PreprocessedChartDataTrend.Clear();
        PreprocessedChartDataTrend.Append(trendPoints.XValues, trendPoints.YValues);
        ChromatogramViewportManager.BeginInvoke(() =>
        {
            ChromatogramViewportManager.AnimateZoomExtents(TimeSpan.FromMilliseconds(250));
        }, DispatchPriority.Render);
    }

    /// <summary>
    /// Plain holder for the trend X and Y lists returned by GenerateTrendPoints.
    /// </summary>
    public struct XyValues
    {
        public IList<int> XValues;
        public IList<double> YValues;
    }

    /// <summary>
    /// Uses SciChart's moving-average filter with a window of 5, then copies its values into new
    /// lists, casting X back to int to match the chromatogram series types.
    /// </summary>
    public XyValues GenerateTrendPoints(XyDataSeries<int, double> chartData)
    {
        var movingAverageFilter = chartData.ToMovingAverage(5);

        var trendData = new XyValues
        {
            XValues = new List<int>(),
            YValues = new List<double>()
        };
        for (int i = 0; i < movingAverageFilter.XValues.Count; i++)
        {
            trendData.XValues.Add((int)movingAverageFilter.XValues[i]);
            trendData.YValues.Add((double)movingAverageFilter.YValues[i]);
        }

        return trendData;
    }

    private int count;

    /// <summary>
    /// SuspendUpdates groups the clear and the append into one redraw when the block ends. Only the
    /// latest ensemble is shown; earlier spectra are discarded.
    /// </summary>
    private void UpdateSpectrum(IProfileSpectrum spectrum, double maxIntensity)
    {
        using (SpectralData.SuspendUpdates())
        {
            SpectralData.Clear();
            SpectralData.Append(spectrum.GetMz(), spectrum.GetIntensity());
            // Min is kept and Max becomes 1.1 times the maximum intensity, so 5e6 gives 5.5e6.
            // VisibleRangeY must already be set, which Preview does before it starts reading.
            VisibleRangeY = new DoubleRange((double)VisibleRangeY.Min, maxIntensity * 1.1);
        }
    }

    #endregion

    #endregion
}
