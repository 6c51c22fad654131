/*
 * Writes targets, searches and their hits into a SQLite database as rows linked by generated ids.
 * Both constructors open a transaction, so no insert is permanent until Commit is called.
 * LoadTargets and LoadSearchResults first register the instrument data file, then pass each target
 * to LoadTarget. LoadTarget records the row id that each precursor and fragment received. LoadHits
 * uses those maps to link hits and matched fragments back to rows of the same target.
 */
using Welveza.Dto;
using Welveza.MassSpectrometry;
using Welveza.Results;
using Welveza.SpectralProcessing;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welveza.Search.PufDb
{
    public class SQLitePufDbLoader : IPufDbLoader, IDisposable
    {
        /// <summary>
        /// Every load method writes through this one connection and its open transaction.
        /// </summary>
        private SQLiteConnection _conn;

        public SQLitePufDbLoader(string databasePath)
        {
            _conn = new SQLiteConnection(databasePath, true);
            _conn.BeginTransaction();
        }

        public SQLitePufDbLoader(SQLiteConnection conn)
        {
            _conn = conn;
            // The loader takes over the caller's connection, and Dispose disposes it too.
            _conn.BeginTransaction();
        }

        public async Task LoadTargets(IEnumerable<ITarget> targets, IInstrumentDataFile file)
        {
            SQLiteInstrumentDataFileLoader em = new(_conn);
            // The reader factory given here yields null. The returned state supplies the data file
            // id that is stamped on each target row.
            var superState = await em.LoadInstrumentDataFile(file, () => Task.FromResult<IInstrumentDataFileReader>(null));

            foreach (var target in targets)
            {
                LoadTarget(target, superState.InstrumentDataFileId);
            }
        }

        public async Task LoadSearchResults(IEnumerable<ITargetHitsPair> targetHitsPairs, IInstrumentDataFile file, ISearch search, bool loadDecoys = true)
        {
            SQLiteInstrumentDataFileLoader em = new(_conn);
            var superState = await em.LoadInstrumentDataFile(file, () => Task.FromResult<IInstrumentDataFileReader>(null));

            // Load the search itself
            SearchDto searchDto = SearchDto.Wrap(search);
            // The insert must come first, because the parameter and search instance rows read
            // searchDto.Id, which is taken from the object after Insert.
            _conn.Insert(searchDto);

            // A null or empty parameter list writes no parameter rows.
            if (search.Parameters is { Count: > 0 })
            {
                foreach (var param in search.Parameters)
                {
                    _conn.Insert(SearchParameterDto.Wrap(param, searchDto.Id));
                }
            }

            foreach (var targetHitsPair in targetHitsPairs)
            {
                // Each pair inserts its target again, so a target that appears in two pairs gets
                // two target rows with separate ids.
                var loadState = LoadTarget(targetHitsPair.Target, superState.InstrumentDataFileId);

                // Hits reference this instance row, which ties the target row to the search row.
                SearchInstanceDto searchInstanceDto = SearchInstanceDto.Wrap(loadState.TargetId, searchDto.Id);
                _conn.Insert(searchInstanceDto);

                // Load hits
                this.LoadHits(targetHitsPair.Hits, loadState, searchInstanceDto.Id, isDecoy: false);
                // When loadDecoys is false, decoy hits are skipped. A null DecoyHits list is also
                // accepted, because LoadHits returns early on null.
                if (loadDecoys) 
                { 
                    this.LoadHits(targetHitsPair.DecoyHits, loadState, searchInstanceDto.Id, isDecoy: true);
                }
            }
        }

        /// <summary>
        /// Inserts the target, then each precursor with its charge states, then each fragment set
        /// with its fragments and their charge states. A parent row is always inserted before its
        /// children, so each child can take the parent's id. A null ChargeStates list writes no
        /// charge state rows.
        /// </summary>
        private TargetLoadState LoadTarget(ITarget target, int dataFileId)
        {
            var targetDto = TargetDto.Wrap(target, dataFileId);
            _conn.Insert(targetDto);

            TargetLoadState loadState = new TargetLoadState(targetDto.Id);

            foreach (var precursor in target.Precursors)
            {
                PrecursorDto precursorDto = PrecursorDto.Wrap(precursor, targetDto.Id);
                _conn.Insert(precursorDto);

                if (precursor.ChargeStates != null)
                {
                    foreach (var chargeState in precursor.ChargeStates)
                    {
                        _conn.Insert(PrecursorChargeStateDto.Wrap(chargeState, precursorDto.Id));
                    }
                }
                // Dictionary.Add throws if an equal precursor is already mapped, so a repeated
                // precursor within one target stops the load.
                loadState.PrecursorMapping.Add(precursor, precursorDto.Id);
            }

            foreach (var fragmentSet in target.FragmentSets)
            {
                FragmentSetDto fragmentSetDto = FragmentSetDto.Wrap(fragmentSet, targetDto.Id);
                _conn.Insert(fragmentSetDto);

                foreach (var fragment in fragmentSet.Fragments)
                {
                    FragmentDto fragmentDto = FragmentDto.Wrap(fragment, fragmentSetDto.Id);
                    _conn.Insert(fragmentDto);

                    if (fragment.ChargeStates != null)
                    {
                        foreach (var cs in fragment.ChargeStates)
                        {
                            _conn.Insert(FragmentChargeStateDto.Wrap(cs, fragmentDto.Id));
                        }
                    }
                    // All fragment sets of the target share one map, so an equal fragment in two
                    // sets makes Add throw.
                    loadState.FragmentMapping.Add(fragment, fragmentDto.Id);
                }
            }

            return loadState;
        }

        private void LoadHits(IEnumerable<IHit> hits, TargetLoadState targetLoadState, int searchInstanceId, bool isDecoy)
        {
            if (hits == null)
            {
                return;
            }

            // The proteoform loader uses the same connection, so its rows join the open
            // transaction.
            SQLiteProteoformLoader loader = new(_conn);

            foreach (var hit in hits)
            {
                // The proteoform is written before the hit, because the hit row stores the
                // chemical proteoform id.
                var proteoformLoadState = loader.LoadChemicalProteoform(hit.Proteoform.Proteoform, true);

                int? matchingPrecursorId = null;
                // A precursor that is missing from this target's map leaves the hit with a null
                // precursor id instead of failing.
                if (hit.MatchingPrecursor != null && targetLoadState.PrecursorMapping.ContainsKey(hit.MatchingPrecursor))
                {
                    matchingPrecursorId = targetLoadState.PrecursorMapping[hit.MatchingPrecursor];
                }

                var hitDto = HitDto.Wrap(hit, searchInstanceId, proteoformLoadState.ChemicalProteoformId, matchingPrecursorId, isDecoy);
                _conn.Insert(hitDto);

                if (hit.MatchedTheoreticalFragments != null)
                {
                    foreach (var mtf in hit.MatchedTheoreticalFragments)
                    {
                        var mtfDto = MatchedTheoreticalFragmentDto.Wrap(mtf, hitDto.Id);
                        _conn.Insert(mtfDto);

                        foreach (var mof in mtf.Matches)
                        {
                            int? matchingFragmentId = null;
                            // Fragments follow the same rule as precursors: an observed fragment
                            // not loaded with this target gets a null fragment id.
                            if (mof.MatchingFragment != null && targetLoadState.FragmentMapping.ContainsKey(mof.MatchingFragment))
                            {
                                matchingFragmentId = targetLoadState.FragmentMapping[mof.MatchingFragment];
                            }

                            _conn.Insert(MatchedObservedFragmentDto.Wrap(mof, mtfDto.Id, matchingFragmentId));
                        }
                    }
                }
            }
        }

        public void Commit()
        {
            // Commit ends the transaction begun in the constructor and does not start a new one,
            // so later inserts run outside a transaction.
            _conn?.Commit();
        }

        public void Dispose()
        {
            _conn?.Dispose();
        }

        /// <summary>
        /// Holds the result of LoadTarget for one target: the target row id, plus maps from the
        /// in-memory precursor and fragment objects to their inserted row ids, which LoadHits looks
        /// up.
        /// </summary>
        private class TargetLoadState
        {
            public TargetLoadState(int targetId) 
            { 
                TargetId = targetId;
                PrecursorMapping = new();
                FragmentMapping = new();
            }

            public int TargetId { get; }

            public Dictionary<IInferredNeutralMass, int> PrecursorMapping { get; }

            public Dictionary<IInferredNeutralMass, int> FragmentMapping { get; }
        }
    }
}
