using System.Collections.ObjectModel;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Services provided by the class which builds peak labels for peaks detected.
    /// This interface specifies the labels optionally added to the display via
    /// the XYGraphBase.PeakLabelBuilder property.  This may be subclassed and the instance
    /// of the builder to be used set into the class which builds all the graphics
    /// such as a Chroamtogram or spectrum.
    /// </summary>
    public interface IPeakLabelBuilder
    {

        /// <summary>
        /// Add the customized list of peak labels to the display, if any are specified.
        /// </summary>
        /// <param name="traceId">Trace number identifying which trace is being processed.</param>
        /// <param name="position">Time position in chromatogram or mass position in spectrum of the peak</param>
        /// <param name="preview">True should be saved, it lets the class know if the operation was to actually process a peak or if it was just checking whether peaks were present (when polling to update a selected peak).</param>
        /// <returns>Set or peak label strings</returns>
        ReadOnlyCollection<TextLabelData> AddCustomLabels(int traceId, double position, bool preview);


        /// <summary>
        /// Returns true if there are any custom peak labels present.
        /// </summary>
        /// <param name="traceId">Trace number identifying which trace is being processed.</param>
        /// <returns>Flag indicating presence of custom labels</returns>
        bool HasCustomLabels(int traceId);

        /// <summary>
        /// Returns the minimum size of a peak label in chars (x) and lines (y).
        /// </summary>
        /// <param name="size">Plot unit size to add to</param>
        /// <returns>Size in characters</returns>
        PlotSize GetLabelSizeInChars(PlotSize size);

        /// <summary>
        /// Returns true if any of the labels contains any superscript or subscript characters.
        /// The renderer will certainly compute the actual metrics of any text with markup, so this can be used as a short cut to alert it
        /// that the peak label computation should not be cached for that reason.
        /// </summary>
        /// <returns>True if there subscript fonts in the peak labels</returns>
        bool ContainsSubscript();


        /// <summary>
        /// Returns the ranges (XValue - widthDown ..  AValue + widthUp) which are NOT to have 
        /// automatic labels written over them.
        /// </summary>
        /// <param name="traceId">Trace number identifying which trace is being processed.</param>
        /// <param name="startXRange">Start X axis coordinate</param>
        /// <param name="endXRange">End X axis coordinate</param>
        /// <returns>Array of ranges where custom labels are present</returns>
        DoubleRange[] GetReplacementLabelPoints(int traceId, double startXRange, double endXRange);
        /// <summary>
        /// Gets a value indicating whether labels should be added above the graph to not occlude any prior ones.
        /// </summary>
        /// <returns>Flag to place labels above the graph</returns>
        bool LabelAboveGraph();
    }
}
