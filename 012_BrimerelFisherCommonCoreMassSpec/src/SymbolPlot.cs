using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot {
	/// <summary>
	/// SymbolPlot is a GraphPlotBase object that plots a symbol at the location of each data point provided.
	/// The symbol drawn can be a shape from the <see cref="Symbol.SymbolType"/> enum, or a custom <see cref="Symbol"/> 
	/// object provided through the <see cref="CustomSymbol"/> property.
	/// </summary>
	public class SymbolPlot: GraphPlotBase {
		//
		// Min and Max Symbol Multipliers. The Symbol size can be increased or decreased by this multiplier.
		//
		private const double MinSymbolMultiplier = 0.1;
		/// <summary>
		/// These bounds are applied directly to the size in inches, and both are exclusive: 0.1 and
		/// 10 are themselves rejected.
		/// </summary>
		private const double MaxSymbolMultiplier = 10;

		private bool m_isRotated;
		private bool m_isBoxed;
		private bool m_isManualZoomEnabled;
		private bool m_resetXaxis;
		private bool m_resetYaxis;
		private bool m_textAboveGraph;
		private TextLabel.XAnchor m_xTextAnchor;
		private TextLabel.YAnchor m_yTextAnchor;
		private TextLabel.TextAlign m_textAlign;
		private int m_fontSize = 10;
		/// <summary>
		/// The field initializer creates a trace, but every constructor replaces it before
		/// InitializeSymbolPlot runs.
		/// </summary>
		private SymbolTrace m_symbolTrace = new SymbolTrace();
		private List<TraceBase> m_traceList;
		private PeaksPointArray m_curveData;

		///<summary>
		///This specifies if the peaks are rotated 90 degrees clockwise.
		///This affect the placement of annotations and how the values
		///are interpreted in the Draw call.  When Rotated = true, the 
		///amplitude is assumed to be along the X axis, and position is along
		///the Y direction.
		///</summary>
		public bool IsRotated {
			get {
				return this.m_isRotated;
			}
			set {
				this.m_isRotated = value;
			}
		}

		///<summary>
		///This specifies if the text labels should be drawn boxed.
		///This affect the how the Annotations are drawn.
		///</summary>
		public bool IsBoxed {
			get {
				return this.m_isBoxed;
			}
			set {
				this.m_isBoxed = value;
			}
		}

		/// <summary>
		/// If this is enabled the plot can be zoomed by the user using left button drags
		/// to zoom in, right button presses to zoom out and middle button clicks to move
		/// the view.
		/// </summary>
		public bool ManualZoomEnabled {
			get {
				return this.m_isManualZoomEnabled;
			}
			set {
				this.m_isManualZoomEnabled = value;
			}
		}

		/// <summary>
		/// Sets the X-Axis breaking on empty spaces. You can use this to give or take away space between maximum
		/// values. 
		/// </summary>
		public bool ResetXAxis {
			get {
				return this.m_resetXaxis;
			}
			set {
				this.m_resetXaxis = value;
			}
		}

		/// <summary>
		/// Sets the Y-Axis breaking on empty spaces. You can use this to give or take away space between maximum
		/// values or to compress the plot, if it's too small, by forcing it to use smaller increment values between
		/// minimum and maximum.
		/// </summary>
		public bool ResetYAxis {
			get {
				return this.m_resetYaxis;
			}
			set {
				this.m_resetYaxis = value;
			}
		}


		///<summary>
		///Normally peak labels are drawn below the peak so that they
		///can be easily read.  If this is set to true they are drawn above the
		///peak.
		///</summary>
		public bool TextAboveGraph {
			get {
				return this.m_textAboveGraph;
			}
			set {
				this.m_textAboveGraph = value;
			}
		}

		///<summary>
		///Specifies which part of the label should be anchored at the specified
		///X position.  The default is to anchor on the left side.
		///This only applies in the X direction.
		///</summary>
		public TextLabel.XAnchor XtextAnchor {
			get {
				return this.m_xTextAnchor;
			}
			set {
				this.m_xTextAnchor = value;
			}
		}

		///<summary>
		///Specifies which part of the label should be anchored at the specified
		///Y position.  The default is to anchor on the top.
		///This only applies in the Y direction.
		///</summary>
		public TextLabel.YAnchor YtextAnchor {
			get {
				return this.m_yTextAnchor;
			}
			set {
				this.m_yTextAnchor = value;
			}
		}

		///<summary>
		///Specifies how the labeled lines are to be aligned after they are
		///fitted in the text box.  The default is to align the lines to the left.
		///If anchored on the right the text is aligned to the right.
		///This is different than anchoring them at the right.
		///</summary>
		public TextLabel.TextAlign TextAlign {
			get {
				return this.m_textAlign;
			}
			set {
				this.m_textAlign = value;
			}
		}

		///<summary>
		///Font size for the unannotated peaks. The default is 10 points.
		/// </summary>
		public int FontSize {
			get {
				return this.m_fontSize;
			}
			set {
				this.m_fontSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the Symbol size in inches.
		/// Default is 0.2
		/// </summary>
		public double SymbolSizeInInches {
			get {
				double myValue = 0;
				if (this.m_symbolTrace != null) {
					myValue = this.m_symbolTrace.SizeInInches;
				}
				return myValue;
			}
			set {
				if (this.m_symbolTrace != null) {
					// A value outside the range is ignored silently, and the previous size is
					// kept.
					if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier) {
						this.m_symbolTrace.SizeInInches = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the DrawSymbolType specifying the <see cref="Symbol.SymbolType"/> to draw.
		/// </summary>
		public Symbol.SymbolType DrawSymbolType {
			get {
				Symbol.SymbolType symbolType = Symbol.SymbolType.None;
				if (this.m_symbolTrace != null) {
					symbolType = this.m_symbolTrace.SymbolType;
				}
				return symbolType;
			}
			set {
				if (this.m_symbolTrace != null) {
					this.m_symbolTrace.SymbolType = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the CustomSymbol for drawing, so that it can be manipulated
		/// for external use.  Ex: You can specify Box.FillColor to specifically
		/// set the coloring of the Box.
		/// </summary>
		public ISymbol CustomSymbol {
			get {
				ISymbol symbolToDraw = null;
				if (this.m_symbolTrace != null) {
					symbolToDraw = this.m_symbolTrace.SymbolToDraw;
				}
				return symbolToDraw;
			}
			set {
				if (this.m_symbolTrace != null) {
					this.m_symbolTrace.SymbolToDraw = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the thickness of the lines to be used, in inches.
		/// </summary>
		public double ThicknessInInches {
			get {
				double value = 0;
				if (this.m_symbolTrace != null) {
					value = this.m_symbolTrace.ThicknessInInches;
				}
				return value;
			}
			set {
				if (this.m_symbolTrace != null) {
					this.m_symbolTrace.ThicknessInInches = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the symbol color.
		/// Default is color.Black.
		/// </summary>
		public Color SymbolColor {
			get {
				Color symbolColor = Color.Black;
				if (this.m_symbolTrace != null) {
					symbolColor = this.m_symbolTrace.SymbolColor;
				}
				return symbolColor;
			}
			set {
				if (this.m_symbolTrace != null) {
					this.m_symbolTrace.SymbolColor = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the fill color.
		/// Default is color.Black.
		/// </summary>
		public Color FillColor {
			get {
				Color fillColor = Color.Black;
				if (this.m_symbolTrace != null) {
					fillColor = this.m_symbolTrace.FillColor;
				}
				return fillColor;
			}
			set {
				if (this.m_symbolTrace != null) {
					this.m_symbolTrace.FillColor = value;
				}
			}
		}

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolPlot"/> class.
		/// </summary>
		public SymbolPlot() {
			// The trace must exist before InitializeSymbolPlot runs, because that method
			// dereferences it.
			this.m_symbolTrace = new SymbolTrace();
			this.InitializeSymbolPlot();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolPlot"/> class. 
		/// Referencing the external object in symbolToDraw permits
		/// the symbol to be directly manipulated outside of the code.
		/// </summary>
		public SymbolPlot(ISymbol symbolToDraw) {
			// The caller's symbol object is stored by reference, so later changes the caller makes
			// to it show up in the plot.
			this.m_symbolTrace = new SymbolTrace(symbolToDraw);
			this.InitializeSymbolPlot();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolPlot"/> class. 
		/// This constructor determines the symbol to draw.
		/// </summary>
		/// <param name="symbolType">The marker shape to draw.</param>
		public SymbolPlot(Symbol.SymbolType symbolType) {
			this.m_symbolTrace = new SymbolTrace(symbolType);
			this.InitializeSymbolPlot();
		}

		#endregion // Constructors

		/// <summary>
		/// Initialize the symbol plot.
		/// </summary>
		private void InitializeSymbolPlot() {
			this.m_curveData = new PeaksPointArray();
			this.m_symbolTrace.SetPeaks(this.m_curveData);
			this.m_traceList = new List<TraceBase>(1);
			this.m_traceList.Add(this.m_symbolTrace);

			// The trace list must be registered through CreateGraph before SetTraces.
			if (this.m_traceList != null) {
				this.CreateGraph(this.m_traceList.AsReadOnly());
				this.SetTraces(this.m_traceList.AsReadOnly());
			}

			// This is set after the traces are registered.
			this.SetGraphOverlay(true, 0, 0);
			this.m_isManualZoomEnabled = true;

			this.m_xTextAnchor = TextLabel.XAnchor.LeftX;
			this.m_yTextAnchor = TextLabel.YAnchor.TopY;
			this.m_textAlign = TextLabel.TextAlign.AlignLeft;
			this.GraphFont = new Font("Arial", 12);
		}

		/// <summary>
		/// Add an Array of points as PeaksPoint.
		/// </summary>
		/// <param name="curveData">The points to plot.</param>
		public void AddCurveData(PeaksPoint[] curveData) {
			if (curveData != null) {
				if (this.m_curveData != null) {
					// An empty array is ignored, so the points already stored are kept.
					if (curveData.GetLength(0) > 0) {
						this.m_curveData.PointsArray(curveData);
					}
				}
			}
		}

		/// <summary>
		/// Initiates the Range of the Plot.
		/// </summary>
		public void InitializeDataRange() {
			if (this.m_curveData != null) {
				int length = this.m_curveData.Length;
				// The X range starts at zero and ends at the last point's Position, which assumes
				// the points are sorted by position. With no points the range is 0 to 100.
				this.Range = new DoubleRange(0, this.m_curveData != null && length > 0 ? this.m_curveData[length - 1].Position : 100);
				this.PercentYScale = false;
			}
		}

		/// <summary>
		/// Finds the trace with the specified id in the trace list and 
		/// sets its Highlight member to draw it highlighted in the plot.
		/// Highlights the trace by drawing in the highlight color.
		/// All other traces are non-highlighted.
		/// </summary>
		/// <param name="id">Id of the trace to highlight.</param>
		/// <returns>Returns true if that trace is in the traceList,
		/// false if it isn't.</returns>
		public bool SelectTrace(int id) {
			bool found = false;

			if (this.m_traceList != null) {
				foreach (TraceBase trace in this.m_traceList) {
					if (id == trace.TraceId) {
						// Every trace is visited even after a match, so all other traces are
						// cleared. Each trace whose id matches is highlighted, including
						// duplicates.
						found = true;
						trace.Highlight = true;
					} else
						trace.Highlight = false;
				}
			}

			return found;
		}

		/// <summary>
		/// Copies the contents of the current object into another instance of <see cref="SymbolPlot"/> and returns that one. This uses 
		/// the method MemberwiseClone.
		/// </summary>
		/// <returns>A new instance of <see cref="SymbolPlot"/> with all properties identical to this instance.</returns>
		public override object Clone() {
			// This is a shallow copy, so the clone shares its trace, trace list and data arrays
			// with the original.
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Call this routine to draw the SymbolPlot
		/// </summary>
		/// <param name="graphics">The graphics device to draw on.</param>
		public override void Draw(Graphics graphics) {
			// These settings are reapplied on every draw, so changes made to them elsewhere do not
			// last.
			this.SetAxes(true, true);
			this.SetTracesMustJoin(false);
			this.SetExtraXAxes(false);

			base.Draw(graphics);
		}

		/// <summary>
		/// Add a text label above the plot.
		/// The TextLabel class will do all the work of positioning the 
		/// text for the plot but you will need to create, position, fill
		/// and size the PeakLabel objects.
		/// </summary>
		/// <param name="lineText">Text of the single label line.</param>
		/// <param name="position">X-position of the item.</param>
		/// <param name="intensity">Intensity of the item.</param>
		public void AddTextLabel(string lineText, double position, double intensity) {
			TextLabel labels;

			// All labels go into a single TextLabel, which is the first entry in the annotation
			// list. The cast assumes that this first entry is a TextLabel.
			if (this.AnnotationList.Count == 0) {
				labels = new TextLabel();
			} else {
				labels = (TextLabel)this.AnnotationList[0];
			}

			PeakLabel l = new PeakLabel() {
				LineList = new string[] { lineText },
				Lines = 1,
				Priority = intensity,
				XAnchor = this.m_xTextAnchor,
				YAnchor = this.m_yTextAnchor,
				TextAlign = this.m_textAlign,
				AboveGraph = this.m_textAboveGraph,
				Boxed = this.m_isBoxed,
				Rotated = this.m_isRotated,
				Position = position,
				Intensity = intensity
			};

			labels.AddNewLabel(l);
			// The same TextLabel is added again on every call, both to the plot and to the trace.
			this.AddAnnotation(labels);
			this.m_symbolTrace.AddAnnotation(labels);
		}

		/// <summary>
		/// Set this values.
		/// </summary>
		/// <param name="rotated">Whether labels are drawn rotated.</param>
		/// <param name="box">Whether labels are drawn boxed.</param>
		public void SetLabelSettings(bool rotated, bool box) {
			// These settings apply only to labels added after this call; existing labels keep the
			// settings they were created with.
			this.m_isBoxed = box;
			this.m_isRotated = rotated;
		}
	}
}
