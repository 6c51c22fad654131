/*
 * Computes one SpectrumPoint centroid from an apex index plus mass and abundance arrays.
 */
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element;

public interface IMeasureCentroid
{
    SpectrumPoint MeasureCentroid(int indexApex, double[] masses, double[] abundances);
}
