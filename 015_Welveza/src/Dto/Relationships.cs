/*
 * Defines the rows that tie a biological proteoform to its chemical proteoform and isoform, and
 * the rows for the sequence features applied to it. Each Wrap copies the interface values and
 * takes the parent row ids from the caller, so the parent rows must already be inserted and have
 * their ids. The navigation properties of BiologicalProteoformDto always return null; related
 * objects are reached only through the stored id columns.
 */
using Welveza.Biochemistry;
using Welveza.Proteomics;
using SQLite;

namespace Welveza.Dto
{
    // relationships

    // applied sequence feature
    [Table("AppliedSequenceFeature")]
    class AppliedSequenceFeatureDto : FeatureDtoBase
    {
        /// <summary>
        /// Parameterless constructor lets sqlite-net create instances when reading rows.
        /// </summary>
        public AppliedSequenceFeatureDto()
        {

        }

        public AppliedSequenceFeatureDto(IProteinFeature feature, int biologicalProteoformId)
        {
            // SetValues comes from FeatureDtoBase and copies the feature's own fields; only the
            // owning proteoform id is set here.
            SetValues(feature);

            BiologicalProteoformId = biologicalProteoformId;
        }

        public static AppliedSequenceFeatureDto Wrap(IProteinFeature feature, int biologicalProteoformId)
        {
            return new AppliedSequenceFeatureDto(feature, biologicalProteoformId);
        }

        /// <summary>
        /// Indexed so the features of one proteoform can be looked up directly.
        /// </summary>
        [Indexed]
        public int BiologicalProteoformId { get; set; }   
    }

    // biological proteoform
    [Table("BiologicalProteoform")]
    class BiologicalProteoformDto : IBiologicalProteoform
    {
        public static BiologicalProteoformDto Wrap(IBiologicalProteoform bioProteoform, int chemicalProteoformId, int isoformId)
        {
            BiologicalProteoformDto bpDto = new()
            {
                StartIndex = bioProteoform.StartIndex,
                EndIndex = bioProteoform.EndIndex,
                Description = bioProteoform.Description,
                ChemicalProteoformId = chemicalProteoformId, // foreign key
                IsoformId = isoformId, // foreign key
            };

            return bpDto;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int ChemicalProteoformId { get; set; }

        [Indexed]
        public int IsoformId { get; set; }

        // IBiologicalProteoform
        public int ProteoformRecordNum { get; set; }

        public int StartIndex { get; set; }

        public int EndIndex { get; set; }

        public string Description { get; set; }

        [Ignore]
        public IProteinIsoformSummary Isoform => null;

        [Ignore]
        public IChemicalProteoform ChemicalProteoform => null;

        [Ignore]
        public ICollection<IProteinFeature> AppliedSequenceFeatures => null;
    }
}
