/*
 * Quantification confidence levels with fixed integer values zero through three.
 */
namespace Welveza.Dto;

public enum QuantConfidenceType
{
    NoQuant = 0,
    Binary = 1,
    Filtered = 2,
    Omnibus = 3
}
