/*
 * Mutable record of one ion carrying group, scan, ion and segment numbers, its m/z, frequency and
 * slope, and optional birth and death times and R-squared. It is exposed through ISingleIon,
 * IMzSlope and IHasMz.
 */
using System.Runtime.CompilerServices;
using Welveza.MassSpectrometry;

namespace Welveza.I2MS.IO;

public class PingOutputIon : ISingleIon, IMzSlope, IHasMz
{
    public int StoriGroupId { get; set; }
    public int ScanNumber { get; set; }
    public int IonNumber { get; set; }
    public int SegmentNumber { get; set; }
    public double Mz { get; set; }
    public double Frequency { get; set; }
    public double Slope { get; set; }
    public double? TimeOfBirth { get; set; }
    public double? TimeOfDeath { get; set; }
    public double? RSquared { get; set; }
    public bool IsMultiIonProduct { get; set; }
    /// <summary>
    /// Read-only and fixed at 1 for every instance, independent of all other properties.
    /// </summary>
    public double InverseInjectionTimeSeconds => 1;

    public double? FrequencyCorrectionMzDistance { get; set; }
}
