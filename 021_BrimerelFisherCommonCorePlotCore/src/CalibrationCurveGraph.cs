using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// Class to construct plot information for setting up a Calibration Curve graph and displaying it
	/// </summary>
    public class CalibrationCurveGraph : GraphPlotBase
	{
		/// <summary>
		/// Size in points used by FontSize; the constructor does not apply it to GraphFont, which
		/// is set separately to 12.
		/// </summary>
		int _fontSize = 10;
		private readonly XyTrace _trace = new XyTrace();
		private readonly XAnchor _textAnchorX;
		private readonly YAnchor _textAnchorY;
		private XYTraceData _dataPeaks = new XYTraceData();
		private readonly SymbolTrace _includeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Box, true);
		private readonly NamedPointArray _includeDataPeaks = new NamedPointArray();
		private readonly SymbolTrace _excludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Box);
		private readonly NamedPointArray _excludeDataPeaks = new NamedPointArray();
		private readonly SymbolTrace _readOnlyIncludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Circle, true);
		private readonly NamedPointArray _readOnlyIncludeDataPeaks = new NamedPointArray();
		private readonly SymbolTrace _readOnlyExcludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Circle);
		private readonly NamedPointArray _readOnlyExcludeDataPeaks = new NamedPointArray();
		private bool _textPointerPresent;
		private double _textLabelEndPosition;
		private double _textLabelEndIntensity;
		private List<TraceBase> _traceList;
		private int _maxCurvePoints;
		private XYPoint[] _curvePoints;
		private PlotColor _markerColor;
		private int _markerThickness;

		/// <summary>
		/// Will rotate the text labels if it's true.
		/// </summary>
		public bool IsRotated { get; set; }
        
		/// <summary>
		/// Will place the marker with an enclosing rectangle if it's true.
		/// </summary>
		public bool IsBoxed { get; set; }

		public bool ManualZoomEnabled { get; set; }

		public bool ResetXAxis { get; set; }

		public bool ResetYAxis { get; set; }

		/// <summary>
		/// Flag to indicate if the text label should be below the row of labels and above the peak of the graph. 
		/// </summary>
		public bool TextAboveGraph { get; set; }

		/// <summary>
		/// Property to set or get the text align used for printing labels on the trace
		/// </summary>
		public TextLabel.TextAlign TextAlign { get; set; }

		/// <summary>
		/// Priority of the text labels added to the trace.
		/// </summary>
		public double TextLabelPriority { get; set; }

		/// <summary>
		/// Font size property
		/// </summary>
		public int FontSize 
		{ 
			get { return _fontSize; }
			set { _fontSize = value; }
		}

		public XyTrace FittedCurveTrace { get { return _trace; } }

		/// <summary>
		/// Color of the Trace to be displayed
		/// </summary>
		public PlotColor FittedCurveTraceColor { get; set; }

		/// <summary>
		/// Gets or sets the marker color.
		/// </summary>
		/// <value>
		/// The marker color.
		/// </value>
		public PlotColor MarkerColor 
		{
			get { return _markerColor; } 
			set 
			{
				_markerColor = value;
				if ( AnnotationMarkerList != null )
				{
					var markerlist = AnnotationMarkerList.MarkerList;
					if ( markerlist != null )
					{
						ApplyLineColorToMarkers(value, markerlist);
					}
				}
			}
		}

		private static void ApplyLineColorToMarkers(PlotColor value, IEnumerable<GraphicMarkerBase> markerList)
		{
			foreach (GraphicMarkerBase marker in markerList)
			{
				var gMarker = marker as GraphicMarker;
				if (gMarker != null)
				{
					gMarker.LineColor = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the marker thickness.
		/// </summary>
		/// <value>
		/// The marker thickness.
		/// </value>
		public int MarkerThickness
		{
			get { return _markerThickness; }
			set 
			{
				_markerThickness = value;
				if ( AnnotationMarkerList != null )
				{
					var markerlist = AnnotationMarkerList.MarkerList;
					if ( markerlist != null )
					{
						ApplyThicknessToMarkers(value, markerlist);
					}
				}
			}
		}

		private static void ApplyThicknessToMarkers(int thickness, IEnumerable<GraphicMarkerBase> markerList)
		{
			foreach (GraphicMarkerBase marker in markerList)
			{
				var gMarker = marker as GraphicMarker;
				if (gMarker != null)
				{
					gMarker.Thickness = thickness;
				}
			}
		}

		/// <summary>
		/// Clamps a symbol size in inches to the range 0.01 to 10.0 inclusive, so 0 or a negative
		/// becomes 0.01 and 25 becomes 10.0.
		/// </summary>
		private static double BoundedSymbolSize(double size)
		{
			const double minSymbolSize = 0.01;
			const double maxSymbolSize = 10.0;
			if (size <= minSymbolSize) size = minSymbolSize;
			if (size >= maxSymbolSize) size = maxSymbolSize;
			return size;
		}

		/// <summary>
		/// Scales the trace absolutely between the Y of the first and last point, so the order of
		/// the points decides the vertical range; an empty array keeps the previous scaling.
		/// </summary>
		private static void SetTraceData (XyTrace trace, XYTraceData data)
		{
			trace.SetPeaks(data);
			if (data.Length > 0)
			{
                trace.SetScalingMode(NormalMode.Absolute, data[0].Y, data[data.Length - 1].Y);
			}
		}

		private static void SetTraceData(XyTrace trace, NamedPointArray data)
		{
			trace.SetPeaks(data);
			if (data.Length > 0)
			{
                trace.SetScalingMode(NormalMode.Absolute, data[0].Y, data[data.Length - 1].Y);
			}
		}

		/// <summary>
		/// Each symbol trace is bound to its own point array before its color and size are set, and
		/// the trace list is built only after all five traces exist.
		/// </summary>
		public CalibrationCurveGraph()
		{
			_trace.SetPeaks(_dataPeaks);
			_trace.XyTraceMarker = AnnotationMarkerList;
			_trace.PercentYScale = false;
			FittedCurveTraceColor = PlotColor.Black;

			_excludeSymbolTrace.SetPeaks(_excludeDataPeaks);
			// The editable and read-only traces share TraceId 1 for excluded and 2 for included
			// points, so an id tells the kind of point but not whether it can be edited.
			_excludeSymbolTrace.TraceId = 1;
            _excludeSymbolTrace.PercentYScale = false;
			ExcludedSymbolColor = PlotColor.Red;
			ExcludedSymbolSize = 0.2;

			_includeSymbolTrace.SetPeaks(_includeDataPeaks);
			_includeSymbolTrace.TraceId = 2;
            _includeSymbolTrace.PercentYScale = false;
			IncludedSymbolColor = PlotColor.Green;
			IncludedSymbolSize = 0.2;

			_readOnlyExcludeSymbolTrace.SetPeaks(_readOnlyExcludeDataPeaks);
			_readOnlyExcludeSymbolTrace.TraceId = 1;
			_readOnlyExcludeSymbolTrace.PercentYScale = false;
			ReadOnlyExcludedSymbolColor = PlotColor.Red;
			ReadOnlyExcludedSymbolSize = 0.2;

			_readOnlyIncludeSymbolTrace.SetPeaks(_readOnlyIncludeDataPeaks);
			_readOnlyIncludeSymbolTrace.TraceId = 2;
			_readOnlyIncludeSymbolTrace.PercentYScale = false;
			ReadOnlyIncludedSymbolColor = PlotColor.Green;
			ReadOnlyIncludedSymbolSize = 0.2;

            // The graph is created from the fitted curve plus the four symbol traces;
            // AddAnnotation and SetAnnotation work on this same list.
            CreateGraphFromTraceList();
            SetGraphOverlay(true, 0.0, 0.0);

			ManualZoomEnabled = true;
			_textAnchorX = XAnchor.LeftX;
			_textAnchorY = YAnchor.TopY;
			TextAlign = TextLabel.TextAlign.AlignLeft;
			GraphFont = new PlotFont("Arial", 12.0);
			SetYAxisWidth(1.1);
			// Set last so the setter can push the color to any markers already in
			// AnnotationMarkerList.
			MarkerColor = PlotColor.Black;
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
        public CalibrationCurveGraph(CalibrationCurveGraph plotToCopy)
            : base(plotToCopy)
		{
			IsRotated = plotToCopy.IsRotated;
			IsBoxed = plotToCopy.IsBoxed;
			ResetXAxis = plotToCopy.ResetXAxis;
			ResetYAxis = plotToCopy.ResetYAxis;
			TextAboveGraph = plotToCopy.TextAboveGraph;
			TextAlign = plotToCopy.TextAlign;
			TextLabelPriority = plotToCopy.TextLabelPriority;
			FontSize = plotToCopy.FontSize;
			SymbolSize = plotToCopy.SymbolSize;
			ManualZoomEnabled = plotToCopy.ManualZoomEnabled;
			// The arrays, traces and trace list are shared with the source rather than copied, so
			// data changed through one graph shows in the other. The read-only traces are new
			// instances and do not hold the source's read-only points.
			_curvePoints = plotToCopy._curvePoints;
			_trace = plotToCopy._trace;
			_dataPeaks = plotToCopy._dataPeaks;
			_excludeDataPeaks = plotToCopy._excludeDataPeaks;
			_excludeSymbolTrace = plotToCopy._excludeSymbolTrace;
			_includeDataPeaks = plotToCopy._includeDataPeaks;
			_includeSymbolTrace = plotToCopy._includeSymbolTrace;
			_maxCurvePoints = plotToCopy._maxCurvePoints;
			_traceList = plotToCopy._traceList;
			MarkerColor = plotToCopy.MarkerColor;
			MarkerThickness = plotToCopy.MarkerThickness;
			FittedCurveTraceColor = plotToCopy.FittedCurveTraceColor;
		}

		private void CreateGraphFromTraceList()
		{
            // Order matters for drawing: the fitted curve comes first and the symbol traces are
            // laid over it.
            _traceList = new List<TraceBase>(5) {_trace, _includeSymbolTrace, _excludeSymbolTrace, _readOnlyIncludeSymbolTrace, _readOnlyExcludeSymbolTrace};
			CreateGraph(_traceList.AsReadOnly());
			SetTraces(_traceList.AsReadOnly());
		}

		/// <summary>
		/// A count of zero or less leaves the previous array in place but sets the maximum to that
		/// count, so later ReplaceCurveData calls are ignored.
		/// </summary>
		public void InitializeCurveData(int count)
		{
			if (count > 0)
			{
				_curvePoints = new XYPoint[count];
				for (var i = 0; i < count; i++)
				{
					_curvePoints[i].X = 0;
					_curvePoints[i].Y = 0;
				}
				_dataPeaks.PointsArray(_curvePoints);
			}
			_maxCurvePoints = count;
		}

		/// <summary>
		/// Only the upper bound is checked; the index must be zero or more.
		/// </summary>
		public void ReplaceCurveData(int index, double amount, double response)
		{
			if ( index < _maxCurvePoints)
			{
				_curvePoints[index].X = amount;
				_curvePoints[index].Y = response;
			}
		}

		/// <summary>
		/// Determines if a point is a datapeak or a excludedpeak and returns the peaks details
		/// </summary>
		public CalibrationCurveHitTestResult HitTest(PlotPoint point)
		{
			var hit = false;
			double amount = 0.0;
			double response = 0.0;
			var key = string.Empty;
			var peakKey = string.Empty;

            hit = _includeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);

			if (!hit)
			{
                hit = _excludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
			}

            if (!hit)
            {
                hit = _readOnlyIncludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
            }

            if (!hit)
            {
                hit = _readOnlyExcludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
            }

			return new CalibrationCurveHitTestResult
			{
				Hit = hit,
				Amount = amount,
				Response = response,
				Key = key,
				PeakKey = peakKey
			};
		}

		public void AddData(XYPoint[] curveData, NamedPoint[] includedData, NamedPoint[] excludedData)
        {
            AddData(curveData, includedData, excludedData, null, null);
		}

        /// <summary>
        /// The editable arrays are replaced only when curve, included and excluded data are all
        /// given; otherwise the earlier editable data stays and is re-measured. A null read-only
        /// array leaves that trace's earlier points and scaling unchanged.
        /// </summary>
        public void AddData(XYPoint[] curveData, NamedPoint[] includedData, NamedPoint[] excludedData, NamedPoint[] readOnlyIncludedData, NamedPoint[] readOnlyExcludedData)
		{
			if (curveData != null && includedData != null && excludedData != null)
			{
				InitializeCurveData(curveData.GetLength(0));
				_curvePoints = curveData;
				_dataPeaks.PointsArray(curveData);
				_includeDataPeaks.PointsArray(includedData);
				_excludeDataPeaks.PointsArray(excludedData);
			}

			// Starts the minimum very high and the maximum at zero so the first AddPeakData call
			// takes over; this assumes X values are not negative.
			XAxisDataMin = 1e+50;
			XAxisDataMax = 0.0;
			AddPeakData(_dataPeaks);
			AddPeakData(_includeDataPeaks);
			AddPeakData(_excludeDataPeaks);

            if (readOnlyIncludedData != null)
            {
                _readOnlyIncludeDataPeaks.PointsArray(readOnlyIncludedData);
                AddPeakData(_readOnlyIncludeDataPeaks);
            }

            if (readOnlyExcludedData != null)
            {
                _readOnlyExcludeDataPeaks.PointsArray(readOnlyExcludedData);
                AddPeakData(_readOnlyExcludeDataPeaks);
            }

			SetTraceData(_trace, _dataPeaks);
			SetTraceData(_includeSymbolTrace, _includeDataPeaks);
			SetTraceData(_excludeSymbolTrace, _excludeDataPeaks);

            if (readOnlyIncludedData != null)
            {
                SetTraceData(_readOnlyIncludeSymbolTrace, _readOnlyIncludeDataPeaks);
            }

            if (readOnlyExcludedData != null)
            {
                SetTraceData(_readOnlyExcludeSymbolTrace, _readOnlyExcludeDataPeaks);
            }

            if (_dataPeaks != null && _dataPeaks.Length > 0)
			{
                // The overall normalization follows the fitted curve's first and last Y, not the
                // symbol points.
                SetNormalization(NormalMode.Absolute, _dataPeaks[0].Y, _dataPeaks[_dataPeaks.Length - 1].Y);
			}
		}

		/// <summary>
		/// Each array is taken to be sorted by X, so its first and last points give its X extent;
		/// XAxisDataStart and XAxisDataEnd keep only the last non-empty array's extent.
		/// </summary>
		private void AddPeakData(IXYData dataPeaks)
		{
			if (dataPeaks.Length > 0)
			{
				XAxisDataStart = dataPeaks.X(0);
				XAxisDataEnd = dataPeaks.X(dataPeaks.Length - 1);
                XAxisDataMin = Math.Min(XAxisDataMin, XAxisDataStart);
                XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataEnd);
			}
		}

		public void InitializeDataRange()
		{
			// Runs from zero to the X of the last curve point, or 0 to 100 before any curve data
			// has been set up.
			Range = new DoubleRange(0, _dataPeaks != null && _maxCurvePoints > 0 ? _dataPeaks[_maxCurvePoints - 1].X : 100);
			PercentYScale = false;
		}

		/// <summary>
		/// Set up the Graph Ornamentation 
		/// </summary>
		/// <param name="subheading">sub titles are stacked up one title per line in the order they are provided in the list</param>
		public void SetOrnamentation(string componentName, string subheading, string labelForXAxis, string labelForYAxis)
		{
			string amountUnits = labelForXAxis;
			string responseUnits = labelForYAxis;
			const float headingWidth = 60;
			string chartTitle = subheading;
			
			XAxisName = amountUnits;
			ShowXAxis = true;
			XNameFrequency = Named.Always;
			SetYAxis(true, responseUnits, Named.Always, NameIndex.RelativeNameIndex);

            // The subheading is wrapped at 60 characters; the component name takes line 0 and the
            // wrapped lines follow from line 1, which is why the block is one line taller than the
            // list.
            List<string> subtitleList = StringSplit.SplitString(chartTitle, (int) headingWidth);
            TextBlock heading;
			if (subtitleList != null && subtitleList.Count > 0)
			{
				heading = new TextBlock(headingWidth, subtitleList.Count + 1, GraphFont);
				int currentY = 1;
				foreach (string s in subtitleList)
				{
					heading.Add(s, TextBlock.CenterAlign, currentY, PlotColor.Black, true);
					currentY++;
				}
			}
			else
			{
				heading = new TextBlock(headingWidth, 1, GraphFont);
			}

			heading.Add(componentName, TextBlock.CenterAlign, 0.0, PlotColor.Red, true);

			SetTopHeader(heading);
		}

        /// <summary>
        /// Creates a copy of the graph.
        /// </summary>
        /// <returns>Returns a clone of the item.</returns>
        public override object Clone()
        {
            return new CalibrationCurveGraph(this);
        }

		public override void Draw(IPlotRender graphics)
		{
            UpdateRangePlotLimits();
            SetAxes(true, true);
            SetTracesMustJoin(false);
            SetExtraXAxes(false);

			// Annotations are copied onto every trace before each draw so all traces share the
			// graph's current labels.
			SetAnnotation();
            if (CursorTranslator != null)
            {
                CursorTranslator.Clear();
            }

            // if internal standard then we don't want to fit points so make the trace transparent so that it won't link points
            _trace.TraceColor = IsInternalStandard ? PlotColor.Transparent : FittedCurveTraceColor;
            base.Draw(graphics);
		}

		/// <summary>
		/// Draws a vertical line from the X axis and a horizontal one from the Y axis meeting at
		/// (x, y); if x or y is not positive, or addMarker is false, all markers are cleared.
		/// Markers added before are kept, so repeated calls build up lines.
		/// </summary>
		public void AddCalculatedAmountMarker(bool addMarker, double x, double y)
		{
			if (addMarker && x > 0 && y > 0)
			{
				AddLineMarker(x, 0, x, y);
				AddLineMarker(0, y, x, y);
			}
			else
			{
				ClearMarkers();
			}
		}

		private void AddLineMarker(double startX, double startY, double endX, double endY)
		{
			AddMarker(new GraphicMarker
			{
				MarkerStyle = GraphicMarker.Style.Line,
				IntensityScale = GraphicMarker.ScaleType.Absolute,
				StartIntensity = startY,
				EndIntensity = endY,
				StartPosition = startX,
				EndPosition = endX,
				Outline = true,
				Fill = false,
				LineColor = MarkerColor,
				FillColor = PlotColor.White,
				SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
				FillDirection = GraphicMarker.FillDirectionType.FillUp,
				GroupName = string.Empty
			});
		}

		/// <summary>
		/// Creates a PeakLabel object from the input text, the position and intensity the label parameters
		/// set using the datamembers from the graph
		/// </summary>
		public void AddTextLabel(string lineText, double position, double intensity)
		{
			// The label is added both to the graph and straight to the fitted curve trace; the
			// next SetAnnotation clears each trace and copies the graph's list back.
			var textLabel = new TextLabel();
			textLabel.AddNewLabel(new PeakLabel{
				LineList = new[]{lineText},
				Lines = 1,
				Priority = TextLabelPriority,
				XAnchor = _textAnchorX,
				YAnchor = _textAnchorY,
				TextAlign = TextAlign,
				AboveGraph = TextAboveGraph,
				Boxed = IsBoxed,
				Rotated = IsRotated,
				Position = position,
				Intensity = intensity,
				HasPointerLine = _textPointerPresent,
				EndPosition = _textLabelEndPosition,
				EndIntensity = _textLabelEndIntensity
			});
			AddAnnotation(textLabel);
			_trace.AddAnnotation(textLabel);
		}

		/// <summary>
		/// Settings apply only to labels added after this call.
		/// </summary>
		public void SetTextPointer(bool isPointer, double endPosition, double endIntensity)
		{
			_textPointerPresent = isPointer;
			_textLabelEndPosition = endPosition;
			_textLabelEndIntensity = endIntensity;
		}

        /// <summary>
        /// Gets or sets the fixed size (in inches) of the calibration curve point symbols.
        /// </summary>
        public double SymbolSize
        {
            get { return IncludedSymbolSize; }
            set
            {
                IncludedSymbolSize = value;
                ExcludedSymbolSize = value;
                ReadOnlyIncludedSymbolSize = value;
                ReadOnlyExcludedSymbolSize = value;
            }
        }

        /// <summary>
        /// Get or sets the fixed size (in inches) of the calibration curve included symbols.
        /// </summary>
        public double IncludedSymbolSize
        {
            get { return IncludeSymbolTrace.SizeInInches; }
            set { IncludeSymbolTrace.SizeInInches = BoundedSymbolSize(value); }
        }

        /// <summary>
        /// Get or sets the fixed size (in inches) of the calibration curve excluded symbols.
        /// </summary>
        public double ExcludedSymbolSize
        {
            get { return ExcludeSymbolTrace.SizeInInches; }
            set { ExcludeSymbolTrace.SizeInInches = BoundedSymbolSize(value); }
        }

        /// <summary>
        /// Gets or sets the fixed size (in inches) of the calibration curve read-only included symbols.
        /// </summary>
        public double ReadOnlyIncludedSymbolSize
        {
            get { return ReadOnlyIncludeSymbolTrace.SizeInInches; }
            set { ReadOnlyIncludeSymbolTrace.SizeInInches = BoundedSymbolSize(value); }
        }

        /// <summary>
        /// Gets or sets the fixed size (in inches) of the calibration curve read-only excluded symbols.
        /// </summary>
        public double ReadOnlyExcludedSymbolSize
        {
            get { return ReadOnlyExcludeSymbolTrace.SizeInInches; }
            set { ReadOnlyExcludeSymbolTrace.SizeInInches = BoundedSymbolSize(value); }
        }

        /// <summary>
        /// Sets the symbol type of all of the calibration curve symbols to the given symbol type.
        /// </summary>
        /// <param name="symbolType">The symbol type to be set.</param>
        public void SetSymbolType(Symbol.SymbolType symbolType)
        {
            var includedSymbol = new Symbol(symbolType);
            var excludedSymbol = new Symbol(symbolType);
            includedSymbol.FillSymbol = true;

            var readOnlyIncludedSymbol = new Symbol(symbolType);
            var readOnlyExcludedSymbol = new Symbol(symbolType);
            readOnlyIncludedSymbol.FillSymbol = true;
            
            IncludeSymbolTrace.SymbolToDraw = includedSymbol;
            ExcludeSymbolTrace.SymbolToDraw = excludedSymbol;
            ReadOnlyIncludeSymbolTrace.SymbolToDraw = readOnlyIncludedSymbol;
            ReadOnlyExcludeSymbolTrace.SymbolToDraw = readOnlyExcludedSymbol;
        }

        /// <summary>
        /// Gets or sets the included symbol.
        /// </summary>
        public ISymbol IncludedSymbol
        {
            get { return IncludeSymbolTrace.SymbolToDraw;}
            set { IncludeSymbolTrace.SymbolToDraw = value; }
        }

        /// <summary>
        /// Gets or sets the excluded symbol.
        /// </summary>
        public ISymbol ExcludedSymbol
        {
            get { return ExcludeSymbolTrace.SymbolToDraw; }
            set { ExcludeSymbolTrace.SymbolToDraw = value; }
        }
        
        /// <summary>
        /// Gets or sets the read-only included symbol.
        /// </summary>
        public ISymbol ReadOnlyIncludedSymbol
        {
            get { return ReadOnlyIncludeSymbolTrace.SymbolToDraw; }
            set { ReadOnlyIncludeSymbolTrace.SymbolToDraw = value; }
        }

        /// <summary>
        /// Gets or sets the read-only excluded symbol.
        /// </summary>
        public ISymbol ReadOnlyExcludedSymbol
        {
            get { return ReadOnlyExcludeSymbolTrace.SymbolToDraw; }
            set { ReadOnlyExcludeSymbolTrace.SymbolToDraw = value; }
        }

        /// <summary>
        /// Sets all calibration curve symbol colors to the given color.
        /// </summary>
        /// <param name="color">The color to be applied to all symbols.</param>
        public void SetAllSymbolsColor(PlotColor color)
        {
            IncludedSymbolColor = color;
            ExcludedSymbolColor = color;
            ReadOnlyIncludedSymbolColor = color;
            ReadOnlyExcludedSymbolColor = color;
        }

        /// <summary>
        /// Gets or sets the color of the included calibration curve symbols and the fill of the symbol.
        /// </summary>
        public PlotColor IncludedSymbolColor
        {
            get { return IncludeSymbolTrace.SymbolColor; }
            set
            {
                IncludeSymbolTrace.SymbolColor = value;
                IncludeSymbolTrace.FillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the excluded calibration curve symbols.
        /// </summary>
        public PlotColor ExcludedSymbolColor
        {
            get { return ExcludeSymbolTrace.SymbolColor; }
            set { ExcludeSymbolTrace.SymbolColor = value; }
        }

        /// <summary>
        /// Gets or sets the color of the read-only included calibration curve symbols and the fill of the symbol.
        /// </summary>
        public PlotColor ReadOnlyIncludedSymbolColor
        {
            get { return ReadOnlyIncludeSymbolTrace.SymbolColor; }
            set
            {
                ReadOnlyIncludeSymbolTrace.SymbolColor = value;
                ReadOnlyIncludeSymbolTrace.FillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the read-only excluded calibration curve symbols.
        /// </summary>
        public PlotColor ReadOnlyExcludedSymbolColor
        {
            get { return ReadOnlyExcludeSymbolTrace.SymbolColor; }
            set { ReadOnlyExcludeSymbolTrace.SymbolColor = value; }
        }

        /// <summary>
        /// Gets the symbol trace associated with the plots included calibration curve points.
        /// </summary>
        public ISymbolTrace IncludeSymbolTrace { get { return _includeSymbolTrace; } }

        /// <summary>
        /// Gets the symbol trace associated with the plots excluded calibration curve points.
        /// </summary>
        public ISymbolTrace ExcludeSymbolTrace { get { return _excludeSymbolTrace; } }

        /// <summary>
        /// Gets the symbol trace associated with the plots included readonly calibration curve points.
        /// </summary>
        public ISymbolTrace ReadOnlyIncludeSymbolTrace { get { return _readOnlyIncludeSymbolTrace; } }

        /// <summary>
        /// Gets the symbol trace associated with the plots excluded readonly calibration curve points.
        /// </summary>
        public ISymbolTrace ReadOnlyExcludeSymbolTrace { get { return _readOnlyExcludeSymbolTrace; } }

        /// <summary>
        /// True to set the trace color to transparent so it won't link the symbol trace points.
        /// </summary>
        public bool IsInternalStandard { get; set; }

		/// <summary>
		/// Clearing before copying keeps a trace from holding the same annotation twice when this
		/// runs at every draw.
		/// </summary>
		public void SetAnnotation()
		{
			if (_traceList != null)
			{
				foreach (TraceBase trace in _traceList)
				{
					trace.ClearAnnotation();
					foreach (IAnnotations annotation in AnnotationList)
					{
						trace.AddAnnotation(annotation);
					}
				}
			}
		}

		public void SetLabelSettings(bool rotated, bool box)
		{
			IsBoxed = box;
			IsRotated = rotated;
		}
	}

	/// <summary>
	/// Provides the results of <see cref="CalibrationCurveGraph.HitTest"/>.
	/// </summary>
	public class CalibrationCurveHitTestResult
	{
		/// <summary>
		/// Indicates a calibration curve symbol was hit.
		/// </summary>
		public bool Hit { get; set; }
		/// <summary>
		/// The amount of the hit calibration curve symbol.
		/// </summary>
		public double Amount { get; set; }
		/// <summary>
		/// The response of the hit calibration curve symbol.
		/// </summary>
		public double Response { get; set; }
		/// <summary>
		/// The key of the hit calibration curve symbol.
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// The peakkey of the hit calibration curve symbol.
		/// </summary>
		public string PeakKey { get; set; }
	}
}
