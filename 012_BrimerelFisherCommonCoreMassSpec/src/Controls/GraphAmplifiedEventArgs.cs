using System;
using System.Drawing;
namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Immutable description of an amplify request: whether amplify is on, whether the region is
    /// cleared, the scale factor and the pixel span it covers.
    /// </summary>
    public class GraphAmplifiedEventArgs : EventArgs
    {
        private readonly bool m_amplifyEnabled;
        private readonly bool m_amplifyClearRegion;
        private readonly double m_amplifyFactor;
        private readonly Point m_start;
        private readonly Point m_end;
        private readonly ControlIdentification m_id;

        /// <summary>
        /// GraphAmplifiedEventArgs.
        /// </summary>
        /// <param name = "enabled"></param>
        /// <param name = "clearRegion"></param>
        /// <param name = "factor"></param>
        /// <param name = "start"></param>
        /// <param name = "end"></param>
        /// <param name = "id"></param>
        public GraphAmplifiedEventArgs(bool enabled, bool clearRegion, double factor, Point start, Point end, ControlIdentification id)
        {
            m_amplifyEnabled = enabled;
            // When set, the region is being cleared, so the factor and points may carry no
            // meaningful values for handlers.
            m_amplifyClearRegion = clearRegion;
            // Stored unchecked; zero or a negative factor passes through as given.
            m_amplifyFactor = factor;
            m_start = start;
            m_end = end;
            m_id = id;
        }

        /// <summary>
        /// AmplifyEnabled
        /// </summary>
        public bool AmplifyEnabled => m_amplifyEnabled;

        /// <summary>
        /// AmplifyClearRegion
        /// </summary>
        public bool AmplifyClearRegion => m_amplifyClearRegion;

        /// <summary>
        /// AmplifyFactor
        /// </summary>
        public double AmplifyFactor => m_amplifyFactor;

        /// <summary>
        /// Start
        /// </summary>
        public Point Start => m_start;

        /// <summary>
        /// End
        /// </summary>
        public Point End => m_end;

        /// <summary>
        /// Id
        /// </summary>
        public ControlIdentification Id => m_id;
    }
}
