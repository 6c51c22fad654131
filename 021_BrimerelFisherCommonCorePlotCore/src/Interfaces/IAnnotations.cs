/*
 * Adds annotation-set settings to the label attributes: a region, collision and clash helpers, a
 * font, thresholds, a trace number and key.
 */
using System;

namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

public interface IAnnotations : ILabelAttributes
{
    PlotRectangle RectangleRegion { get; set; }

    Collision Collision { get; set; }
    ClashBox ClashBox { get; set; }

    PlotFont DrawFont { get; set; }

    double PercentageThreshold { get; set; }

    double Threshold { get; set; }

    int Trace { get; set; }

    string Key { get; set; }

    double MarginPixels { get; set; }

    /// <summary>
    /// Callback of the LabelDrawn delegate type, which receives a label and its IBox.
    /// </summary>
    LabelDrawn Drawn { get; set; }

    bool DrawAfterPeakLabels { get; set; }

    /// <summary>
    /// Convert from arbitrary coordinate systems to screen pixel coordinates
    /// </summary>
    void Convert(double intensityToPixel, double startIntensity, int bottom, double positionToPixel, double startRange, int left, Amplify amplify);
}
