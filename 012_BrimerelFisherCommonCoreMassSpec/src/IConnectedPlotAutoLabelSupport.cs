namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Support for creating automatic labels on connected plots
    /// </summary>
    internal interface IConnectedPlotAutoLabelSupport
    {
        /// <summary>
        /// Creates an automatic label
        /// </summary>
        /// <param name="xLastPlotted">Last plotted x position</param>
        /// <param name="yLastPlotted">Last plotted y position</param>
        /// <param name="yLastApex">Y position of the last apex</param>
        /// <param name="previous">Previous index</param>
        /// <param name="label">Label index</param>
        /// <param name="tallest">Index of the tallest item</param>
        /// <param name="dIntensity">Intensity value</param>
        void CreateAutomaticLabel(int xLastPlotted, int yLastPlotted, ref int yLastApex, int previous, ref int label, int tallest, double dIntensity);
    }
}
