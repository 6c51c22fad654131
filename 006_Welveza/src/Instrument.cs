/*
 * Names the analyzer family: Orbitrap, ICR or TOF, coded 0 to 2.
 */
namespace Welveza
{
    public enum Instrument
    {
        Orbitrap = 0,
        ICR = 1,
        TOF = 2
    }
}
