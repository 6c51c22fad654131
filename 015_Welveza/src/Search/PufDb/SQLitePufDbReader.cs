/*
 * Reads targets from a SQLite database and turns each one into an in-memory target with its
 * precursor masses, fragment sets and charge states. CreateTargets runs three queries on a worker
 * thread: one for the targets, one joining targets to fragment sets, fragments and fragment charge
 * states, and one joining targets to precursors and precursor charge states. The two joined
 * queries come back sorted, and a single pass folds each into a dictionary keyed by target id,
 * closing a group as soon as a key changes from the row before. Only targets found in both
 * dictionaries become results. All queries share one connection, which the reader disposes.
 */
using System.Collections.ObjectModel;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using SQLite;
using TopDownProteomics;
using TopDownProteomics.Chemistry;

namespace Welveza.Search.PufDb;

/// <summary>
/// Builds targets over one connection; it is disposable because Dispose releases that connection,
/// whichever constructor supplied it.
/// </summary>
public class SQLitePufDbReader : ITargetCreator,IDisposable
{
    /// <summary>
    /// The single connection used by all three queries, set by either constructor and not
    /// reassigned afterwards.
    /// </summary>
    private SQLiteConnection _conn;

    public SQLitePufDbReader(string databasePath)
    {
        _conn = new SQLiteConnection(databasePath);
        // A transaction is begun right after opening, so the later reads run inside it; the
        // constructor that takes an existing connection starts none.
        _conn.BeginTransaction();
    }

    public SQLitePufDbReader(SQLiteConnection conn)
    {
        // The given connection is stored as is, with no transaction started, and Dispose releases
        // it along with the reader.
        _conn = conn;
    }

    public Exception Exception { get; private set; }

    /// <summary>
    /// Row shape for the target query. sqlite-net fills properties by matching column names, so
    /// each property name must equal a column alias in the SQL.
    /// </summary>
    private class TargetInfo
    {
        public int Id { get; set; }
        public double Mz { get; set; }
        /// <summary>
        /// Comma separated scan numbers, split and parsed in GenerateTarget.
        /// </summary>
        public string PrecursorScanNumbers { get; set; }
    }

    /// <summary>
    /// One row of the precursor join: the target columns repeat on every row, followed by one
    /// precursor and one of its charge states. A precursor with three charge states gives three
    /// rows that differ only in the charge state columns.
    /// </summary>
    private class PrecursorInfo
    {
        public int TargetId { get; set; }
        public int DataFileId { get; set; }
        public double TargetMz { get; set; }
        public string PrecursorScans { get; set; }
        public int PrecursorId { get; set; }
        public double PrecursorIntensity { get; set; }
        public double PrecursorMass { get; set; }
        /// <summary>
        /// Converted in the precursor mass constructor: 0 becomes monoisotopic, any other value
        /// becomes average.
        /// </summary>
        public int PrecursorMassType { get; set; }
        public double PrecursorSumIntensity { get; set; }
        public double PrecursorScore { get; set; }
        public double PrecursorChargeStateScalingFactor { get; set; }
        public double PrecursorChargeStateAverageMz { get; set; }
        public int    PrecursorChargeStateCharge { get; set; }
        public double PrecursorChargeStateIntensity { get; set; }
        public double PrecursorChargeStateMonoMz { get; set; }
        public double PrecursorChargeStateMostAbundantMz { get; set; }
        public double PrecursorChargeStateScore { get; set; }
        public double? PrecursorChargeStateAppliedPpmShift {get;set;}
    }

    /// <summary>
    /// One row of the fragment join: a target, a fragment set, a fragment and one fragment charge
    /// state. Property names must stay equal to the aliases in GetTargetFragmentSetMappings.
    /// </summary>
    private class FragmentInfo
    {
        public int TargetId { get; set; }
        public int DataFileId { get; set; }
        public double TargetMz { get; set; }
        public string PrecursorScans { get; set; }
        public string FragmentSetFragmentationMethodId { get; set; }
        public int FragmentSetId { get; set; }
        public string FragmentScans { get; set; }
        public int FragmentSetTargetId { get; set; }
        public int FragmentId { get; set; }
        public double FragmentIntensity { get; set; }
        public double FragmentMass { get; set; }
        public int FragmentMassType { get; set; }
        public double FragmentSumIntensity { get; set; }
        public double FragmentScore { get; set; }
        public double FragmentChargeStateScalingFactor { get; set; }
        public int    FragmentChargeStateCharge { get; set; }
        public double FragmentChargeStateIntensity { get; set; }
        public double FragmentChargeStateMonoMz { get; set; }
        public double FragmentChargeStateAverageMz { get; set; }
        public double FragmentChargeStateMostAbundantMz { get; set; }
        public double FragmentChargeStateScore { get; set; }
        public double? FragmentChargeStateAppliedPpmShift {get; set;}
    }

