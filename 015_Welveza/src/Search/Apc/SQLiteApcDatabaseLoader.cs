/*
 * Writes protein entries with their cross-references, isoforms and isoform features, plus
 * proteoforms and cross-links, into a SQLite database over one connection. Both constructors open
 * a transaction, every Load method inserts or updates rows inside it, and the rows become durable
 * only when Commit is called. Child rows are linked to their parents through the parent DTO's Id,
 * which is read right after the parent is inserted. Parents must therefore be written before their
 * children.
 */
using Welveza.Dto;
using Welveza.Proteomics;
using SQLite;

namespace Welveza.Search.Apc
{
    public class SQLiteApcDatabaseLoader : IApcDatabaseLoader, IDisposable
    {
        /// <summary>
        /// Owned by the loader. Dispose disposes it, even when it was passed into the second
        /// constructor.
        /// </summary>
        private SQLiteConnection _conn;

        public SQLiteApcDatabaseLoader(string databasePath)
        {
            _conn = new SQLiteConnection(databasePath, true);

            // Every Load call runs inside this single transaction.
            _conn.BeginTransaction();
        }

        public SQLiteApcDatabaseLoader(SQLiteConnection conn)
        {
            _conn = conn;

            // A caller-supplied connection also gets its transaction opened here, and Dispose
            // later disposes it too.
            _conn.BeginTransaction();
        }

        public void LoadProteinEntries(IEnumerable<IProteinEntry> proteinEntries)
        {
            foreach (IProteinEntry entry in proteinEntries)
            {
                ProteinEntryCandidateDto dto = ProteinEntryCandidateDto.Wrap(entry);

                // The insert must come before the child loops, because dto.Id is read below as the
                // foreign key for cross-references and isoforms.
                _conn.Insert(dto);

                foreach (IProteinDatabaseCrossReference xref in entry.CrossReferences)
                {
                    _conn.Insert(ProteinDatabaseCrossReferenceDto.Wrap(xref, dto.Id));
                }

                foreach (IProteinIsoform isoform in entry.Isoforms)
                {
                    ProteinIsoformCandidateDto isoformDto = ProteinIsoformCandidateDto.Wrap(isoform, dto.Id);

                    _conn.Insert(isoformDto);

                    // When an isoform has null Features, only the isoform row is written.
                    if (isoform.Features != null)
                    {
                        foreach (IProteinFeature feature in isoform.Features)
                        {
                            _conn.Insert(ProteinIsoformFeatureDto.Wrap(feature, isoformDto.Id));
                        }
                    }
                }
            }
        }

        public void LoadCuratedProteoforms(string isoformAccessionNumber, IEnumerable<IChemicalProteoform> proteoforms, ICoreInformationProvider informationProvider)
        {
            ProteinIsoformCandidateDto isoformDto;

            // An accession containing a hyphen, such as P12345-2, is matched directly against
            // isoform rows. Any other accession, such as P12345, is resolved to its entry and then
            // to that entry's canonical isoform.
            if (isoformAccessionNumber.Contains("-"))
            {
                // Single throws unless exactly one row matches, so the accession must already have
                // been loaded by LoadProteinEntries.
                isoformDto = _conn.Table<ProteinIsoformCandidateDto>().Single(x => x.AccessionNumber == isoformAccessionNumber);
            }
            else
            {
                ProteinEntryCandidateDto entryDto = _conn.Table<ProteinEntryCandidateDto>().Single(x => x.AccessionNumber == isoformAccessionNumber);
                isoformDto = _conn.Table<ProteinIsoformCandidateDto>().Single(x => x.EntryId == entryDto.Id && x.IsCanonical);
            }

            if (isoformDto != null)
            {
                // The isoform is flagged and updated before its proteoforms are inserted, and each
                // proteoform stores the isoform's Id.
                isoformDto.HasCuratedProteoforms = true;

                _conn.Update(isoformDto);

                foreach (IChemicalProteoform proteoform in proteoforms)
                {
                    ProteoformDto dto = ProteoformDto.Wrap(proteoform, isoformDto.Id, informationProvider);

                    _conn.Insert(dto);
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as the chemical overload. The only difference is that wrapping
        /// takes no information provider.
        /// </summary>
        public void LoadCuratedProteoforms(string isoformAccessionNumber, IEnumerable<IProformaChemicalProteoform> proteoforms, ICoreInformationProvider informationProvider)
        {
            ProteinIsoformCandidateDto isoformDto;

            if (isoformAccessionNumber.Contains("-"))
            {
                isoformDto = _conn.Table<ProteinIsoformCandidateDto>().Single(x => x.AccessionNumber == isoformAccessionNumber);
            }
            else
            {
                ProteinEntryCandidateDto entryDto = _conn.Table<ProteinEntryCandidateDto>().Single(x => x.AccessionNumber == isoformAccessionNumber);
                isoformDto = _conn.Table<ProteinIsoformCandidateDto>().Single(x => x.EntryId == entryDto.Id && x.IsCanonical);
            }

            if (isoformDto != null)
            {
                isoformDto.HasCuratedProteoforms = true;

                _conn.Update(isoformDto);

                foreach (IProformaChemicalProteoform proteoform in proteoforms)
                {
                    ProteoformDto dto = ProteoformDto.Wrap(proteoform, isoformDto.Id);

                    _conn.Insert(dto);
                }
            }
        }

        public void LoadProteoforms(IEnumerable<IChemicalProteoform> proteoforms, ICoreInformationProvider informationProvider)
        {
            foreach (IChemicalProteoform proteoform in proteoforms)
            {
                // Passing default as the isoform Id leaves these proteoforms unattached to any
                // isoform.
                ProteoformDto dto = ProteoformDto.Wrap(proteoform, default, informationProvider);

                _conn.Insert(dto);
            }
        }

        public void LoadProteoforms(IEnumerable<IProformaChemicalProteoform> proteoforms, ICoreInformationProvider informationProvider)
        {
            foreach (IProformaChemicalProteoform proteoform in proteoforms)
            {
                ProteoformDto dto = ProteoformDto.Wrap(proteoform, default);

                _conn.Insert(dto);
            }
        }

        public void LoadCrossLinks(IEnumerable<ICrossLink> crosslinks)
        {
            foreach (ICrossLink crosslink in crosslinks)
            {
                CrossLinkDto dto = CrossLinkDto.Wrap(crosslink);

                _conn.Insert(dto);
            }
        }

        public void Commit()
        {
            _conn?.Commit();
        }

        public void Dispose()
        {
            _conn?.Dispose();
        }
    }
}
