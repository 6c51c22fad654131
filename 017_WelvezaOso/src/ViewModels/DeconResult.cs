using Welveza.SpectralProcessing;

namespace Welveza.Oso.ViewModels;

/// <summary>
/// A row for the mass list, holding a flat copy of mass and intensity taken when it is created,
/// and the charge states found for that mass.
/// </summary>
public class DeconResult
{
    public DeconResult(IInferredNeutralMass inferredNeutralMass)
    {
        Mass = inferredNeutralMass.Mass;
        Intensity = inferredNeutralMass.Intensity;
        ChargeStates = inferredNeutralMass.ChargeStates;
    }

    public double Mass { get; set; }
    public double Intensity { get; set; }
    public ICollection<IInferredChargeState> ChargeStates { get; set; }
}
