namespace Welveza.SpectralProcessing.IsotopicValidation;

using System.Collections.Generic;

/// <summary>
/// Combined validation outcome of one neutral mass over its charge states.
/// </summary>
public interface INeutralMassValidationResult
{
    IEnumerable<IIsotopicValidationResult?> ChargeStateResults { get; }
}
