/*
 * Turns a normal mode and a start/end pair into the data range a plotted trace is drawn over.
 * SetScalingMode stores the pair as percentages or as absolute intensities depending on the mode.
 * GetScalingMode and GetScalingModeExtended convert the stored values back into data values using
 * the trace's base, its absolute base or the maximum in the displayed range. The base and the
 * minimum can be frozen by counted LockBase/LockMin calls matched by UnlockBase/UnlockMin, and
 * TraceBaseValue and GetMinimum return the frozen values while a count is positive. Derived
 * classes supply the data limits, the cursor input types and SetRange, and may expose segments
 * through the indexer that SetTraceScalingMode walks.
 */
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore;

public abstract class TraceBase : DrawnRectangle
{
    /// <summary>
    /// Result of GetScalingMode: ScaleFrom and ScaleTo are data values, while MinPercent and
    /// MaxPercent are the stored percentages, returned even in Absolute mode.
    /// </summary>
    public class ScalingInfo
    {
        public BaseMode BaseMode { get; set; }

        public NormalMode NormalMode { get; set; }

        public double ScaleFrom { get; set; }

        public double ScaleTo { get; set; }

        public double MinPercent { get; set; }

        public double MaxPercent { get; set; }

        /// <summary>
        /// Width of the scaled span; for example, ScaleFrom 20 and ScaleTo 500 give 480, and the
        /// value is negative if ScaleTo is below ScaleFrom.
        /// </summary>
        public double IntensityRange => ScaleTo - ScaleFrom;
    }

    public const int MaximumSupportedSegments = 100;

    /// <summary>
    /// Number of segments SetTraceScalingMode reads through the indexer; it starts at 1, so a plain
    /// trace scales itself as its only segment.
    /// </summary>
    private int _numberOfSegments = 1;

    private bool _percentYScale = true;

    private CursorRegion _cursorRegion;

    private CursorRegion.TraceType _traceType;

    private NormalMode _normalMode;

    private double _endPercent = 100.0;

    private double _endIntensity;

    private double _startIntensity;

    private double _startPercent;

    /// <summary>
    /// Nesting count for LockBase; the base is captured only when the count goes from 0 to 1 and
    /// stays frozen while the count is above zero.
    /// </summary>
    private int _lockBaseCount;

    private double _lockedBase;

    private int _lockMinimumCount;

    private double _lockedMin;

    // Maintain amplify setting when the range changes.
    private Amplify _amplify = new Amplify();

    private IonMarker _ionMarker = new IonMarker();

    private List<IAnnotations> _annotationList = new List<IAnnotations>();

    internal TraceDrawDetails DrawDetails { get; private set; }

    public int NumberOfSegments
    {
        get => _numberOfSegments;
        set => _numberOfSegments = value;
    }

    public CursorRegion.TraceType TraceType
    {
        get => _traceType;
        set => _traceType = value;
    }

    public bool PercentYScale
    {
        get => _percentYScale;
        set => _percentYScale = value;
    }

    public bool HasCustomUnits { get; set; }

    public string CustomUnits { get; set; }

    public bool ExponentialYScale { get; set; }

    public bool AbsoluteScale { get; set; }

    protected int ScanIndex { get; set; }

    /// <summary>
    /// Pixels per data unit; for example, a range of 50 over 200 pixels gives 4, and a zero data
    /// range returns 0 instead of dividing.
    /// </summary>
    internal static double ScaleFactorDataToPixels(double dataRange, int pixelRange)
    {
        return (dataRange != 0.0) ? ((double)pixelRange / dataRange) : 0.0;
    }

    public PlotRectangle LabelRectangleRegion { get; set; }

    protected GraphicMarkerList TraceMarker { get; set; }

    protected IonMarkerList TraceIonMarker { get; set; }

    public Collision Collision { get; set; }

    public ClashBox ClashBox { get; set; }

    protected double NormalizeFullDataValue { get; set; }

    protected double NormalizeFullDataMinValue { get; set; }

    protected double NormalizeToDisplayRangeDataValue { get; set; }

    protected double NormalizeToDisplayRangeDataMinValue { get; set; }

    protected double NormalizeToAltRangeDataValue { get; set; }

    protected double NormalizeToAltRangeDataMinValue { get; set; }

    protected bool NormalizeFullValid { get; set; }

    protected bool NormalizeFullMinValid { get; set; }

    protected bool NormalizeToDisplayRangeValid { get; set; }

    protected bool NormalizeToDisplayRangeMinValid { get; set; }

    protected bool NormalizeToAltRangeValid { get; set; }

