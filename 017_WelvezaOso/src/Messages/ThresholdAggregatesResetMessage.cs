/*
 * Carries threshold aggregates with two optional flags, both false by default, marking filtered
 * results or an initial load.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Collections.Generic;

namespace Welveza.Oso.Messages;

public record ThresholdAggregatesResetMessage( IEnumerable<ThresholdAggregateInfo> ThresholdAggregates,
    bool IsFiltered = false, bool IsInitialLoad = false)
{
}