    /// <summary>
    /// Builds the targets on a thread pool thread and awaits them. The result is empty when there
    /// are no targets, or when either joined query has no rows. A target lacking precursor rows or
    /// fragment rows is left out, so targets 1, 2 and 3, where only 1 and 3 have both, give two
    /// results.
    /// </summary>
    public async Task<IEnumerable<ITarget>> CreateTargets(CancellationToken cancellationToken = default,IProgress<double> progress =null)
    {

        return await Task.Run(() =>
        {
            Collection<ITargetWithSource> toReturn = new Collection<ITargetWithSource>();
            ICollection<TargetInfo> targetInfos = GetTargetInfos();

            if (targetInfos.Count == 0)
            {
                return toReturn;
            }

            Dictionary<int, ICollection<IFragmentSetWithSource>>? targetFragmentSetMapping =
                GetTargetFragmentSetMappings();
            // A null mapping means the fragment join returned no rows, so no target can qualify
            // and the precursor query is never run.
            if (targetFragmentSetMapping == null)
            {
                return toReturn;
            }

            Dictionary<int, List<IInferredNeutralMass>>? targetPrecursorInferredMassMapping =
                GetTargetPrecursorInferredMassedMappings();
            // Likewise, with no precursor rows no target can qualify.
            if (targetPrecursorInferredMassMapping == null)
            {
                return toReturn;
            }

            foreach (TargetInfo targetInfo in targetInfos)
            {
                // A target needs both a precursor entry and a fragment entry; the ContainsKey
                // checks also guard the indexers below, which would throw KeyNotFoundException for
                // a missing id.
                if (targetPrecursorInferredMassMapping.ContainsKey(targetInfo.Id) &&
                    targetFragmentSetMapping.ContainsKey(targetInfo.Id))
                {
                    toReturn.Add(GenerateTarget(targetInfo, targetPrecursorInferredMassMapping[targetInfo.Id],
                        targetFragmentSetMapping[targetInfo.Id]));
                }
            }
           

            return toReturn;
        }
        );
       
    }

    /// <summary>
    /// Reads every target row; these form the outer list that CreateTargets filters against the two
    /// joined mappings.
    /// </summary>
    private ICollection<TargetInfo> GetTargetInfos()
    {
        string sqlCommand = @"
                select 
                t.Id as Id, 
                t.Mz as Mz,
                t.PrecursorScanNumbers as PrecursorScanNumbers
                from Target t";
        return _conn.Query<TargetInfo>(sqlCommand);
    }