    protected bool NormalizeToAltRangeMinValid { get; set; }

    protected bool PositiveDataOnly { get; set; }

    internal BaseMode BaseModeForTrace { get; set; }

    // Maintain amplify setting when the range changes.
    public Amplify Amplifier
    {
        get => _amplify;
        set => _amplify = value;
    }

    internal IonMarker IonMarkers
    {
        get => _ionMarker;
        set => _ionMarker = value;
    }

    public string Title { get; set; }

    public string TopTitle { get; set; }

    public int TraceNumber { get; set; }

    public bool Highlight { get; set; }

    public int TraceId { get; set; }

    public string Name { get; set; }

    public PlotColor TraceColor { get; set; }


    public List<IAnnotations> AnnotationList
    {
        get => _annotationList;
        set => _annotationList = value;
    }

    public IPeakLabelBuilder PeakLabelBuilderInterface { get; set; }

    public CursorRegion PlottedRegion
    {
        get => _cursorRegion;
        set => _cursorRegion = value;
    }

    public List<GraphicMarkerBase> RenderedMarkers { get; set; }

    /// <summary>
    /// Starts in PercentBase mode at 0 to 100 percent, with absolute intensities 0 to 1, so
    /// GetScalingMode gives the full base range before any SetScalingMode call.
    /// </summary>
    protected TraceBase()
    {
        TraceColor = PlotColor.Black;
        RectangleRegion = new PlotRectangle(1, 1, 1, 1);

        BaseModeForTrace = BaseMode.LargestAltRange;
        _endIntensity = 1.0;
        _endPercent = 100.0;
        _normalMode = NormalMode.PercentBase;

        DrawDetails = new TraceDrawDetails();
    }

    /// <summary>
    /// The new region is also stored as PlottedRegion, so the returned object and PlottedRegion are
    /// the same instance until either is replaced.
    /// </summary>
    public CursorRegion CreateCursorRegion(PlotRectangle outer, PlotRectangle inner, double left, double right, double bottom, double top, double skew, double toPercent)
    {
        _cursorRegion = new CursorRegion(TraceXValueType(), TraceYValueType(), left, right, bottom, top, _traceType, toPercent, Name, TraceNumber)
        {
            Outer = outer,
            Inner = inner,
            Skew = skew,
            TraceId = TraceId,
        };
        return _cursorRegion;
    }

    public void SetRange(double start, double end)
    {
        SetRange(start, end, 0, 0);
    }

    public abstract void SetRange(double start, double end, double altStart, double altEnd);

    public virtual void SetIndexRange(int start, int end)
    {
    }

    public abstract CursorRegion.CursorInputType TraceXValueType();

    public abstract CursorRegion.CursorInputType TraceYValueType();

    public virtual CursorRegion.CursorInputType TraceZValueType()
    {
        return CursorRegion.CursorInputType.CursorNone;
    }

    /// <summary>
    /// The base returns this for every index, so a single trace acts as its own segment.
    /// </summary>
    public virtual TraceBase this[int index] => this;

    public virtual bool DoSegmentedDisplay()
    {
        return false;
    }

    public abstract double MaximumYdataValue();
    public abstract double MaximumYdataValueInDisplayedRange();


    public abstract DoubleRange LimitsOfY();
    protected abstract double MinimumYdataValue();

    public abstract bool CanHaveNegativePeaks { get; }

    public abstract double TraceMinimumXdata();

    public abstract double TraceMaximumXdata();

    /// <summary>
    /// The highlight is drawn into LabelRectangleRegion rather than the trace's own region, and
    /// only when Highlight is set and HighlightShade is positive.
    /// </summary>
    public override void DrawHighlight(IPlotRender graphics)
    {
        if (Highlight && (HighlightShade > 0))
        {
            var rectangle = new DrawnRectangle { BackgroundColor = BackgroundColor, HighlightShade = HighlightShade, RectangleRegion = LabelRectangleRegion };

            rectangle.DrawHighlight(graphics);
        }
    }

    /// <summary>
    /// Only the first call in a nest captures MaximumYdataValue; later calls only raise the count,
    /// so the first captured value holds until the matching unlocks bring the count back to zero.
    /// </summary>
    public virtual void LockBase()
    {
        if (_lockBaseCount++ == 0)
        {
            _lockedBase = MaximumYdataValue();
        }
    }

    /// <summary>
    /// Works like LockBase(), but the first call in a nest freezes the given value; a value passed
    /// to a nested call is ignored.
    /// </summary>
    public virtual void LockBase(double lockToValue)
    {
        if (_lockBaseCount++ == 0)
        {
            _lockedBase = lockToValue;
        }
    }

