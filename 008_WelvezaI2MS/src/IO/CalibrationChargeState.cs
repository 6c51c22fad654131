/*
 * Immutable summary of one calibration charge state: its mean slope, standard deviation and an
 * optional collection of ions.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Welveza.I2MS.IO;

public record CalibrationChargeState(int Charge, double MeanSlope, double StandardDeviation,
    ICollection<CalibrationIon> Ions = null);
