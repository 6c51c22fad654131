/*
 * Creates a profile through a builder, reporting success, and returns found peaks read-only.
 */
using System.Collections.ObjectModel;

namespace BrimerelFisher.CommonCore.Element;

public interface IProfileCreator
{
    bool Create(IProfileBuilder profileBuilder);
    ReadOnlyCollection<CentroidResult> FindPeaks(Centroider centroider, IProfileBuilder builder);
}
