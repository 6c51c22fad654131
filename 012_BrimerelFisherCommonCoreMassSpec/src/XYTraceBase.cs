/*
 * Draws one x/y trace into a plot rectangle, either as vertical lines from a baseline
 * (DrawAsLines) or as a connected polyline (DrawConnected), then adds markers, annotations,
 * detected-peak labels and apex labels on top. SetRange fixes the visible x window and marks the
 * cached display and alternate-range y maxima stale; MaximumYdataValue refills those caches on
 * demand. Drawing shares placement state through the base Collision (trace heights) and ClashBox
 * (occupied label boxes), so lines are plotted and the trace height cache built before labels are
 * placed. Assigning BioPeaks rebuilds the detected labels immediately with the current
 * DecimalPlaces, so DecimalPlaces must be set first. When LabelRegions is set, each placed label
 * box becomes a cursor region.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// Holds the range, scaling caches, peak colours and label settings common to x/y traces;
	/// subclasses supply the apex label list and the connected-line label support.
	/// </summary>
	internal abstract class XYTraceBase : TraceBase
	{
		/// <summary>
		/// When PeakColors holds one of these, DrawAsLines uses the pen it returns in place of the
		/// table built from BioPeaks, and disposes that pen when drawing ends.
		/// </summary>
		public delegate IPeakPen PeakColorSupplier(IXYData data);

		/// <summary>
		/// False when SetRange got zero for both alternate bounds; GetAltRange then falls back to
		/// StartRange and EndRange.
		/// </summary>
		private bool _alternateRangeSet;

		private double _alternateRangeStart;

		private double _alternateRangeEnd;

		/// <summary>
		/// One colour per mass-colour slot, filled by InitPeakColors or BioPeakColor; each
		/// PeakColorTable built here is handed this array.
		/// </summary>
		private readonly Color[] _peakColors = new Color[BioPeak.MaxMassColors];

		/// <summary>
		/// Rebuilt from BioPeaks by GenerateDetectedLabels and drawn after the user annotations.
		/// </summary>
		private List<TextLabel> _detectedAnnotationList = new List<TextLabel>();

		/// <summary>
		/// Receives one cursor region per clash box that has client data; it stays null until
		/// LabelRegions is assigned, and then no regions are made.
		/// </summary>
		private CursorInput _labelRegions;

		private BioPeak[] _bioPeaks;

		private int _decimalPlaces;

		/// <summary>
		/// Multiplied by the width of the measured test character to give a label's maximum pixel
		/// shift; with the default 2.0 and a width of 7, labels may move up to 14 pixels.
		/// </summary>
		private double _labelOffset;

		private bool _rotateLabels;

		private double _minimumLabelIntensity;

		private bool _labelMarkers;

		internal Color ApexLabelColor { get; set; }

		internal Color ApexLabelLineColor { get; set; }

		internal int ApexLabelLineThickness { get; set; }

		internal bool ApexLabelSmoothJoiningLine { get; set; }

		internal bool IncludeMarkersInScaling { get; set; }

		internal bool SmoothConnectedLines { get; set; }

		internal IXYData XYData { get; set; }

		public DashStyle TraceDashStyle { get; set; }

		public int Thickness { get; set; }

		protected bool Overlaid { get; set; }

		internal double StartRange { get; set; }

		internal double EndRange { get; set; }

		/// <summary>
		/// Defaults give one decimal place in label numbers, a shift of two character widths, black
		/// apex text and dark olive-green joining lines.
		/// </summary>
		protected XYTraceBase()
		{
			_decimalPlaces = 1;
			_labelOffset = 2.0;
			ApexLabelColor = Color.Black;
			ApexLabelLineColor = Color.DarkOliveGreen;
		}

		public void GetRange(out double start, out double end)
		{
			start = StartRange;
			end = EndRange;
		}

		/// <summary>
		/// Both alternate bounds equal to zero means "no alternate range". For example, (100, 50,
		/// 0, 0) turns the alternate range off and clamps EndRange up to 100.
		/// </summary>
		public override void SetRange(double startRange, double endRange, double altRangeStart, double altRangeEnd)
		{
			if (altRangeStart == 0 && altRangeEnd == 0)
			{
				_alternateRangeSet = false;
			}
			else
			{
				_alternateRangeSet = true;
				_alternateRangeStart = altRangeStart;
				_alternateRangeEnd = altRangeEnd;
			}
			StartRange = startRange;
			EndRange = endRange;
			// The clamp keeps EndRange - StartRange from going negative. A zero-width range makes
			// DrawConnected return early and gives DrawAsLines a zero mass scale.
			if (EndRange < StartRange)
			{
				EndRange = StartRange;
			}
			// The display-range maximum depends on StartRange and EndRange, and the alternate-range
			// maximum on the alternate range set here or on the same range, so both are marked stale.
			NormalizeToDisplayRangeValid = false;
			NormalizeToAltRangeValid = false;
		}

		/// <summary>
		/// Picks the largest y according to BaseModeForTrace and stores it in the base cache for
		/// that mode, so later calls return the cached value until the Valid flag is cleared. The
		/// full-data cache is not cleared by SetRange, because that maximum does not depend on the
		/// x window. Missing or empty data gives 0.
		/// </summary>
		internal override double MaximumYdataValue()
		{
			double maximum = -1E+50;
			IXYData data = XYData;
			if (data == null)
			{
				return 0.0;
			}
			if (data.Length == 0)
			{
				return 0.0;
			}
			switch (base.BaseModeForTrace)
			{
			case BaseMode.LargestData:
				if (NormalizeFullValid)
				{
					maximum = NormalizeFullDataValue;
					break;
				}
				maximum = data.GetMaximumY();
				// When IncludeMarkersInScaling is on, marker heights are included, so a marker
				// taller than every data point sets the scale.
				if (IncludeMarkersInScaling && TraceMarker != null)
				{
					maximum = Math.Max(TraceMarker.GetMaximumY(), maximum);
				}
				NormalizeFullDataValue = maximum;
				NormalizeFullValid = true;
				break;
			case BaseMode.LargestDisplayed:
				if (NormalizeToDisplayRangeValid)
				{
					maximum = NormalizeToDisplayRangeDataValue;
					break;
				}
				maximum = data.GetMaximumYOverXRange(StartRange, EndRange);
				if (IncludeMarkersInScaling && TraceMarker != null)
				{
					maximum = Math.Max(TraceMarker.GetMaximumYOverXRange(StartRange, EndRange), maximum);
				}
				NormalizeToDisplayRangeDataValue = maximum;
				NormalizeToDisplayRangeValid = true;
				break;
			case BaseMode.LargestAltRange:
				if (NormalizeToAltRangeValid)
				{
					maximum = NormalizeToAltRangeDataValue;
					break;
				}
				// Without an alternate range this uses the main display range, so the maximum
				// equals the LargestDisplayed one.
				GetAltRange(out var start, out var end);
				maximum = data.GetMaximumYOverXRange(start, end);
				if (IncludeMarkersInScaling && TraceMarker != null)
				{
					maximum = Math.Max(TraceMarker.GetMaximumYOverXRange(StartRange, EndRange), maximum);
				}
				NormalizeToAltRangeDataValue = maximum;
				NormalizeToAltRangeValid = true;
				break;
			}
			// The sentinel survives only when no case ran or the data reported it itself; in both
			// cases the result is 0 rather than an enormous negative scale.
			if (maximum == -1E+50)
			{
				maximum = 0.0;
			}
			return maximum;
		}

		private void GetAltRange(out double startRange, out double endRange)
		{
			if (_alternateRangeSet)
			{
				startRange = _alternateRangeStart;
				endRange = _alternateRangeEnd;
			}
			else
			{
				startRange = StartRange;
				endRange = EndRange;
			}
		}

		/// <summary>
		/// Gives 0 when there is no data.
		/// </summary>
		protected override double MinimumYdataValue()
		{
			return XYData?.GetMinimumY() ?? 0.0;
		}

		/// <summary>
		/// Gives 0 when there is no data. DrawConnected treats a negative result as nothing to draw
		/// and otherwise steps back one point.
		/// </summary>
		protected int FindFirstPointAfterStart()
		{
			return XYData?.FindFirstPointAfterStart(StartRange, EndRange) ?? 0;
		}

		/// <summary>
		/// Peaks are filled only when the trace marker's list is a ReadOnlyCollection of
		/// GraphicMarkerBase; any other list or a missing marker fills nothing.
		/// </summary>
		protected void FillAllPeaks(double startIntensity, double endIntensity, Graphics graphics)
		{
			if (!(TraceMarker?.MarkerList is ReadOnlyCollection<GraphicMarkerBase> markers))
			{
				return;
			}
			PeakFiller peakFiller = new PeakFiller(graphics, Amplifier, base.RectangleRegion, Collision, XYData, StartRange, EndRange, startIntensity, endIntensity, TraceNumber);
			peakFiller.FillPeaks(markers);
		}

		protected abstract void MakeApexLabelList(Graphics graphics, TextLabel list, ApexLabelCandidate[] table, int label, string s, Size pixels, bool noFormulae, bool replaceCustomLabels, bool compact);

		protected abstract IConnectedPlotAutoLabelSupport GetLabelSupport(SizeF o, bool peaks, ApexLabelCandidate[] table, TextLabel markers);

		/// <summary>
		/// Converts the label's data coordinates to pixels from StartRange at the left edge and
		/// startIntensity at the bottom. The clash box and collision are attached only when the
		/// label asks to be tested against them, and a shift limit is set only when the label
		/// allows shifting.
		/// </summary>
		protected void GenerateAnnotation(TextLabel annotationItem, Graphics graphics, double dataToPixel, double intensityToPixel, double dStartIntensity, SizeF bigO)
		{
			annotationItem.Convert(intensityToPixel, dStartIntensity, base.RectangleRegion.Bottom, dataToPixel, StartRange, base.RectangleRegion.Left, Amplifier);
			annotationItem.RectangleRegion = LabelRectangleRegion;
			if (annotationItem.TestClashBox)
			{
				annotationItem.ClashBox = base.ClashBox;
			}
			if (annotationItem.TestCollision)
			{
				annotationItem.Collision = base.Collision;
			}
			annotationItem.DrawFont = DrawFont;
			if (annotationItem.PermitShift)
			{
				annotationItem.MaxShift = (int)(_labelOffset * bigO.Width);
			}
			annotationItem.Draw(graphics);
		}

		/// <summary>
		/// Unlike GenerateAnnotation, this attaches collision and clash box to every annotation and
		/// sets no shift limit; DrawAsLines uses it.
		/// </summary>
		protected void DrawAnnotations(Graphics graphics, double massToPixel, double intensityToPixel, double startIntensity)
		{
			foreach (TextLabel annotation in base.AnnotationList)
			{
				annotation.Convert(intensityToPixel, startIntensity, base.RectangleRegion.Bottom, massToPixel, StartRange, base.RectangleRegion.Left, Amplifier);
				annotation.RectangleRegion = LabelRectangleRegion;
				annotation.Collision = base.Collision;
				annotation.ClashBox = base.ClashBox;
				annotation.DrawFont = DrawFont;
				annotation.Draw(graphics);
			}
		}

		/// <summary>
		/// Write-only; the plot passes in the collection that CreateCursorRegionsForPeakLabels
		/// appends to.
		/// </summary>
		internal CursorInput LabelRegions
		{
			set
			{
				_labelRegions = value;
			}
		}

		/// <summary>
		/// Turns each clash box that has client data into a cursor region whose outer and inner
		/// rectangles are the box. The mass and intensity come from the client Point or PointF; any
		/// other client type gives 0 and 0. It must run after labels are drawn, because the boxes
		/// come from that drawing.
		/// </summary>
		protected void CreateCursorRegionsForPeakLabels()
		{
			if (_labelRegions == null || base.ClashBox == null)
			{
				return;
			}
			foreach (ClashBox.BoxInt box in base.ClashBox.Boxes)
			{
				Rectangle rectangle = default(Rectangle);
				double x = 0.0;
				double y = 0.0;
				if (!(box.ClientData is object clientData))
				{
					continue;
				}
				rectangle.X = box.Left;
				// Box edges become a rectangle; for example, left 10 and right 40 give X 10 and
				// width 30.
				rectangle.Width = box.Right - box.Left;
				rectangle.Y = box.Top;
				rectangle.Height = box.Bottom - box.Top;
				if (clientData is Point point)
				{
					x = point.X;
					y = point.Y;
				}
				else if (clientData is PointF pointF)
				{
					x = pointF.X;
					y = pointF.Y;
				}
				CursorRegion cursorRegion = new CursorRegion(CursorRegion.CursorInputType.CursorMass, CursorRegion.CursorInputType.CursorIntensity, x, x, y, y, CursorRegion.TraceType.DefaultTrace, 1.0, "", -1);
				cursorRegion.Outer = rectangle;
				cursorRegion.Inner = rectangle;
				cursorRegion.TraceId = 0;
				_labelRegions.Add(cursorRegion);
			}
		}

		/// <summary>
		/// Returns false and changes nothing for an index outside 0 to MaxMassColors - 1, such as
		/// -1.
		/// </summary>
		public bool BioPeakColor(int nIndex, Color crColor)
		{
			bool result = false;
			if (nIndex >= 0 && nIndex < BioPeak.MaxMassColors)
			{
				_peakColors[nIndex] = crColor;
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Writes nine fixed colours to slots 0 to 8 and black to every slot after them, so
		/// MaxMassColors must be at least nine for the direct writes to stay in bounds.
		/// </summary>
		protected void InitPeakColors()
		{
			_peakColors[0] = Color.FromArgb(0, 0, 255);
			_peakColors[1] = Color.FromArgb(0, 255, 0);
			_peakColors[2] = Color.FromArgb(255, 0, 0);
			_peakColors[3] = Color.FromArgb(0, 255, 255);
			_peakColors[4] = Color.FromArgb(255, 255, 0);
			_peakColors[5] = Color.FromArgb(255, 0, 255);
			_peakColors[6] = Color.FromArgb(128, 128, 0);
			_peakColors[7] = Color.FromArgb(128, 0, 128);
			_peakColors[8] = Color.FromArgb(0, 128, 128);
			for (int i = 9; i < BioPeak.MaxMassColors; i++)
			{
				_peakColors[i] = Color.Black;
			}
		}

		/// <summary>
		/// The table shares the _peakColors array, so later BioPeakColor calls change the colours
		/// seen by a table created afterwards from the same array.
		/// </summary>
		protected PeakColorTable CreatePeakColorTable(BioPeak[] peaks, int i, Pen pen)
		{
			return new PeakColorTable(_peakColors, peaks, i, pen);
		}

		/// <summary>
		/// Draws marker flags unrotated, unboxed and protected, in a font three quarters the size
		/// of DrawFont; for example, 12 pt becomes 9 pt. Nothing is drawn when DrawFont is null,
		/// and the temporary font is disposed even if Draw throws.
		/// </summary>
		protected void DrawFlags(Graphics graphics, TextLabel textLabelMarkers)
		{
			if (DrawFont == null)
			{
				return;
			}
			Font font = null;
			try
			{
				font = new Font(DrawFont.FontFamily, DrawFont.Size * 0.75f, DrawFont.Style);
				textLabelMarkers.RectangleRegion = LabelRectangleRegion;
				textLabelMarkers.Collision = base.Collision;
				textLabelMarkers.ClashBox = base.ClashBox;
				textLabelMarkers.Rotate = false;
				textLabelMarkers.DrawFont = font;
				textLabelMarkers.SetProtection(protectTrace: true, protectLabel: true);
				textLabelMarkers.Boxed = false;
				textLabelMarkers.Draw(graphics);
			}
			finally
			{
				font?.Dispose();
			}
		}

		/// <summary>
		/// Counts points from first while x stays within EndRange and keeps rising. If the loop
		/// stops at a point past EndRange and another point follows it, one more point is counted
		/// so the line reaches the right edge. For example, with X = 1,2,3,4,5, first 0, lastPeak 5
		/// and EndRange 3.5, three points are counted, the loop breaks at x = 4, and the extra step
		/// makes four. A falling x stops the count with no extra point. XYData.X(first) requires
		/// first to be a valid index.
		/// </summary>
		protected int GetPeaksToPlot(int first, int lastPeak)
		{
			if (XYData == null)
			{
				return 0;
			}
			int count = 0;
			bool ascending = true;
			double previous = XYData.X(first);
			int i;
			for (i = first; i < lastPeak; i++)
			{
				double x = XYData.X(i);
				if (x > EndRange)
				{
					break;
				}
				if (x < previous)
				{
					ascending = false;
					break;
				}
				previous = x;
				count++;
			}
			if (ascending && i + 1 < lastPeak)
			{
				count++;
			}
			return count;
		}

		public BioPeak[] BioPeaks
		{
			get
			{
				return _bioPeaks;
			}
			set
			{
				// Setting the peaks rebuilds the detected labels at once; changing DecimalPlaces
				// later does not rebuild them.
				_bioPeaks = value;
				GenerateDetectedLabels();
			}
		}

		protected int DecimalPlaces
		{
			get
			{
				return _decimalPlaces;
			}
			set
			{
				_decimalPlaces = value;
			}
		}

		protected double LabelOffset
		{
			get
			{
				return _labelOffset;
			}
			set
			{
				_labelOffset = value;
			}
		}

		protected bool RotateLabels
		{
			get
			{
				return _rotateLabels;
			}
			set
			{
				_rotateLabels = value;
			}
		}

		protected List<TextLabel> DetectedAnnotationList
		{
			get
			{
				return _detectedAnnotationList;
			}
			set
			{
				_detectedAnnotationList = value;
			}
		}

		protected double MinimumLabelIntensity
		{
			get
			{
				return _minimumLabelIntensity;
			}
			set
			{
				_minimumLabelIntensity = value;
			}
		}

		protected bool LabelMarkers
		{
			get
			{
				return _labelMarkers;
			}
			set
			{
				_labelMarkers = value;
			}
		}

		/// <summary>
		/// A null BioPeaks leaves the previous labels in place. The numeric format becomes "{0:f" +
		/// places + "}", for example "{0:f3}" for three places. The line array, builders and flag
		/// array are reused for every peak's CreateLabel call.
		/// </summary>
		private void GenerateDetectedLabels()
		{
			if (_bioPeaks == null)
			{
				return;
			}
			_detectedAnnotationList.Clear();
			string[] labelLines = new string[2];
			StringBuilder labelBuilder = new StringBuilder();
			StringBuilder formatBuilder = new StringBuilder();
			formatBuilder.Append("{0:f");
			formatBuilder.AppendFormat("{0:d}", _decimalPlaces);
			formatBuilder.Append('}');
			bool[] includeChargeInformation = new bool[2] { true, false };
			foreach (BioPeak bioPeak in _bioPeaks)
			{
				TextLabel item = bioPeak.CreateLabel(labelLines, labelBuilder, formatBuilder, includeChargeInformation, _decimalPlaces);
				_detectedAnnotationList.Add(item);
			}
		}

		/// <summary>
		/// Builds the apex labels. The format is "F" plus the decimal places, for example "F2".
		/// When custom labels exist, a null replacement array means all data is custom-labelled,
		/// and a non-empty one replaces the caller's table and count through the ref parameters. An
		/// empty array leaves the caller's table as it was. Nothing happens without a Collision.
		/// </summary>
		protected void GeneratePeakLabels(Graphics graphics, double dataToPixel, ref ApexLabelCandidate[] labelTable, ref int label, ref SizeF bigO, ref Size bigOPixels)
		{
			if (base.Collision == null)
			{
				return;
			}
			StringBuilder labelFormat = new StringBuilder(20);
			labelFormat.Length = 0;
			labelFormat.Append('F');
			labelFormat.AppendFormat("{0:d}", _decimalPlaces);
			Hashtable labelsByPosition = new Hashtable();
			bool allDataCustomLabelled = false;
			if (PeakLabelBuilderInterface != null && CustomLabelsAvailable())
			{
				DoubleRange[] replacementLabelPoints = PeakLabelBuilderInterface.GetReplacementLabelPoints(TraceId, StartRange, EndRange);
				if (replacementLabelPoints == null)
				{
					allDataCustomLabelled = true;
				}
				else if (replacementLabelPoints.Length != 0)
				{
					labelTable = new ApexLabelCandidate[replacementLabelPoints.Length];
					labelsByPosition = new Hashtable(replacementLabelPoints.Length);
					label = 0;
					while (label < replacementLabelPoints.Length)
					{
						// Each replacement range carries the label position in Low and its
						// priority in High.
						double low = replacementLabelPoints[label].Low;
						double high = replacementLabelPoints[label].High;
						labelTable[label].Priority = high;
						labelTable[label].Position = low;
						// For example, Low 500, StartRange 400, dataToPixel 2 and left edge 50
						// give x = 250; Y is the trace height the collision reports at that
						// column.
						labelTable[label].X = (int)((low - StartRange) * dataToPixel) + base.RectangleRegion.Left;
						labelTable[label].Y = base.Collision.Above(labelTable[label].X, labelTable[label].X);
						try
						{
							// Positions are keyed as float; a repeated position throws, which is
							// swallowed, so the first index for a position is the one kept.
							labelsByPosition.Add((float)labelTable[label].Position, label);
						}
						catch (ArgumentException)
						{
						}
						label++;
					}
				}
			}
			// This one label list carries the apex text and line styling, and its shift limit
			// comes from the label offset times the test character width.
			TextLabel labelList = new TextLabel
			{
				RectangleRegion = LabelRectangleRegion,
				Collision = base.Collision,
				ClashBox = base.ClashBox
			};
			labelList.SetProtection(protectTrace: true, protectLabel: true);
			labelList.MaxShift = (int)(_labelOffset * bigO.Width);
			labelList.Rotate = _rotateLabels;
			labelList.DrawFont = DrawFont;
			labelList.TextColor = ApexLabelColor;
			labelList.LineColor = ApexLabelLineColor;
			labelList.LineThickness = ApexLabelLineThickness;
			labelList.SmoothJoiningLine = ApexLabelSmoothJoiningLine;
			// With custom labels the two-pass placement in CreateCustomPeakLabels takes over;
			// otherwise the standard labels are built, drawn and turned into cursor regions.
			if (PeakLabelBuilderInterface != null && CustomLabelsAvailable())
			{
				CreateCustomPeakLabels(graphics, labelTable, label, bigOPixels, labelFormat, labelsByPosition, allDataCustomLabelled, labelList);
				return;
			}
			MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, noFormulae: true, replaceCustomLabels: false, compact: false);
			labelList.Draw(graphics);
			CreateCursorRegionsForPeakLabels();
		}

		/// <summary>
		/// Gives false when no builder is attached.
		/// </summary>
		private bool CustomLabelsAvailable()
		{
			return PeakLabelBuilderInterface?.HasCustomLabels(TraceId) ?? false;
		}

		/// <summary>
		/// Places the labels twice. The trial pass runs TestDraw against a copy of the clash box,
		/// so its boxes do not occupy the real one. The real box is then restored and the final
		/// pass draws. Nothing is drawn when the table or ClashBox is null.
		/// </summary>
		private void CreateCustomPeakLabels(Graphics graphics, ApexLabelCandidate[] labelTable, int label, Size bigOPixels, StringBuilder labelFormat, Hashtable labelsByPosition, bool allDataCustomLabelled, TextLabel labelList)
		{
			if (labelTable == null || base.ClashBox == null)
			{
				return;
			}
			// When every point is custom-labelled, the trial uses compact placement and the final
			// pass asks the list to replace custom labels.
			if (allDataCustomLabelled)
			{
				ClashBox clashBox = base.ClashBox;
				base.ClashBox = new ClashBox(clashBox);
				labelList.ClashBox = base.ClashBox;
				string s = labelFormat.ToString();
				MakeApexLabelList(graphics, labelList, labelTable, label, s, bigOPixels, noFormulae: true, replaceCustomLabels: false, compact: true);
				labelList.TestDraw(graphics);
				labelList.ClashBox.Clear();
				base.ClashBox.Clear();
				base.ClashBox = clashBox;
				labelList.ClashBox = base.ClashBox;
				MakeApexLabelList(graphics, labelList, labelTable, label, s, bigOPixels, noFormulae: false, replaceCustomLabels: true, compact: true);
				labelList.Draw(graphics);
				CreateCursorRegionsForPeakLabels();
				return;
			}
			ClashBox savedClashBox = base.ClashBox;
			base.ClashBox = new ClashBox(savedClashBox);
			labelList.ClashBox = base.ClashBox;
			MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, noFormulae: true, replaceCustomLabels: false, compact: false);
			labelList.TestDraw(graphics);
			// Otherwise each box the trial placed is matched by its client X to a replacement
			// position, and that table entry is flagged CustomLabel before the list is rebuilt
			// with formulae allowed.
			foreach (ClashBox.BoxInt box in base.ClashBox.Boxes)
			{
				if (box.ClientData != null)
				{
					// The cast requires every non-null client data here to be a PointF; other
					// types throw InvalidCastException.
					PointF pointF = (PointF)box.ClientData;
					int index = (labelsByPosition.ContainsKey(pointF.X) ? ((int)(labelsByPosition[pointF.X] ?? ((object)1))) : (-1));
					if (index > -1)
					{
						labelTable[index].CustomLabel = true;
					}
				}
			}
			// Trial boxes and entries are cleared before the saved clash box returns, so the final
			// pass starts only with space reserved before labelling.
			labelList.ClashBox.Clear();
			labelList.Clear();
			base.ClashBox.Clear();
			base.ClashBox = savedClashBox;
			labelList.ClashBox = base.ClashBox;
			MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, noFormulae: false, replaceCustomLabels: false, compact: false);
			labelList.Draw(graphics);
			CreateCursorRegionsForPeakLabels();
		}

		/// <summary>
		/// User annotations are placed before detected ones, so detected labels that test the clash
		/// box or collision must avoid space the user annotations already took.
		/// </summary>
		protected void GenerateAnnotations(Graphics graphics, double dataToPixel, double intensityToPixel, double dStartIntensity, SizeF bigO)
		{
			foreach (TextLabel annotation in base.AnnotationList)
			{
				GenerateAnnotation(annotation, graphics, dataToPixel, intensityToPixel, dStartIntensity, bigO);
			}
			foreach (TextLabel detectedAnnotation in _detectedAnnotationList)
			{
				GenerateAnnotation(detectedAnnotation, graphics, dataToPixel, intensityToPixel, dStartIntensity, bigO);
			}
		}

		/// <summary>
		/// Same per-label setup as DrawAnnotations, applied to the detected labels; DrawAsLines
		/// draws them after the user annotations.
		/// </summary>
		protected void CreateDetectedAnnotations(Graphics graphics, double massToPixel, double intensityToPixel, double startIntensity)
		{
			foreach (TextLabel detectedAnnotation in _detectedAnnotationList)
			{
				detectedAnnotation.Convert(intensityToPixel, startIntensity, base.RectangleRegion.Bottom, massToPixel, StartRange, base.RectangleRegion.Left, Amplifier);
				detectedAnnotation.RectangleRegion = LabelRectangleRegion;
				detectedAnnotation.Collision = base.Collision;
				detectedAnnotation.ClashBox = base.ClashBox;
				detectedAnnotation.DrawFont = DrawFont;
				detectedAnnotation.Draw(graphics);
			}
		}

		/// <summary>
		/// With a collision and non-empty replacement points, this rebuilds the table and returns
		/// the number of points, since the loop ends with labelIndex equal to the length. Otherwise
		/// it returns the given index unchanged, or 0 when there is no Collision.
		/// </summary>
		protected int GetLabelsFromBuilder(int labelIndex, ref ApexLabelCandidate[] labelTable, double massToPixel)
		{
			if (base.Collision == null)
			{
				return 0;
			}
			if (PeakLabelBuilderInterface != null && CustomLabelsAvailable())
			{
				DoubleRange[] replacementLabelPoints = PeakLabelBuilderInterface.GetReplacementLabelPoints(TraceId, StartRange, EndRange);
				if (replacementLabelPoints != null && replacementLabelPoints.Length != 0)
				{
					labelTable = new ApexLabelCandidate[replacementLabelPoints.Length];
					for (labelIndex = 0; labelIndex < replacementLabelPoints.Length; labelIndex++)
					{
						labelTable[labelIndex].Priority = replacementLabelPoints[labelIndex].High;
						labelTable[labelIndex].Position = replacementLabelPoints[labelIndex].Low;
						labelTable[labelIndex].X = (int)((replacementLabelPoints[labelIndex].Low - StartRange) * massToPixel) + base.RectangleRegion.Left;
						labelTable[labelIndex].Y = base.Collision.Above(labelTable[labelIndex].X, labelTable[labelIndex].X);
					}
				}
			}
			return labelIndex;
		}

		public PeakColorSupplier PeakColors { get; set; }

		/// <summary>
		/// Draws the trace as vertical lines. It returns early when there is no data or collision,
		/// no first or last point, the last point comes before the first, or the intensity range is
		/// not positive. Order matters: the collision is reset, ion markers and back markers are
		/// drawn, the lines are plotted, the height cache is built, and then labels, front markers,
		/// annotations and flags follow.
		/// </summary>
		protected void DrawAsLines(IPeakFlagger flagger, Graphics graphics, bool labelPeaks)
		{
			if (XYData == null || base.Collision == null)
			{
				return;
			}
			int xPixelRange = base.RectangleRegion.Right - base.RectangleRegion.Left;
			// With Top above Bottom on screen, this difference is negative, so the intensity
			// factor is negative and larger intensities get smaller y.
			int yPixelRange = base.RectangleRegion.Top - base.RectangleRegion.Bottom;
			int length = XYData.Length;
			StringBuilder labelFormat = new StringBuilder(20);
			TextLabel labelList = new TextLabel();
			int labelCount = 0;
			Pen pen = flagger.RegularPen;
			TextLabel markerLabels = new TextLabel();
			// The measured test character sets label shift limits and spacing.
			SizeF bigO = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
			Size bigOPixels = new Size((int)bigO.Width, (int)bigO.Height);
			int firstPeak = XYData.FindFirstPeak(StartRange);
			if (firstPeak < 0)
			{
				return;
			}
			IPeakPen peakPen;
			if (PeakColors != null)
			{
				peakPen = PeakColors(XYData);
			}
			else
			{
				peakPen = new ColorForPeak(CreatePeakColorTable(BioPeaks, 10, flagger.RegularPen ?? Pens.Black), XYData);
			}
			using (peakPen)
			{
				TraceBase.ScalingInfo scalingMode = GetScalingMode();
				double scaleFrom = scalingMode.ScaleFrom;
				double scaleTo = scalingMode.ScaleTo;
				bool allNegative = scalingMode.ScaleTo < 0.0;
				bool crossesZero = scalingMode.ScaleFrom < 0.0 && !allNegative;
				int peaksToPlot = 0;
				int lastPeak = XYData.FindPoint(EndRange);
				if (lastPeak < 0)
				{
					return;
				}
				// FindPoint can return the first point beyond EndRange; stepping back keeps the
				// plotted span inside the window. For example, first 3 and last 10 give eight
				// points.
				if (XYData.X(lastPeak) > EndRange)
				{
					lastPeak--;
				}
				if (lastPeak < firstPeak)
				{
					return;
				}
				peaksToPlot = lastPeak - firstPeak + 1;
				double intensityRange = scalingMode.IntensityRange;
				if (peaksToPlot == 0 || intensityRange <= 0.0)
				{
					return;
				}
				double massToPixel = ScaleFactorDataToPixels(EndRange - StartRange, xPixelRange);
				double intensityToPixel = ScaleFactorDataToPixels(intensityRange, yPixelRange);
				int bottom = base.RectangleRegion.Bottom;
				if (crossesZero)
				{
					// When the scale crosses zero, lines start from the zero line. For example,
					// scaleFrom -50 with a factor of -2 puts the baseline 100 pixels above the
					// bottom edge.
					bottom = (int)(0.0 - scaleFrom * intensityToPixel) + base.RectangleRegion.Bottom;
				}
				// The collision is reset to this rectangle before anything is drawn, so trace
				// heights reflect only this plot.
				base.Collision.Create(base.RectangleRegion.Left, base.RectangleRegion.Right, base.RectangleRegion.Bottom);
				InitializeLabelList(bigO, labelList);
				DrawIonMarkersIfEnabled(graphics, massToPixel);
				ApexLabelCandidate[] labelTable = InitializeLabelTable(peaksToPlot, xPixelRange, labelPeaks, labelFormat);
				bool useAmplifier = Amplifier != null && Amplifier.Filled();
				if (TraceMarker != null)
				{
					DataScaler xScale = new DataScaler
					{
						DataLow = StartRange,
						DataHigh = EndRange,
						LowDataPixel = base.RectangleRegion.Left,
						ScaleFactor = massToPixel
					};
					DataScaler yScale = new DataScaler
					{
						DataLow = scaleFrom,
						DataHigh = scaleTo,
						LowDataPixel = base.RectangleRegion.Bottom,
						ScaleFactor = intensityToPixel
					};
					TraceMarker.Draw(graphics, behind: true, xScale, yScale, Amplifier, TraceNumber);
				}
				if (useAmplifier && Amplifier != null)
				{
					Amplifier.BeginPlot();
				}
				// The plotter draws every line, fills labelTable and markerLabels, and returns the
				// number of label candidates.
				labelCount = new VerticalLinePlotter(XYData, graphics, peakPen, base.Collision)
				{
					EndPeakIndex = length,
					Collision = base.Collision,
					UseAmplifier = useAmplifier,
					Amplifier = Amplifier,
					StartRange = StartRange,
					EndRange = EndRange,
					StartIntensity = scaleFrom,
					DataToPixel = massToPixel,
					IntensityToPixel = intensityToPixel,
					MinimumLabelIntensity = MinimumLabelIntensity,
					RectangleRegion = RectangleRegion
				}.PlotAllLines(flagger, bigO, firstPeak, crossesZero, labelPeaks, bottom, pen, markerLabels, labelCount, labelTable);
				bool mixed = false;
				if (base.Collision != null)
				{
					// The height cache is built only after every line is drawn, so label placement
					// sees the full trace.
					base.Collision.CreateTraceHeightCache();
				}
				if (labelPeaks && base.ClashBox != null)
				{
					// Clearing client data first means CreateCursorRegionsForPeakLabels skips
					// boxes left by earlier drawing.
					base.ClashBox.ClearClientData();
					labelCount = GetLabelsFromBuilder(labelCount, ref labelTable, massToPixel);
					GeneratePeakLabels(graphics, massToPixel, ref labelTable, ref labelCount, ref bigO, ref bigOPixels);
				}
				if (TraceMarker != null)
				{
					DataScaler xScale2 = new DataScaler
					{
						DataLow = StartRange,
						DataHigh = EndRange,
						LowDataPixel = base.RectangleRegion.Left,
						ScaleFactor = massToPixel
					};
					DataScaler yScale2 = new DataScaler
					{
						DataLow = scaleFrom,
						DataHigh = scaleTo,
						LowDataPixel = base.RectangleRegion.Bottom,
						ScaleFactor = intensityToPixel
					};
					TraceMarker.Draw(graphics, behind: false, xScale2, yScale2, Amplifier, TraceNumber);
				}
				DrawAnnotations(graphics, massToPixel, intensityToPixel, scaleFrom);
				CreateDetectedAnnotations(graphics, massToPixel, intensityToPixel, scaleFrom);
				if (_labelMarkers)
				{
					DrawFlags(graphics, markerLabels);
				}
				if (!labelPeaks)
				{
					return;
				}
				labelList.DrawFont = DrawFont;
				if (mixed)
				{
					labelList.DrawFlagged(graphics);
				}
				else
				{
					labelList.Draw(graphics);
				}
				CreateCursorRegionsForPeakLabels();
			}
		}

		/// <summary>
		/// Returns null when not labelling. Otherwise the size is the smaller of the point count
		/// and the pixel width, but at least 10. For example, 3 points over 800 px give 10, and
		/// 5000 points give 800. The format builder is reset to "F" plus DecimalPlaces.
		/// </summary>
		private ApexLabelCandidate[] InitializeLabelTable(int peaksToPlot, int xPixelRange, bool labelPeaks, StringBuilder sLabelFormat)
		{
			ApexLabelCandidate[] labelTable = null;
			if (labelPeaks)
			{
				int size = Math.Min(peaksToPlot, xPixelRange);
				if (size < 10)
				{
					size = 10;
				}
				sLabelFormat.Length = 0;
				sLabelFormat.Append('F');
				sLabelFormat.AppendFormat("{0:d}", DecimalPlaces);
				labelTable = new ApexLabelCandidate[size];
			}
			return labelTable;
		}

		private void DrawIonMarkersIfEnabled(Graphics graphics, double massToPixel)
		{
			if (traceIonMarker != null && traceIonMarker.AllIonMarkerList != null)
			{
				DrawTraceIonMarkers(graphics, massToPixel);
			}
		}

		/// <summary>
		/// Gives pixels per data unit; for example, 800 px over a range of 200 give 4. A zero range
		/// gives 0 instead of an infinite factor.
		/// </summary>
		private static double ScaleFactorDataToPixels(double dataRange, int pixelRange)
		{
			double result;
			if (dataRange != 0.0)
			{
				result = pixelRange / dataRange;
			}
			else
			{
				result = 0.0;
			}
			return result;
		}

		/// <summary>
		/// Mirrors the label-list setup in GeneratePeakLabels, minus the colours and font.
		/// </summary>
		private void InitializeLabelList(SizeF bigO, TextLabel labelList)
		{
			labelList.RectangleRegion = LabelRectangleRegion;
			labelList.Collision = base.Collision;
			labelList.ClashBox = base.ClashBox;
			labelList.SetProtection(protectTrace: true, protectLabel: true);
			labelList.MaxShift = (int)(LabelOffset * bigO.Width);
			labelList.Rotate = RotateLabels;
		}

		/// <summary>
		/// Draws the trace as a connected line. The pen and the peak colour table are disposed in
		/// finally blocks. A Collision is created for the call when annotations exist and none is
		/// set, and it is cleared again at the end. Markers go behind and in front of the line,
		/// with annotations, flags and peak labels placed after the height cache is built.
		/// </summary>
		protected void DrawConnected(Graphics graphics, Color traceColor, bool labelPeaks)
		{
			if (XYData == null)
			{
				return;
			}
			Overlaid = false;
			double dataRange = EndRange - StartRange;
			int xPixelRange = base.RectangleRegion.Right - base.RectangleRegion.Left;
			int yPixelRange = base.RectangleRegion.Top - base.RectangleRegion.Bottom;
			int length = XYData.Length;
			// Thickness 0 uses the default pen width for this device; otherwise the width comes
			// from the thickness.
			Pen pen = ((Thickness != 0) ? new Pen(traceColor, (float)DrawnRectangle.GetPenWidth(graphics, Thickness)) : new Pen(traceColor, (float)DrawnRectangle.GetPenWidth(graphics)));
			try
			{
				pen.DashStyle = TraceDashStyle;
				bool useAmplifier = false;
				bool createdCollision = false;
				double startIntensity = 0.0;
				double endIntensity = 0.0;
				ApexLabelCandidate[] labelTable = null;
				int maxLabels = 0;
				TextLabel markerLabels = new TextLabel();
				PeakColorTable peakColorTable = CreatePeakColorTable(BioPeaks, 10, pen);
				try
				{
					Pen normalPen = pen;
					SizeF bigO = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
					Size bigOPixels = new Size((int)bigO.Width, (int)bigO.Height);
					int startIndex = FindFirstPointAfterStart();
					if (startIndex < 0 || dataRange <= 0.0)
					{
						return;
					}
					if (startIndex > 0)
					{
						// Stepping back one point lets the line enter from the point before
						// StartRange instead of starting inside the plot.
						startIndex--;
					}
					if (!Overlaid)
					{
						TraceBase.ScalingInfo scalingMode = GetScalingMode();
						startIntensity = scalingMode.ScaleFrom;
						endIntensity = scalingMode.ScaleTo;
					}
					int peaksToPlot = GetPeaksToPlot(startIndex, length);
					if (Overlaid)
					{
						labelPeaks = false;
					}
					if (labelPeaks)
					{
						maxLabels = Math.Min(peaksToPlot, xPixelRange);
						if (maxLabels < 10)
						{
							maxLabels = 10;
						}
					}
					if (labelPeaks)
					{
						labelTable = new ApexLabelCandidate[maxLabels];
					}
					double dataToPixel = ((dataRange != 0.0) ? (xPixelRange / dataRange) : 0.0);
					double intensityRange = endIntensity - startIntensity;
					double intensityToPixel = ((intensityRange != 0.0) ? (yPixelRange / intensityRange) : 0.0);
					if (AnnotationList.Count != 0 && Collision == null)
					{
						Collision = new Collision();
						createdCollision = true;
					}
					if (DetectedAnnotationList.Count != 0 && Collision == null)
					{
						Collision = new Collision();
						createdCollision = true;
					}
					if (Collision != null)
					{
						Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);
					}
					DataScaler xScale = new DataScaler
					{
						DataLow = StartRange,
						DataHigh = EndRange,
						LowDataPixel = base.RectangleRegion.Left,
						ScaleFactor = dataToPixel
					};
					DataScaler yScale = new DataScaler
					{
						DataLow = startIntensity,
						DataHigh = endIntensity,
						LowDataPixel = base.RectangleRegion.Bottom,
						ScaleFactor = intensityToPixel
					};
					if (TraceMarker != null)
					{
						TraceMarker.Draw(graphics, behind: true, xScale, yScale, Amplifier, TraceNumber);
					}
					if (Amplifier != null)
					{
						useAmplifier = Amplifier.Filled();
						if (useAmplifier)
						{
							Amplifier.BeginPlot();
						}
					}
					// On pixel units the border is two hundredths of an inch, truncated; for
					// example, 96 dpi gives 1. Other units use 2, and the result is never below 1.
					int clipBorder = ((graphics.PageUnit == GraphicsUnit.Pixel) ? ((int)(0.02 * graphics.DpiX)) : 2);
					if (clipBorder < 1)
					{
						clipBorder = 1;
					}
					CreateClipRegion(graphics, clipBorder);
					BufferedLine bufferedLine = new BufferedLine(Collision);
					if (TraceMarker != null)
					{
						FillAllPeaks(startIntensity, endIntensity, graphics);
					}
					IConnectedPlotAutoLabelSupport labelSupport = GetLabelSupport(bigO, labelPeaks, labelTable, markerLabels);
					int endIndex = Math.Min(startIndex + peaksToPlot, length);
					startIndex = SupportExtraPoints(endIndex, startIndex);
					ConnetedLineLabeller labeler = new ConnetedLineLabeller(labelPeaks || LabelMarkers, labelSupport, MinimumLabelIntensity, maxLabels, XYData);
					ConnectedLinePlotter connectedLinePlotter = new ConnectedLinePlotter(XYData, graphics, bufferedLine, useAmplifier, Amplifier, startIntensity, dataToPixel, intensityToPixel, peakColorTable, labeler);
					connectedLinePlotter.RectangleRegion = RectangleRegion;
					connectedLinePlotter.XRange = new DoubleRange(StartRange, EndRange);
					connectedLinePlotter.ShowSymbols = ConnectedLineDrawSymbols;
					connectedLinePlotter.SymbolDiameter = ConnectedLineSymbolDiameter;
					// With symbols on, the clip is removed before plotting so symbols near the
					// edge are not cut at the border.
					if (ConnectedLineDrawSymbols)
					{
						graphics.ResetClip();
					}
					connectedLinePlotter.PlotConnectedLines(length, startIndex, ref normalPen, endIndex, SmoothConnectedLines);
					// ResetClip clears the whole clip, so a clip the caller set before this call
					// is not kept.
					graphics.ResetClip();
					if (Collision != null)
					{
						Collision.CreateTraceHeightCache();
					}
					if (TraceMarker != null)
					{
						TraceMarker.Draw(graphics, behind: false, xScale, yScale, Amplifier, TraceNumber);
					}
					GenerateAnnotations(graphics, dataToPixel, intensityToPixel, startIntensity, bigO);
					if (LabelMarkers)
					{
						DrawFlags(graphics, markerLabels);
					}
					if (labelPeaks)
					{
						// The labeller's count of plotted labels becomes the label count that
						// GeneratePeakLabels may replace.
						int labelsPlotted = labeler.LabelsPlotted;
						GeneratePeakLabels(graphics, dataToPixel, ref labelTable, ref labelsPlotted, ref bigO, ref bigOPixels);
					}
					if (createdCollision)
					{
						Collision = null;
					}
				}
				finally
				{
					if (peakColorTable != null)
					{
						peakColorTable.Dispose();
					}
				}
			}
			finally
			{
				pen.Dispose();
			}
		}

		/// <summary>
		/// Intersects the current clip with the plot rectangle grown by the border on every side.
		/// For example, left 50, top 20, right 850, bottom 620 and border 2 give (48, 18, 804,
		/// 604).
		/// </summary>
		private void CreateClipRegion(Graphics graphics, int clipBorder)
		{
			Region clip = graphics.Clip;
			clip.Intersect(new Rectangle(RectangleRegion.Left - clipBorder, RectangleRegion.Top - clipBorder, RectangleRegion.Right - RectangleRegion.Left + clipBorder * 2, RectangleRegion.Bottom - RectangleRegion.Top + clipBorder * 2));
			graphics.Clip = clip;
		}

		public bool ConnectedLineDrawSymbols { get; set; }

		public int ConnectedLineSymbolDiameter { get; set; }

		/// <summary>
		/// Gives the first x, which is the minimum when points are in ascending x; no data gives 0.
		/// </summary>
		public override double TraceMinimumXdata()
		{
			if (XYData == null || XYData.Length <= 0)
			{
				return 0.0;
			}
			return XYData.X(0);
		}

		/// <summary>
		/// Gives the last x, which is the maximum when points are in ascending x; no data gives 0.
		/// </summary>
		public override double TraceMaximumXdata()
		{
			if (XYData == null || XYData.Length <= 0)
			{
				return 0.0;
			}
			return XYData.X(XYData.Length - 1);
		}

		/// <summary>
		/// When the data reports n additional points and the end index is at least n, the start
		/// moves to max(end - n - 1, 0). For example, end 100 and n 5 give 94. The count is then
		/// reset to 0 so it applies once. Otherwise the start is unchanged, and it becomes 0
		/// without data.
		/// </summary>
		private int SupportExtraPoints(int endPeakCounter, int first)
		{
			if (XYData != null)
			{
				int countAdditionalPoints = XYData.CountAdditionalPoints;
				if (countAdditionalPoints > 0 && endPeakCounter - countAdditionalPoints >= 0)
				{
					first = Math.Max(endPeakCounter - countAdditionalPoints - 1, 0);
					XYData.CountAdditionalPoints = 0;
				}
				return first;
			}
			return 0;
		}

		/// <summary>
		/// Ion markers get this trace's font, clash box and collision, so they share the placement
		/// state that labels drawn later will consult.
		/// </summary>
		protected void DrawTraceIonMarkers(Graphics graphics, double massToPixel)
		{
			if (graphics != null && traceIonMarker != null)
			{
				traceIonMarker.DrawFont = DrawFont;
				traceIonMarker.ClashBox = base.ClashBox;
				traceIonMarker.Collision = base.Collision;
				traceIonMarker.DrawIonMarker(graphics, StartRange, EndRange, base.RectangleRegion, massToPixel);
			}
		}
	}
}
