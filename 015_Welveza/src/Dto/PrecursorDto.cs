using Welveza.SpectralProcessing;

namespace Welveza.Dto;

[Table("Precursor")]
class PrecursorDto : NeutralMassDto
{
    /// <summary>
    /// Parameterless constructor for SQLite-net to build rows when reading.
    /// </summary>
    public PrecursorDto() { }

    public int TargetId { get; set; }

    /// <summary>
    /// Dto class of <see cref="IInferredNeutralMass"/>.
    /// <para/>
    /// - SqLite doesn't have a built-in boolean data type.<br/>
    /// - Enum properties are translated into int columns.
    /// </summary>
    /// <param name="mass"></param>
    public PrecursorDto(IInferredNeutralMass mass, int targetId)
    {
        // Sets the mass fields before the owning key.
        SetMassValues(mass);
        TargetId = targetId;
    }
    
    /// <summary>
    /// Wraps an <see cref="IInferredNeutralMass"/> to include a parametric property for its containing entity.
    /// </summary>
    /// <param name="mass"></param>
    /// <param name="targetId"></param>
    /// <returns></returns>
    public static PrecursorDto Wrap(IInferredNeutralMass mass, int targetId) => new(mass, targetId);
}
