namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// An interface indicating a zoomable object
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Return true when selection mode is active
        /// </summary>
        bool ActiveSelection { get; }

        /// <summary>
        /// Primary interface for turning on "select" mode for zooming
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">selection arguments</param>
        void ToggleControlSelection(object sender, ControlSelectedEventArgs e);
    }
}
