/*
 * Holds label placement attributes as plain settable properties and copies them between any two
 * ILabelAttributes implementations. The copying constructor hands its work to the static Copy, so
 * a new instance takes a snapshot of its source. Every member is a bool, int or double, so later
 * changes to either side don't reach the other.
 */
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A plain set of label attributes, as copied from a label list for one placement attempt.
    /// </summary>
    public class LabelAttributes : ILabelAttributes
    {
        /// <summary>
        /// Leaves every property at its type default: false, 0 or 0.0.
        /// </summary>
        public LabelAttributes()
        {
        }

        public LabelAttributes(ILabelAttributes source)
        {
            // A null source leaves the new instance with all defaults, because Copy returns early.
            Copy(source, this);
        }

        public bool JoiningLine { get; set; }
        public bool VerticalPointerLinePermitted { get; set; }
        public int VerticalMarkerMargin { get; set; }
        public bool Boxed { get; set; }
        public bool ForceInGraph { get; set; }
        public bool AllowLabelsBelowPeakApex { get; set; }
        public bool ElbowMarkersPermitted { get; set; }
        public int ElbowMarkerShapes { get; set; }
        public int ProtectElbowDiagonal { get; set; }
        public bool TestCollision { get; set; }
        public bool TestClashBox { get; set; }
        public bool PermitShift { get; set; }
        public double MaxCharacterShift { get; set; }
        public int MaxShift { get; set; }
        public bool PermitMultipleLabelsAtSamePixel { get; set; }
        public bool DrawAlways { get; set; }

        /// <summary>
        /// Copies every label attribute from one set to another.
        /// </summary>
        public static void Copy(ILabelAttributes from, ILabelAttributes to)
        {
            // A null on either side ends the call with nothing copied, rather than throwing.
            if (from == null || to == null)
            {
                return;
            }

            // Each assignment goes through the interface's setter, so the target may be any
            // implementation. A property added to the interface needs its own line here, or copies
            // keep the target's old value for it.
            to.JoiningLine = from.JoiningLine;
            to.VerticalPointerLinePermitted = from.VerticalPointerLinePermitted;
            to.VerticalMarkerMargin = from.VerticalMarkerMargin;
            to.Boxed = from.Boxed;
            to.ForceInGraph = from.ForceInGraph;
            to.AllowLabelsBelowPeakApex = from.AllowLabelsBelowPeakApex;
            to.ElbowMarkersPermitted = from.ElbowMarkersPermitted;
            to.ElbowMarkerShapes = from.ElbowMarkerShapes;
            to.ProtectElbowDiagonal = from.ProtectElbowDiagonal;
            to.TestCollision = from.TestCollision;
            to.TestClashBox = from.TestClashBox;
            to.PermitShift = from.PermitShift;
            to.MaxCharacterShift = from.MaxCharacterShift;
            to.MaxShift = from.MaxShift;
            to.PermitMultipleLabelsAtSamePixel = from.PermitMultipleLabelsAtSamePixel;
            to.DrawAlways = from.DrawAlways;
        }
    }
}
