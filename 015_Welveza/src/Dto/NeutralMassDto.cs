/*
 * Base row for inferred neutral masses. Subclasses call SetMassValues from their constructors to
 * copy the scalar mass fields. ChargeStates is kept on the object but is not stored as a column.
 */
using SQLite;
using TopDownProteomics.Chemistry;
using Welveza.SpectralProcessing;

namespace Welveza.Dto;

class NeutralMassDto : IInferredNeutralMass
{
    protected void SetMassValues(IInferredNeutralMass mass)
    {
        Mass = mass.Mass;
        Intensity = mass.Intensity;
        Score = mass.Score;
        MassType = mass.MassType;
        SumIntensity = mass.SumIntensity;
        ChargeStates = mass.ChargeStates;
    }

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public double Mass { get; set; }
    public double Intensity { get; set; }
    public double Score { get; set; }
    public MassType MassType { get; set; }
    public double SumIntensity { get; set; }
    [Ignore]
    public ICollection<IInferredChargeState> ChargeStates { get; set; } = default!;
}
