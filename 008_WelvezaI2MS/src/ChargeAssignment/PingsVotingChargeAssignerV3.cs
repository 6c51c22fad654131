using System.Collections.Concurrent;
using System.Data.Common;
using System.Numerics;
using System.Threading.Tasks;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using Welveza.I2MS.ChargeFinder;
using Welveza.Tools;

namespace Welveza.I2MS.ChargeAssignment;



/// <summary>
/// Assigns charge states to single-ions (CIPs) using a 3-dim vote--m/z, charge, isotopic-neighbors
/// </summary>
public class PingsVotingChargeAssignerV3 : IChargeAssigner
{
    /// <summary>
    /// Represents a collection of configurable settings for a charge assignment algorithm.
    /// </summary>
    /// <remarks>The Parameters class centralizes the definition of and access to all user-specifiable settings
    /// used by the charge assignment process. Defaults are applied by EnsureDefaultValues.</remarks>
    public class Parameters : ParametersBase
    {
        [CadmiumParameter(Name = "Minimum Charge", Description = "The minimum charge possible. This is usually set to 4-6, as STORI plot determination becomes more difficult at lower charges due to signal to noise. Used by the Z neighbor finder.", Type = typeof(int))]
        public static string MinCharge = nameof(MinCharge);


        [CadmiumParameter(Name = "Maximum Charge", Description = "The max charge possible. Used by the Z neighbor finder.", Type = typeof(int))]
        public static string MaxCharge = nameof(MaxCharge);


        [CadmiumParameter(Name = "Minimum Slope", Description = "The min slope possible.", Type = typeof(double))]
        public static string MinSlope = nameof(MinSlope);


        [CadmiumParameter(Name = "Maximum Slope", Description = "The max slope possible.", Type = typeof(double))]
        public static string MaxSlope = nameof(MaxSlope);


        [CadmiumParameter(Name = "Bin Size (ppm)", Description = "The size of bins in which ions are counted and vote together. Larger bins can lead to more cells being thrown away as they can become more ambiguous if they contain ions from different species. This can be beneficial if trying to observe the most abundant peaks and if one is not concerned with relative quantification.", Type = typeof(double), DecimalPlaces = 2)]
        public static string PPM = nameof(PPM);


        [CadmiumParameter(Name = "Minimum Ions In Bin", Description = "A cut off for bins. Bins with fewer than this number of ions are removed from the voting process.", Type = typeof(int))]
        public static string MinIonsInBin = nameof(MinIonsInBin);


        [CadmiumParameter(Name = "Number of Charge Neighbors", Description = "How many Charge neighbors to use in voting on a charge (the same isotope in an envelope, but +/- n charge states.", Type = typeof(int))]
        public static string NumChargeNeighbors = nameof(NumChargeNeighbors);


        [CadmiumParameter(Name = "Number of Isotope Neighbors", Description = "How many isotope neighbors to use when voting on a charge.", Type = typeof(int))]
        public static string NumIsotopeNeighbors = nameof(NumIsotopeNeighbors);


        [CadmiumParameter(Name = "Charge Smear", Description = "Determines the 'smear' in the charge axis when finding bins to vote on. (i.e. look at +/- n charges from each bin determined by NumIsotopeNeighbors).", Type = typeof(int))]
        public static string ZWidth = nameof(ZWidth);


        [CadmiumParameter(Name = "Isotope Smear", Description = "Determines the 'smear' in the isotope envelope when finding bins to vote on. (i.e. look at +/- n isotope neighbors from each bin determined by NumChargeNeighbors).", Type = typeof(int))]
        public static string IWidth = nameof(IWidth);


        [CadmiumParameter(Name = "Number of Top Charge States", Description = "Number of charge states kept after the votes are tallied for a bin (higher scores are kept).", Type = typeof(int))]
        public static string NTopChargeStates = nameof(NTopChargeStates);


        [CadmiumParameter(Name = "Number of Vote Rounds", Description = "The number of rounds of votes that the algorithm goes through. There are diminishing returns on more rounds, so there is a balance between rounds and processing time.", Type = typeof(int))]
        public static string NVoteRounds = nameof(NVoteRounds);


        [CadmiumParameter(Name = "Minimum Mass", Description = "The minimum mass an ion must have in order to be returned.", Type = typeof(double))]
        public static string MinimumMass = nameof(MinimumMass);


        [CadmiumParameter(Name = "Probability Cutoff", Description = "The minimum probability that the best charge state is the right answer.", Type = typeof(double), DecimalPlaces = 2)]
        public static string ProbabilityCutoff = nameof(ProbabilityCutoff);


        [CadmiumParameter(Name = "Minimum Initial Charge", Description = "The minimum initial charge an ion must have in order to be considered for voting.", Type = typeof(int))]
        public static string MinimumInitialCharge = nameof(MinimumInitialCharge);


        [CadmiumParameter(Name = "Number of Charge Rounds", Description = "How many rounds of voting on isotopic & charge neighbors (without isotope skipping).", Type = typeof(int))]
        public static string NChargeRounds = nameof(NChargeRounds);


        [CadmiumParameter(Name = "Neighbors Threshold", Description = "The minimum number of neighbors a bin should have.", Type = typeof(int))]
        public static string NeighborsThreshold = nameof(NeighborsThreshold);


        [CadmiumParameter(Name = "Double Ion Filter", Description = "Run the alternating voting for double ion filtering.", Type = typeof(bool))]
        public static string DoubleIonFilter = nameof(DoubleIonFilter);


        [CadmiumParameter(Name = "Isolated Ion Filter", Description = "Remove isolated ions, that don't pass the NeighborsThreshold.", Type = typeof(bool))]
        public static string IsolatedIonFilter = nameof(IsolatedIonFilter);


        [CadmiumParameter(Name = "Voting Threshold", Description = "The probability threshold for voting just with the most likely charge state.", Type = typeof(double), DecimalPlaces = 2)]
        public static string VThreshold = nameof(VThreshold);

        
        public override void EnsureDefaultValues()
        {
            base.SetParameter(MinCharge, 4);
            base.SetParameter(MinimumInitialCharge, 4);
            
            base.SetParameter(MaxCharge, 250);
            
            base.SetParameter(MinSlope, 0);
            base.SetParameter(MaxSlope, 10000000.0);

            base.SetParameter(PPM, 1.5);

            base.SetParameter(MinIonsInBin, 2);

            base.SetParameter(NumChargeNeighbors, 2);
            base.SetParameter(NumIsotopeNeighbors, 10);

            base.SetParameter(ZWidth, 2);
            base.SetParameter(IWidth, 1);

            base.SetParameter(NTopChargeStates, 3);
            base.SetParameter(NVoteRounds, 5);
            base.SetParameter(MinimumMass, 2000.0);
            base.SetParameter(ProbabilityCutoff, .5);
            base.SetParameter(NChargeRounds, 3);
            base.SetParameter(NeighborsThreshold, 3);
            base.SetParameter(DoubleIonFilter, true);
            base.SetParameter(IsolatedIonFilter, true);
            base.SetParameter(VThreshold, 0.6);
        }
    }

    /// <summary>
    /// Represents a single ion with associated charge and m/z information, extending the functionality of ISingleIon and IChargeAssignedIon.
    /// </summary>
    /// <remarks>The IndexedLmzSingleIon class is intended for internal use and encapsulates properties specific to
    /// ion processing, such as log m/z, charge range, and index values. Most properties are mutable to support iterative
    /// charge state assignment algorithms.</remarks>
    internal class IndexedLmzSingleIon : IChargeAssignedIon
    {
        public IndexedLmzSingleIon(ISingleIon originalIon, int[] chargeRange)
        {
            OriginalIon = originalIon;
            ChargeRange = chargeRange;
        }

        public ISingleIon OriginalIon { get; }
        
        public int ScanNumber => OriginalIon.ScanNumber;

        public int IonNumber => OriginalIon.IonNumber;

        public double Mz => OriginalIon.Mz;

        public double LMz { get; set; }

        public double Slope => OriginalIon.Slope;

        public int Charge { get; set; }

        public int LMzIndex { get; set; }

        public int ZIndex { get; set; }

        public double ChargeScore { get; set; }

        public int[] ChargeRange { get; }

        public double? TimeOfBirth => OriginalIon.TimeOfBirth;

        public double? TimeOfDeath => OriginalIon.TimeOfDeath;

        public double? RSquared => OriginalIon.RSquared;

        public double MzIntensity => 1;

        public double MassIntensity => 1;

        public int StoriGroupId => OriginalIon.StoriGroupId;

        public bool IsMultiIonProduct => OriginalIon.IsMultiIonProduct;

        public double InverseInjectionTimeSeconds => OriginalIon.InverseInjectionTimeSeconds;

        public double? FrequencyCorrectionMzDistance => OriginalIon.FrequencyCorrectionMzDistance;
    }

    /// <summary>
    /// Finds the charge state for each of the CIPs
    /// </summary>
    internal class PingChargeFinder
    {
        readonly IChargeData _chargeData;

        readonly ParallelOptions _po;

        double _regSlope;

        public PingChargeFinder(IChargeData chargeData, ParallelOptions po)
        {
            _chargeData = chargeData;
            _po = po;
            _regSlope = GetRegress();
        }

