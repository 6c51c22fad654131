#region Includes

using System;
using System.Drawing;

#endregion

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    #region Classes

    /// <summary>
    /// A nominal map, which has no X axis shifting between scans.
    /// This class does not scan the spectra to predict the overlaps.
    /// Do not use it with full spectra
    /// </summary>
    class NominalMap : SuperTraceBase
    {
        #region Overrides


        public override void Draw(Graphics graphics)
        {
            // This handles only SpectrumTrace entries. The first trace allocates the shared band
            // buffer, and every trace then adds into it.
            if (Traces == null || Traces.Count <= 0)
                return;

            if (Traces[0] is SpectrumTrace traceRef)
            {
                // This is the lazy way. Copy the last trace to the band that will
                // be the base line on top.

                // Get a pointer to the bands buffer.
                var pData = traceRef.AllocateBandTable(graphics, true);

                if (pData != null)
                {
                    var save = traceRef.RectangleRegion;
                    // Now add all the other traces.
                    for (int index = 0; index < Traces.Count; ++index)
                    {
                        if (Traces[index] is SpectrumTrace trace)
                        {
                            traceRef = trace;
                            // Make sure the band table is still allocated.
                            traceRef.AllocateBandTable(graphics, false);
                            traceRef.FillBandTable(pData);
                        }
                    }

                    // traceRef now refers to the last SpectrumTrace. It is given the rectangle of
                    // the first trace and draws the combined band once.
                    traceRef.RectangleRegion = save;
                    traceRef.DrawBand(graphics, pData);
                }
            }
        }
        #endregion
    }
    #endregion
}
