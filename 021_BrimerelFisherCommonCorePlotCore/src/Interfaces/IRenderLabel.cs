/*
 * Declares measuring a label's bounding box and drawing the label, both from shared render data.
 */
namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

public interface IRenderLabel
{
    PlotSize CalculateBoundingBox(ILabelRenderData renderData, bool rotateThisLabel);
    void DrawLabel(ILabelRenderData renderData, int bottom, int top, int center, bool isLabelRotated);
}