        /// <summary>
        /// Blows the CIP out to many possibilities and then keeps the discrete that wins the ensemble vote
        /// </summary>
        /// <param name="singleIon"></param>
        /// <param name="lMZIndexer"></param>
        /// <returns></returns>
        public IndexedLmzSingleIon ProcessCIP(ISingleIon singleIon, LmzIndexer lMZIndexer)
        {
            int[] chargeRange = GetChargeRange(singleIon.Slope);

            // 1.00728 is the proton mass. The log of (m/z minus a proton) differs between charge
            // states of one species only by log(z), which makes the charge-neighbour offsets a
            // fixed shift in log space. An m/z at or below 1.00728 yields NaN or negative
            // infinity.
            var lmz = Math.Log(singleIon.Mz - 1.00728);
            int charge = ChargeFromSlope(singleIon.Slope);
            return new IndexedLmzSingleIon(singleIon, chargeRange)
            {
                Charge = charge,
                LMz = lmz,
                LMzIndex = lMZIndexer.GetIndex(lmz),
                ZIndex = charge
            };
        }

        /// <summary>
        /// Gets the charge states to iterate over for a given CIP's slope
        /// </summary>
        /// <param name="slope"></param>
        /// <returns></returns>
        int[] GetChargeRange(double slope)
        {
            const double CHARGE_SMEAR_PERCENT = 20;
            const double halfsmear = CHARGE_SMEAR_PERCENT / 2.0;

            int SlopeCharge = ChargeFromSlope(slope);

            // The window is ±10% of the slope charge with a floor of ±2 charges. Example: z=50
            // gives 50 * 10 / 100 = 5, so charges 45 through 55 are covered. z=12 gives 1.2, which
            // is raised to 2.
            int num_ztolerance = (int)Math.Max(2, SlopeCharge * halfsmear / 100);

            var chargerange = new List<int>();
            // Charges are kept at 1 or above even when the window would go lower.
            int min = Math.Max(1, SlopeCharge - num_ztolerance);
            for (int z = min; z <= SlopeCharge + num_ztolerance; z++)
            {
                chargerange.Add(z);
            }
            return chargerange.ToArray();
        }

        /// <summary>
        /// finds the regression of the full mass based on the number of expected protons
        /// </summary>
        double GetRegress()
        {
            // Fits a line through the origin from charge to mean slope. Its gradient converts a
            // measured slope to a charge. Example: a gradient of 1000 maps a slope of 25000 to
            // charge 25.
            return MathNet.Numerics.Fit.LineThroughOrigin(
          [.. _chargeData.SingleChargeDatas.Select(x => x.Charge)], [.. _chargeData.SingleChargeDatas.Select(x => x.Mean)]);
        }

        int ChargeFromSlope(double slope)
        {
            // A gradient of zero gives infinity or NaN, and the cast to int then has no useful
            // value.
            return (int)Math.Round((float_z_from_slope(slope)));
        }

        double float_z_from_slope(double slope)
        {
            return (slope / _regSlope);
        }

    }
    internal class IsotopicNegiborhood
    {
        const double mass_c_delta = 1.00335;
        public static Tuple<double[], int[]> GetIsoNeghbors(double lmz, int charge, int numberIsotopes, int nSkip)
        {
            double mz = Math.Exp(lmz);

            // The array holds the centre plus numberIsotopes - nSkip isotopes on each side.
            // Example: 10 and 0 give 21 entries, with the centre at index 10.
            var isoNeghborsLmz = new double[(numberIsotopes - nSkip) * 2 + 1];
            int startindex = numberIsotopes - nSkip;

            isoNeghborsLmz[numberIsotopes - nSkip] = lmz;
            var IsoNeghborsZ = new int[isoNeghborsLmz.Length];

            for (int i = 1; i <= numberIsotopes - nSkip; i++)
            {

                // Isotope i sits (nSkip + i) * 1.00335 / z away in m/z. 1.00335 is the 13C - 12C
                // mass difference. Example: z=20 gives about 0.0502 per step.
                isoNeghborsLmz[startindex + i] = Math.Log(mz + mass_c_delta * (nSkip + (i)) / charge);
                // If mz is at or below the offset, the lower neighbours become NaN or negative
                // infinity. Such neighbours are then indexed outside the grid and removed by the
                // occupancy filter.
                isoNeghborsLmz[startindex - i] = Math.Log(mz - mass_c_delta * (nSkip + (i)) / charge);

                IsoNeghborsZ[startindex + i] = i;
                IsoNeghborsZ[startindex - i] = -i;
            }

            return new Tuple<double[], int[]>(isoNeghborsLmz, IsoNeghborsZ);
        }
    }

    internal class ZneighborFinder
    {
        public Dictionary<int, (ZDeltas[], ZDeltas[])> ZNeighborDeltas { get => _ZNeighborDeltas; set => _ZNeighborDeltas = value; }
        Dictionary<int, (ZDeltas[], ZDeltas[])> _ZNeighborDeltas = [];
        int _minCharge;
        int _maxCharge;
        int _nZNeighbors;

        public ZneighborFinder(int minCharge, int maxCharge, int nZNeighbors = 10)
        {
            _minCharge = minCharge;
            _maxCharge = maxCharge;
            _nZNeighbors = nZNeighbors;
            FillZNeighborhood();
        }

        void FillZNeighborhood()
        {
            for (int z = _minCharge; z <= _maxCharge; z++)
            {
                //Get the charge neighbors used for voting
                ZDeltas[] Zdeltasdown = new ZDeltas[z > _nZNeighbors ? _nZNeighbors : z - 1];
                ZDeltas[] ZDeltasup = new ZDeltas[_nZNeighbors];

                var lz = Math.Log(z);
                for (int i = 1; i <= _nZNeighbors; i++)
                {
                    if (i - 1 < Zdeltasdown.Length)
                        Zdeltasdown[i - 1] = new() { ZDelta = z - i, LzDelta = lz - Math.Log(z - i) };
                    ZDeltasup[i - 1] = new() { ZDelta = z + i, LzDelta = lz - Math.Log(z + i) };
                }
                _ZNeighborDeltas.Add(z, (Zdeltasdown, ZDeltasup));
            }
        }

        /// <summary>
        /// Gets the bin key for the neighbor bins that need to receive votes. The starting point (_deltas) are the charge
        /// binning keys to neighbors voting bins
        /// </summary>
        /// <param name="lmzs"></param>
        /// <param name="z"></param>
        /// <param name="numberZNeighbors"></param>
        /// <returns></returns>
        public ZlmzArray[] GetChargeRelatedlmz(Tuple<double[], int[]> lmzs, int z, int numberZNeighbors)
        {
            List<ZDeltas> _deltas = [];

            // Charges outside MinCharge..MaxCharge have no precomputed neighbours, so such bins
            // vote only with their isotopes.
            if (!_ZNeighborDeltas.TryGetValue(z, out (ZDeltas[], ZDeltas[]) Zneighbors)) return Array.Empty<ZlmzArray>();

            (var Zdeltasdown, var ZDeltasup) = Zneighbors;
            // Lower and upper neighbours are interleaved, so requesting n neighbours takes n on
            // each side where they exist.
            for (int i = 0; i < numberZNeighbors; i++)
            {
                if (i < Zdeltasdown.Length) _deltas.Add(Zdeltasdown[i]);
                if (i < ZDeltasup.Length) _deltas.Add(ZDeltasup[i]);
            }

            var InputList = lmzs.Item1;
            var RelisoList = lmzs.Item2;
            
            var retval = new ZlmzArray[InputList.Length];

            for (int z_i = 0; z_i < InputList.Length; z_i++)
            {
                List<ZLmz> temp = [];
                foreach (var zd in _deltas)
                {
                    // Charges above MaxCharge are skipped. Charges of zero or below cannot occur,
                    // because the lower list already stops at 1.
                    if (zd.ZDelta > 0 && zd.ZDelta <= _maxCharge)
                    {
                        temp.Add(new() { Charge = zd.ZDelta, LMZ = InputList[z_i] + zd.LzDelta, relIso = RelisoList[z_i], relZ = zd.ZDelta - z });
                    }
                }
                retval[z_i] = new() { startlmz = InputList[z_i], Zlmzs = temp.ToArray(), startCharge = z };
            }

            return retval;
        }

        public class ZlmzArray
        {
            public required ZLmz[] Zlmzs { get; set; }
            public double startlmz { get; set; }
            public int startCharge { get; set; }
        }
        public class ZLmz
        {
            public int Charge { get; set; }
            public double LMZ { get; set; }
            public int relIso { get; set; }
            public int relZ { get; set; }
        }

        public class ZDeltas
        {
            public int ZDelta { get; set; }
            public double LzDelta { get; set; }
        }
    }

    /// <summary>
    /// Handles binning, note that the parameterization allows for the final mass PPM accuracy to be distinct from the binning PPM
    /// </summary>
    internal class LmzIndexer
    {
        double _logMzMin;
        double _ppm;
        public LmzIndexer(double logMzMin, double ppm = 5) {
            _logMzMin = logMzMin;
            _ppm = ppm*1e-6;
        }

        public int GetIndex(double lmz)
        {
            // One index step is ppm * 1e-6 in natural log, which is about a relative m/z step of
            // that size. Example: 1.5 ppm is 1.5e-6 in log. The minimum input m/z maps to index 0.
            return (int)Math.Round((lmz - _logMzMin) / _ppm);
        }

        public double GetLmzFromIndex(int anIndex)
        {
            // Returns the bin centre. A round trip through GetIndex gives back the same index.
            return (anIndex * _ppm + _logMzMin);
        }

        public double GetMzFromLmz(double lmz)
        {
            return Math.Exp(lmz);
        }
    }

    /// <summary>
    /// Code for the log(m/z) - charge state polling method
    /// </summary>
    internal class SlopeLmzGrid
    {
        private const double mass_c_delta = 1.00335;

