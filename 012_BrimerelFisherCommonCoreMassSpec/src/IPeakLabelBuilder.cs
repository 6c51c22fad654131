using System.Collections.ObjectModel;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Enables to assign different labels to peaks.
    /// <para> </para>
    /// If some point or series of points has custom labels, <see cref="HasCustomLabels"/> and <see cref="AddCustomLabels"/> methods must return true and custom labels to use.
    /// <para> </para>
    /// Normally graph control traverses through all points and add labels whenever it hits peak boundaries using auto label implementation.
    /// Custom peak builder can run its own logic to figure out labels.
    /// Whenever <see cref="HasCustomLabels"/> returns true for some series and peak, <see cref="AddCustomLabels"/> is called for that point to get custom labels.
    /// Graph control skips any auto-labeling for those points and use custom labels returned from <see cref="AddCustomLabels"/>.
    /// </summary>
    public interface IPeakLabelBuilder
    {
        /// <summary>
        /// HasCustomLabels, return true if current processing point of series has adequate data provided for <see cref="AddCustomLabels"/>.
        /// Usually, implementing class maintains an ordered list for that purpose.
        /// </summary>
        /// <param name="traceId">The Id of trace currently being worked on.</param>
        /// <returns>True if current series has custom labels. Return immediately if data not available.</returns>
        bool HasCustomLabels(int traceId);

        /// <summary>
        /// Add custom labels to plot
        /// </summary>
        /// <param name="traceId">The Id of trace currently being worked on.</param>
        /// <param name="position">Current plot position for which <see cref="HasCustomLabels"/> is true.</param>
        /// <param name="preview">True if this add is for preview of labels for insertion. It is a preview only and not an insertion operation.
        ///                                  It is mostly used to check data cross validation matches with returned labels.</param>
        /// <returns>Returns custom label at the position or an empty collection. If collection count is 0, regular peak labels (Auto labels) are used
        ///          instead of this empty collection.</returns>
        ReadOnlyCollection<TextLabelData> AddCustomLabels(int traceId, double position, bool preview);

        /// <summary>
        /// GetLabelSizeInChars
        /// </summary>
        /// <param name="size">size of block</param>
        /// <returns>Size in Chars</returns>
        Size GetLabelSizeInChars(Size size);

        /// <summary>
        /// Implementation tells if all labels are added above graph. Only body label would be in graph itself.
        /// This property helps the graph control to determine height of region for the labels to be added, prior to adding any labels.
        /// This implementation must return a consistent value every time for any call.
        /// </summary>
        bool LabelAboveGraph();

        /// <summary>
        /// Implementation must return true if some labels has subscripts. This helps the graph control to specify and allocate region
        /// higher than regular labels.
        /// This implementation must return a consistent value every time for any call.
        /// </summary>
        bool ContainsSubscript();

        /// <summary>
        /// When <see cref="AddCustomLabels"/> returns true, graph control clears number of mass ranges from previous auto labels to avoid any messy labels on graph.
        /// </summary>
        /// <param name="traceId">Currently processing trace Id.</param>
        /// <param name="startXRange">Start X range. Minimum value of graph X axis.</param>
        /// <param name="endXRange">End X range. Maximum value of graph X axis.</param>
        /// <returns>Left, head and right part of greedy labeling mass range. If no clearing is needed, items where start And End equals -1.</returns>
        DoubleRange[] GetReplacementLabelPoints(int traceId, double startXRange, double endXRange);
    }
}
