/*
 * Stores a protein feature as an IsoformFeature row tied to its isoform by key. The feature's
 * values are copied by the inherited SetValues.
 */
using Welveza.Proteomics;

namespace Welveza.Dto;

[Table("IsoformFeature")]
class ProteinIsoformFeatureDto : FeatureDtoBase
{
    public ProteinIsoformFeatureDto() { }

    public ProteinIsoformFeatureDto(IProteinFeature feature, int isoformId)
    {
        SetValues(feature);
        IsoformId = isoformId;
    }

    [Indexed]
    public int IsoformId { get; set; }

    public static ProteinIsoformFeatureDto Wrap(IProteinFeature feature, int isoformId) =>
        new(feature, isoformId);
}
