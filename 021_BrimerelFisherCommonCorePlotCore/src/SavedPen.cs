/*
 * Caches one render pen by colour, thickness and dash style so that repeated requests with the
 * same settings reuse it. GetSavedPen returns the cached pen on a match; otherwise it disposes the
 * cached pen, creates a new one through the renderer and records its settings. Dispose releases
 * the cached pen.
 */
using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  internal class SavedPen : IDisposable
  {
    /// <summary>
    /// Cached pen owned by this object; null when nothing is cached.
    /// </summary>
    private BrimerelFisher.CommonCore.PlotCore.Interfaces.IRenderPen _theRenderPen;
    private readonly BrimerelFisher.CommonCore.PlotCore.Interfaces.IPlotRender _render;
    private PlotColor _color;
    private int _thickness;
    private PlotDashStyle _dashStyle;

    public SavedPen(BrimerelFisher.CommonCore.PlotCore.Interfaces.IPlotRender graphics)
    {
      _render = graphics;
    }

    /// <summary>
    /// A request matches only if it and the cache agree on whether a dash style is set, and then on
    /// colour, thickness and dash style compared with ==.
    /// </summary>
    public bool PenIsSaved(PlotColor lineColor, int thickness, PlotDashStyle dashStyle = null)
    {
      if (dashStyle != null)
      {
        if (_dashStyle == null)
        {
          return false;
        }
        return (_theRenderPen != null && _color == lineColor && _thickness == thickness && dashStyle == _dashStyle);
      }
      else
      {
        if (_dashStyle != null)
        {
          return false;
        }
        return (_theRenderPen != null && _color == lineColor && _thickness == thickness);
      }
    }

    public BrimerelFisher.CommonCore.PlotCore.Interfaces.IRenderPen GetSavedPen(PlotColor lineColor, int thickness, PlotDashStyle dashStyle = null)
    {
      if (PenIsSaved(lineColor, thickness, dashStyle))
      {
        return _theRenderPen;
      }

      // Pen width is derived from the renderer and the requested thickness.
      var pen = new PlotPen(new PlotSolidColorBrush(lineColor), DrawnRectangle.GetPenWidth(_render, thickness));
      if (dashStyle != null)
      {
        pen.DashStyle = dashStyle;
      }

      // The replaced pen is disposed before the new one is created.
      ForgetPen();
      var render = _render.CreatePen(pen);
      _theRenderPen = render;
      _color = lineColor;
      _thickness = thickness;
      _dashStyle = dashStyle;
      return render;
    }

    public void Dispose()
    {
      ForgetPen();
    }

    /// <summary>
    /// Does nothing when no pen is cached; the next GetSavedPen call then creates a new pen.
    /// </summary>
    public void ForgetPen()
    {
      if (_theRenderPen != null)
      {
        _theRenderPen.Dispose();
        _theRenderPen = null;
      }
    }
  }
}