        private ISingleIon[] _lmzIons;

        private IndexedLmzSingleIon[] _processedCips;

        private LmzIndexer _lMzIndexer;

        private ZneighborFinder _zneighborFinder;

        private PingChargeFinder _ChargeFinder;
        private Parameters _parameters;
        private IThresholdAggregator? _aggregator;
        //index by log(m/z)slice
        private DefaultDictionary<Tuple<int, int>, Counter> _OCC;

        private Dictionary<Tuple<int, int>, int> _VoteMultiplier;

        private HashSet<Tuple<int, int>> _OCCKeys;


        private float[,]? _Vote2DMatrix;

        private readonly ParallelOptions _po;

        private IDictionary<Tuple<int, int>, int>? _isoSkips;

        private int maxIsoSkips = 50;

        public SlopeLmzGrid(ISingleIon[] inputIons, LmzIndexer lMzIndexer, ZneighborFinder zneighborFinder, PingChargeFinder ChargeFinder, Parameters parameters, IThresholdAggregator? aggregator, ParallelOptions po)
        {
            _lmzIons = inputIons;
            _lMzIndexer = lMzIndexer;
            _zneighborFinder = zneighborFinder;
            _ChargeFinder = ChargeFinder;
            _parameters = parameters;
            _aggregator = aggregator;
            _OCC = new DefaultDictionary<Tuple<int, int>, Counter>();
            _VoteMultiplier = [];
            _processedCips = [];
            _OCCKeys = [];
            _po = po;
        }

        void OutputPingsCsv_Iter(string filepath)
        {
            using StreamWriter IterWriter = new(filepath);
            IterWriter.WriteLine("lmz_i, slope_i,lmz,slope,intensity," + "z0,probability0,z1,probability1,z2,probability2,z3,probability3,z4,probability4,z5,probability5,z6,probability6,z7,probability7,z8,probability8");
            foreach (var key in _OCC.Keys)
            {
                var lmzI = key.Item1;
                var slopeI = key.Item2;
                var lmz = _lMzIndexer.GetLmzFromIndex(lmzI);
                var slope = (double)0;
                var intensity = _VoteMultiplier[key];
                var occ = _OCC[key];
                Tuple<int, float>[] tuples = new Tuple<int, float>[occ.ChargeStateArray.Length];
                for (int z = occ.ArrayStartCharge; z < occ.ArrayStartCharge + occ.ChargeStateArray.Length; z++)
                {
                    tuples[z - occ.ArrayStartCharge] = new Tuple<int, float>(z, occ.ChargeStateArray[z - occ.ArrayStartCharge]);
                }
                var sorted = tuples.OrderByDescending(x => x.Item2).ToArray();
                IterWriter.Write($"{lmzI},{slopeI},{lmz},{slope},{intensity}");
                foreach (var charge in sorted)
                {
                    IterWriter.Write($",{charge.Item1},{charge.Item2/100}");
                }
                IterWriter.Write("\r");
            }
        }

        void CreateGridFromPings(string iter0File)
        {
            Dictionary<Tuple<int, int>, int> ionCountdict = [];
            var zNeighbors = _parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
            // Weights have a charge spread of NumChargeNeighbors / 2 and an isotope spread of 10,
            // using integer division. NumChargeNeighbors below 2 gives a standard deviation of 0,
            // which produces degenerate weights.
            _Vote2DMatrix = VoteWeights.Create2dWeights(zNeighbors / 2, 10);

            using StreamReader read = new(iter0File);
            read.ReadLine(); //Skip header line
            while (!read.EndOfStream)
            {
                var line = read.ReadLine();
                if (line == null) break;
                var split = line.Split(',');
                var lmzI = int.Parse(split[0]);
                var slopeI = int.Parse(split[1]);
                var lmz = double.Parse(split[2]);
                var intensity = (int)double.Parse(split[4]);
                var key = new Tuple<int, int>(lmzI, slopeI);

                var orderedZPs = new List<Tuple<int, float>>();
                for (int i = 5; i < split.Length - 1; i++, i++)
                {
                    var z = int.Parse(split[i]);
                    // Probabilities in the file are written as fractions (value/100), so they are
                    // scaled back to percentages to match the grid's normalized counters.
                    var p = float.Parse(split[i + 1])*100;
                    orderedZPs.Add(new Tuple<int, float>(z, p));
                }
                orderedZPs = [.. orderedZPs.OrderBy(x => x.Item1)];
                ionCountdict.Add(key, intensity);
                var probabilities = orderedZPs.Select(x => x.Item2).ToArray();
                // Charges are sorted ascending, so the first one is the start of the array. This
                // assumes the listed charges are contiguous; a gap would shift every later value
                // onto the wrong charge.
                var StartZ = orderedZPs.First().Item1;
                _OCC[key] += new Counter(probabilities, StartZ);
            }

            var minIonsInBin = _parameters.GetParameter<int>(Parameters.MinIonsInBin);
            _OCCKeys = [.. _OCC.Keys];
            foreach (var key in _OCCKeys)
            {
                // Bins with fewer ions than the minimum are removed before voting. The number of
                // removed ions is reported so that totals can be reconciled.
                if (ionCountdict[key] < minIonsInBin)
                {
                    _OCC.Remove(key);
                    _aggregator?.Increment(ThresholdEvent.FailedMinimumIonsInBin, ionCountdict[key]);
                    ionCountdict.Remove(key);
                }
            }
            _OCCKeys = [.. _OCC.Keys];
            _VoteMultiplier = ionCountdict;
        }

        public void CreateGrid(bool normalize = true)
        {
            var zNeighbors = _parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
            _Vote2DMatrix = VoteWeights.Create2dWeights(zNeighbors / 2, 10);

            var minimumInitialCharge = _parameters.GetParameter<int>(Parameters.MinimumInitialCharge);
            
            var ProcessedCips = new ConcurrentBag<IndexedLmzSingleIon>();
            Parallel.ForEach(_lmzIons, _po, cip =>
            {
                if (cip == null) return;
             
                var LCIPcip = _ChargeFinder.ProcessCIP(cip, _lMzIndexer);
                // A null result and a charge below the minimum are both counted as one
                // FailedMinimumCharge event per ion.
                if (LCIPcip != null && LCIPcip.Charge >= minimumInitialCharge) ProcessedCips.Add(LCIPcip);
                else 
                    _aggregator?.Increment(ThresholdEvent.FailedMinimumCharge, 1);

            });
           

            Dictionary<Tuple<int, int>, int> ionCountdict = [];
            foreach (var cip_inloop in ProcessedCips)
            {
                var cipkey = new Tuple<int, int>(cip_inloop.LMzIndex, cip_inloop.ZIndex);
                if (ionCountdict.ContainsKey(cipkey))
                {
                    ionCountdict[cipkey] += 1;
                }
                else
                {
                    ionCountdict.Add(cipkey, 1);
                }

                // Adds a flat count of 1 across the ion's charge window. Ions in the same bin can
                // have different windows, and their union spans them all.
                _OCC[cipkey] += new Counter(cip_inloop);
            }
            _processedCips = ProcessedCips.ToArray();

            var minIonsInBin = _parameters.GetParameter<int>(Parameters.MinIonsInBin);

            // Keys are copied first so that _OCC can be modified inside the loop.
            _OCCKeys = [.. _OCC.Keys];
            foreach (var key in _OCCKeys)
            {
                if (ionCountdict[key] < minIonsInBin)
                {
                    _OCC.Remove(key);
                    _aggregator?.Increment(ThresholdEvent.FailedMinimumIonsInBin, ionCountdict[key]);
                    ionCountdict.Remove(key);
                }
            }
            if (normalize)
            {
                foreach (var item in _OCC)
                {
                    for (int i = 0; i < item.Value.ChargeStateArray.Length; i++)
                    {
                        // The bin's charge index equals the measured charge, which gets the slight
                        // edge of 1.01 against 1. This breaks ties toward the measured charge on
                        // the first vote.
                        if (item.Key.Item2 == (item.Value.ArrayStartCharge + i))
                        {
                            item.Value.ChargeStateArray[i] = (float)(1.01); //begin with a small bias to the CIP measured charge state
                        }
                        else
                        {
                            item.Value.ChargeStateArray[i] = 1; //this is just a flat distribution
                        }
                    }
                    item.Value.NormalizeCounter();
                }
            }
            _OCCKeys = [.. _OCC.Keys];
            _VoteMultiplier = ionCountdict;

        }



        /// <summary>
        /// Goes through the OCC list and picks the highest number charge state and reports the 
        /// probability as a fraction of the total for that mz bin. Includes true empty cips with no neighbor ions that have charge 0.
        /// </summary>
        /// <returns></returns>
        public IndexedLmzSingleIon[] AddChargesToCips()
        {

            var ChargeDict = GetWinnerStats();

            foreach (var cip in _processedCips)
            {
                var cipkey = new Tuple<int, int>(cip.LMzIndex, cip.ZIndex);
                // Bins removed by any filter have no winner, and their ions come back with charge
                // 0 and score 0.
                if (ChargeDict.ContainsKey(cipkey))
                {
                    var x = ChargeDict[cipkey];
                    cip.Charge = x.Key;
                    cip.ChargeScore = x.Value;
                }
                else
                {
                    cip.Charge = 0;
                    cip.ChargeScore = 0;
                }
            }
            return _processedCips;
        }

