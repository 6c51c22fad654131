/*
 * Immutable pairing of an ion's m/z value with its slope.
 */
namespace Welveza.I2MS.IO;

public record CalibrationIon(double Mz, double Slope);