    /// <summary>
    /// Folds the fragment join into target id to fragment sets, and returns null when the join is
    /// empty. Rows (T1,S1,F1,a), (T1,S1,F1,b), (T1,S1,F2,c), (T1,S2,F3,d), (T2,S3,F4,e) give T1 to
    /// [S1 with F1{a,b} and F2{c}, S2 with F3{d}] and T2 to [S3 with F4{e}]. A null method id or
    /// null set scans throws TopDownException.
    /// </summary>
    private Dictionary<int, ICollection<IFragmentSetWithSource>>? GetTargetFragmentSetMappings()
    {
        string sqlCommand = @"
                select 
                t.Id as TargetId, 
                t.DataFileId as DataFileId, 
                t.Mz as TargetMz, 
                t.PrecursorScanNumbers as PrecursorScans,
                fs.FragmentationMethodId as FragmentSetFragmentationMethodId,
                fs.Id as FragmentSetId,
                fs.ScanNumbers as FragmentScans,
                fs.TargetId as FragmentSetTargetId,
                f.Id as FragmentId,
                f.Intensity as FragmentIntensity,
                f.Mass as FragmentMass,
                f.MassType as FragmentMassType,
                f.SumIntensity as FragmentSumIntensity,
                f.Score as FragmentScore,
                fcs.Charge as FragmentChargeStateCharge,
                fcs.Intensity as FragmentChargeStateIntensity,
                fcs.MostAbundantMz as FragmentChargeStateMostAbundantMz,
                fcs.MonoisotopicMz as FragmentChargeStateMonoMz,
                fcs.AverageMz as FragmentChargeStateAverageMz,
                fcs.Score as FragmentChargeStateScore,
                fcs.ScalingFactor as FragmentChargeStateScalingFactor,
                fcs.AppliedPpmShift as FragmentChargeStateAppliedPpmShift
                from Target t
                inner join FragmentSet fs on fs.TargetId = t.Id
                inner join Fragment f on f.FragmentSetId = fs.Id
                inner join FragmentChargeState fcs on fcs.FragmentId = f.Id
                order by t.Id , fs.Id, fcs.FragmentId, f.Id";

        // Rows arrive sorted by target id, then fragment set id, then fragment id. The grouping loop below relies on
        // this, because a group closes as soon as a row's keys differ from the row before.
        // Fragment set id is in the sort, so fragments of one target stay together by set.
        List<FragmentInfo> rows = _conn.Query<FragmentInfo>(sqlCommand);

        // An empty join returns null instead of an empty dictionary; CreateTargets treats that as
        // no targets at all.
        if (rows.Count == 0)
        {
            return null;
        }

        Dictionary<int, ICollection<IFragmentSetWithSource>> toReturn =
            new Dictionary<int, ICollection<IFragmentSetWithSource>>();
        // The current keys are seeded from the first row. This makes the first pass fall into the
        // same-fragment branch, so rows[i - 1] is never read at i = 0.
        int currentTargetId = rows[0].TargetId;
        int? currentFragmentSetId = rows[0].FragmentSetId;
        int? currentFragmentId = rows[0].FragmentId;
        // The method id trails the loop index by one row, so when a set closes it holds the method
        // of that set's last row.
        string currentFragmentationMethodId = rows[0].FragmentSetFragmentationMethodId;

        // Builders for the open groups: the sets of the current target, the fragments of the
        // current set, and the charge states of the current fragment.
        List<IFragmentSetWithSource> fragmentSets = new List<IFragmentSetWithSource>();
        List<IInferredNeutralMass> currentFragmentMasses = new List<IInferredNeutralMass>();
        List<IInferredChargeState> chargeStates = new List<IInferredChargeState>();
        for (int i = 0; i < rows.Count; i++)
        {
            // This checks the method id of the previous row (row 0 on the first pass), so a null
            // method throws before the set it belongs to is closed.
            if (currentFragmentationMethodId == null)
            {
                throw new TopDownException("Fragmentation method can't be null for fragment scan.");
            }


            bool isSameTarget = currentTargetId == rows[i].TargetId;
            bool isTheSameFragmentSet = currentFragmentSetId == rows[i].FragmentSetId;
            bool isCurrentFragmentId = currentFragmentId == rows[i].FragmentId;

            if (isSameTarget && isTheSameFragmentSet && isCurrentFragmentId)
            {
                // Another charge state of the same fragment, so it joins the open charge state
                // list.
                chargeStates.Add(new SQLitePufDbReaderFragmentChargeState(rows[i]));
            }
            else if (isSameTarget && isTheSameFragmentSet)
            {
                //add fragment at current
                currentFragmentMasses.Add(new SQLitePufDbReaderFragmentInferredMass(rows[i-1],chargeStates));
                // A fresh list is made instead of clearing the old one, because the fragment just
                // closed keeps a reference to the old list as its ChargeStates.
                chargeStates = new List<IInferredChargeState>(){new SQLitePufDbReaderFragmentChargeState(rows[i])};
            }
            else if (isSameTarget)//isTheSameFragmentSet == false
            {
                //Add the fragment
                if (rows[i - 1].FragmentScans == null)
                {
                    throw new TopDownException("Must have fragment scans to create a new fragment set.");
                }

                currentFragmentMasses.Add(new SQLitePufDbReaderFragmentInferredMass(rows[i-1],chargeStates));
                // The closed set takes the scan numbers of its last row, rows[i - 1]. Empty
                // entries are dropped, so "101,,105," gives [101, 105], while a non-numeric entry
                // makes int.Parse throw FormatException.
                fragmentSets.Add(new ThreadSafeFragmentSet(currentFragmentationMethodId,
                    currentFragmentMasses,
                    rows[i - 1].FragmentScans.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(num => int.Parse(num)).ToList()));

                chargeStates = new List<IInferredChargeState>(){new SQLitePufDbReaderFragmentChargeState(rows[i])};
                // New lists again, since the closed set now holds the old fragment list.
                currentFragmentMasses = new List<IInferredNeutralMass>();
            }
            else
            {
                // A new target id closes the open fragment, its set and the target together,
                // filing the target's sets under its id.
                AddTargetIdFragmentSetMapping(toReturn, currentTargetId, fragmentSets,
                    currentFragmentationMethodId,
                    rows[i - 1], currentFragmentMasses, chargeStates );
                chargeStates = new List<IInferredChargeState>(){new SQLitePufDbReaderFragmentChargeState(rows[i])};
                currentFragmentMasses = new List<IInferredNeutralMass>();
                // The old set list now belongs to the dictionary, so a new one is started for the
                // next target.
                fragmentSets = new List<IFragmentSetWithSource>();
            }

            // The keys advance to this row, so the next pass compares against it, and rows[i - 1]
            // in the closing branches is always the last row of the group being closed.
            currentTargetId = rows[i].TargetId;
            currentFragmentSetId = rows[i].FragmentSetId;
            currentFragmentationMethodId = rows[i].FragmentSetFragmentationMethodId;
            currentFragmentId = rows[i].FragmentId;
        }

        // Checks the last row's method id, which the loop itself never reached.
        if (currentFragmentationMethodId == null)
        {
            throw new TopDownException("Fragmentation method can't be null for fragment scan.");
        }

        // rows is non-empty here, so the group still open after the loop, the last target, is
        // always flushed.
        if (rows.Count >= 1)
        {
            AddTargetIdFragmentSetMapping(toReturn, currentTargetId, fragmentSets, currentFragmentationMethodId,
                rows[^1],
                currentFragmentMasses, chargeStates);
        }
        return toReturn;
    }

