namespace Welveza.I2MS;

/// <summary>
/// Class used to store rejected ions.
/// </summary>
public class RejectedIon: ISingleIon
{
    /// <summary>Default constructor</summary>
    public RejectedIon()
    {
    }

    /// <summary>Copy constructor</summary>
    /// <param name="parentIon"></param>
    /// <param name="rejectionEvent"></param>
    public RejectedIon(ISingleIon parentIon, ThresholdEvent rejectionEvent)
    {
        // RejectionEvent records why the ion was rejected.
        StoriGroupId = parentIon.StoriGroupId;
        ScanNumber = parentIon.ScanNumber;
        IonNumber = parentIon.IonNumber;
        Mz = parentIon.Mz;
        Slope = parentIon.Slope;
        TimeOfBirth = parentIon.TimeOfBirth;
        TimeOfDeath = parentIon.TimeOfDeath;
        RSquared = parentIon.RSquared;
        // IsMultiIonProduct, InverseInjectionTimeSeconds and FrequencyCorrectionMzDistance are not
        // copied and have no setter, so they always keep their default values.
        RejectionEvent = rejectionEvent;
    }
    /// <inheritdoc/>
    public int StoriGroupId { get; set; }
    /// <inheritdoc/>
    public int ScanNumber { get; set; }
    /// <inheritdoc/>
    public int IonNumber { get; set; }
    /// <inheritdoc/>
    public double Slope { get; set; }
    /// <inheritdoc/>
    public double? TimeOfBirth { get; set; }
    /// <inheritdoc/>
    public double? TimeOfDeath { get; set; }
    /// <inheritdoc/>
    public double? RSquared { get; set; }
    /// <inheritdoc/>
    public double Mz { get; set; }
    /// <summary>The reason for rejection</summary>
    public ThresholdEvent RejectionEvent { get; set; }
    /// <inheritdoc/>
    public bool IsMultiIonProduct { get; }
    /// <inheritdoc/>
    public double InverseInjectionTimeSeconds { get; }
    /// <inheritdoc/>
    public double? FrequencyCorrectionMzDistance { get; }
}
