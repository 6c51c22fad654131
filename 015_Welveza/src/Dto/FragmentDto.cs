using Welveza.SpectralProcessing;
using TopDownProteomics.Chemistry;
using TopDownProteomics;

namespace Welveza.Dto;

/// <summary>
/// Data transfer object for fragments;
/// </summary>
[Table("Fragment")]
class FragmentDto : NeutralMassDto
{
    /// <summary>
    /// Parameterless constructor for SQLite-net to build rows when reading.
    /// </summary>
    public FragmentDto() { }
    /// <summary>
    /// Dto class of <see cref="IInferredNeutralMass"/>.
    /// <para/>
    /// - SqLite doesn't have a built-in boolean data type.<br/>
    /// - Enum properties are translated into int columns.
    /// </summary>
    /// <param name="mass"></param>
    public FragmentDto(IInferredNeutralMass mass, int fragmentSetId)
    {
        SetMassValues(mass);
        FragmentSetId = fragmentSetId;
    }

    public int FragmentSetId { get; set; }

    /// <summary>
    /// Wraps an <see cref="IInferredNeutralMass"/> to include a parametric property for its containing entity.
    /// </summary>
    /// <param name="mass"></param>
    /// <param name="fragmentSetId"></param>
    /// <returns></returns>
    public static FragmentDto Wrap(IInferredNeutralMass mass, 
        int fragmentSetId) => new(mass, fragmentSetId);
}