    /// <summary>
    /// Closes the open fragment, its set and the target in one step, with fragmentInfo as the last
    /// row of all three. Dictionary.Add throws ArgumentException for an id already present; because
    /// the sort keeps each target in one contiguous run, each id is added once.
    /// </summary>
    private void AddTargetIdFragmentSetMapping(Dictionary<int, ICollection<IFragmentSetWithSource>> targetIdFragmentSetMapping,
        int currentTargetId, ICollection<IFragmentSetWithSource> fragmentSets, string currentFragmentationMethodId,
        FragmentInfo fragmentInfo, ICollection<IInferredNeutralMass> currentFragmentMasses, ICollection<IInferredChargeState> chargeStates)
    {
        //add fragment at current
        currentFragmentMasses.Add(new SQLitePufDbReaderFragmentInferredMass(fragmentInfo,chargeStates));
        //add new fragment set
        if (fragmentInfo.FragmentScans == null)
        {
            throw new TopDownException("Must have fragment scans to create a new fragment set.");
        }

        // The set stores the open fragment list itself rather than a copy, so the caller must
        // start new lists after this call, as GetTargetFragmentSetMappings does.
        fragmentSets.Add(new ThreadSafeFragmentSet(currentFragmentationMethodId, currentFragmentMasses,
            fragmentInfo.FragmentScans.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(num => int.Parse(num)).ToList()));

        targetIdFragmentSetMapping.Add(currentTargetId, fragmentSets);
    }

