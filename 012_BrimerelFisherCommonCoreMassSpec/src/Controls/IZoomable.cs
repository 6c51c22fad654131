namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// An interface specific to Zoom
    /// </summary>
    public interface IZoomable : ISelectable
    {
        /// <summary>
        /// Resets the scaling
        /// </summary>
        void ResetScaling();

        /// <summary>
        /// ZoomInY
        /// </summary>
        /// <returns>True if we were able to zoom in the y axis</returns>
        bool ZoomInY();

        /// <summary>
        /// ZoomOutX
        /// </summary>
        /// <returns>True if we were able to zoom out</returns>
        bool ZoomOutX();

        /// <summary>
        /// ZoomInX
        /// </summary>
        /// <returns>True if we were able to zoom in the x axis</returns>
        bool ZoomInX();

        /// <summary>
        /// ZoomOutY
        /// </summary>
        /// <returns>True if we were able to zoom out in the Y axis</returns>
        bool ZoomOutY();
    }
}
