using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Something that holds text annotations and graphic markers and allows them to be replaced.
/// </summary>
public interface IAnnotatable
{
    /// <summary>
    /// Applies annotation attributes to the current annotation.
    /// </summary>
    void UpdateAnnotation(IAnnotationAttribute attribute);

    /// <summary>
    /// Update the current graphic marker's drawing properties
    /// </summary>
    void UpdateGraphicMarker(IGraphicMarkerAttribute attribute);

    /// <summary>
    /// Gets a readonly copy of the current GraphicMarkers
    /// </summary>
    ReadOnlyCollection<GraphicMarker> GraphicMarkers { get; }

    /// <summary>
    /// Clear all and add the new ones
    /// </summary>
    /// <param name="markers">New markers to add</param>
    void ReplaceAllGraphicMarkers(IList<GraphicMarker> markers);

    /// <summary>
    /// Gets a readonly copy of the current TextLabels
    /// </summary>
    ReadOnlyCollection<TextLabel> TextAnnotations { get; }

    /// <summary>
    /// remove the specific TextLabel
    /// </summary>
    void RemoveTextAnnotation(TextLabel toRemove);

    /// <summary>
    /// Clear all and add the new ones
    /// </summary>
    /// <param name="annotations">new TextLabels</param>
    void ReplaceAllTextAnnotations(IList<TextLabel> annotations);
}