    /// <summary>
    /// Folds the precursor join into target id to precursor masses, grouping charge states by
    /// precursor id within each target, and returns null when there are no rows. Rows (T1,P1,a),
    /// (T1,P1,b), (T1,P2,c), (T2,P3,d) give T1 to [P1{a,b}, P2{c}] and T2 to [P3{d}].
    /// </summary>
    private Dictionary<int, List<IInferredNeutralMass>>? GetTargetPrecursorInferredMassedMappings()
    {
        string sqlCommand = @"
                select 
                t.Id as TargetId, 
                t.DataFileId as DataFileId, 
                t.Mz as TargetMz, 
                t.PrecursorScanNumbers as PrecursorScans,
                p.Id as PrecursorId,
                p.Intensity as PrecursorIntensity,
                p.Mass as PrecursorMass,
                p.MassType as PrecursorMassType,
                p.SumIntensity as PrecursorSumIntensity,
                p.Score as PrecursorScore,
                pcs.AverageMz as PrecursorChargeStateAverageMz,
                pcs.Charge as PrecursorChargeStateCharge,
                pcs.Intensity as PrecursorChargeStateIntensity,
                pcs.ScalingFactor as PrecursorChargeStateScalingFactor,
                pcs.MonoisotopicMz as PrecursorChargeStateMonoMz,
                pcs.MostAbundantMz as PrecursorChargeStateMostAbundantMz,
                pcs.Score as PrecursorChargeStateScore,
                pcs.AppliedPpmShift as PrecursorChargeStateAppliedPpmShift
                from Target t
                inner join Precursor p on p.TargetId = t.Id
                inner join PrecursorChargeState pcs on pcs.PrecursorId = p.Id
                order by t.Id, p.Id, pcs.PrecursorId";

        // Rows are sorted by target id and then precursor id, which the loop depends on: a
        // precursor closes as soon as the next row's ids differ.
        List<PrecursorInfo> x = _conn.Query<PrecursorInfo>(sqlCommand);

        if (x.Count == 0)
        {
            return null;
        }

        Dictionary<int, List<IInferredNeutralMass>> toReturn = new Dictionary<int, List<IInferredNeutralMass>>();
        // The keys are seeded from the first row, so the first pass takes the same-precursor
        // branch and x[i - 1] is never read at i = 0.
        int currentTargetId = x[0].TargetId;
        int? currentPrecursorId = x[0].PrecursorId;

        List<IInferredNeutralMass> currentPrecursorMasses = new List<IInferredNeutralMass>();
        List<IInferredChargeState> currentPrecursorMassChargeStates = new List<IInferredChargeState>();
        for (int i = 0; i < x.Count; i++)
        {
            bool isInSameTarget = currentTargetId == x[i].TargetId;
            bool isTheSamePrecursor = currentPrecursorId == x[i].PrecursorId;


            if (isInSameTarget && isTheSamePrecursor)
            {
                currentPrecursorMassChargeStates.Add(new SQLitePufDbReaderPrecursorChargeState(x[i]));
            }
            else if (isInSameTarget)
            {
                //add precursor
                SQLitePufDbReaderPrecursorInferredMass tempMass = new SQLitePufDbReaderPrecursorInferredMass(x[i-1], currentPrecursorMassChargeStates);
                currentPrecursorMasses.Add(tempMass);
                // A new list is made instead of clearing, since tempMass keeps the old list as its
                // charge states.
                currentPrecursorMassChargeStates = new List<IInferredChargeState>();

                //start over
                currentPrecursorMassChargeStates.Add(new SQLitePufDbReaderPrecursorChargeState(x[i]));
            }
            else
            {
                SQLitePufDbReaderPrecursorInferredMass tempPmass =
                    new SQLitePufDbReaderPrecursorInferredMass(x[i-1], currentPrecursorMassChargeStates);
                currentPrecursorMasses.Add(tempPmass);


                // Appends when the id already has an entry, so Dictionary.Add is never called
                // twice for the same target id.
                if (toReturn.ContainsKey(x[i - 1].TargetId))
                {
                    foreach (IInferredNeutralMass mass in currentPrecursorMasses)
                    {
                        toReturn[x[i - 1].TargetId].Add(mass);
                    }
                }
                else
                {
                    toReturn.Add(x[i - 1].TargetId, currentPrecursorMasses);
                }



                // The previous mass list became the dictionary value, so new lists are started for
                // the next target.
                currentPrecursorMasses = new List<IInferredNeutralMass>();
                currentPrecursorMassChargeStates = new List<IInferredChargeState>();
                
                currentPrecursorMassChargeStates.Add(new SQLitePufDbReaderPrecursorChargeState(x[i]));
            }

            // The keys advance, so x[i - 1] in the closing branches is the last row of the group
            // being closed.
            currentTargetId = x[i].TargetId;
            currentPrecursorId = x[i].PrecursorId;
        }

        // x is non-empty here, so the last target's open precursor is always flushed.
        if (x.Count >= 1)
        {
            AddLastTargetPrecursorMapping(toReturn, x[^1], currentPrecursorMasses, currentPrecursorMassChargeStates);
        }

        return toReturn;
    }

