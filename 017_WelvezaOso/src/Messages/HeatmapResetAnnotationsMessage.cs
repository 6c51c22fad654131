/*
 * Message with no payload; its type alone tells receivers to reset heatmap annotations.
 */
namespace Welveza.Oso.Messages;

public record HeatmapResetAnnotationsMessage();
