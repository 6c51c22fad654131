/*
 * Maps a search result's chemical proteoform to a SQLite row and back to the IChemicalProteoform
 * view. Wrap copies the sequence, both masses and the terminal modification identifiers from a
 * result, and stores the caller's modification hash in place of a modification list. The
 * Ignore-marked properties rebuild identifier objects from those stored columns each time the row
 * is read.
 */
using Welveza.Biochemistry;
using Welveza.MassSpectrometry;
using SQLite;
using System.Collections;
using Welveza.Proteomics;
using Welveza.Tools;
using Welveza.Search;
using TopDownProteomics.Chemistry;


namespace Welveza.Dto
{
    [Table("ChemicalProteoform")]
    class ChemicalProteoformDto : IChemicalProteoform
    {
        /// <summary>
        /// The hash string is stored exactly as given, and Modifications later parses it back
        /// through ProteomicsUtility, so it must be in the form CreateModificationsFromHash reads.
        /// </summary>
        public static ChemicalProteoformDto Wrap(IResultChemicalProteoform proteoform, string modificationHashCode)
        {
            ChemicalProteoformDto chemProteoform = new()
            {
                Sequence = proteoform.Sequence,
                ModificationsText = modificationHashCode,
                MonoisotopicMass = proteoform.GetMass(MassType.Monoisotopic),
                AverageMass = proteoform.GetMass(MassType.Average),
            };

            // A missing terminal modification leaves both its set id and id columns null, which
            // the terminal getters below read back as null.
            if (proteoform.NTerminalModification != null)
            {
                chemProteoform.NTerminalModificationSetId = proteoform.NTerminalModification.ModificationSetId;
                chemProteoform.NTerminalModificationId = proteoform.NTerminalModification.ModificationId;
            }

            if (proteoform.CTerminalModification != null)
            {
                chemProteoform.CTerminalModificationSetId = proteoform.CTerminalModification.ModificationSetId;
                chemProteoform.CTerminalModificationId = proteoform.CTerminalModification.ModificationId;
            }

            return chemProteoform;
        }

        /// <summary>
        /// Assigned by SQLite when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Sequence { get; set; }

        public string NTerminalModificationSetId { get; set; }

        public int? NTerminalModificationId { get; set; }

        public string CTerminalModificationSetId { get; set; }

        public int? CTerminalModificationId { get; set; }

        public double MonoisotopicMass { get; set; }

        public double AverageMass { get; set; }

        /// <summary>
        /// Stored under the column name ModificationHash, not under the property name.
        /// </summary>
        [Column("ModificationHash")]
        public string ModificationsText { get; set; }

        /// <summary>
        /// Computed properties are marked Ignore so sqlite-net makes no column for them; an
        /// identifier is built only when the set id is non-empty.
        /// </summary>
        [Ignore]
        public IModificationIdentifier NTerminalModification => !string.IsNullOrEmpty(NTerminalModificationSetId) ? new ModificationIdentifier(NTerminalModificationSetId, NTerminalModificationId.Value) : null;

        [Ignore]
        public IModificationIdentifier CTerminalModification => !string.IsNullOrEmpty(CTerminalModificationSetId) ? new ModificationIdentifier(CTerminalModificationSetId, CTerminalModificationId.Value) : null;

        /// <summary>
        /// Each read parses the text again and returns a new list, so edits to the returned
        /// collection are not stored; null or empty text gives null rather than an empty list.
        /// </summary>
        [Ignore]
        public ICollection<IIndexedModificationIdentifier> Modifications => !string.IsNullOrEmpty(ModificationsText) ? ProteomicsUtility.CreateModificationsFromHash(ModificationsText).ToList() : null;
    }
}
