/*
 * Record message that carries the reset parameters as a sequence.
 */
using Welveza.I2MS.Database;
using System.Collections.Generic;

namespace Welveza.Oso.Messages;

public record ParametersResetMessage( IEnumerable<II2msParameter> Parameters );
