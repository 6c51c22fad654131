/*
 * Chooses the pen and flag letters for a plotted peak from the flags of one PeaksPoint. The
 * constructor builds four pens sharing one width and dash style. GetDrawPen picks among them for
 * the point at indexOfTallest, and Dispose releases all four, so the pens handed out belong to
 * this instance.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class PeakFlagger : IPeakFlagger, IDisposable
    {
        private readonly Pen _saturatedPen;
        private readonly Pen _regularPen;
        private readonly Pen _referencePen;
        private readonly Pen _exceptionPen;
        private readonly bool _labelMarkers;
        private readonly PeaksPointArray _dataToPlot;

        public Pen RegularPen
        {
            get { return _regularPen; }
        }

        public PeakFlagger(Graphics g, Color saturatedColor, Color regularColor, Color referenceColor, Color exceptionColor, bool labelMarkers, PeaksPointArray data, int thickness, DashStyle style)
        {
            var penWidth = DrawnRectangle.GetPenWidth(g, thickness);
            _saturatedPen = new Pen(saturatedColor, penWidth) { DashStyle = style };
            _regularPen = new Pen(regularColor, penWidth) { DashStyle = style };
            _referencePen = new Pen(referenceColor, penWidth) { DashStyle = style };
            _exceptionPen = new Pen(exceptionColor, penWidth) { DashStyle = style };
            _labelMarkers = labelMarkers;
            _dataToPlot = data;
        }

        /// <summary>
        /// Flags are tested in a fixed order and the last match wins: exception beats lock peak and
        /// reference (both use the reference pen), which beat saturated. With labelling on, S, R,
        /// L, E, #, F and M are written from index onward, advancing the caller's index, so up to
        /// seven more slots are needed. Example: a saturated exception point gets the exception pen
        /// and "SE". If no pen flag matches and specialPenUsed came in false, the regular pen is
        /// used; if it came in true, drawPen is returned unchanged.
        /// </summary>
        public Pen GetDrawPen( Pen drawPen, char[] flagText, ref int index, int indexOfTallest, bool specialPenUsed)
        {
            flagText[0] = '\0';
            var pt = _dataToPlot[indexOfTallest];
            if (pt.Saturated)
            {
                drawPen = _saturatedPen;
                if (_labelMarkers)
                    flagText[index++] = 'S';
                specialPenUsed = true;
            }

            if (pt.Reference)
            {
                drawPen = _referencePen;
                if (_labelMarkers)
                    flagText[index++] = 'R';
                specialPenUsed = true;
            }

            if (pt.LockPeak)
            {
                drawPen = _referencePen;
                if (_labelMarkers)
                    flagText[index++] = 'L';
                specialPenUsed = true;
            }

            if (pt.Exception)
            {
                drawPen = _exceptionPen;
                if (_labelMarkers)
                    flagText[index++] = 'E';
                specialPenUsed = true;
            }

            if (_labelMarkers)
            {
                if (pt.Modified)
                    flagText[index++] = '#';
                if (pt.Fragmented)
                    flagText[index++] = 'F';
                if (pt.Merged)
                    flagText[index++] = 'M';
            }

            if (!specialPenUsed)
                drawPen = _regularPen; // reset from a possibly detected or centroided visualization

            return drawPen;
        }

        public void Dispose()
        {
            _saturatedPen.Dispose();
            _regularPen?.Dispose();
            _referencePen.Dispose();
            _exceptionPen.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
