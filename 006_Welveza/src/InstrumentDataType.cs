/*
 * Kinds of acquisition, where TopDown and BottomUp reuse the NozzleSkimmer and PrecursorOnly
 * values.
 */
namespace Welveza
{
    public enum InstrumentDataType
    {
        DataDependent = 0,
        NozzleSkimmer = 1,
        PrecursorOnly = 2,

        Unknown = 3,
        TopDown = NozzleSkimmer,
        BottomUp = PrecursorOnly
    }
}
