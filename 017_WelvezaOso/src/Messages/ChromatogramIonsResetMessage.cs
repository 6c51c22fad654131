/*
 * Carries chromatogram ions as ReadOnlyMemory, so receivers can slice the buffer without copying
 * it.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;

namespace Welveza.Oso.Messages;

public record ChromatogramIonsResetMessage( ReadOnlyMemory<PlotIonInfo> Ions )
{
}
