/*
 * Immutable record message that carries a list of calibration charge states to its receivers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Welveza.I2MS.IO;
using System.Collections.Generic;

namespace Welveza.Oso.Messages;

public record CalibrationResetMessage( IList<CalibrationChargeState> CalibrationChargeStates );
