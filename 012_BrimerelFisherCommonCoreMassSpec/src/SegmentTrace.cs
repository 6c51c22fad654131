using System;
using System.Windows.Forms;


namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    //Used to control non-uniform scaling of plots, where there are discontinuities in the drawing coordinates
    class SegmentTrace : PeaksTrace
    {
        public SpectrumTrace m_masterTrace = null;

        public override CursorRegion.CursorInputType TraceXValueType()  //Summary data is in Mass units
        {
            return(CursorRegion.CursorInputType.CursorMass);
        }

        public override Double TraceMinimumXdata()
        {
            // In segmented mode the X extent is the segment range (StartRange..EndRange), not the
            // data extent; otherwise the base trace's data limits apply.
            if (!DoSegmentedDisplay())
                return(base.TraceMinimumXdata());

            return(StartRange);
        }

        public override Double TraceMaximumXdata()
        {
            if (!DoSegmentedDisplay())
                return (base.TraceMaximumXdata());

            return (EndRange);
        }

        /// <summary>
        /// A linked master trace decides segmented display, so both traces switch together; without
        /// one, the base setting is used.
        /// </summary>
        public override bool DoSegmentedDisplay()
        {
            if (m_masterTrace == null)
                return base.DoSegmentedDisplay();

            return (m_masterTrace.DoSegmentedDisplay());
        }

    }
}
