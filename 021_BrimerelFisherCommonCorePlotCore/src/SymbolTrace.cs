namespace BrimerelFisher.CommonCore.PlotCore { 
	using System;

    /// <summary>
    /// A trace with a symbol instead of a line.
    /// </summary>
	internal class SymbolTrace : XyTrace, ISymbolTrace {
		/// <summary>
		/// Replaced by CreateSymbol and by the SymbolToDraw setter; the SymbolType getter reports
		/// None when this is not a Symbol.
		/// </summary>
		private ISymbol _symbolToDraw;
		private PlotColor _symbolColor;
		/// <summary>
		/// Only field given a value at declaration, so it stays black after every constructor,
		/// including the one taking an ISymbol.
		/// </summary>
		private PlotColor _fillColor = PlotColor.Black;
		private double _sizeInInches;
		private double _thicknessInInches;

		private NamedPointArray _namedDataToPlot;

		/// <summary>
		/// Gets or sets the symbol type.
		/// </summary>
		/// <value>The type of the symbol.</value>
		public Symbol.SymbolType SymbolType {
			get {
				Symbol.SymbolType sType = Symbol.SymbolType.None;

				if (null != _symbolToDraw) {
					// A custom ISymbol that is not a Symbol has no Shape to report, so the getter
					// falls back to None.
					Symbol sym = _symbolToDraw as Symbol;
					if (null != sym) {
						sType = sym.Shape;
					}			
				}

				return sType;
			}
			// Setting the type always builds a new unfilled Symbol, discarding any fill flag or
			// custom ISymbol set before.
			set { CreateSymbol(value, false); }
		}

		/// <summary>
		/// Gets or sets the symbol to draw.
		/// </summary>
		/// <value>The symbol to draw.</value>
		public ISymbol SymbolToDraw {
			get { return _symbolToDraw; }
			set { _symbolToDraw = value; }
		}

		/// <summary>
		/// Gets or sets the color of the symbol.
		/// </summary>
		/// <value>The color of the symbol.</value>
		public PlotColor SymbolColor 
		    { get { return _symbolColor; } set { _symbolColor = value; } }

		/// <summary>
		/// Gets or sets the color of the fill for filled symbols.
		/// </summary>
		/// <value>The fill color of the symbol.</value>
		public PlotColor FillColor 
		    { get { return _fillColor; } set { _fillColor = value; } }

		/// <summary>
		/// Gets or sets the size in inches.
		/// </summary>
		/// <value>The size in inches.</value>
		public double SizeInInches {
			get { return _sizeInInches; }
			set { _sizeInInches = value; }
		}

		/// <summary>
		/// Gets or sets the thickness in inches.
		/// </summary>
		/// <value>The thickness in inches.</value>
		public double ThicknessInInches {
			get { return _thicknessInInches; }
			set { _thicknessInInches = value; }
		}

		/// <summary>
		/// Sets the trace marker.
		/// </summary>
		/// <value>The trace marker.</value>
		public GraphicMarkerList SymbolTraceMarker { set { TraceMarker = value; } }

		/// <summary>
		/// Default constructor. Creates a symbol trace with a default symbol, color, and size
		/// </summary>
		public SymbolTrace() {
			CreateSymbol(Symbol.SymbolType.Box, false); 
			_symbolColor = PlotColor.Black;
			_sizeInInches = 0.2;
		}

		/// <summary>
		/// Creates the symbol trace with a given symbol type.
		/// </summary>
		/// <param name="symbolType">Type of the symbol.</param>
		public SymbolTrace(Symbol.SymbolType symbolType) {
			CreateSymbol(symbolType, false); 
			_symbolColor = PlotColor.Black;
			_sizeInInches = 0.2;
		}

		/// <summary>
		/// Creates the symbol trace with a given symbol type.
		/// </summary>
		/// <param name="symbolType">Type of the symbol.</param>
		/// <param name="filled">if set to <c>true</c> the symbol is filled.</param>
		public SymbolTrace(Symbol.SymbolType symbolType, bool filled) {
			CreateSymbol(symbolType, filled);
			_symbolColor = PlotColor.Black;
			_sizeInInches = 0.2;
		}

		/// <summary>
		/// Initializes with a given symbol
		/// </summary>
		/// <param name="symbolToDraw">The symbol to draw.</param>
		public SymbolTrace(ISymbol symbolToDraw) {
			// No Symbol is created here, so a null argument leaves the trace with no symbol and
			// Draw will fail on it.
			_symbolToDraw = symbolToDraw;
			_symbolColor = PlotColor.Black;
			_sizeInInches = 0.2;
		}

        /// <summary>
        /// Create a symbol.
        /// </summary>
        /// <param name="symbolType">Type of the symbol.</param>
        /// <param name="filled">if set to <c>true</c> the symbol is filled.</param>
		public void CreateSymbol(Symbol.SymbolType symbolType, bool filled) {
			// Each call replaces the symbol object, so settings made on the previous symbol are
			// lost.
			_symbolToDraw = new Symbol(symbolType) {FillSymbol = filled};
		}

		/// <summary>
		/// Returns the x axis type for this kind of graph
		/// </summary>
		/// <returns>The time input type.</returns>
		public override CursorRegion.CursorInputType TraceXValueType() {
			return CursorRegion.CursorInputType.CursorTime;
		}

		/// <summary>
		/// Gets or sets the NamedDataToPlot Gallery for the plot data.
		/// </summary>
		/// <value>The NamedDataToPlot Gallery.</value>
		public NamedPointArray NamedDataToPlot {
			get { return _namedDataToPlot; }
			set {
				_namedDataToPlot = value;
				// Keeps the named array and the base XY data pointing at the same object, so hit
				// testing can index names by peak index.
				XyData = value;
			}
		}

		/// <summary>
		/// Copies the NamedDataToPlot in to the trace.
		/// </summary>
		/// <param name="plotData">NamedDataToPlot</param>
		public virtual void SetPeaks(NamedPointArray plotData) {
			NamedDataToPlot = plotData;
			InvalidateNormalization();
		}

		/// <summary>
		/// Copies the data in to the trace.
		/// </summary>
		/// <param name="peakData">The XYData to plot</param>
		public virtual void SetPeaks(Interfaces.IXYData peakData) {
			XyData = peakData;
			// Plain XY data has no names, so the named array is cleared to stop hit testing from
			// reading names from stale data.
			_namedDataToPlot = null;
			InvalidateNormalization();
		}

		/// <summary>
		/// Draws the trace.
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		public override void Draw(Interfaces.IPlotRender graphics) {
			// Size is turned into logical units at 100 per inch, for example 0.2 inches gives a
			// diameter of 20.
			_symbolToDraw.Diameter = (int) (100d*_sizeInInches);

			// Only PlotSymbol instances can be drawn; any other ISymbol is silently skipped.
			PlotSymbol sToDraw = _symbolToDraw as PlotSymbol;
			if (null != sToDraw) {
				DrawSymbols(graphics, _symbolColor, _fillColor, sToDraw, 100);
			}
		}

		private void DrawSymbols(Interfaces.IPlotRender graphics, PlotColor outlineColor, PlotColor fillColor, PlotSymbol symbolToDraw, int physical2LogicalCorrection) {
			int peakIndex;
			int lastPoint = XyData.Length;
			double startMarker = StartRange;
			double endMarker = EndRange;
			double markerRange = endMarker - startMarker;
			int markerWidthInPoints = RectangleRegion.Right - RectangleRegion.Left;
			// Top minus Bottom is negative when Top lies above Bottom on screen, so higher
			// intensities map to smaller y values.
			int markerHeightInPoints = RectangleRegion.Top - RectangleRegion.Bottom;

			// The search starts at the first peak at or after the view start; a negative index
			// means no data lies in view.
			peakIndex = XyData.FindFirstPeak(startMarker);
			if (peakIndex < 0) {
				return;
			}
			
			// Guards the division by the range below; an empty or inverted view draws nothing.
			if (markerRange <= 0.0) { //zero length view
				return;
			}

			PlotSolidColorBrush pscb = new PlotSolidColorBrush(outlineColor);
			PlotPen pp = new PlotPen(pscb, DrawnRectangle.GetPenWidth(graphics));
            PlotBrush pb = new PlotSolidColorBrush(fillColor);

			ScalingInfo markerScaling = GetScalingMode();
			double markerRangeIntensity = markerScaling.IntensityRange;
			double markerPointsPerTime = markerWidthInPoints/markerRange;
			double markerPointsPerIntensity = markerHeightInPoints/markerRangeIntensity;

			// Amplification applies only when an amplifier exists and reports itself as filled;
			// BeginPlot runs once before the per-point Factor calls.
			bool amplify = Amplifier != null && Amplifier.Filled();

			if (amplify) {
				Amplifier.BeginPlot();
			}

			if (_thicknessInInches > 0) {
				// Thickness overrides the default pen width, in the same 100 units per inch, for
				// example 0.03 inches gives width 3.
				pp.Width = (int) (physical2LogicalCorrection*_thicknessInInches);
			}

			using (BrimerelFisher.CommonCore.PlotCore.Interfaces.IRenderPen markerPen = graphics.CreatePen(pp)) {
			    // Points are assumed sorted by X, so the loop stops at the first X beyond the view
			    // end.
			    for (peakIndex = peakIndex; peakIndex < lastPoint && XyData.X(peakIndex) <= endMarker; ++peakIndex) {
			        double markerIntensity = XyData.Y(peakIndex);
			        double xPosition = XyData.X(peakIndex);
			        if (amplify) {
			            markerIntensity *= Amplifier.Factor(xPosition);
			        }

			        //now calculate the x and y positions
			        //convert to screen locations
			        int xPos = (int) ((xPosition - startMarker)*markerPointsPerTime) +
			                   RectangleRegion.Left;
			        // The amplified intensity is positioned relative to the scaling origin, so the
			        // amplifier affects only placement and not the stored values.
			        int yPos = (int) ((markerIntensity - markerScaling.ScaleFrom) * markerPointsPerIntensity) +
			                   RectangleRegion.Bottom;
			        // Points whose centre falls outside the rectangle are skipped, not clipped, so
			        // partly visible symbols at the edges are not drawn.
			        if (yPos > RectangleRegion.Bottom) {
			            continue;
			        }
			        if (yPos < RectangleRegion.Top) {
			            continue;
			        }
			        if (xPos < RectangleRegion.Left) {
			            continue;
			        }
			        if (xPos > RectangleRegion.Right) {
			            continue;
			        }

			        // The symbol is drawn centred on the computed screen position, with the
			        // outline pen and the fill brush.
			        symbolToDraw.Draw(graphics, markerPen, pb, xPos, yPos);
			    }
			}
        }


		/// <summary>
		/// Hits the test symbols.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="hitTestPosition">Position of the hit test.</param>
		/// <param name="hitTestIntensity">The hit test intensity.</param>
		/// <returns><c>true</c> if a hit, <c>false</c> if not.</returns>
		public bool HitTestSymbols(PlotPoint point, ref double hitTestPosition, ref double hitTestIntensity) {
			// Convenience overload for callers that do not need the point names.
			string name = string.Empty;
			return HitTestSymbols(point, ref hitTestPosition, ref hitTestIntensity, ref name);
		}

		/// <summary>
		/// Hits the test symbols.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="hitTestPosition">Position of the hit test.</param>
		/// <param name="hitTestIntensity">The hit test intensity.</param>
		/// <param name="name">The name.</param>
		/// <returns><c>true</c> if a hit, <c>false</c> if not</returns>
		public bool HitTestSymbols(PlotPoint point, ref double hitTestPosition, ref double hitTestIntensity, 
								ref string name) {
				string secondName = string.Empty;
				return HitTestSymbols(point, ref hitTestPosition, ref hitTestIntensity, ref name, ref secondName);
			}

		/// <summary>
		/// Hits the test symbols.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="hitTestPosition">Position of the hit test.</param>
		/// <param name="hitTestIntensity">The hit test intensity.</param>
		/// <param name="name">The name.</param>
		/// <param name="secondName">Second name.</param>
		/// <returns><c>true</c> if a hit, <c>false</c> if not</returns>
		public bool HitTestSymbols(PlotPoint point, ref double hitTestPosition, ref double hitTestIntensity,
		                           ref string name, ref string secondName) {
			// Returns false unless the point lies in the plotted region; the out values are reset
			// only when the point is inside.
			if (PlottedRegion != null && PlottedRegion.Within(point)) {
				int peakIndex;
				int lastPoint = XyData.Length;
				double markerRange = EndRange - StartRange;
				hitTestPosition = 0;
				hitTestIntensity = 0;
				// With empty data the out values stay zeroed and no name is changed.
				if (0 == XyData.Length) {
					return false;
				}
				peakIndex = XyData.FindFirstPeak(StartRange);
				if (peakIndex < 0) {
					return false;
				}

				if (markerRange <= 0) {
					//zero length view
					return false;
				}

				bool amplify = Amplifier != null && Amplifier.Filled();

				if (amplify) {
					Amplifier.BeginPlot();
				}

				// Uses the same X window and amplification as drawing, so hits match what was
				// drawn.
				for (peakIndex = peakIndex; peakIndex < lastPoint && XyData.X(peakIndex) <= EndRange; ++peakIndex) {
					double markerIntensity = XyData.Y(peakIndex);
					double xPosition = XyData.X(peakIndex);
					if (amplify) {
						markerIntensity *= Amplifier.Factor(xPosition);
					}

					// Screen positions come from the plotted region here and not from the
					// rectangle arithmetic used when drawing.
					int xPos = PlottedRegion.XCoordinateAtValue(xPosition);
					int yPos = PlottedRegion.YCoordinateAtValue(markerIntensity);

					// The first point in X order whose symbol contains the point wins, even if a
					// later symbol overlaps it.
					if (SymbolToDraw.HitTest(point, xPos, yPos)) {
						hitTestPosition = XyData.X(peakIndex);
						// Reports the raw, unamplified intensity even though the hit position used
						// the amplified value.
						hitTestIntensity = XyData.Y(peakIndex);
						// Names are filled only for data set through NamedDataToPlot; otherwise
						// the caller's name strings are left unchanged.
						if (_namedDataToPlot != null) {
							name = _namedDataToPlot[peakIndex].Key;
							secondName = _namedDataToPlot[peakIndex].PeakKey;

						}
						return true;
					}
				}

			} else {
				return false;
			}
			return false;
		}
	}
}