        /// <summary>
        /// Iteratively goes throught the rounds of light voting
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="progress"></param>
        /// <param name="progressShift"></param>
        /// <param name="progressMultiplier"></param>
        public void UpdateCounterByVote(Parameters parameters, IProgress<double>? progress, double progressShift, double progressMultiplier, bool isoSkip, bool zNeighbors, CancellationToken token)
        {
            var numberIsotopicNeighbors = parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors); 
            var keysmear = new Tuple<int, int>(parameters.GetParameter<int>(Parameters.IWidth), parameters.GetParameter<int>(Parameters.ZWidth));

            var nTop = parameters.GetParameter<int>(Parameters.NTopChargeStates);
            _isoSkips = CaclulateIsoSkips();
            
            IDictionary<Tuple<int, int>, Counter> NewPoll;
            if (zNeighbors)
            {
                var zNeighborNumber = parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
                NewPoll = RunUnifiedPoll(zNeighborNumber, numberIsotopicNeighbors, keysmear, progress, progressShift, progressMultiplier, isoSkip, token);
            }
            else
                NewPoll = RunUnifiedPoll(0, numberIsotopicNeighbors, keysmear, progress, progressShift, progressMultiplier, isoSkip, token);

            // A cancelled poll may be partial, so it is discarded here and never written into
            // _OCC.
            if (token.IsCancellationRequested) return;
            ReplaceCounter(NewPoll);
            if (nTop > 0)
                TrimCounters(nTop);
            NormalizeCounters();
        }

        public Dictionary<Tuple<int, int>, KeyValuePair<int, double>> GetWinnerStats()
        {
            var ChargeDict = new Dictionary<Tuple<int, int>, KeyValuePair<int, double>>();
            foreach (var kvp in _OCC)
            {
                var counter = kvp.Value;
                //Claim: most of the time the highest value charge state for a given position is the right charge state
                var localTopN = counter.TopN(1);
                var charge = localTopN.ArrayStartCharge;
                var chargevalue = localTopN.ChargeStateArray[0];
                float TotalVal = kvp.Value.ChargeStateArray.Sum();
                // This is the winner's share of the bin's total, between 0 and 1 for non-negative
                // counters. It is compared directly against ProbabilityCutoff.
                double probability = (double)chargevalue / (double)TotalVal;
                ChargeDict[kvp.Key] = new KeyValuePair<int, double>(charge, probability);
            }
            return ChargeDict;
        }