    /// <summary>
    /// The count is not clamped at zero. After one extra unlock it is -1, the next lock raises it
    /// to 0 without capturing, and TraceBaseValue reads live data while the count is not positive.
    /// </summary>
    public virtual void UnlockBase()
    {
        _lockBaseCount--;
    }

    public virtual void LockMin()
    {
        if (_lockMinimumCount++ == 0)
        {
            _lockedMin = MinimumYdataValue();
        }
    }

    public virtual void LockMin(double lockToValue)
    {
        if (_lockMinimumCount++ == 0)
        {
            _lockedMin = lockToValue;
        }
    }

    public virtual void UnlockMin()
    {
        _lockMinimumCount--;
    }

    public double TraceBaseValue()
    {
        if (_lockBaseCount <= 0)
        {
            return MaximumYdataValue();
        }

        return _lockedBase;
    }

    ///<summary>A caller that wants min/max data can use GetMinimum as it accounts for the minimum lock</summary>
    public double GetMinimum()
    {
        if (_lockMinimumCount <= 0)
        {
            return MinimumYdataValue();
        }

        return _lockedMin;
    }

    /// <summary>
    /// With neither lock active, the result is the larger magnitude of the Y limits; for example,
    /// limits -30 to 20 give 30. Once either lock is active, the locked-or-live base and minimum
    /// are used instead, and for positive-only data only the base is used.
    /// </summary>
    public double TraceAbsoluteBase()
    {
        if ((_lockBaseCount == 0) && (_lockMinimumCount == 0))
        {
            var limits = LimitsOfY();
            return Math.Max(Math.Abs(limits.Low), Math.Abs(limits.High));
        }

        if (PositiveDataOnly)
        {
            return TraceBaseValue();
        }

        var absMax = Math.Abs(TraceBaseValue());
        var absMin = Math.Abs(GetMinimum());
        return absMax > absMin ? absMax : absMin;
    }

    /// <summary>
    /// Start and end are stored as percentages for PercentBase and LocalMaximum and as intensities
    /// for Absolute; a mode with no case here only changes _normalMode.
    /// </summary>
    public void SetScalingMode(NormalMode newNormalMode, double start, double end)
    {
        _normalMode = newNormalMode;
        switch (newNormalMode)
        {
            case NormalMode.PercentBase:
            case NormalMode.LocalMaximum:
                _startPercent = start;
                _endPercent = end;
                break;

            case NormalMode.Absolute:
                _startIntensity = start;
                _endIntensity = end;
                break;

            // AutoZero first expresses the minimum and the base as percentages of the absolute
            // base, using 1 when that is not positive, then narrows that span by start and end
            // read as percentages of it. Example: minimum -50, base 100 and absolute base 100 give
            // -50 and 100; with start 10 and end 90, ppp is 1.5, the end becomes -50 + 135 = 85
            // and the start becomes -50 + 15 = -35.
            case NormalMode.AutoZero:
                var minimum = GetMinimum();
                var baseValue = TraceBaseValue();
                var absoluteBase = TraceAbsoluteBase();
                var range = absoluteBase > 0 ? absoluteBase : 1;

                _startPercent = minimum * 100 / range;
                _endPercent = baseValue * 100 / range;

                var ppp = (_endPercent - _startPercent) / 100;

                // We have to stagger the dislayed base/min almost but not quite uniformly, and we need to account for that here.
                //This guard will help for start == 0 && end = 100 case
                if (Math.Abs(end - 100) > 1e-9)
                {
                    // This runs before _startPercent moves, so the end is measured from the
                    // unshifted start. The guard skips end 100, where the step would give back the
                    // same value.
                    _endPercent = _startPercent + (ppp * end);
                }

                if (Math.Abs(start - 0) > 1e-9)
                {
                    _startPercent += ppp * start;
                }
                break;
        }
    }

    /// <summary>
    /// Brings every segment onto a common axis. Each segment's start and end are multiplied by the
    /// largest segment base divided by its own base, and a non-positive base keeps a factor of 1.
    /// Example: bases 200 and 50 give factors 1 and 4, so an axis of 0 to 100 becomes 0 to 400 for
    /// the second segment.
    /// </summary>
    public void SetTraceScalingMode(double yaxisMinimum, double yaxisMaximum, NormalMode normalMode)
    {
        var max = -1e50;
        var bases = new double[NumberOfSegments];

        for (var segmentNr = 0; segmentNr < NumberOfSegments; segmentNr++)
        {
            bases[segmentNr] = this[segmentNr].TraceBaseValue();
            max = Math.Max(max, bases[segmentNr]);
        }

        for (var segmentNr = 0; segmentNr < NumberOfSegments; segmentNr++)
        {
            var factor = bases[segmentNr] > 0 ? max / bases[segmentNr] : 1;
            this[segmentNr].SetScalingMode(normalMode, yaxisMinimum * factor, yaxisMaximum * factor);
        }
    }

