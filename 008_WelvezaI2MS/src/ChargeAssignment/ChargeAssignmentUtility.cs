using Welveza.Tools;

namespace Welveza.I2MS.ChargeAssignment;

/// <summary>
/// Contains convenience extensions for charge assignment.
/// </summary>
public static class ChargeAssignmentUtility
{
    /// <summary> Gets the mass from an MzIon.</summary>
    public static double GetMass(this IMzCharge ion) => ProteomicsUtility.ConvertMzToMass(ion.Mz, ion.Charge, 1.007276466);
}
