/*
 * Serves pens to peak drawing: GetPen takes a peak index, reads that point's X from the supplied
 * data and asks the color table for the matching pen. FreePen does nothing. Dispose disposes the
 * shared color table.
 */
using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class ColorForPeak : IPeakPen, IDisposable
    {
        protected IXYData Data { get; set; }

        protected PeakColorTable ColorTable { get; set; }

        public ColorForPeak(PeakColorTable peakColorTable, IXYData data)
        {
            ColorTable = peakColorTable;
            Data = data;
        }

        public Pen GetPen(int index)
        {
            return ColorTable.GetPen(Data.X(index));
        }

        public void FreePen(Pen pen)
        {
        }

        public bool IsInitialized => ColorTable.IsInitialized;

        public void Dispose()
        {
            ColorTable.Dispose();
        }
    }
}
