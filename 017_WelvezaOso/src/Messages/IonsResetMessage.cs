/*
 * Carries ions plus three flags that default to false and describe what kind of reset occurred.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Welveza.Oso.Messages;

public record IonsResetMessage( ReadOnlyMemory<PlotIonInfo> Ions, bool IsInitialLoad = false,
    bool IsGlobalReset = false, bool IsHeatmapFilter = false )
{
}
