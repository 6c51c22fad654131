/*
 * Measures and draws a multi-line text label on a plot, where each line is plain text, a formula
 * line or a small-text line, as set by the label's Formula and SmallText flags.
 * CalculateBoundingBox fills the per-line sizes in _sizes, the widest line width in _maxPixels and
 * the _hasFormula flag, and DrawLabel relies on those values from the latest measurement to place
 * each line. Formula and small-text lines are measured and drawn through EnhancedStringDisplay.
 * Plain lines are measured with MeasureStringExact and drawn directly on the render context.
 * Rotated labels are drawn at 270 degrees, with lines stepped along x rather than stacked along y.
 */
using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  /// <summary>
  /// Class to render text labels on a Plot.
  /// </summary>
  class RenderTextLabel : IRenderLabel
  {
    private ITextLabel _labelToDraw;
    /// <summary>
    /// Stored size of each line after rounding and after the formula or small-text height change;
    /// drawing sums these heights to stack lines, so its length must match the label's line count.
    /// </summary>
    private PlotSize[] _sizes = new PlotSize[0];
    /// <summary>
    /// Set when any line is a formula line; horizontal drawing then raises formula lines.
    /// </summary>
    private bool _hasFormula;
    /// <summary>
    /// Width of the widest line, or -1 before any line is measured; used as the shared width for
    /// left and right alignment and for special-format drawing.
    /// </summary>
    private int _maxPixels;

    public ITextLabel LabelToDraw
    {
      get
      {
        return _labelToDraw;
      }
      set
      {
        _labelToDraw = value;
      }
    }

    /// <summary>
    /// Fraction of line height added to formula lines, e.g. height 20 and 0.5 give 30; it also
    /// scales the upward shift of formula lines when drawn horizontally.
    /// </summary>
    public double FormulaExtraHeight { get; set; }
    /// <summary>
    /// Fraction of line height removed from small-text lines, e.g. height 20 and 0.25 give 15.
    /// </summary>
    public double SmallTextReduceHeight { get; set; }
    public PlotStringFormat StringFormat { get; set; }
    public PlotBrush TextBrush { get; set; }
    public PlotFont SmallFont { get; set; }
    /// <summary>
    /// Size of one character, used to step rotated lines apart and to shift formula lines.
    /// </summary>
    public PlotSize SingleChar { get; set; }
    public string SplitAt { get; set; }

    /// <summary>
    /// Width is the widest line and height is the sum of the stored line heights, swapped when
    /// rotated; lines of 40x12 and 60x14 give 60x26, or 26x60 rotated. A missing font or label
    /// gives 0x0.
    /// </summary>
    public PlotSize CalculateBoundingBox(ILabelRenderData renderData, bool rotateThisLabel)
    {
      var width = 0;
      var height = 0;
      var totalHeight = 0;
      _hasFormula = false;
      _maxPixels = -1; // Maximum width in pixels
      if (renderData.DrawFont == null || _labelToDraw == null)
      {
        return new PlotSize(0,0);
      }

      var textLabel = _labelToDraw;
      var lines = textLabel.Lines;
      _sizes = new PlotSize[lines];
      var i = 0;
      for (; i < lines; i++)
      {
        PlotSize linePixels;
        // A line flagged as both formula and small text is handled as a formula.
        if (textLabel.Formula != null && textLabel.Formula[i])
        {
          _hasFormula = true;
          linePixels = GetLinePixelsForFormula(renderData, i, SplitAt, rotateThisLabel);
        }
        else if (textLabel.SmallText != null && textLabel.SmallText[i])
        {
          linePixels = GetLinePixelsForSmallText(renderData, i, SplitAt);
        }
        else
        {
          linePixels = EnhancedStringDisplay.MeasureStringExact(renderData.Context, textLabel.LineList[i], renderData.DrawFont);
          // Adding 0.5 before truncation rounds to the nearest pixel, so 40.6 becomes 41.
          _sizes[i] = new PlotSize((int)(linePixels.Width + 0.5), (int)(linePixels.Height + 0.5));
        }
        // Uses the stored, adjusted height rather than the measured one, so formula and small-text
        // changes reach the total.
        totalHeight += (int)_sizes[i].Height;
        if (linePixels.Width > _maxPixels)
        {
          _maxPixels = (int)(linePixels.Width);
        }
      }
      // No lines, or a widest width of zero, leaves the result at 0x0.
      if (i != 0 && _maxPixels != 0)
      {
        width = _maxPixels;
        height = totalHeight;
        if (rotateThisLabel)
        {
          var swap = width;
          width = height;
          height = swap;
        }
      }
      return new PlotSize(width, height);
    }

    /// <summary>
    /// Height comes from measuring with the draw font, width from EnhancedStringDisplay's string
    /// length; the reduced height goes into _sizes, and the caller uses only the returned width.
    /// </summary>
    private PlotSize GetLinePixelsForSmallText(ILabelRenderData renderData, int lineIndex, string splitAtString)
    {
      var tbLabel = _labelToDraw;
      var lineSize = EnhancedStringDisplay.MeasureStringExact(renderData.Context, tbLabel.LineList[lineIndex], renderData.DrawFont);
      var estring = new EnhancedStringDisplay(tbLabel.LineList[lineIndex], splitAtString, renderData.Context,
                                                0, 0, 0, false, false, 0, false, false, false, true, SmallFont, false)
                        {
                          StringFont = renderData.DrawFont
                        };
      lineSize.Width = estring.GetStringLength(tbLabel.LineList[lineIndex]);

      var newLineSize = lineSize;
      // Height 20 with SmallTextReduceHeight 0.25 removes 5, leaving 15.
      newLineSize.Height -= (int)(lineSize.Height * SmallTextReduceHeight);

      _sizes[lineIndex] = newLineSize.Round();
      return lineSize;
    }

    /// <summary>
    /// Works like the small-text measurement but adds height and passes the rotation flag to
    /// EnhancedStringDisplay.
    /// </summary>
    private PlotSize GetLinePixelsForFormula(ILabelRenderData renderData, int lineIndex, string splitAtString, bool rotateThisLabel)
    {
      var tbLabel = _labelToDraw;
      var lineSize = EnhancedStringDisplay.MeasureStringExact(renderData.Context, tbLabel.LineList[lineIndex], renderData.DrawFont);
      var estring = new EnhancedStringDisplay(tbLabel.LineList[lineIndex], splitAtString, renderData.Context,
                                                0, 0, 0, false, false, 0, false, false, rotateThisLabel, true, SmallFont, false)
                        {
                          StringFont = renderData.DrawFont
                        };
      lineSize.Width = estring.GetStringLength(tbLabel.LineList[lineIndex]);

      var newLineSize = lineSize;
      // Height 20 with FormulaExtraHeight 0.5 adds 10, giving 30.
      newLineSize.Height += (int) (lineSize.Height*FormulaExtraHeight);

      _sizes[lineIndex] = new PlotSize((int)(newLineSize.Width +0.5), (int)(newLineSize.Height + 0.5));
      return lineSize;
    }


    public void DrawLabel(ILabelRenderData renderData, int labelAreaBottom, int labelAreaTop, int xCentre, bool isLabelRotated)
    {
      var tbLabel = _labelToDraw;

      if (isLabelRotated)
      {
        DrawRotatedLabel(renderData, labelAreaBottom, labelAreaTop, xCentre, tbLabel);
      }
      else
      {
        DrawHorizontalLabel(renderData, labelAreaBottom, labelAreaTop, xCentre, tbLabel);
      }
    }

    private void DrawHorizontalLabel(ILabelRenderData renderData, int labelAreaBottom, int labelAreaTop, int xCentre, ITextLabel textLabel)
    {
      // Sets horizontal alignment and bottom (Far) line alignment; any other TextAlign value
      // leaves StringFormat as it is.
      var labelAlign = _labelToDraw.TextAlign;
      switch (labelAlign)
      {
        case TextLabel.TextAlign.AlignLeft:
          StringFormat.Alignment = PlotTextAlignment.Left;
          StringFormat.LineAlignment = PlotStringAlignment.Far;
          break;

        case TextLabel.TextAlign.AlignCentre:
          StringFormat.Alignment = PlotTextAlignment.Center;
          StringFormat.LineAlignment = PlotStringAlignment.Far;
          break;

        case TextLabel.TextAlign.AlignRight:
          StringFormat.Alignment = PlotTextAlignment.Right;
          StringFormat.LineAlignment = PlotStringAlignment.Far;
          break;
      }

      // Display the string, breaking it at any %coords
      for (var i = 0; i < textLabel.Lines; i++)
      {
        var xLine = 0;
        int yLine;
        var heightLeft = 0;
        for (var j = i; j < textLabel.Lines; ++j)
        {
          heightLeft += (int) _sizes[j].Height;
        }
        yLine = labelAreaBottom - heightLeft - renderData.MarginAdjustment;

        if (_hasFormula)
        {
          if (textLabel.Formula[i])
          {
            // _hasFormula is only set when Formula is non-null; with SingleChar width 12 and
            // factor 0.5, the line moves up by 5.
            yLine -= (int)(SingleChar.Width * FormulaExtraHeight / 1.2);
          }
        }
        labelAlign = _labelToDraw.TextAlign;
        // Left and right alignment offset from the centre by half the widest line, so lines line
        // up with that line's edges; centre 200 and width 60 give 170 or 230.
        switch (labelAlign)
        {
          case TextLabel.TextAlign.AlignLeft:
            xLine = xCentre - (_maxPixels / 2);
            StringFormat.Alignment = PlotTextAlignment.Left;
            break;
          case TextLabel.TextAlign.AlignCentre:
            xLine = xCentre;
            StringFormat.Alignment = PlotTextAlignment.Center;
            break;
          case TextLabel.TextAlign.AlignRight:
            xLine = xCentre + (_maxPixels / 2);
            StringFormat.Alignment = PlotTextAlignment.Right;
            break;
        }
        DrawLabelTextLine(renderData, _maxPixels, labelAreaTop, xCentre, SplitAt, false, i, xLine, yLine);
      }
    }

    private void DrawRotatedLabel(ILabelRenderData renderData, int labelAreaBottom, int labelAreaTop, int xCentre, ITextLabel textLabel)
    {
      // Display the string, breaking it at any %coords
      PlotSize sizeChar = SingleChar;
      for (var i = 0; i < textLabel.Lines; i++)
      {
        PlotSize size;
        // Falls back to measuring the line when no stored size exists for it.
        if (_sizes.Length > i)
        {
          size = _sizes[i];
        }
        else
        {
          size = EnhancedStringDisplay.MeasureStringExact(renderData.Context, textLabel.LineList[i], renderData.DrawFont);
        }
        var fcentreAdj = renderData.PeakCenterAdjust;
        // Lines are spaced by the character height and centred on xCentre plus PeakCenterAdjust,
        // plus 2 pixels; three lines of height 10 at centre 100 land at 82, 92 and 102.
        var xLine = (int) (xCentre + fcentreAdj -
                           ((textLabel.Lines - 1)*(sizeChar.Height)/2) +
                           ((i - 1)*(sizeChar.Height))) +  2;
        var yLine = labelAreaBottom;
        var align = _labelToDraw.TextAlign;
        // Left sits 2 pixels above the bottom, centre sits half the area height above it, and
        // right shifts up by how much narrower this line is than the widest; other values keep the
        // bottom.
        switch (align)
        {
          case TextLabel.TextAlign.AlignLeft:
            yLine = yLine-2;
            break;
          case TextLabel.TextAlign.AlignCentre:
              yLine = yLine - Math.Abs(labelAreaBottom-labelAreaTop)/2;
              break;
          case TextLabel.TextAlign.AlignRight:
            yLine = yLine - (int) (_maxPixels - size.Width);
            break;
        }


        DrawLabelTextLine(renderData, _maxPixels, labelAreaTop, xCentre,  SplitAt, true, i, xLine, yLine);
      }
    }

    /// <summary>
    /// Formula or small-text lines go to EnhancedStringDisplay; all others are drawn as plain text.
    /// </summary>
    private void DrawLabelTextLine(ILabelRenderData renderData, int maxPixels, int yTop, int xCentre, string sSplitAt, bool isLabelRotated,  int lineIndex, int xLine, int yLine)
    {
      var tbLabel = _labelToDraw;
      var isFormula = tbLabel.Formula != null && tbLabel.Formula[lineIndex];
      var isSmallTextline = tbLabel.SmallText != null && tbLabel.SmallText[lineIndex];

      if ((isFormula || isSmallTextline))
      {
        DrawSpecialFormatText(renderData, lineIndex, isLabelRotated, xLine, yLine, xCentre, maxPixels, sSplitAt);
      }
      else
      {
        DrawStandardFormatText(renderData, lineIndex, isLabelRotated, xLine, yLine, yTop, xCentre);
      }
    }

    /// <summary>
    /// Every alignment keeps the given position; only centre alignment changes the format's
    /// alignment. Rotated lines are drawn at 270 degrees through TextRotate.
    /// </summary>
    private void DrawStandardFormatText(ILabelRenderData renderData, int lineIndex, bool isLabelRotated, int xLine, int yLine, int yTop, int xCenter)
    {
      int nxLine;
      int nyLine;
      var drawFormat = StringFormat;
      switch (_labelToDraw.TextAlign)
      {
        case TextLabel.TextAlign.AlignCentre:
        {
          nyLine = yLine;
          nxLine = xLine;
          drawFormat.Alignment = PlotTextAlignment.Center;
          break;
        }
        case TextLabel.TextAlign.AlignRight:
        {
          nyLine = yLine;
          nxLine = xLine;
          break;
        }
        default:
        {
          nyLine = yLine;
          nxLine = xLine;
          break;
        }
      }
      var tbLabel = _labelToDraw;
      if (isLabelRotated)
      {
        TextRotate.DrawRotatedString(renderData.Context, tbLabel.LineList[lineIndex], renderData.DrawFont, 270f, nxLine,
                                     nyLine, TextBrush, drawFormat);
      }
      else
      {
        renderData.Context.DrawText(tbLabel.LineList[lineIndex], renderData.DrawFont, TextBrush, nxLine, nyLine, drawFormat.Alignment);
      }
    }

    /// <summary>
    /// EnhancedStringDisplay gets the widest line width, the character height and the centre and
    /// right alignment flags, and draws from xLine, yLine.
    /// </summary>
    private void DrawSpecialFormatText(ILabelRenderData renderData, int lineIndex, bool isLabelRotated, int xLine, int yLine, int xCentre, int maxPixels, string sSplitAt)
    {
      var tblabel = _labelToDraw;
      var estring = new EnhancedStringDisplay(tblabel.LineList[lineIndex], sSplitAt, renderData.Context,
                                              maxPixels, (int)SingleChar.Height, 1, true, false, 0, _labelToDraw.TextAlign == TextLabel.TextAlign.AlignCentre, 
                                              _labelToDraw.TextAlign == TextLabel.TextAlign.AlignRight,
                                              isLabelRotated, true, SmallFont, true)
      {
                      Xstart = xLine,
                      Ystart = yLine,
                      StringFont = renderData.DrawFont,
                    };
      estring.Display(tblabel.LineList[lineIndex], TextBrush);
    }
  }
}