    /// <summary>
    /// Closes the open precursor with precursorInfo as its last row and files the target's masses,
    /// appending when the target id is already present.
    /// </summary>
    private void AddLastTargetPrecursorMapping(Dictionary<int, List<IInferredNeutralMass>> targetIdPrecursorInferredMassMapping, PrecursorInfo precursorInfo,List<IInferredNeutralMass> currentPrecursorMasses, List<IInferredChargeState> currentPrecursorMassChargeStates )
    {
        SQLitePufDbReaderPrecursorInferredMass toAdd = new SQLitePufDbReaderPrecursorInferredMass(precursorInfo, currentPrecursorMassChargeStates);
        currentPrecursorMasses.Add(toAdd);

        if (targetIdPrecursorInferredMassMapping.ContainsKey(precursorInfo.TargetId))
        {
            foreach (IInferredNeutralMass mass in currentPrecursorMasses)
            {
                targetIdPrecursorInferredMassMapping[precursorInfo.TargetId].Add(mass);
            }
        }
        else
        {
            targetIdPrecursorInferredMassMapping.Add(precursorInfo.TargetId, currentPrecursorMasses);
        }
    }

    public void Dispose()
    {
        // Releases the connection whichever constructor supplied it, so a connection passed in by
        // the caller is disposed too.
        _conn?.Dispose();
    }

    /// <summary>
    /// Throws TopDownException when the target has no precursor scans. Split(',') keeps empty
    /// entries here, so "5,9" gives [5, 9], while "5,,9" or a trailing comma passes an empty string
    /// to int.Parse, which throws FormatException.
    /// </summary>
    private SQLitePufDbReaderThreadSafeTarget GenerateTarget(TargetInfo targetInfo,
        IList<IInferredNeutralMass> precursorInferredMasses, ICollection<IFragmentSetWithSource> fragmentSets)
    {
        if (targetInfo.PrecursorScanNumbers == null)
        {
            throw new TopDownException("Must have precursor scans to create a new target.");
        }

        return new SQLitePufDbReaderThreadSafeTarget(precursorInferredMasses,
            targetInfo.PrecursorScanNumbers.Split(',').Select(num => int.Parse(num)).ToList(),
            fragmentSets, targetInfo.Mz);
    }

    /// <summary>
    /// Target built from the two mappings; the constructor keeps the precursor and fragment set
    /// collections it is given, not copies.
    /// </summary>
    private class SQLitePufDbReaderThreadSafeTarget : ITargetWithSource
    {
        public SQLitePufDbReaderThreadSafeTarget(IList<IInferredNeutralMass> precursors,
            ICollection<int> precursorScanNumbers,
            ICollection<IFragmentSetWithSource> fragmentSets, double mz)
        {
            Precursors = precursors;
            PrecursorScanNumbers = precursorScanNumbers;
            FragmentSets = fragmentSets;
            Mz = mz;
        }

        public double Mz { get; }
        public ICollection<int> PrecursorScanNumbers { get; }
        public IList<IInferredNeutralMass> Precursors { get; }
        public ICollection<IFragmentSetWithSource> FragmentSets { get; }

        /// <summary>
        /// The ITarget view builds a new list on each access, so changes to the returned list do
        /// not reach FragmentSets.
        /// </summary>
        ICollection<IFragmentSet> ITarget.FragmentSets => FragmentSets.Cast<IFragmentSet>().ToList();

        public bool HasPrecursor()
        {
            // A null Precursors makes the comparison false, so the method returns false for null
            // as well as for an empty list.
            return Precursors?.Count > 0;
        }
    }

    /// <summary>
    /// Fragment set that stores its method id, fragments and scan numbers exactly as passed in.
    /// </summary>
    private class ThreadSafeFragmentSet : IFragmentSetWithSource
    {
        public ThreadSafeFragmentSet(string fragmentationMethodId, ICollection<IInferredNeutralMass> fragments,
            ICollection<int> scanNumbers)
        {
            FragmentationMethodId = fragmentationMethodId;
            Fragments = fragments;
            ScanNumbers = scanNumbers;
        }

        public string FragmentationMethodId { get; }
        public ICollection<IInferredNeutralMass> Fragments { get; }
        public ICollection<int> ScanNumbers { get; }
    }

