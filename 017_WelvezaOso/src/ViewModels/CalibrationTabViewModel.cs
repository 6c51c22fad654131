/*
 * Backs the calibration tab with two SciChart plots fed by messenger traffic. A
 * CalibrationResetMessage, moved onto the UI thread, rebuilds the calibration plot. That plot
 * shows the mean slope per charge state with standard-deviation error bars, a least-squares line
 * through the origin, and the fitted CalibrationSlope and RSquared. An IonsResetMessage only
 * stores the ion list; RunAutocalibrationCommand later scores that list on worker threads,
 * starting from InitialCoefficient, and draws score against coefficient with a vertical line at
 * the picked coefficient. The plots meet through CalibrationSlope: the autocalibration plot adds a
 * red "Manual" line only if a calibration fit has first set it to a non-zero value.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MathNet.Numerics;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.IO;
using Welveza.Oso.Messages;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.ViewportManagers;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace Welveza.Oso.ViewModels;
public class CalibrationTabViewModel : ChildObservableObject
{
    /// <summary>
    /// Passes a null MainViewModel and registers no messages; the command, the plot collections and
    /// the viewport managers stay null on an instance built this way.
    /// </summary>
    public CalibrationTabViewModel() : base(null, "Test Calibration", "")
    {
    }


    public CalibrationTabViewModel(MainViewModel mainViewModel, string tabName, string imageSource) : base(mainViewModel, tabName, imageSource)
    {
        // Weak registration lets the messenger drop this view model once nothing else holds it;
        // the handler receives the recipient as r, so the lambdas capture nothing.
        WeakReferenceMessenger.Default.Register<CalibrationTabViewModel, CalibrationResetMessage>(this, (r, m) => r.CalibrationResetHandler(m));
        WeakReferenceMessenger.Default.Register<CalibrationTabViewModel, IonsResetMessage>(this, (r, m) => r.IonsResetHandler(m));
        InitializeCommands();

        // The collections are created once and afterwards only cleared and filled, so chart
        // bindings keep pointing at the same instances.
        CalibrationRenderableSeries = [];
        CalibrationViewportManager = new DefaultViewportManager();

        AutocalibrationViewportManager = new DefaultViewportManager();
        AutocalibrationRenderableSeries = [];
        AutocalibrationAnnotations = [];
    }

    private void InitializeCommands()
    {
        RunAutocalibrationCommand = new RelayCommand(RunAutocalibrationCommandAux);
    }

    public RelayCommand RunAutocalibrationCommand { get; set; }
    /// <summary>
    /// async void, so exceptions from the background work are not observed by any caller. They are
    /// reported to the user, and IsAutocalibrationRunning is reset in every case.
    /// </summary>
    private async void RunAutocalibrationCommandAux()
    {
        // The setter also notifies CanRunAutocalibration, which reads false for the whole run.
        IsAutocalibrationRunning = true;
        try
        {
            // Old results are removed before the work starts, so a run that throws leaves both
            // collections empty.
            AutocalibrationRenderableSeries.Clear();
            AutocalibrationAnnotations.Clear();

            var autocalibration = new Autocalibration(InitialCoefficient);

            // CachedIons is read inside the lambda on the worker thread, so the run uses whatever
            // ion list is cached when the task starts; before any IonsResetMessage that is an
            // empty span. When the command is invoked from the UI thread, each await resumes
            // there, so the collections are only touched on that thread.
            var scores = await Task.Run(() => autocalibration.BootStrap(CachedIons.Span, 0.75, 1.33, 0.0025));

            // The coefficient is picked in a second background step, from the finished score list.
            var coefficientPicked = await Task.Run(() => Autocalibration.FindCoefficient(scores, 9));

            CreateAutocalibrationPlot(scores, coefficientPicked);

            HasAutocalibrationData = true;
        }
        catch (Exception ex)
        {
            // Only the exception message is shown; HasAutocalibrationData keeps whatever value it
            // had before this run.
            MessageBox.Show(ex.Message, "Autocalibration");
        }
        finally
        {
            IsAutocalibrationRunning = false;
        }
    }

    private async void CalibrationResetHandler(CalibrationResetMessage message)
    {
        // Messages may be sent from any thread, and the rebuild changes collections bound to the
        // UI, so it is queued on the dispatcher.
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            CreateCalibrationPlot(message.CalibrationChargeStates);
        });
    }

    private void IonsResetHandler(IonsResetMessage message)
    {
        // Writes the field directly, bypassing the setter, so no PropertyChanged for CachedIons is
        // raised and no dispatcher hop is made.
        _cachedIons = message.Ions;
    }

    public void CreateCalibrationPlot(ICollection<CalibrationChargeState> calibrationIons)
    {
        // Cleared before the input check, so null or empty input leaves an empty chart while
        // CalibrationSlope and RSquared keep their previous values.
        CalibrationRenderableSeries.Clear();

        if (calibrationIons is null || calibrationIons.Count == 0)
            return;

        var dataSeries = new HlcDataSeries<double, double>();
        var chargeSeries = new XyDataSeries<double, double>();

        List<double> chargeStates = [];
        List<double> slopes = [];
        List<double> slopesLow = [];
        List<double> slopesHigh = [];

        // Sorting by charge keeps the X values ascending in every series built from these lists.
        foreach (var calIon in calibrationIons.OrderBy(x => x.Charge))
        {
            chargeStates.Add(calIon.Charge);
            slopes.Add(calIon.MeanSlope);
            // Each error bar spans one standard deviation either side of the mean, e.g. mean 10
            // with deviation 2 gives 8 to 12.
            slopesLow.Add(calIon.MeanSlope - calIon.StandardDeviation);
            slopesHigh.Add(calIon.MeanSlope + calIon.StandardDeviation);
        }

        chargeSeries.Append(chargeStates, slopes);
        // HlcDataSeries takes the high values before the low values, hence slopesHigh then
        // slopesLow.
        dataSeries.Append(chargeStates, slopes, slopesHigh, slopesLow);

        // The single basis function x => x fits slope = a * charge with no intercept, so the line
        // passes through the origin. Least squares gives a = Σxy / Σx², e.g. charges 1 and 2 with
        // slopes 10 and 22 give 54 / 5 = 10.8.
        var coefs = Fit.LinearCombination(chargeStates.ToArray(), slopes.ToArray(), [(x => x)]);

        CalibrationSlope = coefs[0];

        var trendlineX = new List<double>();
        var trendlineY = new List<double>();
        var trendlineSeries = new XyDataSeries<double, double>();
        // The line is evaluated only at the measured charge states, so trendlineY also serves as
        // the fitted values for RSquared.
        foreach (var x in chargeStates)
        {
            trendlineX.Add(x);
            trendlineY.Add(x * coefs[0]);
        }
        trendlineSeries.Append(trendlineX, trendlineY);



        // Added first, so the error-bar series added after it is drawn on top.
        CalibrationRenderableSeries.Add(new LineRenderableSeriesViewModel()
        {
            DataSeries = trendlineSeries,
            Stroke = App.GetColor("DefaultColorScheme25")
        });


        CalibrationRenderableSeries.Add(new ErrorBarsRenderableSeriesViewModel()
        {
            DataSeries = dataSeries,
            PointMarker = new EllipsePointMarker()
            {
                Height = 10,
                Width = 10,
                Opacity = 1,
                Fill = App.GetColor("DefaultColorScheme100"),
                Stroke = App.GetColor("DefaultColorScheme100"),
            },
            Stroke = App.GetColor("DefaultColorScheme100"),
            IsSelected = true,
        });


        // Compares the fitted values with the measured mean slopes point by point, both in charge
        // order.
        RSquared = GoodnessOfFit.CoefficientOfDetermination(trendlineY, slopes);
        // The zoom is queued at background priority so it runs after the new series are rendered.
        CalibrationViewportManager.BeginInvoke(() =>
        {
            CalibrationViewportManager.AnimateZoomExtents(TimeSpan.FromMilliseconds(250));
        }, DispatchPriority.Background);
    }

    /// <summary>
    /// Appends to the existing collections without clearing them; RunAutocalibrationCommandAux
    /// clears them beforehand. Coefficients go on X and scores on Y.
    /// </summary>
    public void CreateAutocalibrationPlot(List<ScorePair> scores, double coefficientPicked)
    {
        var autocalibrationColor = MainViewModel.MainColorDark;
        var metaDeconvolutionColor = MainViewModel.MainColorDark;

        // Create the line series
        XyDataSeries<double> autocalibrationSeries = new(scores.Count);
        foreach (var scorePair in scores)
        {
            autocalibrationSeries.Append(scorePair.Coefficient, scorePair.Score);
        }
        AutocalibrationRenderableSeries.Add(new LineRenderableSeriesViewModel()
        {
            StrokeThickness = 1,
            Stroke = autocalibrationColor,
            DataSeries = autocalibrationSeries
        });
        // Y2 of double.MaxValue stretches the line over the whole vertical range. The n0 tooltip
        // rounds to a whole number with group separators, e.g. 12345.6 shows as 12,346 in an en-US
        // culture.
        AutocalibrationAnnotations.Add(new VerticalLineAnnotationViewModel()
        {
            ShowLabel = true,
            LabelValue = "Auto",
            Tooltip = $"{coefficientPicked:n0}",
            Stroke = metaDeconvolutionColor,
            StrokeThickness = 1,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)),
            X1 = coefficientPicked,
            X2 = coefficientPicked,
            Y1 = 0,
            Y2 = double.MaxValue,
        });


        // CalibrationSlope stays 0 until a calibration fit sets it, so the red Manual line appears
        // only after that, and not when the fit itself came out exactly 0.
        if (CalibrationSlope != 0)
        {
            AutocalibrationAnnotations.Add(new VerticalLineAnnotationViewModel()
            {
                ShowLabel = true,
                LabelValue = "Manual",
                Tooltip = $"{CalibrationSlope:n0}",
                Stroke = System.Windows.Media.Color.FromRgb(255, 0, 0),
                StrokeThickness = 1,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)),
                X1 = CalibrationSlope,
                X2 = CalibrationSlope,
                Y1 = 0,
                Y2 = double.MaxValue,
            });
        }

        // As with the calibration plot, the zoom is queued at background priority so it runs after
        // the new series and annotations render.
        AutocalibrationViewportManager.BeginInvoke(() =>
        {
            AutocalibrationViewportManager.AnimateZoomExtents(TimeSpan.FromMilliseconds(250));
        }, DispatchPriority.Background);

    }

    public ReadOnlyMemory<PlotIonInfo> CachedIons
    {
        get => _cachedIons;
        set
        {
            // ReadOnlyMemory equality compares the underlying object, start and length, not the
            // elements, so a memory over the same array and range counts as unchanged even if its
            // contents differ.
            if (_cachedIons.Equals(value))
                return;

            _cachedIons = value;
            OnPropertyChanged(CachedIonsPropertyName);

        }
    }
    /// <summary>
    /// Defaults to empty, which is what autocalibration scores until an IonsResetMessage arrives.
    /// </summary>
    private ReadOnlyMemory<PlotIonInfo> _cachedIons;

    public const string CachedIonsPropertyName = "CachedIons";

    public ObservableCollection<IRenderableSeriesViewModel> CalibrationRenderableSeries
    {
        get => _calibrationRenderableSeries;
        set
        {
            // The collection, array and IRange setters compare by reference, so mutating the
            // current instance raises nothing; only assigning a different instance notifies.
            if (_calibrationRenderableSeries == value)
                return;

            _calibrationRenderableSeries = value;
            OnPropertyChanged(CalibrationRenderableSeriesPropertyName);
        }
    }
    private ObservableCollection<IRenderableSeriesViewModel> _calibrationRenderableSeries;

    public const string CalibrationRenderableSeriesPropertyName = "CalibrationRenderableSeries";

    public double[] CalibrationSeriesXValues
    {
        get => _CalibrationSeriesXValues;
        set
        {
            if (_CalibrationSeriesXValues == value)
                return;

            _CalibrationSeriesXValues = value;
            OnPropertyChanged(CalibrationSeriesXValuesPropertyName);
        }
    }
    private double[] _CalibrationSeriesXValues;

    public const string CalibrationSeriesXValuesPropertyName = "CalibrationSeriesXValues";

    public double[] CalibrationSeriesYValues
    {
        get => _calibrationSeriesYValues;
        set
        {
            if (_calibrationSeriesYValues == value)
                return;

            _calibrationSeriesYValues = value;
            OnPropertyChanged(CalibrationSeriesYValuesPropertyName);
        }
    }
    private double[] _calibrationSeriesYValues;

    public const string CalibrationSeriesYValuesPropertyName = "CalibrationSeriesYValues";

    public IRange CalibrationVisibleRangeX
    {
        get => _calibrationVisibleRangeX;
        set
        {
            if (_calibrationVisibleRangeX == value)
                return;

            _calibrationVisibleRangeX = value;
            OnPropertyChanged(CalibrationVisibleRangeXPropertyName);
        }
    }
    private IRange _calibrationVisibleRangeX;

    public const string CalibrationVisibleRangeXPropertyName = "CalibrationVisibleRangeX";


    public IRange CalibrationVisibleRangeY
    {
        get => _calibrationVisibleRangeY;
        set
        {
            if (_calibrationVisibleRangeY == value)
                return;

            _calibrationVisibleRangeY = value;
            OnPropertyChanged(CalibrationVisibleRangeYPropertyName);
        }
    }
    private IRange _calibrationVisibleRangeY;

    public const string CalibrationVisibleRangeYPropertyName = "CalibrationVisibleRangeY";

    public IRange CalibrationVisibleRangeLimitX
    {
        get => _calibrationVisibleRangeLimitX;
        set
        {
            if (_calibrationVisibleRangeLimitX == value)
                return;

            _calibrationVisibleRangeLimitX = value;
            OnPropertyChanged(CalibrationVisibleRangeLimitXPropertyName);
        }
    }
    private IRange _calibrationVisibleRangeLimitX;

    public const string CalibrationVisibleRangeLimitXPropertyName = "CalibrationVisibleRangeLimitX";

    public IRange CalibrationVisibleRangeLimitY
    {
        get => _calibrationVisibleRangeLimitY;
        set
        {
            if (_calibrationVisibleRangeLimitY == value)
                return;

            _calibrationVisibleRangeLimitY = value;
            OnPropertyChanged(CalibrationVisibleRangeLimitYPropertyName);
        }
    }
    private IRange _calibrationVisibleRangeLimitY;

    public const string CalibrationVisibleRangeLimitYPropertyName = "CalibrationVisibleRangeLimitY";


    public double CalibrationSlope
    {
        get => _calibrationSlope;
        set
        {
            // Exact double comparison: any change in the fitted value, however small, raises a
            // notification.
            if (_calibrationSlope == value)
                return;

            _calibrationSlope = value;
            OnPropertyChanged(CalibrationSlopePropertyName);
        }
    }
    private double _calibrationSlope;

    public const string CalibrationSlopePropertyName = "CalibrationSlope";

    public double RSquared
    {
        get => _rSquared;
        set
        {
            if (_rSquared == value)
                return;

            _rSquared = value;
            OnPropertyChanged(RSquaredPropertyName);
        }
    }
    private double _rSquared;

    public const string RSquaredPropertyName = "RSquared";

    public IViewportManager CalibrationViewportManager
    {
        get => _calibrationViewportManager;
        set
        {
            if (_calibrationViewportManager == value)
                return;

            _calibrationViewportManager = value;
            OnPropertyChanged(CalibrationViewportManagerPropertyName);
        }
    }
    private IViewportManager _calibrationViewportManager;

    public const string CalibrationViewportManagerPropertyName = "CalibrationViewportManager";

    public IViewportManager AutocalibrationViewportManager
    {
        get => _AutocalibrationViewportManager;
        set
        {
            if (_AutocalibrationViewportManager == value)
                return;

            _AutocalibrationViewportManager = value;
            OnPropertyChanged(AutocalibrationViewportManagerPropertyName);
        }
    }
    private IViewportManager _AutocalibrationViewportManager;

    public const string AutocalibrationViewportManagerPropertyName = "AutocalibrationViewportManager";

    public ObservableCollection<IRenderableSeriesViewModel> AutocalibrationRenderableSeries
    {
        get => _autocalibrationRenderableSeries;
        set
        {
            if (_autocalibrationRenderableSeries == value)
                return;

            _autocalibrationRenderableSeries = value;
            OnPropertyChanged(AutocalibrationRenderableSeriesPropertyName);
        }
    }
    private ObservableCollection<IRenderableSeriesViewModel> _autocalibrationRenderableSeries;

    public const string AutocalibrationRenderableSeriesPropertyName = "AutocalibrationRenderableSeries";

    public ObservableCollection<IAnnotationViewModel> AutocalibrationAnnotations
    {
        get => _autocalibrationAnnotations;
        set
        {
            if (_autocalibrationAnnotations == value)
                return;

            _autocalibrationAnnotations = value;
            OnPropertyChanged(AutocalibrationAnnotationsPropertyName);
        }
    }
    private ObservableCollection<IAnnotationViewModel> _autocalibrationAnnotations;

    public const string AutocalibrationAnnotationsPropertyName = "AutocalibrationAnnotations";

    public bool HasAutocalibrationData
    {
        get => _hasAutocalibrationData;
        set
        {
            if (_hasAutocalibrationData == value)
                return;

            _hasAutocalibrationData = value;
            OnPropertyChanged(HasAutocalibrationDataPropertyName);
        }
    }
    private bool _hasAutocalibrationData;

    public const string HasAutocalibrationDataPropertyName = "HasAutocalibrationData";


    public bool IsAutocalibrationRunning
    {
        get => _isAutocalibrationRunning;
        set
        {
            if (_isAutocalibrationRunning == value)
                return;

            _isAutocalibrationRunning = value;
            OnPropertyChanged(IsAutocalibrationRunningPropertyName);
            // CanRunAutocalibration is computed and has no setter, so its change is announced
            // here.
            OnPropertyChanged("CanRunAutocalibration");
        }
    }
    private bool _isAutocalibrationRunning;

    public const string IsAutocalibrationRunningPropertyName = "IsAutocalibrationRunning";

    public bool CanRunAutocalibration => !IsAutocalibrationRunning;

    public double InitialCoefficient
    {
        get => _initialCoefficient;
        set
        {
            if (_initialCoefficient == value)
                return;

            _initialCoefficient = value;
            OnPropertyChanged(InitialCoefficientPropertyName);
        }
    }
    /// <summary>
    /// Evaluated once per instance, during construction.
    /// </summary>
    private double _initialCoefficient = UtilityService.GetDefaultCoefficient();

    public const string InitialCoefficientPropertyName = "InitialCoefficient";

}
