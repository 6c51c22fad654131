/*
 * Exposes an annotation's X values and Y values as lists of doubles.
 */
using System.Collections.Generic;

namespace Welveza.SpectralViewing.ViewModels
{
    public interface ISpectralAnnotation
    {
        IList<double> XValues { get; }
        IList<double> YValues { get; }
    }
}
