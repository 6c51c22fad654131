/*
 * Declares a cloneable marker style: colors, shape, a draw-behind-graph flag and a clear-all flag.
 */
using System;

namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Describes a marker style
/// </summary>
public interface IGraphicMarkerAttribute : ICloneable
{
    bool BehindTheGraph { get; set; }

    bool ClearAllMarkers { get; set; }

    PlotColor FillColor { get; set; }

    PlotColor LineColor { get; set; }

    MarkerStyle Style { get; set; }
}
