using System.Linq;

namespace BrimerelFisher.CommonCore.MassSpecPlot {
	using System.Drawing;

	/// <summary>
	/// This trace class is used by the SymbolPlot class to manage the individual markers,
	/// either using the built-in shapes available as a value in <see cref="Symbol.SymbolType"/>
	/// or one of its subclasses or a reference to a <see cref="ISymbol"/> object.
	/// </summary>
	internal class SymbolTrace:XYTrace, ISymbolTrace {
		#region Fields

		private ISymbol m_symbolToDraw;

		private Color m_symbolColor;
		private Color m_fillColor = Color.Black;

		private double m_sizeInInches;
		private double m_thicknessInInches;

		internal NamedPointArray m_namedDataToPlot;
		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets or sets the <see cref="Symbol.SymbolType"/> to be drawn by this trace.
		/// </summary>
		public Symbol.SymbolType SymbolType {
			get {
				// None is returned when the symbol is missing or is a custom ISymbol that is not a
				// Symbol.
				Symbol.SymbolType sType = Symbol.SymbolType.None;

				if (this.m_symbolToDraw != null) {
					Symbol? s = this.m_symbolToDraw as Symbol;

					if (s != null) {
						sType = s.Shape;
					}
				}
				return sType;
			}
			set {
				// Setting the type creates a new unfilled Symbol, so any fill setting, colours or
				// custom symbol set before are lost.
				this.CreateSymbol(value, false);
			}
		}

		/// <summary>
		/// Gets or sets the customer object to draw, in the case where a custom symbol
		/// is going to be used.  To manipulate the properties on the outside code, use
		/// SymbolPlot.CustomSymbol property instead.
		/// </summary>
		public ISymbol SymbolToDraw {
			get {
				return this.m_symbolToDraw;
			}
			set {
				this.m_symbolToDraw = value;
			}
		}

