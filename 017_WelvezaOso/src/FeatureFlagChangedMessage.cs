/*
 * Carries a named flag and its new true or false value.
 */
namespace Welveza.Oso
{
    public record FeatureFlagChangedMessage(string Name, bool Value);
}