    /// <summary>
    /// PercentBase and AutoZero take percentages of TraceAbsoluteBase, LocalMaximum takes them of
    /// the maximum in the displayed range, and Absolute returns the stored intensities. Example: an
    /// absolute base of 2000 with 10 to 50 percent gives 200 to 1000.
    /// </summary>
    public ScalingInfo GetScalingMode()
    {
        var info = new ScalingInfo
        {
            NormalMode = _normalMode,
            BaseMode = BaseModeForTrace,
        };

        switch (_normalMode)
        {
            case NormalMode.PercentBase:
            {
                var onePercent = TraceAbsoluteBase() / 100.0;
                info.ScaleFrom = onePercent * _startPercent;
                info.ScaleTo = onePercent * _endPercent;
                break;
            }

            case NormalMode.Absolute:
                info.ScaleFrom = _startIntensity;
                info.ScaleTo = _endIntensity;
                break;

            case NormalMode.AutoZero:
            {
                var onePercent = TraceAbsoluteBase() / 100.0;
                info.ScaleFrom = onePercent * _startPercent;
                info.ScaleTo = onePercent * _endPercent;
                break;
            }

            case NormalMode.LocalMaximum:
            {
                var onePercent = MaximumYdataValueInDisplayedRange() / 100.0;
                info.ScaleFrom = onePercent * _startPercent;
                info.ScaleTo = onePercent * _endPercent;
                break;
            }
        }

        info.MinPercent = _startPercent;
        info.MaxPercent = _endPercent;

        return info;
    }

    /// <summary>
    /// Performs the same conversion as GetScalingMode, but absoluteBase here is the larger
    /// magnitude of the locked-or-live base and minimum even when nothing is locked, where
    /// GetScalingMode uses the Y limits instead. Intensities stay 0 for a mode with no case.
    /// </summary>
    internal void GetScalingModeExtended(out NormalMode normalMode, out BaseMode baseMode, out double startIntensity, out double endIntensity, out double startPercent, out double endPercent,
        out double minValue, out double maxValue, out double absoluteBase)
    {
        normalMode = _normalMode;
        baseMode = BaseModeForTrace;

        maxValue = TraceBaseValue();
        minValue = GetMinimum();

        absoluteBase = Math.Abs(maxValue) > Math.Abs(minValue) ? Math.Abs(maxValue) : Math.Abs(minValue);

        startIntensity = 0.0;
        endIntensity = 0.0;
        switch (normalMode)
        {
            case NormalMode.PercentBase:
            {
                var onePercent = absoluteBase / 100.0;
                startIntensity = onePercent * _startPercent;
                endIntensity = onePercent * _endPercent;
                break;
            }

            case NormalMode.Absolute:
                startIntensity = _startIntensity;
                endIntensity = _endIntensity;
                break;

            case NormalMode.AutoZero:
            {
                var onePercent = absoluteBase / 100.0;
                startIntensity = onePercent * _startPercent;
                endIntensity = onePercent * _endPercent;
                break;
            }

            case NormalMode.LocalMaximum:
            {
                var onePercent = MaximumYdataValueInDisplayedRange() / 100.0;
                startIntensity = onePercent * _startPercent;
                endIntensity = onePercent * _endPercent;
                break;
            }
        }

        startPercent = _startPercent;
        endPercent = _endPercent;
    }

    /// <summary>
    /// An annotation whose Trace differs from this trace's TraceId is dropped without notice, so
    /// TraceId must be set before annotations are added; a null item throws on the Trace access.
    /// </summary>
    public void AddAnnotation(IAnnotations annotationItem)
    {
        if (annotationItem.Trace == TraceId)
        {
            _annotationList.Add(annotationItem);
        }
    }

    public void ClearAnnotation()
    {
        _annotationList.Clear();
    }

    internal void InvalidateNormalization()
    {
        // Just invalidate cached results -- they'll be recalculated as needed
        NormalizeFullValid = false;
        NormalizeToDisplayRangeValid = false;
        NormalizeToAltRangeValid = false;
        NormalizeToAltRangeMinValid = false;
    }

    public bool TitleHasFormula { get; set; }

    public int TotalTraces { get; internal set; }
}
