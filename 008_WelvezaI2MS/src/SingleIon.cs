/*
 * Holds one ion's identity, m/z, slope, timing and fit values behind ISingleIon, built either by
 * copying another ISingleIon or from explicit values. Only RSquared and IsMultiIonProduct can
 * change after construction; all other properties are get-only.
 */
namespace Welveza.I2MS;

/// <summary>
/// The SingleIon class is a reflection of a real ion that existed in the tuning
/// of the instrument.
/// </summary>
public class SingleIon : ISingleIon
{
    /// <summary>
    /// Copies all eleven ISingleIon properties, so the new ion starts equal to the source, yet
    /// later changes to RSquared or IsMultiIonProduct on either object leave the other unchanged.
    /// </summary>
    public SingleIon(ISingleIon originalIon)
    {
        StoriGroupId = originalIon.StoriGroupId;
        ScanNumber = originalIon.ScanNumber;
        IonNumber = originalIon.IonNumber;
        Mz = originalIon.Mz;
        Slope = originalIon.Slope;
        TimeOfBirth = originalIon.TimeOfBirth;
        TimeOfDeath = originalIon.TimeOfDeath;
        RSquared = originalIon.RSquared;
        IsMultiIonProduct = originalIon.IsMultiIonProduct;
        InverseInjectionTimeSeconds = originalIon.InverseInjectionTimeSeconds;
        FrequencyCorrectionMzDistance = originalIon.FrequencyCorrectionMzDistance;
    }

    /// <summary>
    /// Omitted arguments mean no fit, birth or death time, not a multi-ion product, an inverse
    /// injection time of 1.0 and no frequency correction distance.
    /// </summary>
    public SingleIon(
        int storiGroupId,
        int scanNumber,
        int ionNumber,
        double mz,
        double slope,
        double? rSquared = null,
        double? timeOfBirth = null,
        double? timeOfDeath = null,
        bool isMultiIonProduct = false,
        double inverseInjectionTime = 1.0,
        double? frequencyCorrectionMzDistance = null)
    {
        StoriGroupId = storiGroupId;
        ScanNumber = scanNumber;
        IonNumber = ionNumber;
        Mz = mz;
        Slope = slope;
        TimeOfBirth = timeOfBirth;
        TimeOfDeath = timeOfDeath;
        RSquared = rSquared;
        IsMultiIonProduct = isMultiIonProduct;
        InverseInjectionTimeSeconds = inverseInjectionTime;
        FrequencyCorrectionMzDistance = frequencyCorrectionMzDistance;
    }

    /// <inheritdoc/>
    public int StoriGroupId { get; }

    /// <inheritdoc/>
    public int ScanNumber { get; }

    /// <inheritdoc/>
    public int IonNumber { get; }

    /// <inheritdoc/>
    public double Mz { get; }

    /// <inheritdoc/>
    public double Slope { get; }

    /// <inheritdoc/>
    public double? TimeOfBirth { get; }

    /// <inheritdoc/>
    public double? TimeOfDeath { get; }

    /// <inheritdoc/>
    public double? RSquared { get; set; }

    /// <inheritdoc/>
    public bool IsMultiIonProduct { get; set; }

    /// <inheritdoc/>
    public double InverseInjectionTimeSeconds { get; }

    /// <inheritdoc/>
    public double? FrequencyCorrectionMzDistance { get; }
}
