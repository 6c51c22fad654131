/*
 * Holds the display state shared by derived traces: a scaling mode that sets which intensity range
 * is shown, nested locks that freeze the base (maximum) and minimum Y values, annotations and the
 * cursor region last created. Derived classes supply the data extremes, range and value types
 * through the abstract members. The scaling methods read those extremes through TraceBaseValue,
 * GetMinimum and TraceAbsoluteBase, or through the same lock checks inline, so a held lock
 * replaces the live value. SetScalingMode stores the mode with its start and end values, and
 * GetScalingMode or GetScalingModeExtended turn them back into intensities against the current
 * base.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// That portion of a trace that is common to all traces.
    /// </summary>
    internal abstract class TraceBase : DrawnRectangle
    {
        public const int MaximumSupportedSegments = 100;
        private CursorRegion _cursorRegion;
        private CursorRegion.TraceType _traceType;
        private NormalMode _normalMode;
        /// <summary>
        /// Intensities are read only in Absolute mode; the percent pair serves PercentBase and
        /// AutoZero and defaults to 0 to 100.
        /// </summary>
        private double _endIntensity;
        private double _startIntensity;
        private double _startPercent;
        private double _endPercent = 100.0;
        /// <summary>
        /// Lock counters allow nesting: a value is captured only when a counter goes from zero to
        /// one, and a count of zero or less means the live data value is used.
        /// </summary>
        private int _lockBaseCount;
        private double _lockedBase;
        private int _lockMinimumCount;
        private double _lockedMin;
        private Amplify _amplify = new Amplify();
        private IonMarker _ionMarker = new IonMarker();
        private List<TextLabel> _annotationList = new List<TextLabel>();
        private IPeakLabelBuilder _peakLabelBuilderInterface;
        private int _numberOfSegments = 1;
        private bool _percentYScale = true;

        /// <summary>
        /// Returns Maximum Y Data Value among all data points
        /// </summary>
        /// <returns>Maximum Y Data Value</returns>
        internal abstract double MaximumYdataValue();
        protected abstract double MinimumYdataValue();
        public abstract void SetRange(double start, double end, double altStart, double altEnd);
        public abstract CursorRegion.CursorInputType TraceXValueType();
        public abstract CursorRegion.CursorInputType TraceYValueType();
        public abstract double TraceMinimumXdata();
        public abstract double TraceMaximumXdata();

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
        public string CustomUnits { get; set; } = string.Empty;

        public bool ExponentialYScale { get; set; }

        protected int ScanIndex { get; set; }

        public Rectangle LabelRectangleRegion { get; set; }
        protected GraphicMarkerList TraceMarker { get; set; }
        protected IonMarkerList traceIonMarker { get; set; }
        public Collision Collision { get; set; }
        public ClashBox ClashBox { get; set; }

        protected double NormalizeFullDataValue { get; set; }
        protected double NormalizeToDisplayRangeDataValue { get; set; }
        protected double NormalizeToAltRangeDataValue { get; set; }
        protected bool NormalizeFullValid { get; set; }
        protected bool NormalizeToDisplayRangeValid { get; set; }
        protected bool NormalizeToAltRangeValid { get; set; }
        internal BaseMode BaseModeForTrace { get; set; }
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
        public Color TraceColor { get; set; }
        public List<TextLabel> AnnotationList
        {
            get => _annotationList;
            set => _annotationList = value;
        }

        public IPeakLabelBuilder PeakLabelBuilderInterface
        {
            get => _peakLabelBuilderInterface;
            set => _peakLabelBuilderInterface = value;
        }

        public CursorRegion PlottedRegion
        {
            get => _cursorRegion;
            set => _cursorRegion = value;
        }

        /// <summary>
        /// Stores the new region so PlottedRegion returns it until the next call; the X and Y value
        /// types come from the derived trace.
        /// </summary>
        public CursorRegion CreateCursorRegion(
            Rectangle outer,
            Rectangle inner,
            double left,
            double right,
            double bottom,
            double top,
            double skew,
            double toPercent)
        {
            _cursorRegion = new CursorRegion(
                TraceXValueType(),
                TraceYValueType(),
                left,
                right,
                bottom,
                top,
                _traceType,
                toPercent,
                Name,
                TraceNumber)
            {
                Outer = outer,
                Inner = inner,
                Skew = skew,
                TraceId = TraceId
            };
            return _cursorRegion;
        }

        /// <summary>
        /// Ignores the index and returns this trace; derived traces may override it.
        /// </summary>
        public virtual TraceBase this[int index] => this;

        protected TraceBase()
        {
            TraceColor = Color.Black;
            RectangleRegion = new Rectangle(1, 1, 1, 1); // Will be replaced eventually.
            BaseModeForTrace = BaseMode.LargestAltRange;
            _endIntensity = 1.0;
            _endPercent = 100.0;
            // Starting in PercentBase with 0 to 100 percent shows the full range up to the base
            // value.
            _normalMode = NormalMode.PercentBase;
        }

        /// <summary>
        /// Passes zeros for the alternate range.
        /// </summary>
        public void SetRange(double start, double end)
        {
            SetRange(start, end, 0, 0);
        }

        public virtual void SetIndexRange(int start, int end)
        {
        }

        public virtual bool DoSegmentedDisplay()
        {
            return false;
        }

        /// <summary>
        /// The highlight covers LabelRectangleRegion, not the trace's own region, and is drawn
        /// through a temporary rectangle with this trace's background and shade. Nothing is drawn
        /// unless Highlight is set and the shade is positive.
        /// </summary>
        public override void DrawHighlight(Graphics graphics)
        {
            if (!Highlight || HighlightShade <= 0)
            {
                return;
            }

            var drawnRect = new DrawnRectangle
            {
                BackgroundColor = BackgroundColor,
                HighlightShade = HighlightShade,
                RectangleRegion = LabelRectangleRegion
            };
            drawnRect.DrawHighlight(graphics);
        }

        /// <summary>
        /// Only the outermost call captures the current maximum; calling LockBase twice and
        /// UnlockBase once keeps the first value.
        /// </summary>
        public virtual void LockBase()
        {
            if (_lockBaseCount++ == 0)
            {
                _lockedBase = MaximumYdataValue();
            }
        }

        /// <summary>
        /// A value passed while a lock is already held is ignored, though the count still rises.
        /// </summary>
        public virtual void LockBase(double lockToValue)
        {
            if (_lockBaseCount++ == 0)
            {
                _lockedBase = lockToValue;
            }
        }

        /// <summary>
        /// Each unlock is meant to match one lock; the counter is not clamped.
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
            return _lockBaseCount <= 0 ? MaximumYdataValue() : _lockedBase;
        }

        public double GetMinimum()
        {
            return _lockMinimumCount <= 0 ? MinimumYdataValue() : _lockedMin;
        }

        /// <summary>
        /// Returns the larger magnitude of base and minimum, so a maximum of 50 and a minimum of
        /// -80 give 80.
        /// </summary>
        public double TraceAbsoluteBase()
        {
            var ub = (_lockBaseCount > 0) ? _lockedBase : MaximumYdataValue();
            var lb = (_lockMinimumCount > 0) ? _lockedMin : MinimumYdataValue();
            var maxValue = Math.Abs(ub);
            var minValue = Math.Abs(lb);
            if (maxValue > minValue)
            {
                return maxValue;
            }
            return minValue;
        }

        /// <summary>
        /// Absolute mode keeps start and end as raw intensities, and PercentBase or any other mode
        /// keeps them as percents. AutoZero ignores both arguments and derives its percents from
        /// the data.
        /// </summary>
        public void SetScalingMode(NormalMode newNormalMode, double start, double end)
        {
            _normalMode = newNormalMode;
            if (_normalMode == NormalMode.Absolute)
            {
                _startIntensity = start;
                _endIntensity = end;
            }
            else if (_normalMode == NormalMode.AutoZero)
            {
                double minValue = GetMinimum();
                double maxValue = TraceBaseValue();
                double absoluteBase = TraceAbsoluteBase();
                // A zero base divides by 1 instead. Example: a minimum of -20 and a maximum of 80
                // give a base of 80, so the percents run from -25 to 100.
                var denominator = absoluteBase > 0? absoluteBase : 1.0;

                _startPercent = minValue * 100.0 / denominator;
                _endPercent = maxValue * 100.0 / denominator;
            }
            else
            {
                _startPercent = start;
                _endPercent = end;
            }
        }

        /// <summary>
        /// The percent modes turn percents back into intensities: a base of 2000 with 10 to 50
        /// percent yields 200 to 1000. PercentBase scales from TraceBaseValue, and AutoZero from
        /// the absolute base. ScaleFrom and ScaleTo stay zero for any other mode. The stored
        /// percents are copied in every mode, Absolute included.
        /// </summary>
        internal ScalingInfo GetScalingMode()
        {
            ScalingInfo returnValue = new ScalingInfo
            {
                NormalMode = _normalMode,
                BaseMode = BaseModeForTrace
            };

            switch (_normalMode)
            {
                case NormalMode.PercentBase:
                {
                    double scaleStep = TraceBaseValue() / 100;
                    returnValue.ScaleFrom = scaleStep * _startPercent;
                    returnValue.ScaleTo = scaleStep * _endPercent;
                    break;
                }
                case NormalMode.Absolute:
                    returnValue.ScaleFrom = _startIntensity;
                    returnValue.ScaleTo = _endIntensity;
                    break;
                case NormalMode.AutoZero:
                {
                    double absoluteBase = TraceAbsoluteBase()/100;
                    returnValue.ScaleFrom = absoluteBase*_startPercent;
                    returnValue.ScaleTo = absoluteBase*_endPercent;
                    break;
                }
            }

            returnValue.MinPercent = _startPercent;
            returnValue.MaxPercent = _endPercent;
            return returnValue;
        }

        /// <summary>
        /// Returns the resolved locked-or-live maximum, minimum and absolute base alongside the
        /// intensities. Here PercentBase scales from the absolute base rather than from the signed
        /// base value that GetScalingMode uses. For data whose minimum has the larger magnitude,
        /// the two methods therefore give different PercentBase intensities.
        /// </summary>
        internal void GetScalingModeExtended(out NormalMode normalMode, 
            out BaseMode baseMode, 
            out double startIntensity,
            out double endIntensity, 
            out double startPercent,
            out double endPercent, 
            out double minValue,
            out double maxValue, 
            out double absoluteBase)
        {
            normalMode = _normalMode;
            baseMode = BaseModeForTrace;
            maxValue = _lockBaseCount > 0 ? _lockedBase : MaximumYdataValue();
            minValue = _lockMinimumCount > 0 ? _lockedMin : MinimumYdataValue();
            absoluteBase = Math.Abs(maxValue) > Math.Abs(minValue) ? Math.Abs(maxValue) : Math.Abs(minValue);
            startIntensity = 0;
            // Intensity outputs stay zero for any mode not handled below.
            endIntensity = 0;

            switch (normalMode)
            {
                case NormalMode.PercentBase:
                {
                    double scaleStep = absoluteBase / 100;
                    startIntensity = scaleStep * _startPercent;
                    endIntensity = scaleStep * _endPercent;
                    break;
                }
                case NormalMode.Absolute:
                    startIntensity = _startIntensity;
                    endIntensity = _endIntensity;
                    break;
                case NormalMode.AutoZero:
                {
                    double absBase = absoluteBase / 100;
                    startIntensity = absBase * _startPercent;
                    endIntensity = absBase * _endPercent;
                    break;
                }
            }

            startPercent = _startPercent;
            endPercent = _endPercent;
        }

        /// <summary>
        /// Labels whose Trace does not match this TraceId are dropped without notice.
        /// </summary>
        public void AddAnnotation(TextLabel annotationItem)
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

        /// <summary>
        /// Marks all three cached normalization values stale, so none of them is treated as valid.
        /// </summary>
        internal void InvalidateNormalization()
        {
            NormalizeFullValid = false;
            NormalizeToDisplayRangeValid = false;
            NormalizeToAltRangeValid = false;
        }

        internal class ScalingInfo
        {
            public BaseMode BaseMode { get; set; }
            public NormalMode NormalMode { get; set; }
            public double ScaleFrom { get; set; }
            public double ScaleTo { get; set; }
            public double MinPercent { get; set; }
            public double MaxPercent { get; set; }

            /// <summary>
            /// This is negative when ScaleTo is below ScaleFrom; 200 to 1000 gives 800.
            /// </summary>
            public double IntensityRange => ScaleTo - ScaleFrom;
        }
    }
}
