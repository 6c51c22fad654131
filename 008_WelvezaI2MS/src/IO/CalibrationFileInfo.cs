/*
 * Parsed calibration file: metadata pairs, null without '#' lines, plus charge states.
 */
using System.Collections.Generic;

namespace Welveza.I2MS.IO
{
    public record CalibrationFileInfo(
        Dictionary<string, string> MetaData,
        List<CalibrationChargeState> CalibrationChargeStates);
}
