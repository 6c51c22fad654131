/*
 * Keeps a running kernel density estimate on a fixed m/z grid and reassigns charges batch by batch
 * as new ions arrive. Create builds the grid. Each AppendAndAssign call first adds a kernel for
 * every new ion. Then, for each new ion, it walks outward from that ion's grid cell to the
 * flanking density minima, gathers every cached ion in that peak, and passes their median-filtered
 * slopes to ChargeFinder. Ions from earlier batches are reported again only when their charge
 * changes. ChargeFinder must be set before the first call.
 */
using System.Collections.Concurrent;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Kernel;
using Welveza.KernelDensityEstimation.Kernels;
using Welveza.Tools;

namespace Welveza.I2MS.ChargeAssignment;

public class RollingKdeChargeAssigner : IRollingChargeAssigner
{
    #region Constructor

    private RollingKdeChargeAssigner(IKernelFactory kernelFactory, double sampleRate,
        double minMz, double maxMz, double cutoff, ParallelOptions po)
    {
        KernelFactory = kernelFactory;
        SampleRate = sampleRate;
        MinMz = minMz;
        MaxMz = maxMz;
        Cutoff = cutoff;
        _po = po;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Sorts cached ions by ascending slope so CalculateCharge can read the median by index.
    /// </summary>
    private static readonly Comparison<CachedIon> SlopeComparison = (x, y)
        => x.Slope.CompareTo(y.Slope);

    private IKernelFactory KernelFactory;

    private double SampleRate;
    private double Cutoff;
    private double MinMz;
    private double MaxMz;
    private readonly ParallelOptions _po;

    #endregion

    #region Fields

    /// <summary>
    /// Incremented after each AppendAndAssign call. Ions cached during a call carry the current
    /// value, which lets CalculateCharge tell new ions from earlier ones.
    /// </summary>
    private int _currentBatch;
    /// <summary>
    /// _mzs holds the grid m/z values, _intensities holds the summed kernel density at each grid
    /// point, and _cachedIons holds the ions falling in each cell. All three arrays share one
    /// index.
    /// </summary>
    private double[] _mzs = [];
    private double[] _intensities = [];
    private List<CachedIon>[] _cachedIons = [];
    private readonly object _chargeLock = new();

    #endregion

    public MultiSampleChargeFinder? ChargeFinder { get; set; }

    #region Static Methods

    public static IRollingChargeAssigner Create(Parameters parameters, IKernelFactory kernelFactory,
        double minMz, double maxMz, ParallelOptions po)
    {
        var sampleRate = parameters.GetParameter<double>(Parameters.SampleRate);
        var cutoff = parameters.GetParameter<double>(Parameters.Cutoff);
        var assigner = new RollingKdeChargeAssigner(kernelFactory, sampleRate, minMz, maxMz, cutoff, po);

        // Grid point count. For example, an m/z range of 100 with a rate of 0.5 gives 201 points,
        // so both ends are included.
        var binCount = (int)((maxMz - minMz) / sampleRate) + 1;
        var mzs = new double[binCount];
        TaskUtility.RunParallelOrSerialFor(0, binCount, po, i =>
        {

            var mz = minMz + i * sampleRate;
            mzs[i] = mz;
        });

        assigner._mzs = mzs;
        assigner._intensities = new double[binCount];
        assigner._cachedIons = new List<CachedIon>[binCount];

        return assigner;
    }

    #endregion

    #region Static Nested

    #region Parameters

    public class Parameters : ParametersBase
    {
        public static string SampleRate = "SampleRate";
        public static string Cutoff = "Cutoff";

        public override void EnsureDefaultValues()
        {
            SetParameter(SampleRate, .02);
            SetParameter(Cutoff, .01);
        }
    }

    #endregion

    #region CachedIon Class

    private class CachedIon(ISingleIon ion, int batchNumber)
    {
        public ISingleIon Ion { get; } = ion;
        public double Slope => Ion.Slope;
        public int BatchNumber { get; } = batchNumber;
        /// <summary>
        /// Stays null until CalculateCharge first places this ion in a peak.
        /// </summary>
        public ChargeDeltaIon? ChargeAssignedIon { get; set; }
    }

    #endregion

    #region ChargeAssignedIon Class

    private class ChargeDeltaIon(ISingleIon ion, int charge) : IChargeDeltaIon
    {
        public ISingleIon Ion { get; } = ion;

        /// <summary>
        /// Keeps the old value in PreviousCharge so callers can see what changed.
        /// </summary>
        public void UpdateCharge(int newCharge)
        {
            PreviousCharge = Charge;
            Charge = newCharge;
        }

        public int? PreviousCharge { get; set; }
        public int Charge { get; set; } = charge;

        /// <summary>
        /// Score and intensities are fixed values; only Charge and PreviousCharge vary.
        /// </summary>
        public double ChargeScore => 0;
        public double MzIntensity => 1;
        public double MassIntensity => 1;
        public int ScanNumber => Ion.ScanNumber;
        public int IonNumber => Ion.IonNumber;
        public double Mz => Ion.Mz;
        public double Slope => Ion.Slope;
        public double? TimeOfBirth => Ion.TimeOfBirth;
        public double? TimeOfDeath => Ion.TimeOfDeath;
        public double? RSquared => Ion.RSquared;
        public int StoriGroupId => Ion.StoriGroupId;
        public bool IsMultiIonProduct => Ion.IsMultiIonProduct;
        public double InverseInjectionTimeSeconds => Ion.InverseInjectionTimeSeconds;
        public double? FrequencyCorrectionMzDistance => Ion.FrequencyCorrectionMzDistance;
    }

    #endregion

    #endregion

    #region Members

    public IEnumerable<IChargeDeltaIon> AppendAndAssign(ISingleIon[] ions, IProgress<double>? progress = null, CancellationToken token = new())
    {
        // Densities must include the new ions before the peak walks in FindChangedIons read them.
        AddIonsToExistingKde(ions);
        var changedIons = FindChangedIons(ions);

        // Incremented only after FindChangedIons, so ions added in this call still match
        // _currentBatch while charges are calculated.
        _currentBatch++;

        // A set, so an ion reached from several new ions' peaks is returned once. ChargeDeltaIon
        // does not override equality, so duplicates are detected by reference.
        return new HashSet<IChargeDeltaIon>(changedIons.Select(x => x.ChargeAssignedIon));
    }

    private void AddIonsToExistingKde(ISingleIon[] ions)
    {
        var sampleRate = SampleRate;
        var cutoff = Cutoff;
        var minMz = MinMz;

        TaskUtility.RunParallelOrSerialFor(0, ions.Length, _po, i =>
        {
            var kernel = KernelFactory.CreateKernelMz(ions[i].Mz);

            // Finds the grid cell by truncation. For example, m/z 500.05 with minMz 500 and a rate
            // of 0.02 lands in cell 2.
            var index = (int)((ions[i].Mz - minMz) / sampleRate);

            // The lock guards creating and appending to the per-cell lists, which parallel
            // iterations may share.
            lock (_cachedIons)
            if (_cachedIons[index] == null)
            {
                _cachedIons[index] = [new CachedIon(ions[i], _currentBatch)];
            }
            else
            {
                _cachedIons[index].Add(new CachedIon(ions[i], _currentBatch));
            }

            var j = index;

            // Adds this ion's kernel leftward from its cell until the density drops below Cutoff,
            // then rightward from the next cell. AtomicDoubleAdd lets parallel ions add to the
            // same grid points.
            while (j >= 0)
            {
                var density = kernel.Density(_mzs[j], 1);

                if (density < cutoff)
                    break;

                Utility.AtomicDoubleAdd(ref _intensities[j--], density);
            }

            j = index + 1;
            while (j < _mzs.Length)
            {
                var density = kernel.Density(_mzs[j], 1);

                if (density < cutoff)
                    break;

                Utility.AtomicDoubleAdd(ref _intensities[j++], density);
            }
        });
    }

    private IReadOnlyCollection<CachedIon> FindChangedIons(ISingleIon[] ions)
    {
        var sr = SampleRate;
        var minMz = MinMz;
        var globalChanges = new ConcurrentBag<CachedIon>();

        TaskUtility.RunParallelOrSerialFor(0, ions.Length, _po, i =>
        {
            var index = (int)((ions[i].Mz - minMz) / sr);
            var localIons = new List<CachedIon>();

            // Walks left while the next cell is not denser, stopping where density rises again or
            // at index 0. Together with the rightward walk, this gathers the ions lying between
            // the two flanking minima.
            var j = index;
            while (j >= 0)
            {
                if (_cachedIons[j] != null)
                    localIons.AddRange(_cachedIons[j]);

                if (j == 0 || _intensities[j - 1] > _intensities[j])
                    break;

                j--;
            }

            j = index + 1;
            // The bound keeps j + 1 in range for the density comparison.
            while (j < _mzs.Length - 1)
            {
                if (_cachedIons[j] != null)
                    localIons.AddRange(_cachedIons[j]);

                if (_intensities[j + 1] > _intensities[j])
                    break;

                j++;
            }

            // Each new ion gathers and evaluates its own peak. Several new ions in one peak
            // therefore repeat the work, and the set in AppendAndAssign removes the repeated
            // results.
            var changedIons = CalculateCharge(localIons);
            if (changedIons != null)
            {
                foreach (var ion in changedIons) 
                    globalChanges.Add(ion);
            }
        });

        return globalChanges;
    }

    /// <summary>
    /// Keeps slopes within a factor of 1.3 of the median, finds one charge for the whole group and
    /// applies it to those ions. Returns null when no slope passes.
    /// </summary>
    private IList<CachedIon>? CalculateCharge(List<CachedIon> ions)
    {
        var count = ions.Count;

        ions.Sort(SlopeComparison);

        // Median of the sorted slopes. For four slopes 10, 20, 30, 40, it averages indices 2 and
        // 1, giving 25.
        var median = (ions[count / 2].Slope + ions[(count - 1) / 2].Slope) / 2;

        var slopes = new List<double>();
        var cachedIons = new List<CachedIon>();
        foreach (var ion in ions)
        {
            // With a median of 25, slopes from about 19.2 up to 32.5 pass.
            if (ion.Slope <= median * 1.3 && ion.Slope >= median / 1.3)
            {
                slopes.Add(ion.Slope);
                cachedIons.Add(ion);
            }
        }

        if (slopes.Count > 0)
        {
            var result = ChargeFinder?.FindCharge(slopes);
            if (result == null)
                throw new TopDownException("No charge finder is available");

            var bestCharge = result.BestResult;
            var changedIons = new List<CachedIon>();
            // Serialises charge updates because parallel peaks can share the same cached ions.
            lock (_chargeLock)
            foreach (var cached in cachedIons)
            {
                if (cached.ChargeAssignedIon != null)
                {
                    // An ion from this batch was already added to a change list when it was first
                    // assigned, so a later peak only overwrites its charge.
                    if (cached.BatchNumber == _currentBatch)
                    {
                        cached.ChargeAssignedIon.Charge = bestCharge.Charge;
                    }
                    else if (cached.ChargeAssignedIon.Charge != bestCharge.Charge)
                    {
                        cached.ChargeAssignedIon.UpdateCharge(bestCharge.Charge);
                        changedIons.Add(cached);
                    }

                    continue;
                }

                // An ion's first charge is always reported.
                cached.ChargeAssignedIon = new ChargeDeltaIon(cached.Ion, bestCharge.Charge);
                changedIons.Add(cached);
            }

            return changedIons;
        }

        return null;
    }

    #endregion


}
