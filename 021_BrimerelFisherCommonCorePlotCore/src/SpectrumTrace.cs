using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  /// <summary>
  /// A trace that has color shaded in a mass band.
  /// </summary>
  public class SpectrumTrace : PeaksTrace
  {
    /// <summary>
    /// What is the appearance of this chart
    /// </summary>
    public enum Style { Profile, Stick, Shade }

    // Fields
    private readonly ColorScaler _colorScaler = new ColorScaler();

    private Style _style;
    private PlotColor _profileColor;
    private PlotColor _regularColor;
    private PlotColor _saturatedColor;
    private PlotColor _referenceColor;
    private PlotColor _exceptionColor;
    private bool _enhanceDensity;
    private double _enhanceFactor;

    private SegmentTrace[] _extraSegments;
    private bool _doSegmentedDisplay;
    private double _massBand;
    private int _tableLength;

    /// <summary>
    /// Sets the trace marker.
    /// </summary>
    /// <value>The trace marker object.</value>
    public GraphicMarkerList SpectrumTraceMarker
    {
      set { TraceMarker = value; }
    }

    /// <summary>
    /// Sets the trace ion marker.
    /// </summary>
    /// <value>The trace ion marker object.</value>
    public IonMarkerList SpectrumTraceIonMarker
    {
      set { TraceIonMarker = value; }
    }

    /// <summary>Gets or sets the style for this trace.</summary>
    /// <value>The style.</value>
    internal Style SpectrumStyle
    {
      get
      {
        return _style;
      }
      set
      {
        _style = value;
      }
    }

    /// <summary>
    /// Gets or sets whether the display is grayscale.
    /// </summary>
    /// <value>The value of the grayscale mode.</value>
    public bool UseGrayScale
    {
      get
      {
        return _colorScaler.IsGrayScale;
      }
      set
      {
        _colorScaler.IsGrayScale = value;
      }
    }

    /// <summary>
    /// Gets or sets whether the display should use the enhanced density mode.
    /// </summary>
    /// <value>The value of the enhanced density mode.</value>
    public bool EnhanceDensity
    {
      get
      {
        return _enhanceDensity;
      }
      set
      {
        _enhanceDensity = value;
      }
    }

    /// <summary>
    /// Gets or sets the amount of enhance density applied in the enhanced density mode.
    /// </summary>
    /// <value>The enhanced density noise factor value.</value>
    public double EnhanceFactor
    {
      get
      {
        return _enhanceFactor;
      }
      set
      {
        _enhanceFactor = value;
      }
    }

    /// <summary>
    /// The minimum X value for the trace.
    /// </summary>
    /// <returns>The minimum X value for the trace.</returns>
    public override double TraceMinimumXdata()
    {
      if (!DoSegmentedDisplay())
      {
        return base.TraceMinimumXdata();
      }

      return StartRange;
    }

    /// <summary>
    /// The maximum X value for the trace.
    /// </summary>
    /// <returns>The maximum X value for the trace.</returns>
    public override double TraceMaximumXdata()
    {
      if (!DoSegmentedDisplay())
      {
        return base.TraceMaximumXdata();
      }

      return EndRange;
    }

    /// <summary>
    /// Gets or sets the index of the scan.
    /// </summary>
    public int SpectrumScanIndex
    {
      get { return ScanIndex; }
      set { ScanIndex = value; }
    }

    /// <summary>
    /// Set the profile color for this trace.
    /// </summary>
    /// <param name="profileColor">The profile color.</param>
    public void SetProfileColor(PlotColor profileColor)
    {
      _profileColor = profileColor;
    }

    /// <summary>
    /// Apply the parameters to the ColorScaler for this Trace.
    /// </summary>
    public void SetShadeColors(PlotColor zeroColor, PlotColor cr20Color, PlotColor cr40Color, PlotColor cr60Color, PlotColor cr80Color,
     PlotColor fullColor, bool grayScale, bool enhanceDensity, double enhanceFactor)
    {
      _colorScaler.ColorZero = zeroColor;
      _colorScaler.Color20 = cr20Color;
      _colorScaler.Color40 = cr40Color;
      _colorScaler.Color60 = cr60Color;
      _colorScaler.Color80 = cr80Color;
      _colorScaler.ColorFull = fullColor;
      _colorScaler.IsGrayScale = grayScale;

      _enhanceDensity = enhanceDensity;
      _enhanceFactor = enhanceFactor;
    }

    /// <summary>
    /// Apply the parameters to the local color definitions.
    /// </summary>
    public void SetStickColors(PlotColor regularColor,
      PlotColor saturatedColor,
      PlotColor referenceColor,
      PlotColor exceptionColor)
    {
      _regularColor = regularColor;
      _saturatedColor = saturatedColor;
      _referenceColor = referenceColor;
      _exceptionColor = exceptionColor;
    }

    #region BasePeakTrace overrides
    public override CursorRegion.CursorInputType TraceXValueType()
    {
      return CursorRegion.CursorInputType.CursorMass;
    }

    /// <summary>Gets a value indicating whether this trace can have negative peaks.</summary>
    /// <value>True if this instance has negative peaks; otherwise, false.</value>
    public override bool CanHaveNegativePeaks
    {
      get
      {
        // Only stick drawing can show peaks below the baseline.
        return SpectrumStyle == Style.Stick;
      }
    }
    
    public override TraceBase this[int segment]
    {
      get
      {
        if (NumberOfSegments == 1)
        {
          return this;
        }
        if (segment == 0)
        {
          return this;
        }
        // Segment 0 is always this trace; segment k maps to _extraSegments[k-1].
        return _extraSegments[segment - 1];
      }
    }

    /// <summary>
    /// Lock all the segments in the trace to a common baseline
    /// </summary>
    public override void LockBase()
    {
      base.LockBase();

      // Extra segments start at 1 because segment 0 is handled by the base call.
      for (int i = 1; i < NumberOfSegments; ++i)
      {
        _extraSegments[i - 1].LockBase();
      }
    }

    /// <summary>
    /// Lock all the segments in the trace to a common lock value
    /// </summary>
    public override void LockBase(double lockToValue)
    {
      base.LockBase(lockToValue);

      for (int i = 1; i < NumberOfSegments; ++i)
      {
        _extraSegments[i - 1].LockBase(lockToValue);
      }
    }

    /// <summary>
    /// Unlock all the segments in the trace from a common baseline
    /// </summary>
    public override void UnlockBase()
    {
      base.UnlockBase();

      for (int i = 1; i < NumberOfSegments; ++i)
      {
        _extraSegments[i - 1].UnlockBase();
      }
    }

    /// <summary>Turns on or off segmented display for the trace.</summary>
    /// <param name="doSegmentedDisplay">If true, turns segmented mode on for this trace. Otherwise false.</param>
    public void SetDisplayMode(bool doSegmentedDisplay)
    {
      _doSegmentedDisplay = doSegmentedDisplay;
    }

    /// <summary>This indicates if the display should plot the trace segments.</summary>
    public override bool DoSegmentedDisplay()
    {
      return _doSegmentedDisplay;
    }

    #endregion
    public SpectrumTrace()
    {
      _style = Style.Stick;
      _profileColor = PlotColor.FromRgb(0, 0, 0);
      _colorScaler.ColorZero = PlotColor.FromRgb(200, 200, 200);
      _colorScaler.ColorFull = PlotColor.FromRgb(0, 0, 0);
      _regularColor = PlotColor.FromRgb(0, 0, 0);
      _saturatedColor = PlotColor.FromRgb(64, 64, 192);
      _referenceColor = PlotColor.FromRgb(150, 50, 110);
      _exceptionColor = PlotColor.FromRgb(210, 120, 30);
      NumberOfSegments = 0;
    }

    /// <summary>
    /// Specify the point arrays for the traces.
    /// </summary>
    public override void SetPeaks(IPeaksTraceData pointArray)
    {
      // Each call adds one segment: the first fills this trace, and later ones become SegmentTrace
      // entries in _extraSegments.
      NumberOfSegments++;
      if (NumberOfSegments == 1)
      {
        base.SetPeaks(pointArray);
      }
      else
      {
        // The array grows by one each call, copying the earlier segments, so adding n segments
        // costs O(n²) copies.
        SegmentTrace[] extraArray = new SegmentTrace[NumberOfSegments - 1];
        if (NumberOfSegments >= 3)
        {
          for (int i = 0; i < NumberOfSegments - 2; i++)
          {
            extraArray[i] = _extraSegments[i];
          }
        }
        extraArray[NumberOfSegments - 2] = new SegmentTrace();
        // Each extra segment keeps a link back to this trace as its master.
        extraArray[NumberOfSegments - 2].m_masterTrace = this;
        _extraSegments = extraArray;
        _extraSegments[NumberOfSegments - 2].SetPeaks(pointArray);
      }
    }

    /// <summary>
    /// Sets the labeling parameters for the trace.
    /// </summary>
    public override void SetLabeling(bool labelWithPosition, int decimalPlaces, bool extraLabelMass,
                                     bool labelMarkers, bool labelBasePeak, double offset,
                                     bool rotateLabels, bool boxLabels, double minimumLabel, int basePeakDecimal = 2)
    {
      // The base-peak decimals are passed as 2 whatever the caller gave.
      base.SetLabeling(labelWithPosition, decimalPlaces, extraLabelMass, labelMarkers, labelBasePeak, offset,
                       rotateLabels, boxLabels, minimumLabel, 2);
      for (int i = 0; i < NumberOfSegments - 1; i++)
      {
        _extraSegments[i].SetLabeling(labelWithPosition, decimalPlaces, extraLabelMass, labelMarkers,
                                      labelBasePeak, offset, rotateLabels, boxLabels, minimumLabel, 2);
      }
    }

    /// <summary>
    /// Where to put the label on the mass axis
    /// </summary>
    public override void SetMassLabelOffset(double massLabelOffset)
    {
      base.SetMassLabelOffset(massLabelOffset);
      for (int i = 0; i < NumberOfSegments - 1; i++)
      {
        _extraSegments[i].SetMassLabelOffset(massLabelOffset);
      }
    }

    /// <summary>
    /// Set where the label goes on the extra axis
    /// </summary>
    public override void SetExtraLabeling(int labelExtraPosition, double labelExtraValue)
    {
      base.SetExtraLabeling(labelExtraPosition, labelExtraValue);
      for (int i = 0; i < NumberOfSegments - 1; i++)
      {
        _extraSegments[i].SetExtraLabeling(labelExtraPosition, labelExtraValue);
      }
    }

    #region Drawing
    /// <summary>
    /// Draw the trace on the screen.
    /// </summary>
    /// <param name="context">  The graphics canvas being drawn on.</param>
    public override void Draw(IPlotRender context)
    {
      if (DataToPlot == null)
      {
        return;
      }

      context.AddSectionMarker(RenderSection.TraceStart);

      for (int j = 0; j < NumberOfSegments; j++)
      {
        Style style = _style;
        // A profile of one point cannot be connected, so it is drawn as a stick instead.
        if (style == Style.Profile && DataToPlot.Length == 1)
        {
          style = Style.Stick;
        }
        this[j].DrawFont = DrawFont;
        DrawDetails.HasOnlyNegativeGoingPeakLabels = false;
        // The Shade style draws nothing here; shading goes through the band table methods.
        switch (style)
        {
          case Style.Profile:
            ((PeaksTrace)this[j]).DrawConnected(context, _profileColor);
            break;

          case Style.Stick:
            ((PeaksTrace)this[j]).DrawLines(context, _regularColor, _saturatedColor, _referenceColor, _exceptionColor);
            break;
        }
      }

      context.AddSectionMarker(RenderSection.TraceEnd);
    }
    #endregion

    #region Shade Drawing
    // Shade Drawing stuff is here

    /// <summary>
    /// Allocate the table to which band-based color values are summed.
    /// </summary>
    /// <param name="graphics">the graphics context we're drawing in.  For the width info.</param>
    /// <param name="create">If it is true, memory is allocated for the table.</param>
    public double[] AllocateBandTable(IPlotRender graphics, bool create)
    {
      double[] bandTable = null;
      int width = RectangleRegion.Width;
      double massesToPlot = EndRange - StartRange;        // can change during run
      const int sparseFactor = 2;

      // With at least 2 pixels per mass unit, the band is sized so each mass unit spans 2 pixels.
      // Example: 1000 px over 200 units gives a band of 0.4 and a table of (int)(500+2.5) = 502.
      if ((width > 0) && ((width >= sparseFactor * massesToPlot))) // not sparse
      {
        _massBand = massesToPlot * sparseFactor / width;      // 0.5 amu/pixel or greater.
        _tableLength = (int)((massesToPlot / _massBand) + 2.5);  // index of last pixel to be plotted in range
      }
      else if ((width > 0) && (width < (sparseFactor * massesToPlot) / 2)) // sparse data
      {
        _massBand = massesToPlot * sparseFactor / width;      // <= 4 amu/pixel
        _tableLength = (int)((massesToPlot / _massBand) + 2.5);  // index of last pixel
      }
      else
      {
        // Between those two ranges, one band per unit mass is used, rounded to the nearest
        // integer. Example: range 100.2 to 300.7 gives 301 - 100 + 2 = 203 entries.
        _massBand = 1.0;                                      // normal
        int firstBandIndex = (int)(StartRange + 0.5);
        int lastBandIndex = (int)(EndRange + 0.5);
        // The extra entry covers a half-unit band at each end.
        _tableLength = lastBandIndex - firstBandIndex + 2;  // amount of graphics screen actually reduced in width.
      }

      if (create)
      {
        bandTable = new double[_tableLength];
        bandTable.Initialize();
      }

      return bandTable;
    }

    /// <summary>
    /// Fill the table with band-based color values.
    /// </summary>
    /// <param name="bandTable">The band table sums to.</param>
    public void FillBandTable(double[] bandTable)
    {
      int numPeaks = DataToPlot.Length; // number of points to plot
      ScalingInfo scaleMode = GetScalingMode();
      double unitsRangeAmu = scaleMode.IntensityRange;      // mz
      if (unitsRangeAmu <= 0)
      {
        return;
      }

      double oneOverUnitsPerMass = 1.0 / unitsRangeAmu;           // mz^-1
      int peakIndex = DataToPlot.FindFirstPeak(StartRange);
      if (peakIndex < 0)
      {
        return;
      }

      // Unit bands are centred on integer masses, so the band for mass 100 covers 99.5 to 100.5.
      double bandStart;
      if (_massBand == 1.0)
      {
        bandStart = ((int)(StartRange + 0.5)) - 0.5;  // the first band begins half an amu early.
      }
      else
      {
        bandStart = StartRange - (_massBand / 2);
      }
      int point = peakIndex;

      bool amplifier = Amplifier != null && Amplifier.Filled();
      if (amplifier)
      {
        Amplifier.BeginPlot();
      }
      int i = 0;
      // The loop stops at the table length, so it cannot write past the end of the table.
      while ((bandStart < EndRange) && (point < numPeaks) && (i < _tableLength))
      {
        // Filling steps one band width per entry, as DrawBand does.
        double bandEnd = bandStart + _massBand;
        double bandUnits = 0.0;                                // the sum of all the amplitude bits in this band

        while (point < numPeaks && DataToPlot[point].Position < bandEnd)
        {                    // sum peaks in range of a single band
          double pointUnits = DataToPlot[point].Intensity;
          if (amplifier)
          {
            pointUnits *= Amplifier.Factor(DataToPlot[point].Position);
          }
          // A band keeps the tallest point inside it, not the sum of the points.
          if (pointUnits > bandUnits)
          {
            bandUnits = pointUnits;                       // raw added intensity.
          }
          ++point;
        }
        // The band value is scaled by the inverse of the intensity range.
        bandUnits *= oneOverUnitsPerMass;                  // the bands are in mz units.
        // Keeping the larger value lets several traces fill the same table; each entry only rises.
        if (bandUnits > bandTable[i])
        {
          bandTable[i] = bandUnits;
        }
        ++i;

        bandStart = bandEnd;
      }
    }

    /// <summary>
    /// Draw the trace in shaded RGB from the band table.
    /// </summary>
    /// <param name="graphics">where we're drawing</param>
    public void DrawBand(IPlotRender graphics, double[] bandTable)
    {
      PlotRectangle zeroBand;
      zeroBand = default(PlotRectangle);

      int width = RectangleRegion.Width;
      double massesToPlot = EndRange - StartRange;                        // can change during run
      _colorScaler.CreateColorTable(_enhanceDensity, _enhanceFactor, 0);

      // setup the band colors
      // This interrupts the unit bars with the runs of zeroes.
      PlotRectangle graphRect = DrawnRectangle.CreateRectangle(RectangleRegion.Left, RectangleRegion.Top, RectangleRegion.Right + 1, RectangleRegion.Bottom + 1);
      zeroBand.UpdateTop(RectangleRegion.Top);
      zeroBand.UpdateBottom(RectangleRegion.Bottom + 1);
      double bandStart;
      if (_massBand == 1.0)
      {
        bandStart = ((int)(StartRange + 0.5)) - 0.5;        // the first band begins half an amu early.
      }
      else
      {
        bandStart = StartRange - (_massBand / 2);
      }
      graphRect.UpdateRight(RectangleRegion.Left);
      double massToPixel = width / massesToPlot;
      _colorScaler.CreateColorTable(_enhanceDensity, _enhanceFactor, 0);

      // loop over that small table to blot to the whole screen.
      bool runOfZero = false;           // started with nada sum
      int index = 0;
      while (bandStart < EndRange)
      {
        double bandEnd = bandStart + _massBand;

        // update the Left and Right pixel coordinates for the next rectangle to plot from pixel Left edge into massUnitsPerPixel range.
        graphRect = UpdateBandRect(graphRect, bandEnd, massToPixel);

        // The table must have an entry for every band from StartRange to EndRange;
        // AllocateBandTable sizes it that way.
        double color = bandTable[index++];              // Get the next value to plot.

        // draw the rect in the proper color
        zeroBand = PlotBandPoint(zeroBand, graphRect, color, ref runOfZero, graphics);

        bandStart = bandEnd;                              // begin where we left off
      }
      // A zero run still open at the end is drawn out to the right edge.
      PlotRemainingZeros(zeroBand, runOfZero, graphics);
    }

    private PlotRectangle PlotBandPoint(PlotRectangle zeroBand, PlotRectangle bandRect, double color, ref bool runOfZero, IPlotRender graphics)
    {
      // Runs of zero bands are merged into one background rectangle instead of one per band.
      if (color == 0.0)          // hopefully true for most of the individual color bars
      {
        if (!runOfZero)
        {
          runOfZero = true;
          zeroBand.UpdateLeft(bandRect.Left);
        }
      }
      else
      {
        if (runOfZero)
        {
          // This interrupts the unit bars with the runs of zeroes.
          runOfZero = false;
          // An open zero run is closed at the left edge of the first non-zero band.
          zeroBand = PlotZeroBand(zeroBand, bandRect, graphics);
        }
        PlotBandPoint(bandRect, color, graphics);
      }
      return zeroBand;
    }

    private PlotRectangle UpdateBandRect(PlotRectangle bandRect, double nextBand, double massToPixel)
    {
      bandRect.UpdateLeft(bandRect.Right);
      // The right edge is 1 pixel past the band's projected end, so there are no gaps between
      // rectangles. It is capped at the plot edge.
      bandRect.UpdateRight(1 + (int)(((nextBand - StartRange) * massToPixel) + RectangleRegion.Left));
      if (bandRect.Right > RectangleRegion.Right)
      {
        bandRect.UpdateRight(RectangleRegion.Right + 1);
      }
      return bandRect;
    }

    private void PlotBandPoint(PlotRectangle bandRect, double color, IPlotRender graphics)
    {
      int red;
      int green;
      int blue;
      _colorScaler.ConvertToColor(color, out red, out green, out blue, true);

      PlotBrush fillBrush = new PlotSolidColorBrush(PlotColor.FromRgb((byte)red, (byte)green, (byte)blue));
      graphics.DrawRectangle(fillBrush, null, bandRect);
    }

    private PlotRectangle PlotZeroBand(PlotRectangle zeroBand, PlotRectangle bandRect, IPlotRender graphics)
    {
      zeroBand.UpdateRight(bandRect.Left);
      PlotBrush backgroundColorBrush = new PlotSolidColorBrush(_colorScaler.ColorZero);
      graphics.DrawRectangle(backgroundColorBrush, null, zeroBand);

      return zeroBand;
    }

    private void PlotRemainingZeros(PlotRectangle zeroBand, bool runOfZero, IPlotRender graphics)
    {
      if (runOfZero)
      {          // there was a tail of zeroes from last plot
        zeroBand.UpdateRight(RectangleRegion.Right + 1);
        PlotBrush backgroundColorBrush = new PlotSolidColorBrush(_colorScaler.ColorZero);
        graphics.DrawRectangle(backgroundColorBrush, null, zeroBand);
      }
    }
    #endregion

    /// <summary>
    /// Adds new points to existing peaks data point array. The add points must be
    /// filtered and sorted outside, before calling this function.
    /// </summary>
    /// <param name="peakData"> The array containing the peak data that needs to be added to the 
    /// existing points array.</param>
    public virtual void AddPointsToPeaksPointArray(PeaksPoint[] peakData)
    {
      // Only a PeaksPointArray can be appended to; other data types are left unchanged.
      if (DataToPlot is PeaksPointArray array)
      {
        array.Append(peakData);

        // New points can change the maximum intensity, so the cached normalization is cleared.
        InvalidateNormalization();
      }
    }
  }
}
