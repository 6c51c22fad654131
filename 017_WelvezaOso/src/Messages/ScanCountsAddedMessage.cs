/*
 * Record message that carries newly added scan ion counts as a sequence.
 */
using Welveza.I2MS.Database;
using System.Collections.Generic;

namespace Welveza.Oso.Messages;
public record ScanCountsAddedMessage( IEnumerable<IScanIonCount> ScanCounts );
