/*
 * Pairs an axis identifier with a title as one immutable value.
 */
namespace Welveza.SpectralViewing.ViewModels
{
    /// <summary>
    /// Record equality compares both strings, so matching Id and Title instances are equal.
    /// </summary>
    public record AxisInfo(string Id, string Title);
}
