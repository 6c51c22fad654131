/*
 * Holds one charge-assigned ion's values for plotting; it is either filled from a charge-assigned
 * ion by the factory method or mapped by column name from the plot query in SQLiteI2msReader.
 */
using System.Collections.Generic;
using Welveza.I2MS;
using Welveza.I2MS.ChargeAssignment;

namespace Welveza.Oso;

public class PlotIonInfo : ISpectralIon, IMzSlope
{
    /// <summary>
    /// Lifetime is death time minus birth time. Reading .Value on a null TimeOfDeath, TimeOfBirth
    /// or RSquared throws, while a null frequency correction distance becomes 0. NeutralMass is not
    /// set here and stays 0.
    /// </summary>
    public static PlotIonInfo CreateFromChargeAssignedIon(IChargeAssignedIon ion)
    {
        return new PlotIonInfo
        {
            Charge = ion.Charge,
            ChargeScore = ion.ChargeScore,
            Lifetime = ion.TimeOfDeath!.Value - ion.TimeOfBirth!.Value,
            MassIntensity = ion.MassIntensity,
            Mz = ion.Mz,
            MzIntensity = ion.MzIntensity,
            RSquared = (float)ion.RSquared!.Value,
            ScanNumber = ion.ScanNumber,
            Slope = ion.Slope,
            StoriGroup = ion.StoriGroupId,
            FrequencyCorrectionMzDistance = (float)ion.FrequencyCorrectionMzDistance!.GetValueOrDefault()
        };
    }

    public double Slope { get; set; }

    public double Mz { get; set; }

    public int Charge { get; set; }

    public double ChargeScore { get; set; }

    public double MzIntensity { get; set; }

    public double MassIntensity { get; set; }

    public double Lifetime { get; set; }

    public int StoriGroup { get; set; }

    public int ScanNumber { get; set; }

    public float RSquared { get; set; }

    public float FrequencyCorrectionMzDistance { get; set; }

    public double NeutralMass { get; set; }
}
