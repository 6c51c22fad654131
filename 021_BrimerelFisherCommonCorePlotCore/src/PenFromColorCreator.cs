/*
 * Supplies one-pixel pens for peaks. ColorSupplier keeps the data only when it is a
 * ColoredPeakArray and returns itself. GetPen then uses the array's color at that index, or black
 * when there is no such array.
 */
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    class PenFromColorCreator : IPeakPen
    {
        private ColoredPeakArray _coloredPeakArray;

        public IPeakPen ColorSupplier(IXYData data)
        {
            _coloredPeakArray = data as ColoredPeakArray;

            return this;
        }

        public void Dispose()
        {
        }

        public PlotPen GetPen(int index)
        {
            if (_coloredPeakArray != null)
            {
                return new PlotPen(new PlotSolidColorBrush(_coloredPeakArray.ColorArray()[index]), 1);
            }
            else
            {
                return new PlotPen(PlotBrush.Black, 1);
            }
        }

        public bool IsInitialized { get { return true; } }
    }
}
