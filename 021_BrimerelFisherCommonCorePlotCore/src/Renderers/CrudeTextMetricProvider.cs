/*
 * Estimates text size from font size alone, ignoring angle and exactMeasure; height is always 1.5
 * times the size.
 */
using System;
using System.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
    public class CrudeTextMetricProvider : ITextMetricProvider
    {
        const double CharWidthScaleEst = 1.4;
        const double PointToLineHeight = 1.5;

        public PlotSize MeasureString(string text, PlotFont font, double angle, bool exactMeasure)
        {
            if (text.Length == 1 && text[0] >= 'A' && text[0] <= 'Z')
            {
                return new PlotSize(text.Length * font.Size, font.Size * PointToLineHeight);
            }

            var underscore = text.Count(c => c == '_' || c == '#'); //# is a placeholder for superscripts
            // '_' and '#' count a full size each and other characters size/1.4, so "ab_" at size
            // 14 gives 2*14/1.4 + 14 = 34.
            return new PlotSize((text.Length - underscore) * font.Size / CharWidthScaleEst + underscore * font.Size, font.Size * PointToLineHeight);
        }
        
    }
}