    /// <summary>
    /// Shared charge state shape; the precursor and fragment subclasses differ only in which row
    /// columns they copy.
    /// </summary>
    private class SQLitePufDbReaderChargeState : IInferredChargeState
    {
        public int Charge { get; set; }
        public double Intensity { get; set; }
        public double? MonoisotopicMz { get; set; }
        public double? MostAbundantMz { get; set; }
        public double? AverageMz { get; set; }
        public double Score { get; set; }
        public double ScalingFactor { get; set; }
        public double? AppliedPpmShift { get; set; }
    }

    private class SQLitePufDbReaderPrecursorChargeState : SQLitePufDbReaderChargeState
    {
        public SQLitePufDbReaderPrecursorChargeState(PrecursorInfo precursorInfo)
        {
            Charge = precursorInfo.PrecursorChargeStateCharge;
            Intensity = precursorInfo.PrecursorChargeStateIntensity;
            MonoisotopicMz = precursorInfo.PrecursorChargeStateMonoMz;
            MostAbundantMz = precursorInfo.PrecursorChargeStateMostAbundantMz;
            AverageMz = precursorInfo.PrecursorChargeStateAverageMz;
            Score = precursorInfo.PrecursorChargeStateScore;
            ScalingFactor = precursorInfo.PrecursorChargeStateScalingFactor;
            AppliedPpmShift = precursorInfo.PrecursorChargeStateAppliedPpmShift;
        }
    }
    
     private class SQLitePufDbReaderFragmentChargeState : SQLitePufDbReaderChargeState
    {
        public SQLitePufDbReaderFragmentChargeState(FragmentInfo fragmentInfo)
        {
            Charge = fragmentInfo.FragmentChargeStateCharge;
            Intensity = fragmentInfo.FragmentChargeStateIntensity;
            MonoisotopicMz = fragmentInfo.FragmentChargeStateMonoMz;
            MostAbundantMz = fragmentInfo.FragmentChargeStateMostAbundantMz;
            // Fragment charge states always have a null AverageMz here.
            AverageMz = null;
            Score = fragmentInfo.FragmentChargeStateScore;
            ScalingFactor = fragmentInfo.FragmentChargeStateScalingFactor;
            AppliedPpmShift = fragmentInfo.FragmentChargeStateAppliedPpmShift;
        }
    }

    /// <summary>
    /// Base for precursor and fragment masses. It stores the charge state collection by reference,
    /// which is why both readers start new lists after each mass is closed.
    /// </summary>
    private abstract class SQLitePufDbReaderInferredMass : IInferredNeutralMass
    {
        protected SQLitePufDbReaderInferredMass( ICollection<IInferredChargeState> chargeStates)
        {
            ChargeStates = chargeStates;
        }

        public double Mass { get; set; }
        public MassType MassType { get; set; }
        public double Intensity { get; set; }
        public double SumIntensity { get; set; }
        public double Score { get; set; }
        public ICollection<IInferredChargeState> ChargeStates { get; set; }

        MassType IInferredNeutralMass.MassType => MassType;
    }

    private class SQLitePufDbReaderPrecursorInferredMass : SQLitePufDbReaderInferredMass
    {
        public SQLitePufDbReaderPrecursorInferredMass(PrecursorInfo precursorInfo,ICollection<IInferredChargeState> chargeStates):base( chargeStates)
        {
            Mass = precursorInfo.PrecursorMass;
            Intensity = precursorInfo.PrecursorIntensity;
            Score = precursorInfo.PrecursorScore;
            // 0 means monoisotopic; any other stored value, such as 1 or 2, becomes average.
            MassType = precursorInfo.PrecursorMassType == 0 ? MassType.Monoisotopic : MassType.Average;
            SumIntensity = precursorInfo.PrecursorSumIntensity;
        }
    }

    private class SQLitePufDbReaderFragmentInferredMass : SQLitePufDbReaderInferredMass
    {
        public SQLitePufDbReaderFragmentInferredMass(FragmentInfo fragmentInfo,ICollection<IInferredChargeState> chargeStates):base( chargeStates)
        {
            Mass = fragmentInfo.FragmentMass;
            Intensity = fragmentInfo.FragmentIntensity;
            Score = fragmentInfo.FragmentScore;
            // Fragment masses are always typed monoisotopic.
            MassType = MassType.Monoisotopic;
            SumIntensity = fragmentInfo.FragmentSumIntensity;
        }
    }
}
