/*
 * Draws a stack of 2D traces as one 3D map, either as a density image or as outlined and filled
 * traces in one of several styles. Draw rebuilds the color table in `_colorScaler` on each call,
 * then takes one of two paths. For the density style, DrawDensity paints one bitmap row per trace
 * and stretches the bitmap over the traces' combined rectangle. For the other styles, Draw sizes
 * the per-point buffers, optionally merging x positions that lie too close, draws the floor and
 * grid lines, and hands the traces to MapTraceRender. Trace 0 sits at the bottom of the stack and
 * the last trace at the top.
 */
using System;

using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  /// <summary>
  /// This additional plot class is required to handle the 3D maps, because they 
  /// are actually a set of 2D plots that need to be handled as a group for 
  /// overlapping.
  /// </summary>
  internal class Map3DTrace : SuperTraceBase
  {
    private MapDrawingStyle _mapPlotStyle;
    private bool _smoothDensity;
    private PlotColor _lineColor;
    private PlotColor _edgeColor;
    private PlotColor _solidColor;
    private bool _gridLines;
    private bool _enhanceDensity;
    private double _enhanceFactor;
    private bool _fillEdges;
    /// <summary>
    /// Holds the heat map colors and the color table built from them; IsGrayScale and
    /// SetShadeColors write into it, and Draw rebuilds the table before any drawing.
    /// </summary>
    private readonly ColorScaler _colorScaler = new ColorScaler();
    /// <summary>
    /// CircleBounds(band) fills Radius and RightBounds, which DrawEnhancedPoint reads, so it must
    /// be called before each band's pass.
    /// </summary>
    private readonly CirclePattern _circlePattern = new CirclePattern();

    /// <summary>
    /// Defaults are the density style, black lines, white edges and fill, log enhancement with
    /// factor 3, and 10 enlargement bands.
    /// </summary>
    public Map3DTrace()
    {
      _mapPlotStyle = MapDrawingStyle.Density;
      _lineColor = PlotColor.FromRgb(0, 0, 0);
      _edgeColor = PlotColor.FromRgb(255, 255, 255);
      _solidColor = PlotColor.FromRgb(255, 255, 255);
      _enhanceDensity = true;
      _enhanceFactor = 3d;
      this.MaxEnlargement = 10;
    }

    public MapDrawingStyle RenderingStyle
    {
      get
      {
        return _mapPlotStyle;
      }
      set
      {
        _mapPlotStyle = value;
      }
    }

    public bool SmoothDensity
    {
      get
      {
        return _smoothDensity;
      }
      set
      {
        _smoothDensity = value;
      }
    }

    public PlotColor LineColor
    {
      get
      {
        return _lineColor;
      }
      set
      {
        _lineColor = value;
      }
    }

    public PlotColor EdgeColor
    {
      get
      {
        return _edgeColor;
      }
      set
      {
        _edgeColor = value;
      }
    }

    /// <summary>
    /// Write-only; becomes the fill brush that MapTraceRender uses in the non-density styles.
    /// </summary>
    public PlotColor SolidColor
    {
      set
      {
        _solidColor = value;
      }
    }

    public bool GridLines
    {
      set
      {
        _gridLines = value;
      }
    }

    public bool IsGrayScale
    {
      set
      {
        _colorScaler.IsGrayScale = value;
      }

      get
      {
        return _colorScaler.IsGrayScale;
      }
    }

    /// <summary>
    /// Write-only; sets `_enhanceDensity`, the first argument of CreateColorTable.
    /// </summary>
    public bool LogScaling
    {
      set
      {
        _enhanceDensity = value;
      }
    }

    /// <summary>
    /// When true, density points are drawn as circles, band by band, instead of as one-pixel rows.
    /// </summary>
    public bool EnhanceSize {set;get;}

    /// <summary>
    /// Gets or sets the factory of the image the density style is drawn into.
    /// </summary>
    public IImageFactory ImageCreator { get; set; }
    /// <summary>
    /// Values of zero or below are ignored and the previous factor stays.
    /// </summary>
    public double EnhaceFactor
    {
      set
      {
        if (value > 0)
        {
          _enhanceFactor = value;
        }
      }

      get
      {
        return _enhanceFactor;
      }
    }

    public bool FillEdges
    {
      set
      {
        _fillEdges = value;
      }

      get
      {
        return _fillEdges;
      }
    }

    /// <summary>
    /// Number of bands FillBitmap splits the relative range into when EnhanceSize is on.
    /// </summary>
    public int MaxEnlargement { get; set; }



    /// <summary>
    /// Accept a set of colors to use in Map plots
    /// </summary>
    /// <param name="heatMapColors">A set of 6 colors, to be used as Levels 0, 20, 40, 60, 80, and 100% in density plot display.
    /// </param>
    public void SetShadeColors(PlotColor[] heatMapColors)
    {
      // An array with fewer than 6 colors changes nothing; extra colors past the sixth are
      // ignored.
      if (heatMapColors.Length >= 6)
      {
        _colorScaler.ColorZero = heatMapColors[0];
        _colorScaler.Color20 = heatMapColors[1];
        _colorScaler.Color40 = heatMapColors[2];
        _colorScaler.Color60 = heatMapColors[3];
        _colorScaler.Color80 = heatMapColors[4];
        _colorScaler.ColorFull = heatMapColors[5];
      }
    }



    /// <summary>
    /// A null or empty Traces list draws nothing.
    /// </summary>
    public override void Draw(IPlotRender graphics)
    {
      if (this.Traces == null)
      {
        return;
      }

      if (this.Traces.Count <= 0)
      {
        return;
      }

      // Rebuilt on every call so that changes to LogScaling, EnhaceFactor, gray scale or shade
      // colors show on the next draw; both paths below read this table.
      _colorScaler.CreateColorTable(_enhanceDensity, _enhanceFactor);

      if (_mapPlotStyle == MapDrawingStyle.Density)
      {
        this.DrawDensity(graphics);
        return;
      }

      int numberOfPoints;
      PlotPoint[][] pointsList = new PlotPoint[2][];
      float[][] amplified = new float[2][];
      PlotPoint[] parallelogram = new PlotPoint[4];

      PlotBrush fillBrush = new PlotSolidColorBrush(_solidColor);

      // Every trace is read as a FloatTrace, and the first trace's point count and index range set
      // the point count for all of them.
      var firstTrace = (FloatTrace)this.Traces[0];
      firstTrace.GetData(out float[] scaledy, out numberOfPoints);
      (int iFirst, int iLast) = firstTrace.GetIndexRange();
      int RawPointsPerTrace = iLast - iFirst + 1;
      if (numberOfPoints <= 0 || RawPointsPerTrace <= 0)
      {
        return;
      }

      var linePen = new PlotPen(new PlotSolidColorBrush(_lineColor), DrawnRectangle.GetPenWidth(graphics));
      int nTraces = this.Traces.Count;
      // Filled by PlotAllTraces and later drawn as one closed figure by DrawRightEdge.
      PlotPoint[] rightSide = new PlotPoint[nTraces + 2];
      // All styles except ColoredSeparate and Wireframe merge close x positions, so their buffers
      // are shorter than the raw point count.
      bool compress = _mapPlotStyle != MapDrawingStyle.ColoredSeparate && _mapPlotStyle != MapDrawingStyle.Wireframe;

      int[] compressAtX = null;
      int[] scaledX = new int[RawPointsPerTrace];

      // Without compression the last point is the last plotted point; CompressScale replaces this
      // with the index of its last kept position.
      int finalPoint = numberOfPoints - 1;
      firstTrace.ScaleXOffsets(scaledX);

      float[] pointsDrawn;
      if (compress)
      {
        RawPointsPerTrace = CompressScale(graphics, ref scaledX, pointsList, amplified, out compressAtX, out finalPoint, out pointsDrawn);
      }
      else
      {
        pointsList[0] = new PlotPoint[RawPointsPerTrace];
        pointsList[1] = new PlotPoint[RawPointsPerTrace];
        pointsDrawn = new float[RawPointsPerTrace];
        amplified[0] = new float[RawPointsPerTrace];
        amplified[1] = new float[RawPointsPerTrace];
      }

      DrawBackgroundItems(graphics, nTraces, scaledX, parallelogram, finalPoint);

      // Shaded is filled without outlines; every other style outlines its traces in the line
      // color.
      PlotPen overlayPen;
      if (_mapPlotStyle == MapDrawingStyle.Shaded)
      {
        overlayPen = null;
      }
      else
      {
        overlayPen = linePen;
      }

      MapTraceRender render = new MapTraceRender
      {
        DrawOn = graphics,
        DrawPen = overlayPen,
        DrawBrush = fillBrush,
        Traces = this.Traces,
        Style = _mapPlotStyle,
        ColorScaler = _colorScaler,
        EdgeColor = _edgeColor,
        FillEdges = _fillEdges,
      };
      render.PlotAllTraces(RawPointsPerTrace, nTraces, scaledX, compress, pointsList, amplified, finalPoint, compressAtX, pointsDrawn, rightSide);

      // Needs at least two traces and FillEdges; DrawRightEdge further limits it to HiddenLine,
      // Shaded and ShadedLined.
      if (nTraces > 1 && _fillEdges)
      {
        DrawRightEdge(graphics, rightSide);
      }
    }

    /// <summary>
    /// Runs before PlotAllTraces, so the traces are painted over the floor and the grid lines; grid
    /// lines are drawn only when both axes are set.
    /// </summary>
    private void DrawBackgroundItems(IPlotRender graphics, int nTraces, int[] scaledX, PlotPoint[] parallelogram, int finalPoint)
    {
      if ((_mapPlotStyle == MapDrawingStyle.ColoredSeparate) || (_mapPlotStyle == MapDrawingStyle.Shaded) || (_mapPlotStyle == MapDrawingStyle.ShadedLined))
      {
        // Sets the parallelogram member, but apparently not the scaledX member.
        DrawFloor(graphics, parallelogram, scaledX, nTraces, finalPoint);
      }

      if (_gridLines)
      {
        if ((_mapPlotStyle == MapDrawingStyle.Wireframe) || 
          (_mapPlotStyle == MapDrawingStyle.ColoredSeparate) || 
          (_mapPlotStyle == MapDrawingStyle.ShadedLined) ||
          (_mapPlotStyle == MapDrawingStyle.HiddenLine) ||
          (_mapPlotStyle == MapDrawingStyle.Shaded))
        {
          if (Xaxis != null && Yaxis != null)
          {
            DrawGridLines(graphics);
          }
        }
      }
    }


    /// <summary>
    /// Fills the area from the first to the last x offset, between the top trace's top and trace
    /// 0's bottom, with the zero color. Zero-valued points are skipped in the bitmap, so they show
    /// this color.
    /// </summary>
    private void DrawDensity(IPlotRender graphics)
    {

      if (this.Traces == null)
      {
        return;
      }

      var firstTrace = (FloatTrace)this.Traces[0];
      firstTrace.GetData(out float[] fData, out int numberOfPointsPlotted);
      (int iFirst, int iLast) = firstTrace.GetIndexRange();

      int nRawPoints = iLast - iFirst + 1;
      if (numberOfPointsPlotted <= 0 || nRawPoints <= 0)
      {
        return;
      }

      int[] scaledX = new int[nRawPoints];
      float[] amplified = new float[nRawPoints];
      firstTrace.ScaleXOffsets(scaledX);

      PlotRectangle plotLimits = this.Traces[this.Traces.Count - 1].RectangleRegion;
      int left = plotLimits.Left + scaledX[0];
      int right = plotLimits.Left + scaledX[nRawPoints - 1];
      int top = this.Traces[this.Traces.Count - 1].RectangleRegion.Top;
      plotLimits = this.Traces[0].RectangleRegion;
      int bottom = plotLimits.Bottom;
      PlotRectangle zeroBgRect = DrawnRectangle.CreateRectangle(left, top, right, bottom);
      graphics.DrawFilledRectangle(_colorScaler.ColorZero, zeroBgRect);

      // The merge gap scales with the resolution, giving 2 pixels at 96 dpi (96 / 40 rounds
      // down to 2).
      int minXgap = Math.Max(1, (int)(this.Traces[0].RectangleRegion.GetDpi() / 40f));

      // Width is taken from trace 0's rectangle, since plotLimits was reassigned to it above.
      var bitmapWidth = plotLimits.Width;
      // The bitmap has one pixel row per trace, so its height equals the trace count.
      // Without an image factory the density cannot be drawn.
      if (this.ImageCreator == null || bitmapWidth <= 0)
      {
        return;
      }

      IImage theBitmap = this.ImageCreator.Create(bitmapWidth, this.Traces.Count, _colorScaler.ColorZero);
      this.FillBitmap(theBitmap, nRawPoints, scaledX, plotLimits, amplified, minXgap);

      // The target rectangle is the top trace's rectangle with its bottom moved down to trace 0's
      // bottom. This makes it cover the whole stack, so each bitmap row is stretched over one
      // trace's band.
      PlotRectangle topItem = this.Traces[0].RectangleRegion;
      PlotRectangle bottomItem = this.Traces[this.Traces.Count - 1].RectangleRegion;
      bottomItem = new PlotRectangle(bottomItem);
      bottomItem.UpdateBottom(topItem.Bottom);
      // The interpolation is pushed and popped so this stretch does not change how later
      // drawing on the same render looks.
      graphics.PushInterpolation(_smoothDensity);
      graphics.DrawPng(theBitmap.Save(), bottomItem);
      graphics.PopInterpolation();

      if (_gridLines)
      {
        this.DrawGridLines(graphics);
      }
    }


    /// <summary>
    /// With enlargement, every trace is redrawn once per band, and each pass paints only points
    /// whose relative value falls in that band, with that band's circle. For example, with
    /// MaxEnlargement 10 the band width is 0.1, and band 3 covers 0.3 to 0.4. Higher bands are
    /// painted later, over lower ones.
    /// </summary>
    private void FillBitmap(IImage bitmap, int pointsPlotted, int[] scaledX, PlotRectangle plotRect, float[] amplified, int minXgap)
    {
      if (EnhanceSize && MaxEnlargement > 0)
      {
        double bandWidth = 1.0 / MaxEnlargement;
        for (int iBand = 0; iBand < MaxEnlargement; iBand++)
        {
          double bandMinimim = bandWidth * iBand;
          double bandMaximum = 1 - ((MaxEnlargement - 1 - iBand) * bandWidth);
          _circlePattern.CircleBounds(iBand);
          DrawTraceDensityGroup(pointsPlotted, scaledX, amplified, minXgap, bitmap, bandMinimim, bandMaximum);
        }
      }
      else
      {
        this.DrawTraceDensityGroup(pointsPlotted, scaledX, amplified, minXgap, bitmap, 0.0, 1.0);
      }
    }


    /// <summary>
    /// Walks from the top trace down, so bitmap row 0 holds the top trace, matching the image's
    /// top-down rows.
    /// </summary>
    private void DrawTraceDensityGroup(int pointsPlotted, int[] scaledX, float[] amplified, int minXgap,
        IImage bitmap, double bandMinimum, double bandMaximum)
    {
      if (this.Traces == null)
      {
        return;
      }

      int bitMapYPixel = 0;
      int trace;
      for (trace = this.Traces.Count - 1; trace >= 0; trace--)
      {
        this.DrawOneDensityTrace(pointsPlotted, scaledX, amplified, minXgap, bitmap, ref bitMapYPixel, trace, bandMinimum, bandMaximum);
      }
    }

    /// <summary>
    /// Draws one bitmap row: consecutive points closer than minXgap pixels are merged into one
    /// group, and each group is colored by its largest value.
    /// </summary>
    private void DrawOneDensityTrace(int pointsPlotted, int[] scaledX, float[] amplified, int minXgap,
      IImage bitmap, ref int bitMapYPixel, int trace, double bandMinimum, double bandMaximum)
    {
      if (this.Traces == null)
      {
        return;
      }

      var currentTrace = (FloatTrace)this.Traces[trace];

      PlotRectangle plotRect = currentTrace.RectangleRegion;

      // The rectangle is extended down to the top of the trace below, but only its Left and Right
      // are read here.
      PlotRectangle belowRect = plotRect;
      if (trace > 0)
        belowRect = this.Traces[trace - 1].RectangleRegion;

      plotRect = new PlotRectangle(plotRect);
      plotRect.UpdateBottom(belowRect.Top);

      currentTrace.AmplifyIntensity(amplified);

      TraceBase.ScalingInfo mode = this.Traces[trace].GetScalingMode();
      // A value is made relative as (value - ScaleFrom) / IntensityRange; with ScaleFrom 0 and
      // range 200, a value of 50 gives 0.25.
      double mulitplier = mode.IntensityRange;
      double toAxisTrim = mode.ScaleFrom;

      // Bitmap column, advanced by the pixel span of each group, so columns start at the first
      // point's x offset.
      int startPixel = 0;                                // left most edge
      for (int point = 0; point < pointsPlotted; point++)
      {
        int plotPixel = plotRect.Left;                   // Left MOST edge
        int thisx = plotPixel + scaledX[point];          // Left most position for the point
        int rightmost = plotRect.Right;                  // Right most edge

        float groupMaximum = amplified[point];
        // Absorbs following points while they start less than minXgap past this group's start.
        // With gap 2 and offsets 10, 11, 12, points 10 and 11 merge, and the group ends at 12,
        // spanning 2 pixels. For the final point, rightmost stays at the rectangle's right edge,
        // so the last group stretches to it.
        while (point < pointsPlotted - 1 && (rightmost = plotPixel + scaledX[point + 1]) < (thisx + minXgap))
        {
          var groupNext = amplified[++point];
          if (groupNext > groupMaximum)
          {
            groupMaximum = groupNext;
          }
        }

        int RidgeStartPixel = startPixel;
        int pointEndPixel = startPixel + rightmost - thisx;

        // Zero-valued groups are not painted but still advance startPixel below.
        if (groupMaximum != 0)
        {
          int r, g, b;
          double relativePoint = (groupMaximum - toAxisTrim) / mulitplier;
          // The value returned by ConvertToColor, not the raw relative value, decides which band
          // the point belongs to.
          relativePoint = _colorScaler.ConvertToColor(relativePoint, out r, out g, out b);

          PlotColor densityColor = PlotColor.FromRgb((byte)r, (byte)g, (byte)b);
          if (this.EnhanceSize)
          {
            if (relativePoint >= bandMinimum && relativePoint <= bandMaximum)
            {
              DrawEnhancedPoint(RidgeStartPixel, pointEndPixel, bitmap, bitMapYPixel, densityColor);
            }
          }
          else
          {
            // Only need one pixel width
            for (int x = RidgeStartPixel; x < pointEndPixel; x++)
            {
              bitmap.SetPixel(x, bitMapYPixel, densityColor);
            }
          }
        }
        startPixel = pointEndPixel;
      }

      // One row per trace; the caller's counter moves on through the ref.
      bitMapYPixel = bitMapYPixel + 1;
    }


    /// <summary>
    /// For each vertical offset up to the circle's radius, widens the span by that row's bound on
    /// both sides and paints the rows above and below. Pixels outside the bitmap are skipped, and
    /// offset 0 paints the same row twice.
    /// </summary>
    private void DrawEnhancedPoint(int startPixel, int endPixel, IImage bitmap,
            int bitMapYPixel, PlotColor color)
    {
      for (int vert = 0; vert <= this._circlePattern.Radius; vert++)
      {
        int indent = this._circlePattern.RightBounds[vert];
        int leftBound = startPixel - indent;
        int rightBound = endPixel + indent;
        for (int horz = leftBound; horz <= rightBound; horz++)
        {
          if ((horz >= 0) && (horz < bitmap.Width))
          {
            int bitmapYp = bitMapYPixel + vert;
            if (bitmapYp >= 0 && bitmapYp < bitmap.Height)
            {
              bitmap.SetPixel(horz, bitmapYp, color);
            }

            bitmapYp = bitMapYPixel - vert;
            if (bitmapYp >= 0 && bitmapYp < bitmap.Height)
            {
              bitmap.SetPixel(horz, bitmapYp, color);
            }
          }
        }
      }
    }


    /// <summary>
    /// Draws the x and y grid lines in the trace line color.
    /// </summary>
    private void DrawGridLines(IPlotRender g)
    {
      PlotPen plotPen = new PlotPen(new PlotSolidColorBrush(_lineColor), DrawnRectangle.GetPenWidth(g));
      {
        AxisGridLinePlotter gridLinePlotter = new AxisGridLinePlotter(g, plotPen);

        gridLinePlotter.DrawGridLines(this.Xaxis, this.Yaxis, true, true, false, false);
      }
    }

    /// <summary>
    /// Fills the polygon collected from the traces' right ends, with no outline.
    /// </summary>
    private void DrawRightEdge(IPlotRender graphics, PlotPoint[] rightSide)
    {
      if ((_mapPlotStyle == MapDrawingStyle.HiddenLine)||(_mapPlotStyle == MapDrawingStyle.Shaded) || (_mapPlotStyle == MapDrawingStyle.ShadedLined))
      {
        PlotBrush edgeBrush = new PlotSolidColorBrush(_edgeColor);
        graphics.DrawFastFigure(edgeBrush, (PlotPen)null, rightSide, rightSide.Length, false, true);
      }
    }


    /// <summary>
    /// Corners 0 and 1 run along trace 0's bottom from the first to the final point, and corners 2
    /// and 3 return along the top trace's bottom. The quadrilateral is filled with the zero color
    /// and has no outline.
    /// </summary>
    private void DrawFloor(IPlotRender graphics, PlotPoint[] parallelogram, int[] scaledX, int nTraces, int finalPoint)
    {
      if (this.Traces == null)
      {
        return;
      }

      PlotRectangle plt = this.Traces[nTraces - 1].RectangleRegion;
      parallelogram[2].X = plt.Left + scaledX[finalPoint]; parallelogram[2].Y = plt.Bottom;
      parallelogram[3].X = plt.Left + scaledX[0]; parallelogram[3].Y = plt.Bottom;

      plt = this.Traces[0].RectangleRegion;

      parallelogram[0].X = plt.Left + scaledX[0]; parallelogram[0].Y = plt.Bottom;
      parallelogram[1].X = plt.Left + scaledX[finalPoint]; parallelogram[1].Y = plt.Bottom;

      PlotBrush zeroBrush = new PlotSolidColorBrush(_colorScaler.ColorZero);
      graphics.DrawFastFigure(zeroBrush, (PlotPen)null, parallelogram, parallelogram.Length, false, true);
    }


    /// <summary>
    /// Keeps a raw x position only when it lies at least minXgap past the last kept position. The
    /// first pass counts the kept positions and the second pass fills them. The gap is 6 pixels at
    /// 96 dpi, since 96 / 15 rounds down to 6.
    /// </summary>
    private int CompressScale(IPlotRender graphics, ref int[] scaledX, PlotPoint[][] pointsList,
            float[][] amplified, out int[] compressAtX, out int finalPoint, out float[] scaledY)
    {
      int minXgap = Math.Max(1, (int)(this.Traces[0].RectangleRegion.GetDpi() / 15f));

      var compressed = 0;

      int lastX = 0;
      for (int p = 0; p < scaledX.Length; p++)
      {
        if (p == 0)
        {
          lastX = scaledX[p];
          compressed = 1;
        }
        else if (scaledX[p] >= lastX + minXgap)
        {
          lastX = scaledX[p];
          compressed++;
        }
      }

      // For example, with offsets 0, 3, 6, 7, 13 and gap 6, the kept positions are 0, 6, 13 and
      // compressAtX becomes 2, 2, 1.
      var tempScaledX = new int[compressed];
      compressAtX = new int[compressed];

      compressed = 0;
      lastX = 0;
      for (int p = 0; p < scaledX.Length; p++)
      {
        if (p == 0)
        {
          tempScaledX[0] = lastX = scaledX[p];
          compressAtX[0] = 1;
          compressed = 1;
        }
        else if (scaledX[p] >= lastX + minXgap)
        {
          compressAtX[compressed] = 1;
          tempScaledX[compressed++] = lastX = scaledX[p];
        }
        else
        {
          // Counts how many raw points fold into the current kept position; the counts add up to
          // the raw point count.
          compressAtX[compressed - 1]++;
        }
      }

      var pointsToPlot = compressed;
      finalPoint = pointsToPlot - 1;
      scaledY = new float[pointsToPlot];

      // Every buffer is sized to the kept count, and the caller's scaledX is replaced through the
      // ref so all of them stay in step.
      amplified[0] = new float[pointsToPlot];
      amplified[1] = new float[pointsToPlot];
      pointsList[0] = new PlotPoint[pointsToPlot];
      pointsList[1] = new PlotPoint[pointsToPlot];

      scaledX = tempScaledX;
      return pointsToPlot;
    }
  }
}
