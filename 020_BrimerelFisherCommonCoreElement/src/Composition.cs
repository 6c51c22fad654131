using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Element.Properties;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    ///     Calculate composition from mass and abundance pattern
    /// </summary>
    [Serializable]
    public class Composition
    {
        #region Constants
        // Defaults
        private const double DefaultStddevFor0PercentFit = 1;
        private const double DefaultStddevFor100PercentFit = 0;
        private const int MinNumberCommonPackets = 1;

        private const int IntegerMassOfH = 1;
        private const int IntegerMassOfC = 12;
        private const int IntegerMassOfN = 14;
        #endregion
        private const char DefaultDelimiter = '.';

        /// <summary>
        /// How far the resolution can be exceeded before the program resorts to exponential profile interp
        /// </summary>
        public const double DynamicRangeSafetyFactor = 10.0;

        private readonly Isotope _nullIsotope = new Isotope();
        private MassTolerance _massTolerance = new MassTolerance();
        private MassTolerance _msMsMassTolerance = new MassTolerance();
        private readonly List<Isotope> _isotopeArray;
        // These two are used by CalculateComposition
        private readonly List<Isotope> _sortedIsotopeArray;
        private readonly List<Isotope> _outputOrderIsotopeArray;
        private RDBLimit _rdbLimit = new RDBLimit();
        private bool _isModified;
        private bool _sortedIsConsistent;
        private bool _wantToUseChnAlgorithm;
        private bool _useChnAlgorithm;
        private bool _applyEvenOddElectronRule;
        private bool _evenElectronSpeciesOnly;
        private bool _allowNegativeAtomCounts;
        private char _delimiter;
        private LinkedList<CompositionResult> _resultList;
        private Isotope? _isotopeH;
        private Isotope? _isotopeC;
        private Isotope? _isotopeN;
        private double _charge;
        private double _chargeDivisor;
        private bool _chargeIsPositive;
        private double _targetMassCharge1;
        private double _targetMassChargeX;
        private double _tolWdoLowForCandidatePatterns;
        private double _tolWdoHighForCandidatePatterns;
        private List<SpectralDistanceIntermediateResult> _spectralDistanceResults = new List<SpectralDistanceIntermediateResult>();
        private double _dynamicRangeLimit = 1e9;
        private double _peakShapeCutoff = 1e-8;
        private int _bestFits;
        private NitrogenRule _nitrogenRule;
        private double _originalCharge;
        private double _resInFwhh;
        private List<SimplePacket> _measuredCentroids;
        private ArrayList _intermediateResultsList;
        private ElementTableBase _elementTableInUse;
        private double _expectedMassErrorPpm;
        private double _expectedIntensityErrorPercent;
        private double _0PercentFitInStddev;
        private double _100PercentFitInStddev;
        private double _intensityThresholdPercentTheory;
        private double _intensityThresholdPercentTheoryInternal;

        // Data from Target Options dialog
        private bool _intensityErrorAbundanceWeighted;
        private bool _massErrorAbundanceWeighted;
        private bool _absoluteIntensityErrors;
        private bool _fastCentroidMode;
        private PatternNormalizationMode _normalisationMode;
        private MissingPacketPenaltyMode _missingPacketPenaltyMode;
        private PeakShape _simulationPeakShape;
        private List<SimplePacketMsMs> _msMsPeaks;
        private int _powerSeriesOptimization;

        #region Public properties
        /// <summary>
        /// </summary>
        public MassTolerance MassTolerance
        {
            get => _massTolerance;
            set => _massTolerance = value;
        }

        /// <summary>
        /// </summary>
        public bool DynamicA0Recalibration { get; set; }

        /// <summary>
        /// </summary>
        public RDBLimit RDBLimits
        {
            get => _rdbLimit;
            set => _rdbLimit = value;
        }

        /// <summary>
        ///     Number of packets used to describe a fully resolved peak
        /// </summary>
        public int SamplesPerPeak { get; set; } = 8;

        /// <summary>
        /// Settings for parallel execution decisions
        /// </summary>
        public CompositionParallelSettings ParallelSettings { get; set; }



    /// <summary>
    ///     Indicates if CHN algorithm should be used
    /// </summary>
    public bool UseCarbonHydrogenNitrogenAlgorithm
        {
            get => _wantToUseChnAlgorithm;
            set
            {
                _sortedIsConsistent = false;
                _wantToUseChnAlgorithm = value;
            }
        }

        /// <summary>
        ///     Indicates if negative atom count should be used
        /// </summary>
        public bool AllowNegativeAtomCounts
        {
            get => _allowNegativeAtomCounts;
            set
            {
                _allowNegativeAtomCounts = value;
                // Negative atom counts are not compatible with CHN algorithm
                if (value)
                {
                    // Negative counts turn off the wanted CHN flag; setting it true again later is
                    // not blocked here.
                    UseCarbonHydrogenNitrogenAlgorithm = false;
                }
            }
        }

        /// <summary>
        ///     delimiter between different elements (mostly for display purposes) in the output
        /// </summary>
        public char Delimiter
        {
            get => _delimiter;
            set => _delimiter = value;
        }

        /// <summary>
        ///     results from the CalculateComposition method
        /// </summary>
        public LinkedList<CompositionResult> ResultList => _resultList;


        /// <summary>
        ///     Charge state I.E. -2 Double Charge, 1 Single Charge etc
        /// </summary>
        public double Charge
        {
            get => _charge;
            set
            {
                _originalCharge = value;
                // Charge keeps only the magnitude; the sign lives in _chargeIsPositive and the
                // signed value in _originalCharge, which the workers use.
                _charge = Math.Abs(value);
                _chargeIsPositive = value >= 0.0;
            }
        }

        /// <summary>
        ///     Number of the fit results to save after CalculateComposition
        /// </summary>
        public int KeepBest
        {
            get => _bestFits;
            set
            {
                // Negative values are ignored silently and the previous count is kept.
                if (value >= 0)
                {
                    _bestFits = value;
                }
            }
        }
        #endregion

        /// <summary>
        ///     New instance of the composition object
        /// </summary>
        public Composition()
        {
            _wantToUseChnAlgorithm = true;
            _sortedIsConsistent = true;
            _allowNegativeAtomCounts = false;
            _evenElectronSpeciesOnly = true;
            _delimiter = DefaultDelimiter;
            _bestFits = 10;
            _chargeDivisor = 1;
            _chargeIsPositive = true;

            _isotopeArray = new List<Isotope>();
            _resultList = new LinkedList<CompositionResult>();
            _sortedIsotopeArray = new List<Isotope>();
            _outputOrderIsotopeArray = new List<Isotope>();

            _nullIsotope.Mass = 1.0;
            _expectedMassErrorPpm = 3.0;
            _expectedIntensityErrorPercent = 5.0;
            _0PercentFitInStddev = DefaultStddevFor0PercentFit;
            _100PercentFitInStddev = DefaultStddevFor100PercentFit;
            SdIntensityThresholdPercentTheory = 0.1; // i.e. noise at 0.1% of max peak in this fractional scan
            SdAbundanceWeightedIntensityError = true;
            SdNormalizationMode = PatternNormalizationMode.AbundanceIgnoredIfZero;
            SdCentroidAlgorithm = CentroidAlgorithm.SimpleNoiseThresholding;
            SdResolutionForSimulation = 20000;
            SdSimulationPeakShape = PeakShape.Lorentzian;
            SdAbsoluteIntensityErrors = true;
            SdAutomaticIntensityThreshold = false;
            UseParallelism = true;
            ParallelSettings = new CompositionParallelSettings();

            AutomaticDynamicRange = true;
            DynamicA0Recalibration = false;
            MsMsSignalToNoiseThreshold = 50.0;
            SFitWeight = 0.05;
            MsCoverageWeight = 0.9;
            PatternCoverageWeight = 0.0;
            MsMsCoverageWeight = 0.05;
            MsMsShiftMeasureWeight = 0.0;
            ReRankSpectralDistanceResults = false;
            SetIsotopeConsolidation = IsotopeConsolidation.Grouped;
        }

        /// <summary>
        /// A copy of this class or its contents.
        /// </summary>
        /// <param name="from">The originating class</param>
        public Composition(Composition from)
        {
            if (from == null)
            {
                throw new ArgumentNullException(nameof(from));
            }

            _massTolerance = new MassTolerance(from._massTolerance);
            _rdbLimit = new RDBLimit(from._rdbLimit);
            _useChnAlgorithm = from._useChnAlgorithm;
            _wantToUseChnAlgorithm = from._wantToUseChnAlgorithm;
            _allowNegativeAtomCounts = from._allowNegativeAtomCounts;
            _sortedIsConsistent = from._sortedIsConsistent;
            _isModified = from._isModified;
            _applyEvenOddElectronRule = from._applyEvenOddElectronRule;
            _evenElectronSpeciesOnly = from._evenElectronSpeciesOnly;
            _delimiter = from._delimiter;
            _bestFits = from._bestFits;
            _nitrogenRule = from._nitrogenRule;
            _targetMassCharge1 = from._targetMassCharge1;
            _targetMassChargeX = from._targetMassChargeX;
            _charge = from._charge;
            _originalCharge = from._originalCharge;
            _chargeDivisor = from._chargeDivisor;
            _chargeIsPositive = from._chargeIsPositive;

            _isotopeArray = new List<Isotope>();
            foreach (var i in from._isotopeArray)
            {
                _isotopeArray.Add(new Isotope(i));
            }

            // The result list is shared with the source, not copied, until either instance
            // recalculates.
            _resultList = from.ResultList;
            _sortedIsotopeArray = new List<Isotope>();
            _outputOrderIsotopeArray = new List<Isotope>();
            _nullIsotope.Mass = from._nullIsotope.Mass;
            UseParallelism = from.UseParallelism;
            AutomaticDynamicRange = from.AutomaticDynamicRange;
            _peakShapeCutoff = from._peakShapeCutoff;
            _fastCentroidMode = from._fastCentroidMode;
            _dynamicRangeLimit = from._dynamicRangeLimit;
            // Sd100 is copied before Sd0, so its setter checks against this instance's Sd0, which
            // is still 0 at that point; copying a source whose Sd100 is 0 or above throws.
            ParallelSettings = (CompositionParallelSettings)from.ParallelSettings.Clone();

            Sd0PercentFitInStddev = from.Sd0PercentFitInStddev;
            Sd100PercentFitInStddev = from.Sd100PercentFitInStddev;
            SdAbsoluteIntensityErrors = from.SdAbsoluteIntensityErrors;
            SdAbundanceData = from.SdAbundanceData;
            SdAbundanceWeightedIntensityError = from.SdAbundanceWeightedIntensityError;
            SdAbundanceWeightedMassError = from.SdAbundanceWeightedMassError;
            SdAutomaticIntensityThreshold = from.SdAutomaticIntensityThreshold;
            SdCentroidAlgorithm = from.SdCentroidAlgorithm;
            SdExpectedIntensityErrorStddev = from.SdExpectedIntensityErrorStddev;
            SdExpectedMassErrorStddev = from.SdExpectedMassErrorStddev;
            SdIntensityThresholdPercentTheory = from.SdIntensityThresholdPercentTheory;
            SdMissingPacketPenaltyMode = from.SdMissingPacketPenaltyMode;
            SdNormalizationMode = from.SdNormalizationMode;
            SdResolutionForSimulation = from.SdResolutionForSimulation;
            SdSimulationPeakShape = from.SdSimulationPeakShape;

            MsMsSignalToNoiseThreshold = from.MsMsSignalToNoiseThreshold;
            SFitWeight = from.SFitWeight;
            MsCoverageWeight = from.MsCoverageWeight;
            PatternCoverageWeight = from.PatternCoverageWeight;
            MsMsCoverageWeight = from.MsMsCoverageWeight;
            MsMsShiftMeasureWeight = from.MsMsShiftMeasureWeight;
            ReRankSpectralDistanceResults = from.ReRankSpectralDistanceResults;
            _msMsMassTolerance = new MassTolerance(from._msMsMassTolerance);
            SetIsotopeConsolidation = from.SetIsotopeConsolidation;
    }

        private class ElemCompIntermediateResult : CompositionResult
        {
            #region Properties
            /// <summary>
            ///     scaling factor needed to fit theoretical isotope pattern to measured data
            /// </summary>
            public double NormalisationFactor { get; set; }

            /// <summary>
            ///     list of theoretical/measured information
            /// </summary>
            public List<SpecialPacket> IsotopePattern { get; }

            /// <summary>
            ///     Formula based on the CompositionResult, but without any delimiter/isotope spec modifications
            /// </summary>
            public string StrippedComposition { get; set; }

            /// <summary>
            ///     Number of experimental packets with non-zero intensity in the matched packets
            /// </summary>
            public int MeasuredNonZeroIntensityPackets { get; set; }

            #endregion

            #region CTor
            /// <summary>
            ///     Create a new instance of the class
            /// </summary>
            public ElemCompIntermediateResult()
            {
                IsotopePattern = new List<SpecialPacket>(3);
                Formula = string.Empty;
                StrippedComposition = string.Empty;
            }
            #endregion
        }

        #region Methods affecting settings

        /// <summary>
        ///     Set the available isotopes for compositional analysis based off an element list
        /// </summary>
        /// <param name="elementsWithIsotopes">source of isotope information</param>
        /// <param name="elementTable">definition of isotope information</param>
        internal void SetElements(List<ElementWithIsotopes> elementsWithIsotopes, IElementTable elementTable)
        {
            ClearIsotopeList();
            foreach (var item in elementsWithIsotopes)
            {
                if (item.IsRelative)
                {
                    AddIsotope(Isotope.FromSymbol(elementTable, item.Mnemonic, item.NominalMass, item.MinOccurrence,
                      item.MaxOccurrence));
                }
                else
                {
                    AddIsotope(Isotope.FromSymbol(elementTable, item.Mnemonic, item.NominalMass, (int)item.MinOccurrence,
                      (int)item.MaxOccurrence));
                }
            }
        }

        /// <summary>
        ///     Add an isotope to isotopeArray
        /// </summary>
        /// <param name="isotope">isotope to add to the list of possible isotopes</param>
        /// <returns>indication of success</returns>
        public bool AddIsotope(Isotope? isotope)
        {
            if (isotope == null)
            {
                return false;
            }

            // A duplicate is replaced in place by a fresh copy rather than added again; the method
            // still reports success.
            if (!IsotopeIsInList(isotope))
            {
                var element = new Isotope(isotope);
                _isotopeArray.Add(element);
                _isModified = true;
                _sortedIsConsistent = false;
            }

            return true;
        }

        /// <summary>
        ///     Delete a single element from the list of isotopes.
        /// </summary>
        /// <param name="toRemove">which isotope to remove</param>
        /// <returns>whether the isotope was removed</returns>
        public bool RemoveIsotope(Isotope toRemove)
        {
            if (_isotopeArray.Remove(toRemove))
            {
                _isModified = true;
                _sortedIsConsistent = false;
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Delete all isotopes from the current class
        /// </summary>
        public void ClearIsotopeList()
        {
            _isotopeArray.Clear();
            _isModified = true;
            _sortedIsConsistent = false;
        }

        /// <summary>
        ///     Gets or sets the Nitrogen Rule to be used when calculating composition.
        /// </summary>
        /// <value>The nitrogen rule.</value>
        public NitrogenRule NitrogenRuleUsed
        {
            get => _nitrogenRule;
            set => _nitrogenRule = value;
        }


        /// <summary>
        ///     Sets the odd/even/noRule flags depending on the value of the NitrogenRule property
        /// </summary>
        private void SetNitrogenRule()
        {
            switch (_nitrogenRule)
            {
                case NitrogenRule.EvenElectron:
                    _applyEvenOddElectronRule = true;
                    _evenElectronSpeciesOnly = true;
                    break;
                case NitrogenRule.EvenValence:
                    _applyEvenOddElectronRule = true;
                    _evenElectronSpeciesOnly = false;
                    break;
                case NitrogenRule.InfoOnly:
                    _applyEvenOddElectronRule = false;
                    _evenElectronSpeciesOnly = true;
                    break;
            }
        }
        #endregion

        #region Methods - Locate Composition

        /// <summary>
        ///     Calculate best fit composition for the mass supplied
        /// </summary>
        /// <param name="mass">mass to find composition - expected as m/z or MH+ for ions</param>
        /// <returns>indication of success</returns>
        public bool CalculateComposition(double mass)
        {
            // Select the initial mass
            var init = SetInitMass();
            SetNitrogenRule();

            // A mass below 0.01 in either sign is treated as no mass at all; the call returns
            // false before any search, leaving the previous result list untouched.
            if (Math.Abs(mass) < 0.01)
            {
                return false;
            }

            if (_isotopeArray.Count == 0)
            {
                return false;
            }

            _targetMassChargeX = mass;
            // Fixes the order of steps: SetInitMass must run first, because it sets _chargeDivisor
            // used here. For m/z 300.5 at charge 2 the singly charged target becomes 601.0.
            _targetMassCharge1 = mass * _chargeDivisor;

            // Sort the list of isotopes
            if (!_sortedIsConsistent)
            {
                // SortList must run after _targetMassCharge1 is set, because SortIsotopeList ranks
                // isotopes by their count window at that mass.
                SortList();
            }

            MassTolerance massTolWk = new MassTolerance(_massTolerance);
            if (massTolWk.Mode != ToleranceMode.Ppm)
            {
                // Amu and mmu tolerances are absolute in m/z, so they are widened by the charge to
                // stay valid on the singly charged mass; ppm is relative and needs no scaling.
                // Example: 0.005 amu at charge 3 becomes 0.015.
                massTolWk.Value = massTolWk.Value * Math.Max(1, Math.Abs(_charge));
            }

            // Find possible compositions
            var ccomp = new CombinatorialComposition(_targetMassChargeX, _bestFits, _rdbLimit, _sortedIsotopeArray,
              _targetMassCharge1, massTolWk, _useChnAlgorithm, _isotopeC, _isotopeH, _applyEvenOddElectronRule,
              _evenElectronSpeciesOnly, _chargeDivisor, _charge, _outputOrderIsotopeArray, _allowNegativeAtomCounts)
            {
                UseParallelCode = UseParallelism,
                ParallelSettings = ParallelSettings
            };
            // Replaces _resultList with a new list, so results of an earlier call are dropped, and
            // any copy made by the copy constructor keeps the old list.
            _resultList = ccomp.Analyze(init, 1.0);
            return true;
        }

        /// <summary>
        ///     Sort isotope list to put carbon, hydrogen, and oxygen at the front of the list.
        /// </summary>
        private void SortList()
        {
            int max = CreateChnArray();
            SortIsotopeList(max);
            int count;

            for (int i = 0; i < max; i++)
            {
                // Marks every isotope free again so Search can pick them for output order;
                // SortIsotopeList has already taken its own copy of the order.
                _isotopeArray[i]._free = true;
            }

            _outputOrderIsotopeArray.Clear();
            var svi = new List<Isotope>();
            // Output order is C, H, O, N, then the rest alphabetically, each group by nominal
            // mass.
            Search("C", _isotopeArray, ref svi);
            if (svi.Count > 0)
            {
                _outputOrderIsotopeArray.AddRange(svi);
                svi.Clear();
            }

            Search("H", _isotopeArray, ref svi);
            if (svi.Count > 0)
            {
                _outputOrderIsotopeArray.AddRange(svi);
                svi.Clear();
            }

            Search("O", _isotopeArray, ref svi);
            if (svi.Count > 0)
            {
                _outputOrderIsotopeArray.AddRange(svi);
                svi.Clear();
            }

            Search("N", _isotopeArray, ref svi);
            if (svi.Count > 0)
            {
                _outputOrderIsotopeArray.AddRange(svi);
                svi.Clear();
            }

            do
            {
                // Empty name means take the alphabetically lowest free symbol; the loop ends when
                // no free isotope is left.
                Search(string.Empty, _isotopeArray, ref svi);
                count = svi.Count;
                if (count > 0)
                {
                    _outputOrderIsotopeArray.AddRange(svi);
                    svi.Clear();
                }

            } while (count > 0);
        }


        /// <summary>
        ///     Create a list of C, H, O
        /// </summary>
        /// <returns>number of isotopes passed to the system to work with</returns>
        private int CreateChnArray()
        {
            Isotope? isotopeC = null, isotopeH = null, isotopeN = null;

            var isotopeCount = _isotopeArray.Count;

            // While searching, determine if C, H, N are all in isotope list
            for (int i = 0; i < isotopeCount; i++)
            {
                Isotope isotope = _isotopeArray[i];
                isotope._free = true;

                // Only the first C-12, H-1 and N-14 entries are used; symbols match ignoring case.
                if (isotopeC == null && isotope.NominalMass == IntegerMassOfC &&
                  string.Compare(isotope.Symbol, "C", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    isotopeC = isotope;
                }

                if (isotopeH == null && isotope.NominalMass == IntegerMassOfH &&
                  string.Compare(isotope.Symbol, "H", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    isotopeH = isotope;
                }

                if (isotopeN == null && isotope.NominalMass == IntegerMassOfN &&
                  string.Compare(isotope.Symbol, "N", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    isotopeN = isotope;
                }
            }

            // Determine whether we'll be doing CHN algorithm.
            if (_wantToUseChnAlgorithm)
            {
                if (isotopeH != null && isotopeC != null)
                {
                    _useChnAlgorithm = true;
                    // C and H are not free, so they stay out of the sorted isotope list and are
                    // handled by the CHN path instead.
                    isotopeH._free = false;
                    isotopeC._free = false;
                }
                else
                {
                    // CHN needs both C and H; without either, both are cleared and the general
                    // search is used.
                    isotopeH = isotopeC = null;
                    _useChnAlgorithm = false;
                }
            }
            else
            {
                _useChnAlgorithm = false;
            }

            _isotopeH = isotopeH;
            _isotopeC = isotopeC;
            _isotopeN = isotopeN;
            return (isotopeCount);
        }

        /// <summary>
        ///     Create a list of elements sorted by their wdo values
        /// </summary>
        /// <param name="max">elements up to this value are considered</param>
        private void SortIsotopeList(int max)
        {
            int wdo;
            _sortedIsotopeArray.Clear();

            for (int i = 0; i < max; i++)
            {
                int wdo_dum = 1000000;
                Isotope? lowElement = null;
                for (int j = 0; j < max; j++)
                {
                    Isotope s = _isotopeArray[j];

                    if (s._free)
                    {
                        // Isotopes with the narrowest count window at the target mass come first;
                        // the sentinel 1000000 means any wider window is never picked.
                        wdo = s.GetIsotopeHighLimit(_targetMassCharge1) - s.GetIsotopeLowLimit(_targetMassCharge1);

                        if (wdo < wdo_dum)
                        {
                            wdo_dum = wdo;
                            lowElement = s;
                        }
                    }
                }

                if (lowElement != null)
                {
                    _sortedIsotopeArray.Add(lowElement);
                    lowElement._free = false;
                }
            }

            if (_sortedIsotopeArray.Count == 0)
            {
                // With no free isotope, a placeholder of mass 1.0 keeps the list non-empty for the
                // search.
                _sortedIsotopeArray.Add(_nullIsotope);
            }
        }

        /// <summary>
        ///     Move all matching isotopes to the sorted list
        /// </summary>
        /// <param name="isotopeName">name of the isotope to search for</param>
        /// <param name="isotopeArray">the list to search in</param>
        /// <param name="sortedIsotopes">the list to put the results in</param>
        private void Search(string isotopeName, List<Isotope> isotopeArray, ref List<Isotope> sortedIsotopes)
        {
            string minName;
            int max = isotopeArray.Count;
            Isotope tmpIsotope;

            sortedIsotopes.Clear();
            if (isotopeName.Length == 0)
            {
                minName = "ZZZ";
                for (int i = 0; i < max; i++)
                {
                    tmpIsotope = _isotopeArray[i];

                    if (tmpIsotope._free && string.Compare(tmpIsotope.Symbol, minName, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        minName = tmpIsotope.Symbol;
                    }
                }

                // ZZZ is a sentinel meaning no free isotope remains; symbols that sort at or after
                // it are never chosen here.
                if (minName == "ZZZ") return;
            }
            else
            {
                minName = isotopeName;
            }

            for (int j = 0; j < max; j++)
            {
                tmpIsotope = _isotopeArray[j];

                if (tmpIsotope._free)
                {
                    if (string.Compare(tmpIsotope.Symbol, minName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        tmpIsotope._free = false;
                        sortedIsotopes.Add(tmpIsotope);
                    }
                }
            }

            sortedIsotopes.Sort(Isotope.CompareNominalMasses);
        }

        /// <summary>
        ///     Calculate composition to match the measured data.
        /// </summary>
        /// <param name="mass">Measured mass</param>
        /// <param name="centroidMass">Array of masses to use</param>
        /// <param name="centroidIntensity">Array of intensities to use</param>
        /// <param name="elementTable">Element/Isotope database to use</param>
        /// <param name="resolutionFullWidthHalfHeight">expected resolution of the components</param>
        /// <returns>indication of success</returns>
        public bool CalculateSmartComposition(double mass, double[] centroidMass, double[] centroidIntensity,
            ElementTableBase elementTable, double resolutionFullWidthHalfHeight)
        {
            if (centroidMass == null)
            {
                throw new ArgumentNullException(nameof(centroidMass));
            }

            if (centroidIntensity == null)
            {
                throw new ArgumentNullException(nameof(centroidIntensity));
            }

            var offset = 0;
            SetElementTable(elementTable);

            var s = new Simulation
            {
                CentroidAlgorithm = CentroidAlgorithm.SimpleNoiseThresholding,
                IntensityThresholdPercentTheoryInternal = _intensityThresholdPercentTheoryInternal
            };

            if (_measuredCentroids != null)
            {
                _measuredCentroids.Clear();
            }
            else
            {
                _measuredCentroids = new List<SimplePacket>(10);
            }

            foreach (var item in centroidMass)
            {
                var c = new SimplePacket { Mass = item, Intensity = centroidIntensity[offset++] };
                _measuredCentroids.Add(c);
            }

            SetSimulationParameters(s, mass, resolutionFullWidthHalfHeight);

            var ret = CalculateComposition(mass);

            _intermediateResultsList = new ArrayList(10);
            foreach (CompositionResult item in ResultList)
            {
                // The stripped formula is set before CopyTo, so CopyTo must not overwrite it for
                // simulation to use the bare formula.
                var intermediateResult = new ElemCompIntermediateResult
                {
                    StrippedComposition = RemoveDotsAndIsoSpecifier(item.Formula)
                };
                item.CopyTo(intermediateResult);
                CalculateIsotopePattern(s, intermediateResult);
                CalculateFilteredCentroids(intermediateResult);
                CalculateNormAndFit(intermediateResult);
                _intermediateResultsList.Add(intermediateResult);
            }

            KickOutCandidatesWithPoorFits();

            CreateFinalResultsList();

            return ret;
        }

        /// <summary>
        ///     Set the initial mass of the probe
        /// </summary>
        /// <returns>the startpoint mass</returns>
        private double SetInitMass()
        {
            double init;
            // SetInitMass also sets _chargeDivisor, which CalculateComposition reads right after,
            // so it must run before the target masses are derived.
            if ((int)_charge == 0)
            {
                init = 0;
                _chargeDivisor = 1;
            }
            else
            {
                _chargeDivisor = Math.Abs(_charge);
                // The electron mass times the charge; for positive ions it is subtracted (an
                // electron is lost), for negative ions added. A fractional charge below 1 counts
                // as zero because of the integer cast.
                init = 0.0005484 * _charge;
            }

            if (_chargeIsPositive)
            {
                init = -init;
            }

            return (init);
        }

        /// <summary>
        ///     Search for the isotope that equals isotope and replace it with a copy
        /// </summary>
        /// <param name="isotope">isotope to find and replace</param>
        /// <returns>indication of success</returns>
        private bool IsotopeIsInList(Isotope isotope)
        {
            bool ret = false;
            int max, i;
            Isotope? iso;
            max = _isotopeArray.Count;
            for (i = 0; i < max; i++)
            {
                iso = _isotopeArray[i];

                // Equality here uses the Isotope equality operator, which may be reference or
                // value equality depending on that type.
                if (iso != null && iso == isotope)
                {
                    _isotopeArray.RemoveAt(i);
                    iso = new Isotope(isotope);
                    _isotopeArray.Insert(i, iso);
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        ///     Calculate the tolerance window used to filter candidate compositions based on isotope patterns.
        /// </summary>
        private void SetIsotopeToleranceWindows()
        {
            double tolWdoMin = 100;
            double tolWdoMax = 0;
            string symbol;

            foreach (var item in _isotopeArray)
            {
                symbol = item.Symbol;

                int elemIndex = _elementTableInUse.FindElement(symbol);
                // Weights[i][0] holds the isotope count for the element, so only elements with
                // more than one isotope can contribute a second-isotope defect.
                if (elemIndex > -1 && _elementTableInUse.Weights[elemIndex][0] > 1.0)
                {
                    //> Get WDO for the most common element
                    GetMassAndAbundanceOfIsotopeX(_elementTableInUse, elemIndex, 0, out var massFirst, out _);

                    //> Get WDO for the 2nd most common element
                    GetMassAndAbundanceOfIsotopeX(_elementTableInUse, elemIndex, 1, out var massSecond, out var abundSecond);

                    //> compare each if first and second elements exist for the element
                    if (abundSecond > 0.0001)
                    {
                        // Mass defect of the second isotope beyond one nominal unit; the bound
                        // pair treats it as how far a shifted isotope peak can drift from the
                        // integer spacing.
                        double masswdoElem = massSecond - massFirst - 1.0;

                        if (masswdoElem > tolWdoMax)
                        {
                            tolWdoMax = masswdoElem;
                        }

                        if (masswdoElem < tolWdoMin)
                        {
                            tolWdoMin = masswdoElem;
                        }
                    }
                }
            }

            // Low and high windows are swapped on purpose: a positive mass defect widens the lower
            // bound and a negative one widens the upper bound. With no element that has a second
            // isotope above 0.0001 abundance, both stay at 0 and -100, so the high window becomes
            // -100 per isotope step.
            _tolWdoLowForCandidatePatterns = tolWdoMax;
            _tolWdoHighForCandidatePatterns = -tolWdoMin;
        }


        /// <summary>
        ///     Look for the isotopic mass of an element at a nominal offset from its lightest isotope
        /// </summary>
        /// <param name="elementTableInUse">where to find the mass and abundance info</param>
        /// <param name="elemIdx">which element is being checked</param>
        /// <param name="offset">nominal mass offset from the lightest isotope to search for</param>
        /// <param name="mass">result: mass of the isotope meeting the offset restriction</param>
        /// <param name="abund">result: abundance of the isotope meeting the offset restriction</param>
        private static void GetMassAndAbundanceOfIsotopeX(ElementTableBase elementTableInUse, int elemIdx, int offset, out double mass, out double abund)
        {
            int maxIdx;

            double low_dum = 1000;
            mass = 0.0;
            abund = 0.0;

            //>find lowest mass for selected element
            for (maxIdx = 1; maxIdx <= (int)elementTableInUse.Weights[elemIdx][0]; maxIdx++)
            {
                if (elementTableInUse.Weights[elemIdx][maxIdx] < low_dum)
                {
                    low_dum = elementTableInUse.Weights[elemIdx][maxIdx];
                }
            }

            for (maxIdx = 1; maxIdx <= (int)elementTableInUse.Weights[elemIdx][0]; maxIdx++)
            {
                // Rounds masses to nominal values by adding 0.5 before the integer cast, so an
                // offset of 1 finds the isotope one nominal mass above the lightest. Leaves mass
                // and abund at 0 when none matches.
                if ((int)(elementTableInUse.Weights[elemIdx][maxIdx] + 0.5) == (int)(low_dum + 0.5) + offset)
                {
                    mass = elementTableInUse.Weights[elemIdx][maxIdx];
                    abund = elementTableInUse.Abundances[elemIdx][maxIdx];
                    break;
                }
            }
        }

        /// <summary>
        ///     Get how much lower than the measured mass a theoretical mass should be to be included in the candidates
        /// </summary>
        /// <param name="mass">highest isotope mass studied in this pattern</param>
        /// <param name="isotope">offset from standard isotopomer</param>
        /// <returns>mass tolerance limit</returns>
        public double GetLowerToleranceWindowForIsotopePattern(double mass, int isotope)
        {
            double massTolerance = 0.0;
            if (MassTolerance.Mode == ToleranceMode.Amu)
            {
                massTolerance = MassTolerance.Value;
            }
            else if (MassTolerance.Mode == ToleranceMode.Mmu)
            {
                massTolerance = (MassTolerance.Value) / 1000.0;
            }
            else if (MassTolerance.Mode == ToleranceMode.Ppm)
            {
                massTolerance = (MassTolerance.Value * mass) / 1000000.0;
            }

            // The isotope shift is capped at 2, so peaks three or more nominal masses above the
            // first get no wider window than the second isotope peak.
            return massTolerance + _tolWdoLowForCandidatePatterns * Math.Min(2, isotope);
        }

        /// <summary>
        ///     Get how much higher than the measured mass a theoretical mass should be to be included in the candidates
        /// </summary>
        /// <param name="mass">highest isotope mass studied in this pattern</param>
        /// <param name="isotope">offset from standard isotopomer</param>
        /// <returns>mass tolerance limit</returns>
        public double GetUpperToleranceWindowForIsotopePattern(double mass, int isotope)
        {
            double massTolerance = 0.0;

            if (MassTolerance.Mode == ToleranceMode.Amu)
            {
                massTolerance = MassTolerance.Value;
            }
            else if (MassTolerance.Mode == ToleranceMode.Mmu)
            {
                massTolerance = (MassTolerance.Value) / 1000.0;
            }
            else if (MassTolerance.Mode == ToleranceMode.Ppm)
            {
                massTolerance = (MassTolerance.Value * mass) / 1000000.0;
            }

            return massTolerance + _tolWdoHighForCandidatePatterns * Math.Min(2, isotope);
        }

        /// <summary>
        ///     Change the element table to use
        /// </summary>
        /// <param name="elementTable">which element table to use</param>
        public void SetElementTable(ElementTableBase elementTable)
        {
            _elementTableInUse = elementTable;

            SetIsotopeToleranceWindows();
        }

        /// <summary>
        ///     Sets up the simulation parameters based on the target mass and resolution.
        /// </summary>
        /// <param name="simulation">Simulation parameters to study</param>
        /// <param name="myMass">Mass to use for the calculations</param>
        /// <param name="resInFwhh">Minimum Resolution Expired</param>
        private void SetSimulationParameters(Simulation simulation, double myMass, double resInFwhh)
        {
            ToleranceMode massToleranceMode = MassTolerance.Mode;

            // A resolution near zero means none was given, so the peak width is taken as twice the
            // mass tolerance. Example: 5 ppm at mass 400 gives a width of 0.004.
            if (resInFwhh < 0.000001)
            {
                if (massToleranceMode == ToleranceMode.Amu)
                {
                    _resInFwhh = MassTolerance.Value * 2.0;
                }
                else if (massToleranceMode == ToleranceMode.Mmu)
                {
                    _resInFwhh = MassTolerance.Value * .002;
                }
                else
                {
                    _resInFwhh = 2.0 * MassTolerance.Value * myMass / 1000000.0;
                }
            }
            else if (resInFwhh > 100.0)
            {
                // Values above 100 are read as resolving power and turned into a peak width; at
                // mass 500 and resolution 25000 this gives 0.02. Smaller values are taken as a
                // width already.
                _resInFwhh = myMass / resInFwhh;
            }
            else
            {
                _resInFwhh = resInFwhh;
            }

            // Caps the peak width at 0.5 so the simulated resolving power never falls below twice
            // the mass.
            _resInFwhh = Math.Min(0.5, _resInFwhh);

            simulation.AddWater = false;
            simulation.Charge = (int)Charge;
            simulation.ChargeWidth = 0;
            simulation.IsPeptide = false;
            simulation.PeakShape = PeakShape.Lorentzian;
            simulation.ResolvingPower = (int)(myMass / _resInFwhh);
            simulation.SamplesPerPeak = 8;
            simulation.ValleyDefinition = ValleyDefinition.ThreeSigma;
            simulation.Style = Simulation.OutputStyle.Centroid;
            simulation.ExponentialScan = true;
        }

        /// <summary>
        ///     Remove delimiter/Isotopomer specification from the formula
        /// </summary>
        /// <param name="input">string to remove formatting from</param>
        /// <returns>bare string</returns>
        private static string RemoveDotsAndIsoSpecifier(string input)
        {
            var inFormula = new StringBuilder(input);
            var inBrackets = false;
            var writePos = 0;

            foreach (var test in input)
            {
                if (test == '[')
                {
                    inBrackets = true;
                }
                else
                {
                    if (test == ']')
                    {
                        inBrackets = false;
                    }
                    else
                    {
                        // Drops the delimiter and everything between square brackets, so the
                        // simulator gets a bare formula. Writing into the same builder is fine
                        // because the write position never passes the read position.
                        if (test != DefaultDelimiter && !inBrackets)
                        {
                            inFormula[writePos++] = test;
                        }
                    }
                }
            }

            inFormula.Length = writePos;
            return inFormula.ToString();
        }

        /// <summary>
        ///     Run a simulation of the aggregate pattern and put the results in entry.IsotopePattern
        /// </summary>
        /// <param name="s">simulation to run</param>
        /// <param name="entry">entry with IsotopePattern to populate</param>
        private static void CalculateIsotopePattern(Simulation s, ElemCompIntermediateResult entry)
        {
            s.FormulaToSimulate = entry.StrippedComposition;
            var results = s.Simulate();
            var resLen = results.Length;

            for (var i = 0; i < resLen; i++)
            {
                var sp = new SpecialPacket
                {
                    MassTheory = results[i].Mass,
                    IntensityTheory = results[i].Abundance
                };
                entry.IsotopePattern.Add(sp);
            }
        }

        /// <summary>
        ///     Compile a list of theoretical and experimental results for the Element Composition data.
        /// </summary>
        /// <param name="entry">entry to merge theoretical and experimental data</param>
        private void CalculateFilteredCentroids(ElemCompIntermediateResult entry)
        {
            var first = false;
            double firstMass = 0;
            int measCount;

            entry.MeasuredNonZeroIntensityPackets = 0;
            measCount = _measuredCentroids.Count;

            foreach (var item in entry.IsotopePattern)
            {
                if (!first)
                {
                    first = true;
                    firstMass = item.MassTheory;
                }

                var align = item.MassTheory;
                // Nominal isotope index relative to the first simulated peak, rounded; it selects
                // how much mass-defect allowance the window gets.
                var shift = (int)(align - firstMass + 0.5);

                double lowerBound = GetLowerToleranceWindowForIsotopePattern(align, shift);
                double upperBound = GetUpperToleranceWindowForIsotopePattern(align, shift);

                var realLowerBound = align - lowerBound;
                var realUpperBound = align + upperBound;

                for (int i = 0; i < measCount; i++)
                {
                    SimplePacket measuredPacket = _measuredCentroids[i];

                    var mmass = measuredPacket.Mass;
                    var mintensity = measuredPacket.Intensity;

                    // Measured centroids must be in ascending mass order, because the scan stops
                    // at the first peak above the window.
                    if (mmass >= realLowerBound && mmass <= realUpperBound)
                    {
                        item.MassMeasured += mmass * mintensity;
                        item.IntensityMeasured += mintensity;
                    }

                    else if (mmass > realUpperBound)
                    {
                        // A peak is only counted once a measured mass above its window is seen; if
                        // the window reaches past the last measured centroid the
                        // intensity-weighted mass is never divided and the packet is not counted.
                        if (item.IntensityMeasured <= 0)
                        {
                            break;
                        }

                        item.MassMeasured = item.MassMeasured / item.IntensityMeasured;
                        entry.MeasuredNonZeroIntensityPackets++;
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///     Normalize the packets to get an accurate fit score for the compositions
        /// </summary>
        /// <param name="entry">entry to normalize</param>
        private static void CalculateNormAndFit(ElemCompIntermediateResult entry)
        {
            double maxInt = 0;
            double maxIntTheory = 0;
            double normal;
            double error;
            double sqrDev;
            double normalizedTheorySum;
            double massErrorDa;
            double massDev;

            // Both fits are set to 100 here but are overwritten by the calculation below, which
            // still runs.
            if (entry.MeasuredNonZeroIntensityPackets < 1)
            {
                entry.PatternFit = 100;
                entry.CombinedFit = 100;
            }

            double numerator = 0.0;
            double denominator = 0.0;

            foreach (var item in entry.IsotopePattern)
            {
                numerator += item.IntensityMeasured * item.IntensityTheory;
                denominator += item.IntensityTheory * item.IntensityTheory;

                if (item.IntensityMeasured > maxInt)
                {
                    maxInt = item.IntensityMeasured;
                }

                if (item.IntensityTheory > maxIntTheory)
                {
                    maxIntTheory = item.IntensityTheory;
                }
            }

            // Least-squares scale that best maps the theoretical intensities onto the measured
            // ones: sum(m*t)/sum(t*t). An empty pattern gives 0/0, which is NaN.
            normal = numerator / denominator;
            entry.NormalisationFactor = normal;
            error = 0;
            sqrDev = 0;
            normalizedTheorySum = 0;

            foreach (var item in entry.IsotopePattern)
            {
                // compare experimental and theoretical
                double diff = item.IntensityMeasured - normal * item.IntensityTheory;
                sqrDev += diff * diff;
                error += Math.Abs(diff);
                normalizedTheorySum += item.IntensityTheory * normal;
            }

            if (normal <= 0 || normalizedTheorySum <= 0)
            {
                entry.PatternFit = 100;
            }
            else
            {
                // Relative RMS-like deviation in percent, capped at 100; lower means a better fit.
                entry.PatternFit = Math.Min(100, Math.Sqrt(sqrDev) * 100.0 / normalizedTheorySum);
            }

            massDev = entry.Mass / 1000.0;
            massErrorDa = entry.DeltaMass * 1000.0;
            // Combines mass error in mDa, floored at mass/1000, with the pattern fit floored at 1.
            // Example: mass 500, error 0.002 Da gives max(2, 0.5) * max(1, fit).
            entry.CombinedFit = (Math.Max(Math.Abs(massErrorDa), massDev) * Math.Max(1.0, entry.PatternFit));
            entry.CombinedFit = Math.Min(100, entry.CombinedFit);
        }

        /// <summary>
        ///     Remove candidates that have no isotope pattern
        /// </summary>
        private void KickOutCandidatesWithPoorFits()
        {
            var i = 0;

            // Index only advances when nothing is removed, so the item that slides into the freed
            // slot is still checked.
            while (i < _intermediateResultsList.Count)
            {
                if (((ElemCompIntermediateResult)_intermediateResultsList[i]).IsotopePattern.Count < 1)
                {
                    _intermediateResultsList.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        ///     Merge and validate final list
        /// </summary>
        private void CreateFinalResultsList()
        {
            var stc1 = new MyFinalResultComparer();
            _intermediateResultsList.Sort(stc1);

            _resultList = new LinkedList<CompositionResult>();

            foreach (var item in _intermediateResultsList)
            {
                _resultList.AddLast((CompositionResult)item);
            }
        }
        #endregion

        #region Spectral Distance Methods and Fields



        /// <summary>
        ///     Expected mass error of a formula in ppm
        /// </summary>
        public double SdExpectedMassErrorStddev
        {
            get => _expectedMassErrorPpm;
            set => _expectedMassErrorPpm = value;
        }

        /// <summary>
        ///     Expected error in intensity in percent.
        ///     All intensities will be normalised to 100, so this value is in the absolute range 0 - 100.
        /// </summary>
        public double SdExpectedIntensityErrorStddev
        {
            get => _expectedIntensityErrorPercent;
            set => _expectedIntensityErrorPercent = value;
        }

        /// <summary>
        ///     Distance associated with a zero fit, defaults to 1
        /// </summary>
        public double Sd0PercentFitInStddev
        {
            get => _0PercentFitInStddev;
            set => _0PercentFitInStddev = value;
        }

        /// <summary>
        ///     Distance associated with a perfect fit, defaults to 0
        /// </summary>
        public double Sd100PercentFitInStddev
        {
            get => _100PercentFitInStddev;
            set
            {
                _100PercentFitInStddev = value;
                // The setter stores the value before checking it, so after the exception the
                // invalid value remains set. Sd0PercentFitInStddev has no matching check, so
                // setting it lower afterwards is not caught.
                if (_100PercentFitInStddev >= _0PercentFitInStddev)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), Resources.IncorrectFitStddev);
                }
            }
        }

        /// <summary>
        ///     Intensity threshold of how strong a peak must be to be detected,
        ///     expressed as a percentage of the highest peak in the spectrum.
        /// </summary>
        public double SdIntensityThresholdPercentTheory
        {
            get => _intensityThresholdPercentTheory;
            set => _intensityThresholdPercentTheory = value;
        }

        /// <summary>
        ///     Resolution of the instrument, in the range 10000 to 60000
        /// </summary>
        public int SdResolutionForSimulation { get; set; }

        /// <summary>
        ///     Abundance information on the elements and isotopes to use in the calculation.
        /// </summary>
        [XmlIgnore]
        public IElementTable SdAbundanceData { get; set; }

        /// <summary>
        ///     Indicates whether intensity difference is weighted with abundance of element
        /// </summary>
        public bool SdAbundanceWeightedIntensityError
        {
            get => _intensityErrorAbundanceWeighted;
            set => _intensityErrorAbundanceWeighted = value;
        }

        /// <summary>
        ///     Indicates whether mass difference is weighted with abundance of element
        /// </summary>
        public bool SdAbundanceWeightedMassError
        {
            get => _massErrorAbundanceWeighted;
            set => _massErrorAbundanceWeighted = value;
        }

        /// <summary>
        ///     Indicates whether intensity error is defined based on absolute intensity units.
        ///     True: The spectrum is intensity-normalized and the intensity difference is simply the absolute intensity
        ///           difference between experimental and theoretical data (in absolute intensity units)
        ///     False: The intensity difference is expressed in a fraction of the theoretical intensity
        /// </summary>
        public bool SdAbsoluteIntensityErrors
        {
            get => _absoluteIntensityErrors;
            set => _absoluteIntensityErrors = value;
        }

        /// <summary>
        ///     Indicates whether the intensity threshold should be automatically determined from the input noise.
        /// </summary>
        public bool SdAutomaticIntensityThreshold { get; set; }

        /// <summary>
        ///     <para>Sets or gets the value indicating how the isotope pattern is normalized before evaluation.</para>
        ///     <para>
        ///     Can be to the intensity of the 1st isotopomer (MonoMassOnly), to the 2nd most abundant isotopomer peak
        ///     (AbundanceIgnoredIfZero), to the highest peak, to the sum of all isotope peaks.
        ///     </para>
        /// </summary>
        public PatternNormalizationMode SdNormalizationMode
        {
            get => _normalisationMode;
            set => _normalisationMode = value;
        }

        /// <summary>
        ///     Sets or gets the value indicating how the missing packets should be treated
        ///     This value controls whether and how a penalty is introduced for missing isotopomer peaks,
        ///     i.e. peaks predicted by the theoretical isotope pattern, but missing in the experimental data
        /// </summary>
        public MissingPacketPenaltyMode SdMissingPacketPenaltyMode
        {
            get => _missingPacketPenaltyMode;
            set => _missingPacketPenaltyMode = value;
        }

        /// <summary>
        ///     Sets or gets the value indicating the peak centroiding algorithm to be used for the theoretical isotope pattern.
        /// </summary>
        public CentroidAlgorithm SdCentroidAlgorithm { get; set; }

        /// <summary>
        ///     Sets or gets the value indicating the peak shape to be used for simulating the high-resolution spectrum of the
        ///     theoretical isotope pattern.
        /// </summary>
        public PeakShape SdSimulationPeakShape
        {
            get => _simulationPeakShape;
            set => _simulationPeakShape = value;
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Gets or sets the mass tolerance used in the MS/MS matching process
        /// </summary>
        public MassTolerance MsMsMassTolerance
        {
            get => _msMsMassTolerance;
            set => _msMsMassTolerance = value;
        }

        /// <summary>
        ///     Gets or sets the charge state of the precursor (not necessarily the overall charge state)
        /// </summary>
        public int MsMsCharge { get; set; }

        /// <summary>
        ///     Noise S/N threshold for the MS/MS calculations
        /// </summary>
        public double MsMsSignalToNoiseThreshold { get; set; }

        /// <summary>
        ///     Minimum S-fit score value required to generate MS/MS score for the formula
        /// </summary>
        public double MsMsSFitCutoff { get; set; }

        /// <summary>
        ///     Gets or sets the flag to see if isotope peaks with very similar mass should be consolidated
        /// </summary>
        public IsotopeConsolidation SetIsotopeConsolidation { get; set; }

        /// <summary>
        ///     S-Fit weight value used to calculate Combined Fit Score
        /// </summary>
        public double SFitWeight { get; set; }

        /// <summary>
        ///     Matched MS coverage weight value used to calculate Combined Fit Score
        /// </summary>
        public double MsCoverageWeight { get; set; }

        /// <summary>
        ///     Coverage of theoretical isotope pattern weight value used to calculate Combined Fit Score
        /// </summary>
        public double PatternCoverageWeight { get; set; }

        /// <summary>
        ///     Matched MS/MS coverage weight value used to calculate Combined Fit Score
        /// </summary>
        public double MsMsCoverageWeight { get; set; }

        /// <summary>
        ///     MS/MS distance measure weight value used to calculate Combined Fit Score
        /// </summary>
        public double MsMsShiftMeasureWeight { get; set; }

        /// <summary>
        ///     Gets or sets a flag to check whether the spectral distance calculated values needed to be re ranked using spectral
        ///     fit, theoretical pattern coverage, experimental MS coverage and MS coverage.
        /// </summary>
        public bool ReRankSpectralDistanceResults { get; set; }

        /// <summary>
        ///     Gets or sets the object to be used to calculate MSMS score for the formulas.
        /// </summary>
        private MsMsFormula MsMsFormula { get; set; }

        /// <summary>
        ///     Gets or sets shape creation delegate that calls Xcalibur
        /// </summary>
        [XmlIgnore]
        public IProfileCreator ProfileCreator { get; set; }

        /// <summary>
        ///     m/z of the precursor peak used in the spectral distance calculation
        /// </summary>
        private double InputMass { get; set; }

        /// <summary>
        ///     Signal intensity of the precursor peak used in the spectral distance calculation
        /// </summary>
        private double InputIntensity { get; set; }

        /// <summary>
        ///     Noise estimate of the spectrum around the precursor peak used in the spectral distance calculation
        /// </summary>
        private double InputNoise { get; set; }


        /// <summary>
        ///     Calculate the composition
        /// </summary>
        /// <param name="inputMass">the mass of interest</param>
        /// <param name="inputIntensity">The intensity at the mass of interest</param>
        /// <param name="inputNoise">The noise of the displayed peak.</param>
        /// <param name="centroidMass">Peak masses</param>
        /// <param name="centroidIntensity">Peak intensities</param>
        /// <param name="sliceOffset">Will be added to indexes in the OriginalDataIndex of the SpecialPacket class(essentially size 3 packet))</param>
        /// <returns>Indication of whether the composition search was successful</returns>
        public bool CalculateSpectralDistance(double inputMass, double inputIntensity, double inputNoise,
      double[] centroidMass, double[] centroidIntensity, int sliceOffset = 0)
        {
            if (inputMass <= 0.0)
            {
                throw new ArgumentException("The mass must not be <= 0.0");
            }

            if (centroidMass == null)
            {
                throw new ArgumentNullException(nameof(centroidMass));
            }

            if (centroidIntensity == null)
            {
                throw new ArgumentNullException(nameof(centroidIntensity));
            }

            if (centroidMass.Length != centroidIntensity.Length)
            {
                throw new ArgumentException("The mass and intensity arrays must be of same size");
            }

            if (SdAbundanceData == null)
            {
                throw new ArgumentException("SdAbundanceData must not be null");
            }

            if (SdMissingPacketPenaltyMode == MissingPacketPenaltyMode.IonStatistic &&
              inputNoise <= 0.0)
            {
                // Ion-statistic penalties need a positive noise, so missing noise is estimated as
                // 1/500 of the precursor intensity.
                inputNoise = inputIntensity / 500.0;
            }

            InputMass = inputMass;
            InputIntensity = inputIntensity;
            InputNoise = inputNoise;

            MsMsFormula = null;
            _msMsPeaks = null;
            CreateMeasuredCentroids(centroidMass, centroidIntensity, sliceOffset);
            CalculateIntensityThreshold(inputIntensity, inputNoise);
            bool ret = CalculateComposition(inputMass);
            // Must follow CalculateComposition, because worker jobs are built from ResultList.
            CreateIntermediateResults();

            if (ReRankSpectralDistanceResults)
            {
                // The MS-only overload never builds MsMsFormula here, so the workers get no
                // MS/MS calculator.
                CalculateMsScores(_spectralDistanceResults, centroidMass, centroidIntensity);
                ComputeCombinedScoreForMsResults();
                SdCreateFinalResultsListFromCombinedScore();
                return ret;
            }

            SdCreateFinalResultsList();

            return ret;
        }

        /// <summary>
        ///     Calculate the composition, MS/MS match results.
        /// </summary>
        /// <param name="inputMass">the mass of interest </param>
        /// <param name="inputIntensity">The intensity at the mass of interest</param>
        /// <param name="inputNoise">The noise of the displayed peak.</param>
        /// <param name="centroidMass"> peak information for  peaks in the displayed spectrum</param>
        /// <param name="centroidIntensity"> peak information for  peaks in the parent of the displayed spectrum </param>
        /// <param name="centroidMsMsMass">peak information for  peaks in the displayed spectrum</param>
        /// <param name="centroidMsMsIntensity">peak information for  peaks in the displayed spectrum</param>
        /// <param name="centroidMsMsNoise">peak information for  peaks in the displayed spectrum</param>
        /// <returns>Success indication</returns>
        public bool CalculateSpectralDistance(double inputMass, double inputIntensity, double inputNoise,
      double[] centroidMass, double[] centroidIntensity,
      double[] centroidMsMsMass, double[] centroidMsMsIntensity, double[] centroidMsMsNoise)
        {
            if (inputMass <= 0.0)
            {
                throw new ArgumentException("The mass must not be <= 0.0");
            }

            if (centroidMass == null)
            {
                throw new ArgumentNullException(nameof(centroidMass));
            }

            if (centroidIntensity == null)
            {
                throw new ArgumentNullException(nameof(centroidIntensity));
            }

            if (centroidMass.Length != centroidIntensity.Length)
            {
                throw new ArgumentException("The mass and intensity arrays must be of same size");
            }

            if (centroidMsMsMass.Length != centroidMsMsIntensity.Length)
            {
                throw new ArgumentException("The MSMS mass and intensity arrays must be of same size");
            }

            if (SdAbundanceData == null)
            {
                throw new ArgumentException("SdAbundanceData must not be null");
            }

            if (SdMissingPacketPenaltyMode == MissingPacketPenaltyMode.IonStatistic &&
              inputNoise <= 0.0)
            {
                inputNoise = inputIntensity / 500.0;
            }

            InputMass = inputMass;
            InputIntensity = inputIntensity;
            InputNoise = inputNoise;

            CreateMeasuredCentroids(centroidMass, centroidIntensity, 0);
            CalculateIntensityThreshold(inputIntensity, inputNoise);

            bool ret = CalculateComposition(inputMass);

            if (ReRankSpectralDistanceResults)
            {
                CreateFinalResultListWithReRanking(centroidMass, centroidIntensity,
                  centroidMsMsMass, centroidMsMsIntensity, centroidMsMsNoise);
                return ret;
            }

            CreateFinalResultList();

            return ret;
        }

        /// <summary>
        ///     Merge the created intermediate results for the aggregated pattern and put the final results in the _ResultList
        /// </summary>
        private void CreateFinalResultList()
        {
            CreateIntermediateResults();
            SdCreateFinalResultsList();
        }

        /// <summary>
        ///     Merge the created intermediate results for the aggregated pattern, applying re ranking and put the results in the
        ///     _ResultList
        /// </summary>
        /// <param name="centroidMass">masses of experimental points</param>
        /// <param name="centroidIntensity">intensities of experimental points</param>
        /// <param name="centroidMsmsMass">masses of MS/MS points</param>
        /// <param name="centroidMsmsIntensity">experimental intensities of MS/MS points</param>
        /// <param name="centroidMsmsNoise">noise estimate in MS/MS data</param>
        private void CreateFinalResultListWithReRanking(double[] centroidMass, double[] centroidIntensity,
      double[] centroidMsmsMass, double[] centroidMsmsIntensity, double[] centroidMsmsNoise)
        {
            // If charge is positive create with mass as MH+, else just M
            int chargeMethod = _chargeIsPositive ? 1 : -1;

            // A zero MS/MS charge falls back to the overall charge, and the fallback is stored, so
            // later calls keep it.
            if (MsMsCharge == 0)
            {
                MsMsCharge = (int)Charge;
            }

            MsMsFormula = new MsMsFormula(MsMsMassTolerance, MsMsCharge, chargeMethod,
              MsMsSignalToNoiseThreshold, SdAbundanceData, RDBLimits, InputMass);
            // The peak list must be prepared before CreateIntermediateResults, because the workers
            // copy _msMsPeaks when they are built.
            _msMsPeaks = MsMsFormula.PrepareMsmsPeakList(centroidMsmsMass, centroidMsmsIntensity, centroidMsmsNoise);

            CreateIntermediateResults();

            CalculateMsScores(_spectralDistanceResults, centroidMass, centroidIntensity);
            ComputeCombinedScoreForMSandMsMsResults();
            SdCreateFinalResultsListFromCombinedScore();
        }

        /// <summary>
        ///     Calculate the combined score from both the MS and the MS/MS results
        /// </summary>
        private void ComputeCombinedScoreForMSandMsMsResults()
        {
            foreach (var result in _spectralDistanceResults)
            {
                // Weighted mean of the scores; with the default weights the divisor is 1.0. If all
                // weights are zero the result is NaN.
                result.CombinedScore = (SFitWeight * result.SpectralFit + MsMsCoverageWeight * result.MsMsCoverage +
                MsMsShiftMeasureWeight * result.MsMsShiftMeasure + MsCoverageWeight * result.MsCoverage +
                PatternCoverageWeight * result.PatternCoverage) /
                (SFitWeight + MsMsCoverageWeight + MsMsShiftMeasureWeight + MsCoverageWeight + PatternCoverageWeight);
            }
        }

        /// <summary>
        ///     Calculate the combined score for the MS results only
        /// </summary>
        private void ComputeCombinedScoreForMsResults()
        {
            foreach (var result in _spectralDistanceResults)
            {
                result.CombinedScore = (SFitWeight * result.SpectralFit + MsCoverageWeight * result.MsCoverage +
                PatternCoverageWeight * result.PatternCoverage) /
                (SFitWeight + MsCoverageWeight + PatternCoverageWeight);
            }
        }

        /// <summary>
        ///     Calculate the working value of the intensity threshold for the formula distance calculations
        /// </summary>
        /// <param name="inputIntensity">How strong the signal is near the experimental formula</param>
        /// <param name="inputNoise">How much noise there is near the experimental formula</param>
        private void CalculateIntensityThreshold(double inputIntensity, double inputNoise)
        {
            if (AutomaticDynamicRange)
            {
                if (SdAutomaticIntensityThreshold)
                {
                    if (inputNoise > 0.0)
                    {
                        // Noise as a percent of the signal, capped at 100. Example: noise 50 on
                        // intensity 10000 gives 0.5%.
                        _intensityThresholdPercentTheoryInternal =
                    Math.Min(100.0, (inputNoise * 100.0 / inputIntensity));
                    }
                    else
                    {
                        _intensityThresholdPercentTheoryInternal = 0.5;
                    }
                }
                else
                {
                    if (inputNoise > 0.0)
                    {
                        _intensityThresholdPercentTheoryInternal = Math.Max(
                  SdIntensityThresholdPercentTheory,
                  Math.Min(100.0, (inputNoise * 100.0 / inputIntensity)));
                    } else
                    {
                        _intensityThresholdPercentTheoryInternal = SdIntensityThresholdPercentTheory;
                    }
                }

                // Dynamic range covers the threshold with a safety factor: a 0.5% threshold gives
                // 100/0.5*10 = 2000.
                DynamicRangeLimit = 100.0 / _intensityThresholdPercentTheoryInternal *
                  DynamicRangeSafetyFactor;
            }
            else
            {
                if (SdAutomaticIntensityThreshold)
                {
                    // Without automatic dynamic range, the automatic threshold overwrites the
                    // public setting and is capped at 20% rather than 100%.
                    SdIntensityThresholdPercentTheory =
                  inputNoise > 0.0 ? Math.Min(20.0, (inputNoise * 100.0 / inputIntensity)) : 0.5;
                }

                _intensityThresholdPercentTheoryInternal = SdIntensityThresholdPercentTheory;
            }
        }

        /// <summary>
        ///     When true the DynamicRangeLimit is automatically set so the whole dynamic range is covered.
        ///     This may result in exponential interpolation of adjacent datapoints (non-exact result) for strong signals.
        /// </summary>
        public bool AutomaticDynamicRange { get; set; }

        /// <summary>
        ///     Calculate the spectral distance for a given composition
        /// </summary>
        /// <param name="inputNoise">noise around the mass of interest</param>
        /// <param name="measuredMasses">experimental data to use, masses</param>
        /// <param name="measuredIntensities">experimental data to use, intensities</param>
        /// <param name="theoreticalMasses">theoretical data to use, masses</param>
        /// <param name="theoreticalIntensities">theoretical data to use, intensities</param>
        /// <returns>details of the match, or null when no measured mass matches</returns>
        public SdSpectrumDistanceDetails CalculateSpectralDistance(double inputNoise,
      double[] measuredMasses, double[] measuredIntensities,
      double[] theoreticalMasses, double[] theoreticalIntensities)
        {
            if (measuredMasses == null || measuredMasses.Length < 1)
            {
                throw new ArgumentException("The measured masses array must not be null or empty");
            }

            if (theoreticalMasses == null || theoreticalMasses.Length < 1)
            {
                throw new ArgumentException("The theoretical` masses array must not be null or empty");
            }

            if (measuredMasses.Length != measuredIntensities.Length)
            {
                throw new ArgumentException("measured masses and intensities arrays must have equal size");
            }

            if (theoreticalMasses.Length != theoreticalIntensities.Length)
            {
                throw new ArgumentException("theoretical masses and intensities arrays must have equal size");
            }

            if (SdMissingPacketPenaltyMode == MissingPacketPenaltyMode.IonStatistic &&
              inputNoise <= 0.0)
            {
                var max = 0.0;
                for (var i = 0; i < measuredIntensities.Length; i++)
                {
                    if (measuredIntensities[i] > max)
                    {
                        max = measuredIntensities[i];
                    }
                }

                // Same 1/500 noise rule as the other overloads, but based on the strongest
                // measured intensity since no precursor intensity is given.
                inputNoise = max / 500.0;
            }

            FindMatchMassInMeasuredPattern(theoreticalMasses[0], measuredMasses,
              measuredIntensities, out var mmass, out var mintens);
            // A negative match mass is the no-match marker set by FindMatchMassInMeasuredPattern.
            if (mmass < 0.0)
            {
                return (null);
            }

            InputMass = mmass;
            InputIntensity = mintens;
            InputNoise = inputNoise;
            CreateMeasuredCentroids(measuredMasses, measuredIntensities, 0);
            CalculateIntensityThreshold(measuredIntensities.Max(), inputNoise);

            var calculator = GetSpectralDistanceCalculator();
            calculator.CompareTheoryWithMeasuredPattern(out var details,
              theoreticalMasses, theoreticalIntensities);
            return details;
        }

        /// <summary>
        ///     Find the mass that matches the given theoretical mass closest given teh set tolerance.
        /// </summary>
        /// <param name="theoreticalMonoisotopicMass">the theoretical mass that should be in the measured data</param>
        /// <param name="masses">experimental masses in order from lowest to highest mass.</param>
        /// <param name="intensities">experimental intensities that go with the masses.</param>
        /// <param name="matchMass">Mass in the experimental list which matches best</param>
        /// <param name="matchIntensity">intensity at the matched mass</param>
        internal void FindMatchMassInMeasuredPattern(double theoreticalMonoisotopicMass,
      double[] masses, double[] intensities,
      out double matchMass, out double matchIntensity)
        {
            var count = masses.Length;
            // Search window is plus or minus one expected mass error in ppm; at 3 ppm and mass 500
            // that is 0.0015 on each side.
            var massLow = theoreticalMonoisotopicMass - SdExpectedMassErrorStddev * theoreticalMonoisotopicMass / 1000000.0;
            var massHigh = theoreticalMonoisotopicMass + SdExpectedMassErrorStddev * theoreticalMonoisotopicMass / 1000000.0;
            var dmass = double.MaxValue;
            var targetIndex = -1;

            matchMass = -1.0;
            matchIntensity = -1.0;
            for (var i = 0; i < count; i++)
            {
                if (masses[i] < massLow)
                {
                    continue;
                }

                // Masses must be ascending; the loop stops at the first mass above the window.
                if (masses[i] > massHigh)
                {
                    break;
                }

                var currentDmass = Math.Abs(theoreticalMonoisotopicMass - masses[i]);
                if (currentDmass < dmass)
                {
                    dmass = currentDmass;
                    targetIndex = i;
                }
            }

            if (targetIndex >= 0)
            {
                matchMass = masses[targetIndex];
                matchIntensity = intensities[targetIndex];
            }
        }

        /// <summary>
        ///     Create the _intermediateResult list from the candidates in _resultList
        /// </summary>
        private void CreateIntermediateResults()
        {
            var resCnt = ResultList.Count;
            _spectralDistanceResults = new List<SpectralDistanceIntermediateResult>();

            if (resCnt > 0)
            {
                CreateResultsUsingWorkers();
            }
        }

        /// <summary>
        ///     Determine the 1% MS fit and differences for all results
        /// </summary>
        /// <param name="msCompositionResults">MS results to update</param>
        /// <param name="measuredMasses">Experimental masses</param>
        /// <param name="measuredIntensities">Experimental masses</param>
        private void CalculateMsScores(List<SpectralDistanceIntermediateResult> msCompositionResults,
  double[] measuredMasses, double[] measuredIntensities)
        {
            GetIsoRange(msCompositionResults, out var minTheoMass, out var maxTheoMass);
            var expIntensityInRange = GetExperimentalIntensityInRange(measuredMasses, measuredIntensities, minTheoMass, maxTheoMass);

            for (int x = 0; x < msCompositionResults.Count; x++)
            {
                GetMsCoverages(msCompositionResults[x], expIntensityInRange, out var thCoverage, out var expCoverage);
                msCompositionResults[x].MsCoverage = expCoverage;
                msCompositionResults[x].PatternCoverage = thCoverage;
            }
        }

        /// <summary>
        ///     Calculate the intensity of experimental data in the mass range
        /// </summary>
        /// <param name="masses">experimental masses to use</param>
        /// <param name="intensities">experimental intensities to use.</param>
        /// <param name="lowMass">Lower mass range boundary</param>
        /// <param name="highMass">Upper mass range boundary</param>
        /// <returns>the sum of the intensities in the boundary range</returns>
        private double GetExperimentalIntensityInRange(double[] masses, double[] intensities, double lowMass, double highMass)
        {
            if (masses == null)
            {
                return 0.0;
            }

            var inRange = 0.0;
            var foundInRange = false;
            for (var i = 0; i < masses.Length; i++)
            {
                if (masses[i] >= lowMass && masses[i] <= highMass)
                {
                    inRange += intensities[i];
                    foundInRange = true;
                }
                else if (foundInRange)
                {
                    // Assumes ascending masses: stops after the first run of in-range peaks ends.
                    return (inRange);
                }
            }
            return (inRange);
        }

        /// <summary>
        ///     Calculate how well Theoretical Masses cover the data
        /// </summary>
        /// <param name="intermediateResult">information about the theoretical points</param>
        /// <param name="expIntensity">Total intensity in the measured spectrum</param>
        /// <param name="theoreticalCoverage">how much of the normalized intensity was matched</param>
        /// <param name="experimentalCoverage">idea of how unidentified peaks are due to this composition fit</param>
        private void GetMsCoverages(SpectralDistanceIntermediateResult intermediateResult,
  double expIntensity, out double theoreticalCoverage, out double experimentalCoverage)
        {
            var list = intermediateResult.IsotopePattern;
            var measIntensSum = 0.0;
            var theoreticalIntensityOfMatchedIsotopomers = 0.0;
            var theoreticalIntensity = 0.0;

            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].MatchMode == PacketMatchMode.Experimental)
                {
                    measIntensSum += list[i].IntensityMeasured;
                    theoreticalIntensityOfMatchedIsotopomers += list[i].IntensityTheory;
                }

                theoreticalIntensity += list[i].IntensityTheory;
            }

            // Both coverages are percentages; a zero total theoretical or experimental intensity
            // gives division by zero, which yields infinity or NaN in double arithmetic.
            theoreticalCoverage = 100.0 * theoreticalIntensityOfMatchedIsotopomers / theoreticalIntensity;
            experimentalCoverage = 100.0 * measIntensSum / expIntensity;
        }

        /// <summary>
        ///     Calculate the range of the masses in the list
        /// </summary>
        /// <param name="msCompositionResults">list to search in</param>
        /// <param name="lowRange">Minimum value in the list</param>
        /// <param name="highRange">Maximum value in the list</param>
        private void GetIsoRange(List<SpectralDistanceIntermediateResult> msCompositionResults, out double lowRange, out double highRange)
        {
            // Starting bounds assume pattern masses below 1,000,000. If no result has a pattern,
            // the range stays inverted and nothing is found in range.
            var low = 1000000.0;
            var high = 0.0;
            for (var i = 0; i < msCompositionResults.Count; i++)
            {
                var list = msCompositionResults[i].IsotopePattern;
                if (list == null || list.Count <= 0)
                {
                    continue;
                }

                if (list[0].MassTheory < low)
                {
                    low = list[0].MassTheory;
                }

                if (list[list.Count - 1].MassTheory > high)
                {
                    high = list[list.Count - 1].MassTheory;
                }
            }

            // Widens the range by one expected ppm error on each side, matching the window used
            // for the precursor match.
            lowRange = low - SdExpectedMassErrorStddev * low / 1000000.0;
            highRange = high + SdExpectedMassErrorStddev * high / 1000000.0;
        }

        /// <summary>
        ///     Create the Measured list of points
        /// </summary>
        /// <param name="centroidMass">set of masses from experiment</param>
        /// <param name="centroidIntensity">set of intensities from experiment</param>
        /// <param name="offset">Value to add to indexes in the OriginalDataIndex of the measured packets</param>
        private void CreateMeasuredCentroids(double[] centroidMass, double[] centroidIntensity, int offset)
        {
            if (_measuredCentroids != null)
            {
                _measuredCentroids.Clear();
            }
            else
            {
                _measuredCentroids = new List<SimplePacket>(10);
            }

            for (var i = 0; i < centroidMass.Length; i++)
            {
                var v = new SimplePacket
                {
                    Mass = centroidMass[i],
                    Intensity = centroidIntensity[i],
                    OriginalDataIndex = offset + i
                };
                _measuredCentroids.Add(v);
            }
        }
        #endregion

        /// <summary>
        ///     Results from the algorithm - good for external inspection
        /// </summary>
        internal List<SpectralDistanceIntermediateResult> SpectralDistanceResults => _spectralDistanceResults;

        #region Parallel Calculation Stuff

        /// <summary>
        ///     Initiate parallel execution for the analysis routines
        /// </summary>
        private void CreateResultsUsingWorkers()
        {
            var maxWorkers = WorkersToQueue;
            if (maxWorkers == 0)
            {
                // A zero worker count falls back to 12, the integer mass of carbon used as a
                // number.
                maxWorkers = IntegerMassOfC;
            }

            if (!UseParallelism)
            {
                maxWorkers = 1;
            }

            var para = new ParallelSmallTasks
            {
                MaxWorkers = maxWorkers
            };
            // Outputs are copied back in this array order, so the result order matches ResultList
            // before sorting.
            var intermediates = new IntermediateResultsCreator[ResultList.Count];

            // Load up the jobs to do (since we had to use lists, this is easier than copying)
            var idx = 0;
            foreach (var item in ResultList)
            {
                intermediates[idx++] = new IntermediateResultsCreator
                {
                    AbundanceData = SdAbundanceData,
                    CentroidAlgorithm = SdCentroidAlgorithm,
                    Composition = this,
                    Input = item,
                    Resolution = SdResolutionForSimulation,
                    PeakCharge = _originalCharge,
                    PeakShape = SdSimulationPeakShape,
                    ProfileCreator = ProfileCreator,
                    IntensityThresholdPercentTheoryInternal = _intensityThresholdPercentTheoryInternal,
                    SamplesPerPeak = SamplesPerPeak,
                    MsMsFormulaCalculator = MsMsFormula,
                    MsMsPeaks = _msMsPeaks,
                    MsMsSFitCutoff = MsMsSFitCutoff
                };
            }

            // Workers read shared settings from this instance, so these must not change while it
            // runs.
            para.RunInParallel(intermediates);

            // Move the results to the list
            _spectralDistanceResults.Capacity = intermediates.Length;
            foreach (var item in intermediates)
            {
                _spectralDistanceResults.Add(item.Output);
            }
        }

        /// <summary>
        ///     User facing setting to determine how many workers will be created
        /// </summary>
        public int WorkersToQueue { get; set; }

        /// <summary>
        ///     User facing setting to determine whether parallel computation will be done
        /// </summary>
        public bool UseParallelism { get; set; }

        /// <summary>
        ///     Set up calculator with the global settings
        /// </summary>
        /// <returns>the calculator</returns>
        private SpectralDistanceIsotopeCalculator GetSpectralDistanceCalculator()
        {
            return new SpectralDistanceIsotopeCalculator(SdAbundanceData)
            {
                Pipeline = Pipeline,
                BinDivisions = BinDivisions,
                DynamicRangeLimit = DynamicRangeLimit,
                ElementIsotopeCutoffTableOptimization = ElementIsotopeCutoffTableOptimization,
                FastCentroidMode = FastCentroidMode,
                PeakShapeCutoff = PeakShapeCutoff,
                PowerSeriesOptimization = PowerSeriesOptimization,

                ZeroPercentFitInStddev = Sd0PercentFitInStddev,
                AbsoluteIntensityErrors = SdAbsoluteIntensityErrors,
                AbundanceWeightedIntensityError = SdAbundanceWeightedIntensityError,
                AbundanceWeightedMassError = SdAbundanceWeightedMassError,
                ExpectedIntensityErrorStddev = SdExpectedIntensityErrorStddev,
                ExpectedPpmMassErrorStddev = SdExpectedMassErrorStddev,
                IntensityThresholdPercentTheoryInternal = _intensityThresholdPercentTheoryInternal,
                MissingPacketPenaltyMode = SdMissingPacketPenaltyMode,
                NormalizationMode = SdNormalizationMode,
                UseBufferPooling = UseBufferPooling,
                InputIntensity = InputIntensity,
                InputMass = InputMass,
                InputNoise = InputNoise,

                Resolution = SdResolutionForSimulation,
                SimulationPeakShape = SdSimulationPeakShape,

                Sd0PercentFitInStddev = Sd0PercentFitInStddev,
                Sd100PercentFitInStddev = Sd100PercentFitInStddev,

                MeasuredCentroids = _measuredCentroids,
                DynamicA0Recalibration = DynamicA0Recalibration,
                SetIsotopeConsolidation = SetIsotopeConsolidation
            };
        }
        #endregion

        /// <summary>
        ///     Convert a spectral distance to a fit percentage in the interval 0.0 to 100.0
        ///     (in case Sd0PercentFitInStddev and Sd100PercentFitInStddev are both 0.
        ///     then 0 distance results in 100% fit, any non-zero distance in 0% fit)
        /// </summary>
        /// <param name="distance">Distance to convert</param>
        /// <returns>Distance converted to fit percent</returns>
        public double SdConvertDistanceToFit(double distance)
        {
            // Linear map from distance to percent: distance equal to the 100% distance gives 100,
            // distance equal to the 0% distance gives 0. With defaults 1 and 0, distance 0.25
            // gives 75, clamped to 0..100.
            var result = (_0PercentFitInStddev - _100PercentFitInStddev - (distance - _100PercentFitInStddev)) *
                100.0 / (_0PercentFitInStddev - _100PercentFitInStddev);
            if (result < 0.0)
            {
                result = 0.0;
            }
            else if (result > 100.0)
            {
                result = 100.0;
            }

            return result;
        }

        /// <summary>
        ///     This is the resolution that will be used before the program starts to resort to interpolation of exponential
        ///     profiles
        /// </summary>
        public double DynamicRangeLimit
        {
            get => _dynamicRangeLimit;
            set => _dynamicRangeLimit = value;
        }

        /// <summary>
        /// power series calculations are faster, especially in the exponential profile case.  Speed improvements are slightly over 2X.
        /// </summary>
        public int PowerSeriesOptimization
        {
            get => _powerSeriesOptimization;
            set => _powerSeriesOptimization = value;
        }

        /// <summary>
        /// When true, the Normal Sector Mode fast centroider sums the leading and trailing datapoints partial areas and the total peak area
        /// </summary>
        public bool FastCentroidMode
        {
            get => _fastCentroidMode;
            set => _fastCentroidMode = value;
        }

        /// <summary>
        ///     Where to declare information to not be included in the centroid or algorithmic exponential interpolation
        /// </summary>
        public double PeakShapeCutoff
        {
            get => _peakShapeCutoff;
            set => _peakShapeCutoff = value;
        }

        /// <summary>
        ///     Set to Two pass algorithm.
        /// </summary>
        public bool ElementIsotopeCutoffTableOptimization { get; set; }

        /// <summary>
        /// Implement buffer pooling to reduce garbage collection overhead.
        /// </summary>
        public bool UseBufferPooling { get; set; }

        /// <summary>
        /// Implement piped execution per bin (very experimental)
        /// </summary>
        public bool Pipeline { get; set; }

        /// <summary>
        /// How many defined calculation blocks to invoke for each stage (keep input distribution at 0 to use this setting)
        /// </summary>
        public int BinDivisions { get; set; }

        /// <summary>
        ///     Retrieve the fit details for a given formula
        /// </summary>
        /// <param name="composition">string representation of the formula</param>
        /// <param name="offset">How far the measured data has been shifted from the original spectrum</param>
        /// <returns>details of the match between composition and measured masses</returns>
        public SdSpectrumDistanceDetails SdGetDetailsForComposition(string composition, double offset)
        {
            if (composition == null)
            {
                throw new ArgumentNullException(nameof(composition), Resources.ArgumentNullError);
            }

            if (composition.Length == 0)
            {
                throw new ArgumentException(Resources.StringEmptyError, nameof(composition));
            }

            foreach (var original in _spectralDistanceResults)
            {
                if (composition.Equals(original.Formula))
                {
                    var result = new SdSpectrumDistanceDetails(original.IsotopePattern.Count);

                    // Normalization is recomputed on the stored result with the current mode, so
                    // changing SdNormalizationMode after the search affects these details.
                    original.CalculateNormalizationFactor(SdNormalizationMode);

                    var searchEngine = GetSpectralDistanceCalculator();
                    if (DynamicA0Recalibration)
                    {
                        // With recalibration, the offset also removes the candidate's own mass
                        // error.
                        offset -= original.DeltaMass;
                    }
                    if (searchEngine.MissingPacketPenaltyMode == MissingPacketPenaltyMode.IonStatistic)
                    { 
                        searchEngine.CalculateSpectralDistanceIonStatistic(original, result, offset);
                    }
                    else
                    {
                        searchEngine.CalculateSpectralDistance(original, result, offset);
                    }

                    return result;
                }
            }

            return null;
        }

    /// <summary>
    ///     Merge the intermediates results in the ArrayList, converts them to the output format as needed, put
    ///     the results in the _resultList LinkedList
    /// </summary>
    private void SdCreateFinalResultsList()
        {
            // Ranks start at 1 and follow ascending spectral distance, so the smallest distance
            // ranks first.
            int resultRank = 1; // first rank starts with 1, not 0
            IComparer<SpectralDistanceIntermediateResult> stc1 = new MyComparerSpecDist();
            _spectralDistanceResults.Sort(stc1);

            _resultList = new LinkedList<CompositionResult>();

            foreach (var item in _spectralDistanceResults)
            {
                item.Rank = resultRank;
                _resultList.AddLast(item);
                resultRank++; // move to next rank in ascending order
            }
        }

        /// <summary>
        ///     Merge the intermediates results in the ArrayList, converts them to the output format as needed, put
        ///     the results in the _ResultList LinkedList
        /// </summary>
        private void SdCreateFinalResultsListFromCombinedScore()
        {
            int resultRank = 1; // first rank starts with 1, not 0
            // Ranks follow descending combined score, so the highest score ranks first.
            IComparer<SpectralDistanceIntermediateResult> stc1 = new MyComparerCombinedScore();
            _spectralDistanceResults.Sort(stc1);

            _resultList = new LinkedList<CompositionResult>();

            foreach (var item in _spectralDistanceResults)
            {
                item.Rank = resultRank;
                _resultList.AddLast(item);
                resultRank++; // move to next rank in ascending order
            }
        }

        /// <summary>
        ///     Orders results by ascending combined fit
        /// </summary>
        private class MyFinalResultComparer : IComparer
        {
            /// <summary>
            ///     Indicate difference in the supplied elements
            /// </summary>
            /// <param name="x">object to compare</param>
            /// <param name="y">object to compare</param>
            /// <returns>result... -1 if x &lt; y, 0 if x == y, 1 if x &gt; y</returns>
            int IComparer.Compare(object x, object y)
            {
                var u = (CompositionResult)x;
                var v = (CompositionResult)y;

                if (u.CombinedFit > v.CombinedFit)
                {
                    return 1;
                }

                if (u.CombinedFit < v.CombinedFit)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// One job per candidate formula, run by ParallelSmallTasks; it builds the simulator and
        /// intermediate result and optionally adds MS/MS scores.
        /// </summary>
        private class IntermediateResultsCreator : IExecute
        {
            #region Properties
            /// <summary>
            /// Formula to calculate
            /// </summary>
            public CompositionResult Input { private get; set; }

            /// <summary>
            /// New Spectral distance created from the composition
            /// </summary>
            public SpectralDistanceIntermediateResult Output { get; private set; }

            /// <summary>
            /// Centroid type to use, whether simple noise threshold or fragment
            /// </summary>
            public CentroidAlgorithm CentroidAlgorithm { private get; set; }

            /// <summary>
            /// Calculated charge on the mass of interest
            /// </summary>
            public double PeakCharge { private get; set; }

            /// <summary>
            /// Resolution to simulate the pattern at
            /// </summary>
            public int Resolution { private get; set; }

            /// <summary>
            /// Abundance table to use for the mass calculations
            /// </summary>
            public IElementTable AbundanceData { private get; set; }

            /// <summary>
            /// Parent composition that this formula belongs to
            /// </summary>
            public Composition Composition { private get; set; }

            /// <summary>
            /// Profile model to use in the simulation
            /// </summary>
            public PeakShape PeakShape { private get; set; }

            /// <summary>
            /// Profile Algorithm to use for annotation purposes if NIST algorithm is invoked
            /// </summary>
            public IProfileCreator ProfileCreator { private get; set; }

            /// <summary>
            /// How far above the noise to show peaks in percent of the highest intensity
            /// </summary>
            internal double IntensityThresholdPercentTheoryInternal { private get; set; }

            /// <summary>
            /// MsMs data processing object
            /// </summary>
            public MsMsFormula MsMsFormulaCalculator { get; set; }

            /// <summary>
            /// MsMs peaks to match
            /// </summary>
            public List<SimplePacketMsMs> MsMsPeaks { get; set; }

            /// <summary>
            /// Limit to stop checking MsMs pattern matching
            /// </summary>
            public double MsMsSFitCutoff { get; set; }

            public int SamplesPerPeak { private get; set; } = 8;
            #endregion

            #region Methods
            public void Execute()
            {
                var sim = SpectralDistanceIsotopeCalculator.CreateSimulator(CentroidAlgorithm,
                  PeakCharge,
                  Resolution,
                  PeakShape,
                  ProfileCreator,
                  IntensityThresholdPercentTheoryInternal,
                  AbundanceData, SamplesPerPeak);

                var isoCalc = Composition.GetSpectralDistanceCalculator();
                Output = isoCalc.CreateIntermediateResult(sim, Input);

                // MS/MS scores are only computed for candidates whose spectral fit reaches the
                // cutoff; others keep default MS/MS values.
                if (MsMsFormulaCalculator != null && MsMsPeaks != null && Output.SpectralFit >= MsMsSFitCutoff)
                {
                    // Each worker clones the calculator, so parallel jobs do not share its state.
                    var msMsFormulaCalculator = (MsMsFormula)MsMsFormulaCalculator.Clone();

                    var scores = msMsFormulaCalculator.CalculateMsmsScoresForOneFormula(Output, MsMsPeaks);
                    Output.MsMsCoverage = scores.MsMsCoverage;
                    Output.MsMsShiftMeasure = scores.ShiftMeasure;
                    Output.MsMsMatchedPeaks = scores.NumberOfMatches;
                    Output.MsMsMatchedFragments = scores.MatchedFragments;
                }
            }
            #endregion
            #region CTors & the like
            public IntermediateResultsCreator()
            {
            }
            #endregion
        }

        /// <summary>
        ///     Orders results by ascending spectral distance
        /// </summary>
        private class MyComparerSpecDist : IComparer<SpectralDistanceIntermediateResult>
        {
            /// <summary>
            ///     Indicate difference in the supplied elements
            /// </summary>
            /// <param name="x">object to compare</param>
            /// <param name="y">object to compare</param>
            /// <returns>result... -1 if x &lt; y, 0 if x == y, 1 if x &gt; y</returns>
            int IComparer<SpectralDistanceIntermediateResult>.Compare(SpectralDistanceIntermediateResult x,
          SpectralDistanceIntermediateResult y)
            {
                var u = x;
                var v = y;

                if (u.SpectralDistance > v.SpectralDistance)
                {
                    return 1;
                }

                if (u.SpectralDistance < v.SpectralDistance)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        ///     Orders results by descending combined score
        /// </summary>
        private class MyComparerCombinedScore : IComparer<SpectralDistanceIntermediateResult>
        {
            /// <summary>
            ///     Indicate difference in the supplied elements
            /// </summary>
            /// <param name="x">object to compare</param>
            /// <param name="y">object to compare</param>
            /// <returns>result... -1 if x &gt; y, 0 if x == y, 1 if x &lt; y</returns>
            int IComparer<SpectralDistanceIntermediateResult>.Compare(SpectralDistanceIntermediateResult x,
          SpectralDistanceIntermediateResult y)
            {
                var u = x;
                var v = y;

                if (u.CombinedScore < v.CombinedScore)
                {
                    return 1;
                }

                if (u.CombinedScore > v.CombinedScore)
                {
                    return -1;
                }

                return 0;
            }
        }
    }
}