		/// <summary>
		/// Gets or sets the symbol color.
		/// Default is color.Black.
		/// </summary>
		public Color SymbolColor {
			get {
				return this.m_symbolColor;
			}
			set {
				this.m_symbolColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the symbol fill color.
		/// Default is color.Black.
		/// </summary>
		public Color FillColor {
			get {
				return this.m_fillColor;
			}
			set {
				this.m_fillColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the symbol size setting when calling SymbolPlot.SymbolSizeInInches.
		/// Default is 0.2 (inches).
		/// </summary>
		public double SizeInInches {
			get {
				return this.m_sizeInInches;
			}
			set {
				this.m_sizeInInches = value;
			}
		}
		/// <summary>
		/// Gets or sets the symbol thickness setting when calling SymbolPlot.ThicknessInInches.
		/// Default is 0 (2 pixels.)
		/// </summary>
		public double ThicknessInInches {
			get {
				return this.m_thicknessInInches;
			}
			set {
				this.m_thicknessInInches = value;
			}
		}
		/// <summary>
		/// Sets the trace marker for this trace.
		/// </summary>
		public GraphicMarkerList SymbolTraceMarker {
			set {
				this.TraceMarker = value;
			}
		}

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolTrace"/> class. Setting up Symbol with a set symbol type
		/// of <see cref="Symbol.SymbolType.Box"/>, black for the symbol and fill colors, and a size of 0.2 inches.
		/// </summary>
		public SymbolTrace() {
			this.CreateSymbol(Symbol.SymbolType.Box, false);
			this.m_symbolColor = Color.Black;
			// This value is in inches and is converted to pixels on every draw.
			this.m_sizeInInches = 0.2;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolTrace"/> class. 
		/// This constructor determines the symbol type to draw and sets the
		/// color to black.
		/// </summary>
		/// <param name="symbolType"><see cref="Symbol.SymbolType"/> to draw with each marker in the final graph.</param>
		public SymbolTrace(Symbol.SymbolType symbolType) {
			this.CreateSymbol(symbolType, false);
			this.m_symbolColor = Color.Black;
			this.m_sizeInInches = 0.2;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolTrace"/> class. 
		/// This constructor can be specified whether or not to fill the inside
		/// of the marker during the draw operation.
		/// </summary>
		/// <param name="symbolType">The marker to draw.</param>
		/// <param name="filled">Whether or not to fill the inside with a brush and <see cref="FillColor"/>.</param>
		public SymbolTrace(Symbol.SymbolType symbolType, bool filled) {
			this.CreateSymbol(symbolType, filled);
			this.m_symbolColor = Color.Black;
			this.m_sizeInInches = 0.2;
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="SymbolTrace"/> class. 
		/// This constructor accepts an external objet to isolate the configuration of the shape and
		/// the symbol to draw.
		/// </summary>
		/// <param name="symbolToDraw">A class implementing the <see cref="ISymbol"/> interface.</param>
		public SymbolTrace(ISymbol symbolToDraw) {
			this.m_symbolToDraw = symbolToDraw;
			this.m_symbolColor = Color.Black;
			this.m_sizeInInches = 0.2;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Assign the symbol to draw.
		/// </summary>
		/// <param name="symbolType">The marker shape to draw.</param>
		/// <param name="filled">Whether or not to fill the marker.</param>
		public void CreateSymbol(Symbol.SymbolType symbolType, bool filled) {
			Symbol symbol = new Symbol(symbolType);
			// The fill flag is stored on the Symbol, but the brush colour comes from this trace's
			// FillColor.
			symbol.FillSymbol = filled;
			this.m_symbolToDraw = symbol;
		}

		/// <summary>
		/// Returns the cursor region input mode for this trace.
		/// </summary>
		public override CursorRegion.CursorInputType TraceXValueType() {
			return CursorRegion.CursorInputType.CursorTime;
		}

		/// <summary>
		/// Gets or sets checks for NamedDataToPlot.
		/// </summary>
		public NamedPointArray NamedDataToPlot {
			get {
				return this.m_namedDataToPlot;
			}
			set {
				this.m_namedDataToPlot = value;
				// Named data also becomes the XY data, so drawing and hit testing use the same
				// points.
				this.XYData = value;
			}
		}
		/// <summary>
		/// Sets Named Data for this class.
		/// </summary>
		/// <param name="plotData">The named points to plot.</param>
		public virtual void SetPeaks(NamedPointArray plotData) {
			this.NamedDataToPlot = plotData;
			this.InvalidateNormalization();
		}

		/// <summary>
		/// Sets Peak Data for this class.
		/// </summary>
		/// <param name="peakData">The points to plot.</param>
		public virtual void SetPeaks(IXYData peakData) {
			this.XYData = peakData;
			// Plain XY data clears the names, so hit tests then leave the name arguments
			// unchanged.
			this.m_namedDataToPlot = null;
			this.InvalidateNormalization();
		}

		/// <summary>
		/// Draws various styles of symbols.
		/// </summary>
		/// <param name="graphics">The graphics device to draw on.</param>
		public override void Draw(Graphics graphics) {
			this.DrawSymbols(graphics, this.m_symbolColor, this.m_fillColor, this.m_symbolToDraw, this.m_sizeInInches, this.m_thicknessInInches);
		}

		/// <summary>
		/// Draws the symbols. The shape to draw is taken from the reference to <see cref="ISymbol"/> sent here in <c>symbolToDraw</c>.
		/// </summary>
		/// <param name="graphics"><see cref="Graphics"/> device to draw on.</param>
		/// <param name="outlineColor">Color for the outline.</param>
		/// <param name="fillColor">Color for the filling, when applicable.</param>
		/// <param name="symbolToDraw">The <see cref="ISymbol"/> object to draw.</param>
		/// <param name="sizeInInches">Size in inches for this symbol.</param>
		/// <param name="lineThicknessInInches">Thickness for the outline of each symbol, in inches.</param>
		private void DrawSymbols(Graphics graphics, Color outlineColor, Color fillColor, ISymbol symbolToDraw, double sizeInInches, double lineThicknessInInches) {
			if (this.XYData == null || symbolToDraw == null) {
				return;
			}

			int i;

			int dataLength = this.XYData.Length;
			double startRange = this.StartRange;
			double endRange = this.EndRange;
			double xDataRange = endRange - startRange;

			int rWidth = this.RectangleRegion.Right - this.RectangleRegion.Left;
			// This takes Top minus Bottom, which is negative when Top is smaller than Bottom, so
			// the scaled intensity values move upward on screen.
			int rHeight = this.RectangleRegion.Top - this.RectangleRegion.Bottom;

			// The data is assumed to be sorted by X. The search starts at the first point at or
			// after the start of the range, and the loop below stops at the end of the range.
			i = this.XYData.FindFirstPeak(startRange);

			if (i < 0) {
				return;
			}

			if (xDataRange <= 0) {
				return;
			}

			// save the current clip so we can restore it when done
			Region clipRegion = graphics.Clip;

			// do not draw outside the frame of the control
			graphics.IntersectClip(this.LabelRectangleRegion);

			using (Pen pen = new Pen(outlineColor, (float)DrawnRectangle.GetPenWidth(graphics)))
				using (Brush brush = new SolidBrush(fillColor)) {
					TraceBase.ScalingInfo scaleState = this.GetScalingMode();
					double intensityRange = scaleState.IntensityRange;

					// Integer pixel sizes are divided by double ranges here, so no integer
					// division takes place.
					double xMultiplier = rWidth / xDataRange;
					double yMultiplier = rHeight / intensityRange;

					int dataIndex;
					bool doAmplify = this.Amplifier != null && this.Amplifier.Filled();

					if (doAmplify && this.Amplifier != null) {
						this.Amplifier.BeginPlot();
					}

					int pixelsPerInch;
					// When the page unit is not pixels, 100 units per inch is assumed.
					if (graphics.PageUnit == GraphicsUnit.Pixel) {
						pixelsPerInch = (int)graphics.DpiX;
					} else {
						pixelsPerInch = 100;
					}
					// The shared symbol's Diameter is overwritten on every draw. With 96 DPI and
					// 0.2 inches it becomes 19 pixels.
					symbolToDraw.Diameter = (int)(pixelsPerInch * sizeInInches);

					// A thickness of zero keeps the pen width that came from DrawnRectangle.
					if (lineThicknessInInches > 0) {
						pen.Width = (int)(pixelsPerInch * lineThicknessInInches);
					}

					// The end of the range is excluded here, while the hit test loop includes it.
					for (dataIndex = i; dataIndex < dataLength && this.XYData.X(dataIndex) < endRange; dataIndex++) {
						double intensity = this.XYData.Y(dataIndex);
						double position = this.XYData.X(dataIndex);

						if (doAmplify && this.Amplifier != null) {
							intensity *= this.Amplifier.Factor(position);
						}

						int x = (int)((position - startRange) * xMultiplier) + this.RectangleRegion.Left;
						int y = (int)((intensity - scaleState.ScaleFrom) * yMultiplier) + this.RectangleRegion.Bottom;

						// Points whose centre lies outside the plot rectangle are skipped,
						// although markers that are only partly outside are still drawn and
						// clipped.
						if (y > this.RectangleRegion.Bottom)
							continue;
						if (y < this.RectangleRegion.Top)
							continue;
						if (x < this.RectangleRegion.Left)
							continue;
						if (x > this.RectangleRegion.Right)
							continue;

						symbolToDraw.Draw(graphics, pen, brush, x, y);
					}
				}
			// The saved clip is restored after the pen and brush are disposed, so later drawing is
			// not limited to the label region.
			graphics.Clip = clipRegion;
		}

		/// <summary>
		/// Determines if we are hittesting a symbol. This version does not send in the name array.
		/// </summary>
		/// <param name="point">Actual point on the graph.</param>
		/// <param name="hitTestPosition">Receives the position of the symbol hit.</param>
		/// <param name="hitTestIntensity">Receives the intensity of the symbol hit.</param>
		/// <returns>True if a symbol was hit.</returns>
		public bool HitTestSymbols(Point point, ref double hitTestPosition, ref double hitTestIntensity) {
			string temp = string.Empty;
			return this.HitTestSymbols(point, ref hitTestPosition, ref hitTestIntensity, ref temp);
		}

		/// <summary>
		/// Determines if we are hittesting a symbol. This version does not send in the second name array.
		/// </summary>
		/// <param name="point">Actual point on the graph.</param>
		/// <param name="hitTestPosition">Receives the position of the symbol hit.</param>
		/// <param name="hitTestIntensity">Receives the intensity of the symbol hit.</param>
		/// <param name="name">Receives the name of the symbol hit, when named data is plotted.</param>
		/// <returns>True if a symbol was hit.</returns>
		public bool HitTestSymbols(Point point, ref double hitTestPosition, ref double hitTestIntensity, ref string name) {
			string temp = string.Empty;
			return this.HitTestSymbols(point, ref hitTestPosition, ref hitTestIntensity, ref name, ref temp);
		}

		/// <summary>
		/// Determine if we are hit testing a symbol.
		/// </summary>
		/// <param name="point">Point we are doing the hit test on. This is not in graph coordinates.</param>
		/// <param name="hitTestPosition">Value in X direction to use for hit test.</param>
		/// <param name="hitTestIntensity">Value in Y direction to use for hit test.</param>
		/// <param name="name">First array of names. Usually ID's.</param>
		/// <param name="secondName">Second array of names.</param>
		/// <returns>True if a symbol was hit.</returns>
		public bool HitTestSymbols(Point point, ref double hitTestPosition, ref double hitTestIntensity, ref string name, ref string secondName) {
			if (this.XYData != null) {
				if (this.SymbolToDraw != null) {
					// Points outside the plotted region are rejected before any data is scanned.
					if (this.PlottedRegion != null && this.PlottedRegion.Within(point)) {
						int i;
						int j;
						int dataLength = this.XYData.Length;
						bool doAmplify;
						double xDataRange = this.EndRange - this.StartRange;

						// The outputs are reset only after the region check passes; misses earlier
						// than this leave them unchanged.
						hitTestPosition = 0;
						hitTestIntensity = 0;

						if (this.XYData.Length == 0) {
							return false;
						}
						i = this.XYData.FindFirstPeak(this.StartRange);

						if (i < 0) {
							return false;
						}

						if (xDataRange <= 0) {
							return false;
						}
						doAmplify = this.Amplifier != null && this.Amplifier.Filled();

						if (doAmplify && this.Amplifier != null) {
							this.Amplifier.BeginPlot();
						}

						for (j = i; j < dataLength && this.XYData.X(j) <= this.EndRange; j++) {
							double intensity = this.XYData.Y(j);
							double position = this.XYData.X(j);

							if (doAmplify && this.Amplifier != null) {
								intensity *= this.Amplifier.Factor(position);
							}

							// Screen positions come from PlottedRegion here rather than the
							// scaling used in DrawSymbols, so the hit areas line up only if both
							// map values the same way.
							int x = this.PlottedRegion.XCoordinateAtValue(position);
							int y = this.PlottedRegion.YCoordinateAtValue(intensity);

							// Hit areas use the Diameter set by the last draw. The first point hit
							// in X order wins when markers overlap.
							if (this.SymbolToDraw.HitTest(point, x, y)) {
								hitTestPosition = this.XYData.X(j);
								// The raw intensity is returned, without the amplifier factor that
								// was used to place the marker.
								hitTestIntensity = this.XYData.Y(j);
								if (this.m_namedDataToPlot != null) {
									// The names are read at the same index, which assumes the
									// named array lines up with XYData.
									name = this.m_namedDataToPlot[j].Key;
									secondName = this.m_namedDataToPlot[j].PeakKey;
								}
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		#endregion Methods
	}
}
