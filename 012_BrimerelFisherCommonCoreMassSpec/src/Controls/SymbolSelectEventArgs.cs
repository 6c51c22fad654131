using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{

    /// <summary>
    /// Arguments coming back from the charting engine when a symbol is selected.
    /// </summary>
    public class SymbolSelectEventArgs : EventArgs {

        /// <summary>
        /// All four fields are readonly and set only in the constructor, so a handler cannot change
        /// what later handlers of the same event see.
        /// </summary>
        private readonly double _left;
        private readonly double _top;
        /// <summary>
        /// Stored exactly as passed, with no null check, so Key may be null; handlers must test it
        /// before using it.
        /// </summary>
        private readonly string _key;
        /// <summary>
        /// Kept separate from the symbol key because the marker and the peak it belongs to are
        /// identified independently; either may be null.
        /// </summary>
        private readonly string _peakKey;

        /// <summary>
        /// X and Y coordinates, a key and a peak key.
        /// In this case the key might be for a symbol.
        /// </summary>
        /// <param name="x">X coordinate where the request was generated.</param>
        /// <param name="y">Y coordinate where the request was generated.</param>
        /// <param name="key">Key of the object that generated the event.</param>
        /// <param name="peakKey">Peak key of the object that generated the event.</param>
        public SymbolSelectEventArgs(double x, double y, string key, string peakKey) {
            // X is stored in the field named _left and Y in _top.
            _left = x;
            _top = y;
            _key = key;
            _peakKey = peakKey;
        }

        /// <summary>
        /// X coordinate where the request was generated.
        /// </summary>
        public double X {
            get { return _left; }
        }

        /// <summary>
        /// Y coordinate where the request was generated.
        /// </summary>
        public double Y {
            get { return _top; }
        }

        /// <summary>
        /// Key is something that identifies the object that generated the event.
        /// Can be null or undefined by the event generator.
        /// </summary>
        public string Key {
            get { return _key; }
        }

        /// <summary>
        /// Peak key is something that identifies the object that generated the event.
        /// Can be null or undefined by the event generator.
        /// </summary>
        public string PeakKey {
            get { return _peakKey; }
        }

    }
}
