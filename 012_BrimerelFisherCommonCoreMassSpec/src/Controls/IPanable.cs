namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Interface specific to panning
    /// </summary>
    public interface IPanable : ISelectable
    {
        /// <summary>
        /// Sets whether panning in enabled
        /// </summary>
        bool PanEnabled
        {
            // Reports whether drag panning is active. TogglePan flips this same state.
            get;
            // Keep the setter consistent with TogglePan, so that setting the value and toggling it
            // leave the control in the same panning mode.
            set;
        }

        /// <summary>
        /// Toggles panning
        /// </summary>
        void TogglePan();

        /// <summary>
        /// Pans the center location by the provided percentage either forward or backward
        /// </summary>
        /// <param name="percentage">Percentage to pan</param>
        /// <param name="forward">True if we should pan forward, false for backwards</param>
        void Pan(double percentage, bool forward);

        /// <summary>
        /// Pans to the given range.  This may be extended if the provide range does not fit with the aspect ratio of the control.
        /// </summary>
        /// <param name="startRange">Start of the range</param>
        /// <param name="endRange">End of the range</param>
        void Pan(double startRange, double endRange);
    }
}