        /// <summary>
        /// This does the voting for both the log(m/z)charge-state as well as the isotopic neighbors in the same methods. Of note, the outliers tend to have much more/more diverse Z-neighbors and thus we need 
        /// to keep track of the number of ions voting in the respective areas.
        /// </summary>
        /// <param name="nZNeighbors"></param>
        /// <param name="nIsoNeighbors"></param>
        /// <param name="keySmear"></param>
        /// <param name="progress"></param>
        /// <param name="progressShift"></param>
        /// <param name="progressMultiplier"></param>
        /// <returns></returns>
        public IDictionary<Tuple<int, int>, Counter> RunUnifiedPoll(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, IProgress<double>? progress, double progressShift, double progressMultiplier, bool isoSkip, CancellationToken token)
        {
            ConcurrentDictionary<Tuple<int, int>, Counter> Poll = [];
            int count = 0;

            
            // Counter values are percentages after normalization, so the fraction-valued
            // VThreshold is scaled to match. Example: 0.6 becomes 60.
            var votethreshold100 = _parameters.GetParameter<double>(Parameters.VThreshold) * 100.0;
            
            if (_Vote2DMatrix == null)
                throw new InvalidOperationException("Vote2DMatrix is not initialized. Ensure CreateGrid has been called.");

            // Each bin reads only _OCC and writes only the concurrent Poll, so bins can vote in
            // parallel. The new counts are swapped into _OCC after the loop by ReplaceCounter.
            Parallel.ForEach(_OCC, _po, (cell, state) =>
            {
                int keyMultiplier = _VoteMultiplier[cell.Key];
                Interlocked.Increment(ref count);
                // count is read without synchronisation, so a multiple of 1000 can be skipped or
                // seen twice. This only affects how often progress is reported and cancellation is
                // checked.
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested)
                        state.Break();
                    progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                }
                var arrayStartCharge = cell.Value.ArrayStartCharge;
                var chargeStateArray = cell.Value.ChargeStateArray;
                var MaxValue = chargeStateArray.Max();
                // A bin whose top charge holds at least the threshold share votes only for that
                // charge. Otherwise every charge in the bin votes with its own share, which
                // spreads an ambiguous bin's weight over all of its candidate charges.
                if (MaxValue >= votethreshold100)
                {
                    var zi = arrayStartCharge + chargeStateArray.AsSpan().IndexOf(MaxValue);
     
                    // Each vote is weighted by the number of ions counted in the bin, so a bin of
                    // 5 ions carries five times the weight of a single ion.
                    var zVote = MaxValue * keyMultiplier;
                    if (zVote == 0) return; //already voted
                    var zvoteSpan = zVote;

                    var votingSpotsForAll = GetNeighborKeys(cell.Key, zi, nZNeighbors, nIsoNeighbors, keySmear, isoSkip);
                    //voting spots for all are a dictionary of z-state, list of NeighborKeys
                    foreach (var zdict in votingSpotsForAll)
                    {
                        foreach (var neighbor in zdict.Value)
                        {
                            // The weight falls off with the charge and isotope distance from the
                            // voting bin. Absolute offsets index the weight matrix, so the offsets
                            // must stay below 100.
                            var tempCounter = new Counter(zvoteSpan * _Vote2DMatrix[Math.Abs(neighbor.RelZ), Math.Abs(neighbor.RelIso)], zdict.Key);
                            // AddOrUpdate may run the update delegate more than once under
                            // contention. The delegate returns a new Counter rather than changing
                            // the old one in place, so a repeated run never double counts.
                            Poll.AddOrUpdate(neighbor.Key, tempCounter, (k, currentCounter) => currentCounter + tempCounter);
                        }
                    }
                }
                else
                {
                    for (int z_i = 0; z_i < chargeStateArray.Length; z_i++)
                    {
                        var zi = arrayStartCharge + z_i;
                        var zVote = chargeStateArray[z_i] * keyMultiplier;
                        if (zVote == 0) continue; //already voted
                        var zvoteSpan = zVote;

                        var votingSpotsForAll = GetNeighborKeys(cell.Key, zi, nZNeighbors, nIsoNeighbors, keySmear, isoSkip);
                        //voting spots for all are a dictionary of z-state, list of NeighborKeys
                        foreach (var zdict in votingSpotsForAll)
                        {
                            var zstate = zdict.Key;
                            foreach (var neighbor in zdict.Value)
                            {
                                var relativeIso = neighbor.RelIso;
                                var relativeZ = neighbor.RelZ;
                                var tempCounter = new Counter(zvoteSpan * _Vote2DMatrix[Math.Abs(relativeZ), Math.Abs(relativeIso)], zstate);
                                Poll.AddOrUpdate(neighbor.Key, tempCounter, (k, currentCounter) => currentCounter + tempCounter);
                            }
                        }
                    }
                }
            });
            progress?.Report(progressShift + progressMultiplier);
            return Poll;
        }

        //since already voted cells will not vote, we can also keep track of the contribution from a single cell to a voting cell and weight votes by contribution.
        public IDictionary<Tuple<int, int>, Counter> RunReverseUnifiedPoll(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, IProgress<double>? progress, double progressShift, double progressMultiplier, CancellationToken token)
        {
            ConcurrentDictionary<Tuple<int, int>, Counter> Poll = [];
            int count = 0;
            if (_Vote2DMatrix == null)
                throw new InvalidOperationException("Vote2DMatrix is not initialized. Ensure CreateGrid has been called.");

            Parallel.ForEach(_OCC, _po, (cell, state) =>
            {
                int keyMultiplier = _VoteMultiplier[cell.Key];
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested)
                        state.Break();
                    progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                }
                var arrayStartCharge = cell.Value.ArrayStartCharge;
                var chargeStateArray = cell.Value.ChargeStateArray;

                for (int z_i = 0; z_i < chargeStateArray.Length; z_i++)
                {
                    float thisRoundsVotes = 0;
                    var zi = arrayStartCharge + z_i;
                    var zVote = chargeStateArray[z_i] * keyMultiplier;
                    if (zVote == 0) continue; //already voted

                    //get the neighbors & weights to pass them around
                    var votingSpotsForAll = GetNeighborKeys(cell.Key, zi, nZNeighbors, nIsoNeighbors, keySmear, true);
                    foreach (var zdict in votingSpotsForAll)
                    {
                        var zstate = zdict.Key;
                        foreach (var neighbor in zdict.Value)
                        {
                            var relativeIso = neighbor.RelIso;
                            var relativeZ = neighbor.RelZ;
                            // Reading _OCC[neighbor.Key] creates an empty counter for a missing
                            // key when _OCC is a DefaultDictionary. The filtered neighbour keys
                            // are always present.
                            thisRoundsVotes += _OCC[neighbor.Key].GetValue(zstate) * zVote * _Vote2DMatrix[Math.Abs(relativeZ), Math.Abs(relativeIso)];
                        }
                        
                        var tempCounter = new Counter(thisRoundsVotes, zi);
                        Poll.AddOrUpdate(cell.Key, tempCounter, (k, currentCounter) => currentCounter + tempCounter);
                    }
                }
            });

            return Poll;
        }

        /// <summary>
        /// This does its voting at the top hit level, but this version votes so that the value at each bin is calculated based on the value being even or odd, i.e. side 1 - side 2 for doubles with different x spacings. 
        /// </summary>
        /// <param name="nZNeighbors"></param>
        /// <param name="nIsoNeighbors"></param>
        /// <param name="keySmear"></param>
        /// <param name="progress"></param>
        /// <param name="progressShift"></param>
        /// <param name="progressMultiplier"></param>
        /// <returns></returns>
        public IDictionary<Tuple<int, int>, Counter> RunAlternatingVotes(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, IProgress<double>? progress, double progressShift, double progressMultiplier, CancellationToken token)
        {
            ConcurrentDictionary<Tuple<int, int>, Counter> EvenPoll = [];
            int count = 0;
            if (_Vote2DMatrix == null)
                throw new InvalidOperationException("Vote2DMatrix is not initialized. Ensure CreateGrid has been called.");

            Parallel.ForEach(_OCC, _po, (cell, state) =>
            {
                int keyMultiplier = _VoteMultiplier[cell.Key];
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested)
                        state.Break();
                    progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                }

                var topCounter = cell.Value.TopN(1);

                float sumEven = 0;
                var zi = topCounter.ArrayStartCharge;
                // The bin's own top vote starts on the odd side as a negative value. The bin's own
                // key comes back at offset 0 among its isotope neighbours and adds the same
                // amount, so the bin's own weight cancels out.
                float sumOdd = -(topCounter.ChargeStateArray[0] * keyMultiplier);
                float voteMultiplier = 0;

                //get the neighbors & weights to pass them around
                var votingSpotsForAll = GetNeighborKeys(cell.Key, zi, nZNeighbors, nIsoNeighbors, keySmear, false);
                foreach (var zdict in votingSpotsForAll)
                {
                    var zstate = zdict.Key;
                    foreach (var neighbor in zdict.Value)
                    {
                        var relativeIso = neighbor.RelIso;
                        var relativeZ = neighbor.RelZ;
                        // A neighbour counts only through its value for the charge being voted on.
                        // The value is weighted by that neighbour's ion count.
                        voteMultiplier = _OCC[neighbor.Key].GetValue(zstate) * _VoteMultiplier[neighbor.Key];
                        // Neighbours at an odd isotope or charge offset are added to sumEven, and
                        // neighbours where both offsets are even are added to sumOdd. The ratio
                        // sumOdd/total is what the outlier test compares.
                        if ((relativeIso % 2) != 0 || (relativeZ % 2) != 0)
                            sumEven += voteMultiplier;
                        else sumOdd += voteMultiplier;
                    }
                }
                var totalVotes = sumOdd + sumEven;
                if (totalVotes != 0)
                {
                    // Keeps the fraction of neighbour weight at even-even offsets, stored as a
                    // one-entry counter at the winning charge.
                    var tempCounter = new Counter(sumOdd / (totalVotes), zi);
                    EvenPoll.AddOrUpdate(cell.Key, tempCounter, (k, currentCounter) => currentCounter + tempCounter);
                }
            });
            progress?.Report(progressShift + progressMultiplier);
            return EvenPoll;
        }

        /// <summary>
        /// This removes outlier keys by determining the mean and SD of the voting ratio and then removing keys that are more than alpha (2.326 ~ left-sided 1% confidence, two-sided 98% confidence) *SD off the mean.
        /// </summary>
        /// <param name="EvenPoll">Key is the cell, value is the ratio</param>
        /// <param name="alpha"></param>
        public void RemoveOutlierKeys(IDictionary<Tuple<int, int>, Counter> EvenPoll, IProgress<double>? progress, double progressShift, double progressMultiplier, double alpha = 2.326)
        {
            List<double> ordered_voteratios = new(EvenPoll.Count);
            foreach (var kvp in EvenPoll)
            {
                ordered_voteratios.Add(kvp.Value.ChargeStateArray[0]);
            }

            //remove the outliers...
            (var mean, var stdev) = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(ordered_voteratios);

            // Bins whose ratio lies more than alpha standard deviations from the mean of all
            // ratios are removed as possible double ions. Example: mean 0.5, sd 0.1 and alpha
            // 2.326 keep ratios from about 0.267 to 0.733.
            var lower = (stdev * (-alpha)) + mean;
            var upper = (stdev * (alpha)) + mean;

            foreach (var kvp in EvenPoll)
            {
                var ratio = kvp.Value.ChargeStateArray[0];
                if (ratio > upper || ratio < lower)
                {
                    var binKey = kvp.Key;
                    _OCC.Remove(binKey);
                    // Counts every ion in the removed bin, using its vote multiplier, not one
                    // event per bin.
                    _aggregator?.Increment(ThresholdEvent.RemovedAsPossibleDoubleIon, _VoteMultiplier[binKey]);
                }
            }
            _OCCKeys = [.. _OCC.Keys];
        }

        public void NormalizeCounters()
        {
            foreach (var key in _OCCKeys)
            {
                _OCC[key].NormalizeCounter();
            }
        }

        public void TrimCounters(int trimN = 3)
        {
            foreach (var key in _OCCKeys)
            {
                var counter = _OCC[key];

                var outcounter = counter.TopN(trimN);

                _OCC[key] = outcounter;
            }
        }

        public void ReplaceCounter(IDictionary<Tuple<int, int>, Counter> newPoll)
        {
            foreach (var key in _OCCKeys)
            {
                // Every surviving key must have received at least one vote. A bin always finds
                // itself among its isotope neighbours at offset 0, so a bin with a non-zero count
                // does. A bin whose votes were all zero gets no entry, and the indexer throws
                // KeyNotFoundException.
                _OCC[key] = newPoll[key];
            }
        }

        public void ReplaceCounter(DefaultDictionary<Tuple<int, int>, Counter> newPoll)
        {
            _OCC = newPoll;
            _OCCKeys = [.. newPoll.Keys];
        }

        /// <summary>
        /// The only differnece between OCC and VoteMultiplier is that VoteMultiplier is a dict whereas OCC is a default dictionary
        /// </summary>
        /// <param name="parameters"></param>
        public void ReKeyOCCIntensityByWinner(Parameters parameters)
        {
            const int WINNER_STATE = 1;

            var NTop = parameters.GetParameter<int>(Parameters.NTopChargeStates);

            DefaultDictionary<Tuple<int, int>, Counter> newCounter = [];
            Dictionary<Tuple<int, int>, int> newVoteMultiplier = [];
            foreach (var key in _OCCKeys)
            {
                var counter = _OCC[key];
                var winningStateCounter = counter.TopN(WINNER_STATE);
                var newKey = new Tuple<int, int>(key.Item1, winningStateCounter.ArrayStartCharge);
                // Bins are re-keyed to their winning charge. Counters and ion counts from bins
                // that now share a key are merged, so totals are kept.
                newCounter[newKey] += counter;
                if (newVoteMultiplier.ContainsKey(newKey))
                {
                    newVoteMultiplier[newKey] += _VoteMultiplier[key];
                }
                else
                {
                    newVoteMultiplier[newKey] = _VoteMultiplier[key];
                }
            }
            ReplaceCounter(newCounter);
            _VoteMultiplier = newVoteMultiplier;

            if (NTop > 0)
                TrimCounters(NTop);
            NormalizeCounters();
        }

        /// <summary>
        /// This voting strategy is designed to remove ions that are in bins with high charge-direction ambiguity. Bins with high charge-direction ambiguity are likely the result of adruct clusters.
        /// </summary>
        /// <param name="parameters"></param>
        public void FilterByAlternatingVoteOutliers(Parameters parameters, IProgress<double>? progress, double progressShift, double progressMultiplier, CancellationToken token)
        {
            var numberZNeighbors = parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
            var numberIsotopicNeighbors = parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors);
            var keySmear = new Tuple<int, int>(parameters.GetParameter<int>(Parameters.IWidth), 0); //note z-smear should be zero
            _ = parameters.GetParameter<int>(Parameters.NTopChargeStates);


            var NewPoll = RunAlternatingVotes(numberZNeighbors, numberIsotopicNeighbors, keySmear, progress, progressShift, progressMultiplier, token);

            RemoveOutlierKeys(NewPoll, progress, progressShift, progressMultiplier, 2.326);
        }

        public void FilterIsolatedIons(Parameters parameters, IProgress<double>? progress, double progressShift, double progressMultiplier, CancellationToken token)
        {
            var numberZNeighbors = parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
            var numberIsotopicNeighbors = parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors);
            var keySmear = new Tuple<int, int>(parameters.GetParameter<int>(Parameters.IWidth), 0); //note z-smear should be zero
            var threshold = parameters.GetParameter<int>(Parameters.NeighborsThreshold);

            var NewPoll = AccumulateNeighbors(numberZNeighbors, numberIsotopicNeighbors, keySmear, progress, progressShift, progressMultiplier, token);

            List<Tuple<int, int>> toRemove = [];
            foreach (var item in NewPoll)
            {
                // A bin is dropped at the threshold as well as below it, so with threshold 3 a bin
                // needs at least 4 neighbour hits. Bins with zero hits have no entry in NewPoll
                // and are not removed by this filter.
                if (item.Value <= threshold)
                {
                    toRemove.Add(item.Key);
                }
            }
            foreach (var possibleTrash in toRemove)
            {
                _OCC.Remove(possibleTrash);
                _aggregator?.Increment(ThresholdEvent.FailedNeighborThreshold, _VoteMultiplier[possibleTrash]);
            }
            _OCCKeys = [.. _OCC.Keys];
        }

        ///Forward polling assures the voting cell can only vote once, which is roughly what we want this time too:
        private IDictionary<Tuple<int, int>, int> AccumulateNeighbors(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, IProgress<double>? progress, double progressShift, double progressMultiplier, CancellationToken token)
        {
            ConcurrentDictionary<Tuple<int, int>, int> neighborCounts = [];
            int count = 0;
            Parallel.ForEach(_OCC, _po, (cell, state) =>
            {
                if (token.IsCancellationRequested)
                    state.Break();
                _ = _VoteMultiplier[cell.Key];
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested)
                        state.Break();
                    progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                }

                var arrayStartCharge = cell.Value.ArrayStartCharge;
                var chargeStateArray = cell.Value.ChargeStateArray;
                for (int z_i = 0; z_i < chargeStateArray.Length; z_i++)
                {
                    var zi = arrayStartCharge + z_i;

                    //get the neighbors to count them
                    var votingSpotsForAll = GetNeighborKeys(cell.Key, zi, nZNeighbors, nIsoNeighbors, keySmear, false);
                    foreach (var zdict in votingSpotsForAll)
                    {
                        var zstate = zdict.Key;
                        foreach (var neighbor in zdict.Value)
                        {
                            _ = neighbor.RelIso;
                            _ = neighbor.RelZ;
                            // Only neighbours at the bin's current winning charge are counted. The
                            // same neighbour can be counted once for each charge in the bin's
                            // array, and each smeared copy of a key counts separately.
                            if (zstate == cell.Value.TopN(1).ArrayStartCharge)
                            {
                                neighborCounts.AddOrUpdate(cell.Key, 1, (key, k) => k + 1);
                            }
                        }
                    }
                }
            });
            progress?.Report(progressShift + progressMultiplier);
            return neighborCounts;
        }

        /// <summary>
        /// OCC stores a list of cells that are non-empty. This array contains the skip-isotope number (i.e. a neighbor that is too far away without intervening ions.
        /// </summary>
        /// <returns></returns>
        public IDictionary<Tuple<int, int>, int> CaclulateIsoSkips()
        {

            Dictionary<Tuple<int, int>, int> retedSkips = [];
            foreach (var cell in _OCCKeys)
            {
                (int lmzI, int slopeI) = cell;
                var lmz = _lMzIndexer.GetLmzFromIndex(lmzI);
                var mass_d = Math.Exp(lmz);
                for (int i = 0; i < maxIsoSkips; i++)
                {
                    // slopeI is the bin's charge index, which PingChargeFinder sets equal to the
                    // integer charge, so it is used directly as the charge here.
                    var at = Math.Log(mass_d + mass_c_delta * i / slopeI);
                    var next = Math.Log(mass_d + mass_c_delta * i / (slopeI + 1));
                    var atIndex = _lMzIndexer.GetIndex(at);
                    var nextIndex = _lMzIndexer.GetIndex(next);

                    // The two-bin margin is required so that the indices for z and z+1 neither
                    // coincide nor fall in adjacent bins that the one-bin isotope smear would
                    // merge.
                    if (atIndex >= (nextIndex + 2)) //two steps are needed to ensure coverage
                    {
                        // A value of i-1 means that up to offset i the isotope spacing at charge z
                        // and at charge z+1 still fall within two bins of each other. Isotopes
                        // closer than that cannot separate neighbouring charges, so they are
                        // skipped when isotope skipping is on. No entry is stored when the spacing
                        // never separates within maxIsoSkips steps.
                        retedSkips[cell] = i - 1;//how many indices to skip INCLUDING the one currently considered (so if -1, we don't skip anything).
                                                 //and if we skip 2, we are still within final index resolution, so we should try to see those indices
                        break;
                    }
                }
            }
            return retedSkips;
        }

        /// <summary>
        /// Gets the neighbor keys and keeps track of the z and isotopic offsets from the bin's start
        /// </summary>
        /// <param name="startKey">the cell that starts the voting process</param>
        /// <param name="nZNeighbors"></param>
        /// <param name="nIsoNeighbors"></param>
        /// <param name="keySmear">creates extra "width" around the cell so that the vote is partially spread out</param>
        /// <returns></returns>
        public DefaultDictionary<int, List<NeighborKey>> GetNeighborKeys(Tuple<int, int> startKey, int startCharge, int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, bool isoSkip, bool filtered = true)
        {
            (var startLmzIndex, var startSlopeIndex) = startKey;
            (var keySmearX, var keySmearY) = keySmear;

            var lmz = _lMzIndexer.GetLmzFromIndex(startLmzIndex); //this part is not dependent on slope
            var IsoNeighbors = IsotopicNegiborhood.GetIsoNeghbors(lmz, startCharge, nIsoNeighbors, 0);

            var ZneighborLMZ = _zneighborFinder.GetChargeRelatedlmz(
                IsoNeighbors, startCharge, nZNeighbors);
            DefaultDictionary<int, List<NeighborKey>> VotingKeys = [];

            const int END_ARRAY = 1;

            //if skipping is first measured on this key, use that.
            if (isoSkip)
            {
                // For a cell with a known skip, the nearest skip isotopes on each side are left
                // out and the list is extended by skip further isotopes. The labels are then
                // rewritten to run from -nIsoNeighbors to +nIsoNeighbors, so the weight matrix
                // still sees nearby offsets.
                if (_isoSkips?.TryGetValue(startKey, out var skip) ?? false)
                { //this will skip one we want to get back and it will be farther away that the n-skips
                    IsoNeighbors = IsotopicNegiborhood.GetIsoNeghbors(lmz, startCharge, nIsoNeighbors + skip, skip);
                    for (int i = 0; i < IsoNeighbors.Item2.Length; i++)
                    {
                        IsoNeighbors.Item2[i] = i - nIsoNeighbors; //we've skipped, but still want to get the labels right;
                    }
                }
                else //no skip is known for this cell, so only the cell itself is used.
                {
                    // A cell with no known skip keeps only itself, at offset 0, as an isotope
                    // neighbour when skipping is requested.
                    IsoNeighbors = IsotopicNegiborhood.GetIsoNeghbors(lmz, startCharge, 0, 0);
                }
            }
            else
            {
                IsoNeighbors = IsotopicNegiborhood.GetIsoNeghbors(lmz, startCharge, nIsoNeighbors, 0);
            }


            List<NeighborKey> TopCharges = [];
            for (int i = 0; i < IsoNeighbors.Item1.Length; i++)
            {
                TopCharges.Add(new NeighborKey(new Tuple<int, int>(_lMzIndexer.GetIndex(IsoNeighbors.Item1[i]), startSlopeIndex), IsoNeighbors.Item2[i], 0));
            }

            VotingKeys[startCharge] = TopCharges;
            foreach (var ionZ in ZneighborLMZ)
            {
                foreach (var ion in ionZ.Zlmzs)
                {
                    int votingSpot = ion.Charge;
                    // Bins are keyed by integer charge, so a neighbour at charge c sits at charge
                    // index start + (c - startCharge).
                    int zShift = startSlopeIndex + (votingSpot - startCharge);
                    int vspot = _lMzIndexer.GetIndex(ion.LMZ);
                    // A negative index would fall below the smallest m/z in the input, so such
                    // neighbours are dropped.
                    if (vspot >= 0)
                        VotingKeys[votingSpot].Add(new NeighborKey(new Tuple<int, int>(vspot, zShift), ion.relIso, ion.relZ));
                }
            }
            //there is a small amount of redundancy here as we add 0's for the main startKey twice per z-state, but the operation is pretty fast and this is simpler to think about.

            if (keySmearY > 0)
            {
                foreach (var key in VotingKeys)
                {
                    // The count is taken before the loop so that only the original keys are
                    // smeared and newly added keys are not smeared again. Example: 3 keys with
                    // smear 1 become 3 + 6 = 9.
                    var count = key.Value.Count;
                    for (int i = END_ARRAY; i <= keySmearY; i++)
                    {
                        for (int j = 0; j < count; j++)
                        {
                            var baseKey = key.Value[j];
                            key.Value.Add(new NeighborKey(new Tuple<int, int>(baseKey.Key.Item1, baseKey.Key.Item2 + i), baseKey.RelIso, baseKey.RelZ));
                            key.Value.Add(new NeighborKey(new Tuple<int, int>(baseKey.Key.Item1, baseKey.Key.Item2 - i), baseKey.RelIso, baseKey.RelZ));
                        }
                    }
                }
            }
            if (keySmearX > 0)
            {
                foreach (var key in VotingKeys)
                {
                    var count = key.Value.Count;
                    for (int i = END_ARRAY; i <= keySmearX; i++)
                    {
                        for (int j = 0; j < count; j++)
                        {
                            var baseKey = key.Value[j];
                            key.Value.Add(new NeighborKey(new Tuple<int, int>(baseKey.Key.Item1 + i, baseKey.Key.Item2), baseKey.RelIso, baseKey.RelZ));
                            // This keeps the m/z index non-negative. The charge-direction smear
                            // above has no such guard.
                            if (baseKey.Key.Item1 >= i) //stay positive lol (Overkill - cannot smear to 0)
                                key.Value.Add(new NeighborKey(new Tuple<int, int>(baseKey.Key.Item1 - i, baseKey.Key.Item2), baseKey.RelIso, baseKey.RelZ));
                        }
                    }
                }
            }

            //Filter on bins with ions
            if (filtered)
            {
                foreach (var key in VotingKeys)
                {
                    // Neighbours that land on empty or removed bins are dropped, so later lookups
                    // in _OCC by neighbour key find existing counters.
                    key.Value.RemoveAll(x => !_OCCKeys.Contains(x.Key));
                }
            }

            // Nomenclature of NeighborKeys:
            //isoneighbors are numbered +/- from centermass (!!! 0th isotope is not the monoisotope but based on the measurement THIS matters as we want to vote with these centermass numbers in mind.
            //for different charge states. All the isotopeneighbors get relz 0
            //for additional charge state ions, isotpic neigbors are numbered from start ion, which was measured with centermass numbering system. Thus any comparison as to whether votes should happen will be complicated
            //by non-trivial rules (moreover they are likely non-overlapping.)
            //relative iso (for the charge in question)
            return VotingKeys;
        }

    }

    /// <summary>
    /// This is code for producing the weights for 2d voting matrix. It provides an oversampling around votes to compensate lighly for slope noise, shoulder peaks, etc.
    /// </summary>
    internal class VoteWeights
    {
        /// <summary>
        /// Generates a 1D stencil around 0 with weights generated based on a half-normal distribution with truncation.
        /// </summary>
        /// <param name="std"></param>
        /// <param name="truncate"></param>
        /// <param name="reflect"></param>
        /// <returns></returns>
        public static float[] get1dWeights(int std, int truncate = 4, bool reflect = true)
        {
            var normal = new Normal(0, std);
            // Fixed length 100. Offsets of 100 or more in the 2D matrix would index out of range.
            var weights = new float[100];
            if (reflect)
            {
                // The weights are normalised so that offset 0 gets weight 1 after folding
                // density(n) and density(n+1) together. Offsets beyond std * truncate stay 0, so
                // votes that far away carry no weight.
                var totalDensity = (float)normal.Density(0) + (float)normal.Density(1);
                for (var n = 0; n < (std * truncate + 1); n++)
                {
                    if (n == (std * truncate)) weights[n] = (float)normal.Density(n) / totalDensity; //the top of the weight list should not be waited twice
                    else weights[n] = ((float)normal.Density(n) + (float)normal.Density(n + 1)) / totalDensity;
                }
                return weights;
            }
            else
            {
                var totalDensity = (float)normal.Density(0);
                for (var n = 0; n < (std * truncate + 1); n++)
                {
                    weights[n] = (float)normal.Density(n) / totalDensity;
                }
                return weights;
            }
        }

        public static float[,] Create2dWeights(int wtStdZ = 2, int wtStdIso = 10)
        {
            var zWeights = get1dWeights(wtStdZ);
            var isoWeights = get1dWeights(wtStdIso);
            var outWeights = new float[100, 100];
            for (int iz = 0; iz < zWeights.Length; iz++)
            {
                for (int niso = 0; niso < isoWeights.Length; niso++)
                {
                    // The product of separate charge and isotope weights. Index [0,0] is 1, so a
                    // bin's vote on itself carries full weight.
                    outWeights[iz, niso] = zWeights[iz] * isoWeights[niso];
                }
            }
            return outWeights;
        }
    }

    /// <summary>
    /// Handles storing charge-state arrays. The array replacement code is a collossal cf the Add code in the two Counters.
    /// </summary>
    internal class Counter
    {
        public float[] ChargeStateArray;
        public int ArrayStartCharge { get; set; }

        public Counter()
        {
            ChargeStateArray = [];
        }

        public Counter(float Value, int Z) : this()
        {
            ChargeStateArray = [Value];
            ArrayStartCharge = Z;
        }
        public Counter(float[] chargeStateArray, int arrayStartCharge) : this()
        {
            ChargeStateArray = chargeStateArray;
            ArrayStartCharge = arrayStartCharge;
        }

        public Counter(IndexedLmzSingleIon singleIon) : this()
        {
            // Every charge in the ion's window starts with an equal count of 1.
            ChargeStateArray = [.. Enumerable.Repeat(1, singleIon.ChargeRange.Length)];
            ArrayStartCharge = singleIon.ChargeRange[0];
        }

        public Counter TopN(int N)
        {
            (float Value, int Index)[] wtFirst = [.. ChargeStateArray.Select((x, i) => (x, i)).OrderByDescending(x => x.x).Take(N)];
            var top_N_startcharge = wtFirst.Min(x => x.Index) + ArrayStartCharge;

            var wtFirstAr = new float[wtFirst.Max(x => x.Index) + ArrayStartCharge - top_N_startcharge + 1];

            var toSort = wtFirst.OrderBy(x => x.Index).ToArray();
            var indexOffSet = toSort[0].Index;
            for (int i = 0; i < toSort.Length; i++)
            {
                wtFirstAr[toSort[i].Index - indexOffSet] = toSort[i].Value;
            }
            return new Counter(wtFirstAr, top_N_startcharge);
        }

        public void Add(IndexedLmzSingleIon[] singleIons)
        {
            var sumCounter = this;
            foreach (var singleIon in singleIons)
            {
                sumCounter += new Counter(singleIon);
            }
            ArrayStartCharge = sumCounter.ArrayStartCharge;
            ChargeStateArray = sumCounter.ChargeStateArray;
        }

        private void updateArray(int[] newChargeStateArray, int newArrayStartCharge)
        {
            var OldChargeStateArray = ChargeStateArray;
            var OldArrayStartCharge = OldChargeStateArray.Length == 0 ? newArrayStartCharge : ArrayStartCharge;

            var newstart = newArrayStartCharge < OldArrayStartCharge ? newArrayStartCharge : OldArrayStartCharge;
            var newSize = newArrayStartCharge - newstart + newChargeStateArray.Length > OldArrayStartCharge - newstart + OldChargeStateArray.Length ?
              newArrayStartCharge - newstart + newChargeStateArray.Length : OldArrayStartCharge - newstart + OldChargeStateArray.Length;

            var workingCounter = new float[newSize];

            for (int i = 0; i < OldChargeStateArray.Length; i++)
            {
                // Old values are placed at their offset from the new start, so charge x maps to
                // index x - newstart.
                workingCounter[i + OldArrayStartCharge - newstart] += OldChargeStateArray[i]; //x0 +(n0-x0) +(n - n0)== x + n
            }
            for (int i = 0; i < newChargeStateArray.Length; i++)
            {
                workingCounter[i + (newArrayStartCharge - newstart)] += newChargeStateArray[i];
            }

            ArrayStartCharge = newstart;
            ChargeStateArray = workingCounter;
        }

        public void Add(IndexedLmzSingleIon singleIon)
        {
            int[] newChargeStateArray = [.. Enumerable.Repeat(1, singleIon.ChargeRange.Length)];
            int newArrayStartCharge = singleIon.ChargeRange[0];

            updateArray(newChargeStateArray, newArrayStartCharge);
        }

        public void NormalizeCounter()
        {
            // Scales the array so its entries sum to 100, which makes each entry a percentage.
            // VThreshold (0.6) is multiplied by 100 before it is compared against these values. An
            // all-zero array divides by zero and fills the array with NaN.
            var sum = 100 / ChargeStateArray.Sum();
            var max = ChargeStateArray.Max();
            for (int i = 0; i < ChargeStateArray.Length; i++)
            {
                float value = ChargeStateArray[i] * sum;
                ChargeStateArray[i] = value;
            }
        }

        /// <summary>
        /// Gets the value for a given charge, returns zero if outside the range
        /// </summary>
        /// <param name="charge"></param>
        /// <returns></returns>
        public float GetValue(int charge)
        {
            // Charges outside the stored span count as zero. Removed or sparse neighbours
            // therefore add nothing.
            if (charge >= ArrayStartCharge && charge <= ArrayStartCharge + ChargeStateArray.Length - 1)
            {
                return ChargeStateArray[charge - ArrayStartCharge];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Merges two sparse charge ranges into one array that spans both, adding values where the
        /// charges overlap. Example: a=[1,1] at z=5 and b=[2] at z=6 give [1,3] at z=5. A default
        /// Counter has an empty array and holds no charges, so adding to it gives b unchanged
        /// rather than a span from its ArrayStartCharge of 0.
        /// </summary>
        public static Counter operator +(Counter a, Counter b)
        {
            // A null array (a public field set from outside) and the empty array of a default
            // Counter both hold no charges.
            if (a.ChargeStateArray == null || a.ChargeStateArray.Length == 0)
                return b;
            var OldChargeStateArray = a.ChargeStateArray;
            var OldArrayStartCharge = a.ArrayStartCharge;

            var newChargeStateArray = b.ChargeStateArray;
            var newArrayStartCharge = b.ArrayStartCharge;

            var newstart = newArrayStartCharge < OldArrayStartCharge ? newArrayStartCharge : OldArrayStartCharge;
            var newSize = newArrayStartCharge - newstart + newChargeStateArray.Length > OldArrayStartCharge - newstart + OldChargeStateArray.Length ?
              newArrayStartCharge - newstart + newChargeStateArray.Length : OldArrayStartCharge - newstart + OldChargeStateArray.Length;

            var workingCounter = new float[newSize];

            for (int i = 0; i < OldChargeStateArray.Length; i++)
            {
                workingCounter[i + OldArrayStartCharge - newstart] += OldChargeStateArray[i]; //x0 +(n0-x0) +(n - n0)== x + n
            }
            for (int i = 0; i < newChargeStateArray.Length; i++)
            {
                workingCounter[i + (newArrayStartCharge - newstart)] += newChargeStateArray[i];
            }

            return new Counter(workingCounter, newstart);
        }
    }
    #region iface
    public bool Locked => false;

    /// <summary>
    /// Assigns charge states to a collection of single ions (CIPs) based on their mass-to-charge ratios and slopes.
    /// </summary>
    /// <remarks>This method estimates charge states by voting across m/z, charge, and isotopic neighbors,
    /// which can be useful for analyzing complex ion populations in mass spectrometry data. The optional progress
    /// reporting and cancellation support enable integration into responsive user interfaces and long-running analysis
    /// pipelines.</remarks>
    /// <param name="cips">An array of single-ion objects (CIPs) to be processed. Each CIP represents an ion with associated m/z and slope
    /// values used for charge assignment.</param>
    /// <param name="progress">An optional progress reporter that receives updates on the assignment progress as a value between 0.0 and 1.0. If
    /// null, progress updates are not reported.</param>
    /// <param name="token">A cancellation token that can be used to observe coordination requests and terminate the operation early if
    /// required.</param>
    /// <returns>An array of objects implementing IChargeAssignedIon, each representing a CIP with its assigned charge state.</returns>
    public IChargeAssignedIon[] Assign(ISingleIon[] cips, IProgress<double>? progress = null, CancellationToken token = default)
    {
        var lcipFinder = new PingChargeFinder(_chargeData, _po);
        var ppm = _parameters.GetParameter<double>(Parameters.PPM);
        // Bins are indexed from the smallest input m/z, so every input ion gets an index of 0 or
        // above.
        var lmzindexer = new LmzIndexer(FindLogMinMz(cips), ppm);

        var minZ = _parameters.GetParameter<int>(Parameters.MinCharge);
        var maxZ = _parameters.GetParameter<int>(Parameters.MaxCharge);

        // The number of charge neighbours is left at its default of 10, so NumChargeNeighbors only
        // limits how many of these neighbours are used.
        var ZNeighborFinder = new ZneighborFinder(minZ, maxZ);

        var grid = new SlopeLmzGrid(cips, lmzindexer, ZNeighborFinder, lcipFinder, _parameters, _aggregator, _po);
        // Building the grid sets up the vote weights. The voting methods throw if this has not
        // been done first.
        grid.CreateGrid();
        //Voting process estimates the charge states
        TwoStageIterate(grid, progress, token);
        //Fill the CIPs with their charges before cleaning up.
        var ret = grid.AddChargesToCips();
        var nVotes = _parameters.GetParameter<int>(Parameters.NVoteRounds);
        // With zero rounds no voting happened, so the unfiltered ions are returned, including ions
        // set to charge 0.
        if (nVotes == 0)
        {
            return ret;
        }
        var probabilityCutoff = _parameters.GetParameter<double>(Parameters.ProbabilityCutoff);
        var minimumMass = _parameters.GetParameter<double>(Parameters.MinimumMass);
        var outputRet = FilterIons(ret, probabilityCutoff, minimumMass);
        // Only ions that pass both the probability cutoff and the minimum mass are returned.
        _aggregator?.Increment(ThresholdEvent.ChargeAssigned, outputRet.Length);
        return outputRet;
    }

    /// <summary>
    /// Two stage iteration scheme; first with voting but no searching beyond the extremes of ion charge envelopes.
    /// The without voting but including searching beyond extremes. 
    /// The originally added Voting aggregates are kept thoroughout this process. 
    /// If an ion is initially determined to be a +2 ion, it is unlikely to be able to be labeled a 7+ ion ever.
    /// </summary>
    /// <param name="slopeLmzGrid"></param>
    /// <param name="progress"></param>
    /// <param name="token"></param>
    internal void TwoStageIterate(SlopeLmzGrid slopeLmzGrid, IProgress<double>? progress = null, CancellationToken token = default)
    {
        var runDoubleIonFilter = _parameters.GetParameter<bool>(Parameters.DoubleIonFilter);
        var runIsolatedIonFilter = _parameters.GetParameter<bool>(Parameters.IsolatedIonFilter);

        const int FROM_ZERO_INDEX = 1; //The first index is i=0, but i does not indicate a round, so we add one to it ImpliedZeroth+FROM_ZERO_INDEX

        var iiter = FROM_ZERO_INDEX;
        var nTotalVotes = _parameters.GetParameter<int>(Parameters.NVoteRounds);
        var nChargeVotes = _parameters.GetParameter<int>(Parameters.NChargeRounds);
        var progress_iter = 0;

        //the number of votes where charge state neighbors are allowed to contribute is nChargeVotes
        //The rest will not contribute their neighbors' votes.

        var nOps = (nTotalVotes - nChargeVotes) * 2 + nChargeVotes;
        nOps += runDoubleIonFilter ? 1 : 0; //the doubleion filter is measured by the progress variable added
        nOps += runIsolatedIonFilter ? 1 : 0; //does not create a new grid
        var progressMultiplier = 1.0 / nOps;

        for (; iiter <= nTotalVotes; iiter++) //the plus 1
        {
            // The first NVoteRounds - NChargeRounds rounds vote with isotope neighbours only. The
            // last NChargeRounds rounds add charge neighbours. If NChargeRounds is greater than
            // NVoteRounds, every round includes charge neighbours.
            if (iiter <= nTotalVotes - nChargeVotes)
            {
                slopeLmzGrid.UpdateCounterByVote(_parameters, progress, progress_iter++ * progressMultiplier, progressMultiplier, true, false, token);

                slopeLmzGrid.UpdateCounterByVote(_parameters, progress, progress_iter++ * progressMultiplier, progressMultiplier, false, false, token);
            }
            else
            {
                //we keep the voting scheme the same, but allow more extensive searching
                slopeLmzGrid.UpdateCounterByVote(_parameters, progress, progress_iter++ * progressMultiplier, progressMultiplier, false, true, token);
            }
            // Filters run once, after the last round, when the counters have settled. No vote runs
            // after a filter, so removed bins do not cast votes.
            if (iiter == nTotalVotes)
            {
                if (runDoubleIonFilter)
                {
                    slopeLmzGrid.FilterByAlternatingVoteOutliers(_parameters, progress, progress_iter++ * progressMultiplier, progressMultiplier, token);
                }
                if (runIsolatedIonFilter)
                {
                    //voting schemes are not changed so we can proceed immediately
                    slopeLmzGrid.FilterIsolatedIons(_parameters, progress, progress_iter++ * progressMultiplier, progressMultiplier, token);

                }
            }
        }


    }
    /// <summary>
    /// From raw ion inputs (NOT LMZ) find the minimum lmz
    /// </summary>
    /// <param name="cips"></param>
    /// <returns></returns>
    static double FindLogMinMz(ISingleIon[] cips)
    {
        //find the lowest lmz (to use as a reference point) for m/z relationship
        var mz = double.MaxValue;
        for (int n = 0; n < cips.Length; n++)
        {
            mz = Math.Min(mz, cips[n].Mz);
        }
        // This uses the same proton offset as ProcessCIP, so the indexer's reference matches the
        // ions' log(m/z - proton) values. An empty input leaves double.MaxValue here.
        return Math.Log(mz - 1.00728);
    }

    /// <summary>
    /// Return data at sufficient probability thresholds. 
    /// </summary>
    /// <param name="cips"></param>
    /// <param name="probabilityCutoff">Minimum probability of being correct</param>
    /// <param name="minimumMass">Minimum mass to output</param>
    /// <returns></returns>
    internal IChargeAssignedIon[] FilterIons(IndexedLmzSingleIon[] cips, double probabilityCutoff, double minimumMass)
    {
        //confidently set charges, greater these numbers the more convinced we are of the charge state assigned. I.e. we believe the 
        //height of the peak if at some point the majority of neighbors within the prescribed voting distance are for the assigned charge state

        List<IChargeAssignedIon> retedConfidents = [];
        for (var nIon = 0; nIon < cips.Length; nIon++)
        {
            var mass = ChargeAssignmentUtility.GetMass(cips[nIon]);
            // Both conditions must hold. Charge-0 ions from removed bins fail the score check and
            // are dropped without being counted again.
            if (cips[nIon].ChargeScore >= probabilityCutoff && mass >= minimumMass)
            {
                retedConfidents.Add(cips[nIon]);

            }
            //These are removing charge-state ions that cannot determine a charge.
            else if (cips[nIon].Charge > 0) //no 0 starts needed:
            {
                //voting failed. 
                if (cips[nIon].ChargeScore < probabilityCutoff)
                {
                    _aggregator?.Increment(ThresholdEvent.FailedVotingProbabilityCutoff, 1);
                }
                else if (mass < minimumMass)
                {
                    _aggregator?.Increment(ThresholdEvent.FailedMinimumMass, 1);
                }
                // An ion that fails is set to charge 0 but is not added to the returned list.
                cips[nIon].Charge = 0; //pass data through, but do not report as an assigned charge state
            }
        }
        return [.. retedConfidents];
    }

    private readonly Parameters _parameters;
    private readonly IThresholdAggregator? _aggregator;
    private readonly IChargeData? _chargeData;
    private readonly ParallelOptions _po;
    /// <summary>
    /// Creates a new instance of the PingsVotingChargeAssignerV3 charge assigner.
    /// </summary>
    /// <param name="chargeData"></param>
    /// <param name="parameters"></param>
    /// <param name="po"></param>
    /// <param name="aggregator"></param>
    public PingsVotingChargeAssignerV3(IChargeData chargeData, Parameters parameters, ParallelOptions po, IThresholdAggregator? aggregator = null)
    {
        _chargeData = chargeData;
        _parameters = parameters;
        _aggregator = aggregator;
        _po = po;
    }
    #endregion
    #region iface2
    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, IProgress<double>? progress = null, CancellationToken token = default)
    {
        // Copies the list so that the array overload can index it.
        var singles = cips.ToArray();
        return Assign(singles, progress, token);
    }
    #endregion
}
