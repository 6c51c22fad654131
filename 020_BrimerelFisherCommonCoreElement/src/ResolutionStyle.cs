/*
 * Names how a resolution is expressed: daltons, ppm or resolving power.
 */
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element;

public enum ResolutionStyle
{
    Daltons,
    Ppm,
    ResolvingPower
}
