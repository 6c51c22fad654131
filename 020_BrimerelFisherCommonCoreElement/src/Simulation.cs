/*
 * Simulates isotope patterns and mass spectra for a formula, a peptide or a '+'-joined mixture,
 * spread over charge states and adduct counts. Callers set options through the public properties,
 * then Simulate or Analyze runs InternalSimulate, which configures a ProfileBuilder and takes the
 * pipelined, mixture or charge-distribution path. The charge-distribution path parses elements for
 * each charge and adduct count, computes a distribution, weights it, applies electron mass and
 * charge, and places it ahead of the points gathered so far. CreateScan then sorts, merges,
 * profiles or centroids the points, collapses long zero runs, scales abundances and sets the mass
 * window. Average and largest isotope mass and the mass window are kept in fields that the
 * read-only properties expose after a run.
 */
using System;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using Range = BrimerelFisher.CommonCore.Data.Business.Range;

namespace BrimerelFisher.CommonCore.Element
{
    [Serializable]
    public class Simulation
    {
        #region Enumerations

        /// <summary>
        /// One and Hundred are passed as flags to AdductData. Low and High also choose the 1/n²
        /// adduct weighting in SimulatePatternWithChargeDistribution; One and Hundred keep a weight
        /// of 1.0.
        /// </summary>
        public enum Concentration
        {
            One,
            Hundred,
            Low,
            High
        }

        /// <summary>
        /// Pattern sorts the points, may merge them, and centroids them without building a profile.
        /// Profile keeps the profile with long zero runs collapsed. Centroid builds a profile and
        /// then centroids it, because CentroidResults is true for every style except Profile.
        /// Pattern and Centroid also get the wider 3% mass-window margin.
        /// </summary>
        public enum OutputStyle
        {
            Pattern,
            Profile,
            Centroid,
            /// <summary>
            /// The profile is built, then centroided: the same output as Centroid.
            /// </summary>
            ProfileCentroid = Centroid
        }

        #endregion

        #region Constants

        /// <summary>
        /// Adjacent mass-sorted points whose masses differ by less than 1e-7 are summed into one
        /// point by MergeClosePatternPoints.
        /// </summary>
        private const double MergeTolerance = 0.0000001;

        #endregion

        #region Member variables

        /// <summary>
        /// Both masses are set to zero at the start of InternalSimulate and SimulateBasicPattern.
        /// In the charge-distribution path they are then summed, not averaged, over every charge
        /// state, adduct count and mixture component.
        /// </summary>
        private double _averageIsotopeMass;
        private IElementTable _elementTable;
        private double _largestIsotopeMass;
        /// <summary>
        /// Together with _minMass, this holds the mass window of the last Simulate or Analyze call,
        /// written through InternalSimulate's out parameters. The window stays at 0 to 1000 when no
        /// data was produced.
        /// </summary>
        private double _maxMass;
        private double _minMass;
        /// <summary>
        /// Passed unchanged to ProfileBuilder.PowerSeriesOptimization in InternalSimulate.
        /// </summary>
        private int _profileGenerationPowerSeriesOptimization;

        #endregion

        #region Constructor

        /// <summary>
        /// Properties not set here keep their type defaults. ChargeWidth and BinDivisions start at
        /// 0, and IsPeptide, PipelinedMode, MergeClosePatternPeaks, NoMixtureChecks, AddWater and
        /// UseBufferPooling start false.
        /// </summary>
        public Simulation()
        {
            Adduct = string.Empty;
            AdductConcentration = Concentration.One;
            CentroidAlgorithm = CentroidAlgorithm.Merge;
            Charge = 1;
            FormulaToSimulate = string.Empty;
            MergeWidth = 3.0;
            PeakShape = default(PeakShape);
            PeakWidth = 0.05;
            ResolvingPower = 1000;
            SamplesPerPeak = 8;
            Style = OutputStyle.Pattern;
            ValleyDefinition = default(ValleyDefinition);
            PeakShapeCutoff = 0.00000001;
            SortBeforeProfile = true;
            PatternOptimizations = new DistributionOptimizations();
            ScalePattern = true;
            IncludeIsotopeDescriptionsWithPattern = true;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// The table is created lazily. The first get builds a ProteinElements table and keeps it,
        /// and assigning null makes the next get build a fresh one. Every parser created in this
        /// class reads this table.
        /// </summary>
        public IElementTable AbundanceData
        {
            get
            {
                if (_elementTable != null) return _elementTable;
                _elementTable = new ProteinElements();
                return _elementTable;
            }
            set => _elementTable = value;
        }

        public string Adduct { get; set; }

        public Concentration AdductConcentration { get; set; }

        public bool AddWater { get; set; }

        public double AverageIsotopeMass => _averageIsotopeMass;

        public int BinDivisions { get; set; }

        public CentroidAlgorithm CentroidAlgorithm { get; set; }

        public int Charge { get; set; }

        public int ChargeWidth { get; set; }

        public bool ExponentialScan { get; set; }

        public bool FastCentroidMode { get; set; }

        public string FormulaToSimulate { get; set; }

        public bool IncludeIsotopeDescriptionsWithPattern { get; set; }

        public double IntensityThresholdPercentTheoryInternal { get; set; }

        public bool IsPeptide { get; set; }

        public double LargestIsotopeMass => _largestIsotopeMass;

        public double MaxMass => _maxMass;

        public bool MergeClosePatternPeaks { get; set; }

        public double MergeWidth { get; set; }

        /// <summary>
        /// Copied to ProfileBuilder.MaxProfileScanPoints for each run; the default is 20,000,000.
        /// </summary>
        public int MaxProfileScanPoints { get; set; } = 20000000;
        public double MinMass => _minMass;

        public bool NoMixtureChecks { get; set; }

        public bool NormalizeAbundanceSum { get; set; }

        public DistributionOptimizations PatternOptimizations { get; set; }

        public PeakShape PeakShape { get; set; }

        public double PeakShapeCutoff { get; set; }

        public double PeakWidth { get; set; }

        public bool PipelinedMode { get; set; }

        public IProfileCreator ProfileCreator { get; set; }

        public int ProfileGenerationPowerSeriesOptimization
        {
            get => _profileGenerationPowerSeriesOptimization;
            set => _profileGenerationPowerSeriesOptimization = value;
        }

        public int ResolvingPower { get; set; }

        public int SamplesPerPeak { get; set; }

        /// <summary>
        /// Static, so the count comes from the shared ProfileBufferPool and covers every Simulation
        /// instance, not just this one.
        /// </summary>
        public static int BuffersAllocated => ProfileBufferPool.Allocations;

        public bool ScalePattern { get; set; }

        public bool SortBeforeProfile { get; set; }

        public OutputStyle Style { get; set; }

        public bool UseBufferPooling { get; set; }

        public ValleyDefinition ValleyDefinition { get; set; }

        public float CustomValleyPercent { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the abundance-weighted mean mass, Σ(abundance·mass)/Σabundance. For example,
        /// points (mass 100, abundance 1) and (mass 101, abundance 3) give (100 + 303)/4 = 100.75.
        /// </summary>
        public static double AverageMass(SimulationResult[] simulation)
        {
            // A null array gives 0. An empty array, or one whose abundances sum to zero, reaches
            // 0/0 and returns NaN.
            if (simulation == null)
                return 0;

            var scanTotal = 0.0;
            var scanMass = 0.0;
            var i = 0;
            while (i < simulation.Length)
            {
                scanMass += simulation[i].Abundance * simulation[i].Mass;
                scanTotal += simulation[i].Abundance;
                i++;
            }
            return scanMass / scanTotal;
        }

        public static double AverageMass(BasicPatternResult pattern)
        {
            if (pattern == null)
                return 0;

            var scanTotal = 0.0;
            var scanMass = 0.0;

            // An unsuccessful result returns 0 before Pattern is read, using the same
            // weighted-mean formula as the array overload.
            if (!pattern.Success) return 0;

            var patternPoint = pattern.Pattern;

            var i = 0;
            while (i < patternPoint.Length)
            {
                scanMass += patternPoint[i].Abundance * patternPoint[i].Mass;
                scanTotal += patternPoint[i].Abundance;
                i++;
            }
            return scanMass / scanTotal;
        }

        /// <summary>
        /// Static: this empties the buffer pool and the cutoff cache shared by all instances, so
        /// every later simulation rebuilds them.
        /// </summary>
        public static void ClearCaches()
        {
            ProfileBufferPool.Clear();
            ElementDistribution.ClearCutoffCache();
        }

        /// <summary>
        /// Runs the full parse and statistics pass without computing distributions (makeResults
        /// false). It asks for the element description string (parsedElementsRequired true) and
        /// also updates MinMass and MaxMass.
        /// </summary>
        public FormulaStatistics Analyze()
        {
            var result = new FormulaStatistics();
            SimulationResult[] scan;
            string elements;

            // InternalSimulate returns false only when a mixture component has a non-positive
            // multiplier; the statistics are then left at their defaults.
            if(InternalSimulate(out scan, out _minMass, out _maxMass, out elements, false, true))
            {
                result.AverageIsotopeMass = AverageIsotopeMass;
                result.LargestIsotopeMass = LargestIsotopeMass;
                result.Elements = elements;
            }

            return result;
        }

        public MixtureComponent[] GetMixtureComponents()
        {
            return MixtureComponent.GetMixtureComponents(FormulaToSimulate);
        }

        /// <summary>
        /// Returns null when a formula fails to parse, when no ions result, when profile creation
        /// fails, or when a mixture component has a non-positive multiplier.
        /// </summary>
        public SimulationResult[] Simulate()
        {
            SimulationResult[] scan;
            string elements;
            InternalSimulate(out scan, out _minMass, out _maxMass, out elements, true, false);
            return scan;
        }

        /// <summary>
        /// Builds a single-charge pattern from PatternPointPublisher results, with no adduct or
        /// charge-width loop and no profile or centroid step. Success is false when parsing fails
        /// or no ions are produced.
        /// </summary>
        public BasicPatternResult SimulateBasicPattern()
        {
            _averageIsotopeMass = 0;
            _largestIsotopeMass = 0;

            var distribution = new Distribution {Optimizations = PatternOptimizations};
            AminoAcidParser aminoAcid = null;
            var elementParser = new FormulaParser(AbundanceData);

            // A charge width of 0 is passed here, and only InitialElectrons is used, so one charge
            // state is simulated.
            var chargeData = new ChargeData(Charge, 0);
            var electrons = chargeData.InitialElectrons;
            var adductData = new AdductData(AdductConcentration == Concentration.One, AdductConcentration == Concentration.Hundred, electrons);
            var adductLimit = adductData.AdductLimit;

            // Only the base AdductLimit is parsed. The charge-distribution path also loops up to
            // MaxAdductLimit.
            var elements = ParseElements(FormulaToSimulate, adductLimit, elementParser, electrons, ref aminoAcid);

            if(elements == null) return new BasicPatternResult {Success = false};

            ElementList.CalculateStatsFast(elements, Charge, out _averageIsotopeMass, out _largestIsotopeMass);

            var publisher = new PatternPointPublisher();
            distribution.ComputeDistribution(elements, publisher);

            var patternPoint = publisher.Results;
            var totalIons = publisher.Ions;
            // Only the first totalIons entries of the publisher buffer are valid. That prefix is
            // sorted before the charge is applied.
            if (totalIons > 0)
            {
                PatternPoint.SortInMassOrder(patternPoint, 0, (int)totalIons, true);
                patternPoint = ApplyCharges(patternPoint, totalIons, electrons);
                return new BasicPatternResult {Success = true, Pattern = patternPoint};
            }
            return new BasicPatternResult { Success = false };
        }

        /// <summary>
        /// Pads the range on both sides by span × scale and clamps the low edge at 0. For example,
        /// low 1000, high 1010 and scale 0.03 give a pad of 0.3 and a range of 999.7 to 1010.3. A
        /// single mass (low equal to high) gives a zero-width range.
        /// </summary>
        internal static Range CreateMassWindow(double lowMass, double highMass, double massWindowScale)
        {
            var windowSize = (highMass - lowMass) * massWindowScale;
            var minWindow = lowMass - windowSize;
            if (minWindow < 0)
                minWindow = 0;
            return new Range(minWindow, highMass + windowSize);
        }

        /// <summary>
        /// Writes the points of one distribution into combinedData at the same indices it reads
        /// from distributionData, starting at combinedDataIndex, and advances that index.
        /// Abundances are multiplied by abundanceMultiplier and masses are corrected by electrons.
        /// The return value is the number of points written, which the caller uses as the count
        /// before appending older points.
        /// </summary>
        private static int ApplyCharges(int electrons, DistributionResult result, SimulationResult[] distributionData, SimulationResult[] combinedData,
                                       ref int combinedDataIndex, double abundanceMultiplier)
        {
            int i;
            if (electrons == 0)
            {
                var s = result.NumberOfIonsCalculated;
                // When the multiplier is 1 within 1e-10 and there is no charge, a block copy is
                // enough. The index arguments work unchanged when combinedData and
                // distributionData are the same array.
                if (Math.Abs(abundanceMultiplier - 1d) < 1e-10)
                {
                    Array.Copy(distributionData, combinedDataIndex, combinedData, combinedDataIndex, s);
                    combinedDataIndex += (int) s;
                    i = (int) s;
                }
                else
                {
                    i = 0;
                    while (i < s)
                    {
                        combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance * abundanceMultiplier;
                        combinedData[combinedDataIndex].Mass = distributionData[combinedDataIndex].Mass;
                        i++;
                        combinedDataIndex++;
                    }
                }
            }
            else
            {
                // electronMass takes the sign of electrons, so a negative electron count adds mass
                // when it is subtracted.
                var electronsAbsolute = Math.Abs(electrons);
                var electronMass = electrons * 0.0005484;

                switch (electronsAbsolute)
                {
                    // For a single charge the mass is only shifted, because dividing by 1 would
                    // not change it.
                    case 1:
                        var a = result.NumberOfIonsCalculated;
                        i = 0;
                        while (i < a)
                        {
                            combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance * abundanceMultiplier;
                            combinedData[combinedDataIndex].Mass = distributionData[combinedDataIndex].Mass - electronMass;
                            i++;
                            combinedDataIndex++;
                        }
                        break;
                    default:
                        var e = result.NumberOfIonsCalculated;

                        // a2 is the end index, one past the last point this distribution fills.
                        var a2 = combinedDataIndex + (int)e;
                        var inverseCharged = 1d / electronsAbsolute;
                        // With an exact multiplier of 1 the loop is unrolled to three points per
                        // pass, and a tail loop handles the rest.
                        if (abundanceMultiplier.Equals(1d))
                        {
                            // Trace for 7 points starting at index 0: maxPoints is 5, so the
                            // unrolled loop writes indices 0–2 and 3–5, stops at 6, and the tail
                            // loop writes index 6.
                            var maxPoints = a2 - 2;
                            while (combinedDataIndex < maxPoints)
                            {
                                combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance;
                                combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex++].Mass - electronMass) * inverseCharged;

                                combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance;
                                combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex++].Mass - electronMass) * inverseCharged;

                                combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance;
                                combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex++].Mass - electronMass) * inverseCharged;
                            }
                            while (combinedDataIndex < a2)
                            {
                                combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance;
                                combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex++].Mass - electronMass) * inverseCharged;
                            }
                        }
                        else
                        {
                            while (combinedDataIndex < a2)
                            {
                                combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance * abundanceMultiplier;
                                combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex].Mass - electronMass) * inverseCharged;
                                combinedDataIndex++;
                            }
                        }
                        // The index has already moved past this distribution, so the count is
                        // taken directly from NumberOfIonsCalculated.
                        i = (int)e;
                        break;
                }
            }

            return i;
        }


        /// <summary>
        /// Counts every zero after the second in each run of consecutive zero abundances. Those
        /// extra zeros are what RemoveZeros collapses. For example, abundances [5,0,0,0,0,3] give
        /// counts of 1,2,3,4, so skippedZeros is 2 and the result is 6 − 2 = 4.
        /// </summary>
        private static long CalculateZerosToRemoveFromProfile(long totalIons, SimulationResult[] distributionData, out int skippedZeros)
        {
            var totalZeros = 0;

            var repeatedZeros = 0;
            for (var index = 0; index < totalIons; index++)
            {
                if (distributionData[index].Abundance.Equals(0))
                {
                    repeatedZeros++;
                    if (repeatedZeros >= 3)
                        totalZeros++;
                }
                else
                    repeatedZeros = 0;
            }

            skippedZeros = totalZeros;
            return totalIons - totalZeros;
        }

        /// <summary>
        /// Expects points sorted by mass and at least one point, since oldData[0] is read
        /// unconditionally. Callers seed newIons with 1, and each non-merged point adds one. The
        /// returned array keeps length totalIons, but only the first newIons entries are filled.
        /// </summary>
        private static SimulationResult[] MergeClosePatternPoints(SimulationResult[] oldData, long totalIons, ref long newIons)
        {
            var mergeCount = 0;
            var mergedData = new SimulationResult[totalIons];
            var currentIndex = 0;
            mergedData[currentIndex] = oldData[0];
            // The post-increment makes mergeCount run from 1 to totalIons − 1, so each point is
            // compared with the one before it.
            while (mergeCount++ < totalIons - 1)
            {
                // The comparison uses the previous input point, not the merged point's mass, so a
                // chain of points each within tolerance of its neighbour collapses into one. For
                // example, masses 100.0, 100.00000005 and 100.0000001 become a single point at
                // mass 100.0.
                if (Math.Abs(oldData[mergeCount - 1].Mass - oldData[mergeCount].Mass) < MergeTolerance)
                {
                    // The merged point keeps the first point's mass and other fields; only the
                    // abundance is summed.
                    mergedData[currentIndex].Abundance += oldData[mergeCount].Abundance;
                }
                else
                {
                    currentIndex++;
                    newIons++;
                    mergedData[currentIndex] = oldData[mergeCount];
                }
            }
            return mergedData;
        }

        /// <summary>
        /// Converts PatternPoint masses to charged masses. For charge magnitude 1 it subtracts
        /// electronMass; for larger charges it computes (mass − electronMass)/|electrons|.
        /// Abundances are copied unchanged.
        /// </summary>
        private PatternPoint[] ApplyCharges(PatternPoint[] results, long totalIons, int electrons)
        {
            if (electrons == 0)
            {
                // With no charge the input array is returned, trimmed to totalIons when it is
                // longer, instead of a new array.
                if (totalIons < results.Length) Array.Resize(ref results, (int) totalIons);
                return results;
            }

            int c;
            var electronsAbsolute = Math.Abs(electrons);
            var distributionData = new PatternPoint[totalIons];
            var electronMass = electrons * 0.0005484;
            switch (electronsAbsolute)
            {
                case 1:
                    for (c = 0; c < totalIons; c++)
                    {
                        distributionData[c].Abundance = results[c].Abundance;
                        distributionData[c].Mass = results[c].Mass - electronMass;
                    }
                    break;
                default:
                    for (c = 0; c < totalIons; c++)
                    {
                        distributionData[c].Abundance = results[c].Abundance;
                        distributionData[c].Mass = (results[c].Mass - electronMass) / electronsAbsolute;
                    }
                    break;
            }
            return distributionData;
        }

        /// <summary>
        /// Passes the points to the builder before setting any peak options, so every option is in
        /// place when CreateProfile runs. When profile creation fails, the output is null with a
        /// count of 0, and CreateScan then leaves the scan unset.
        /// </summary>
        private void ConvertScanToProfile(ProfileBuilder builder, long newIons, SimulationResult[] simulationResults, out SimulationResult[] distributionData, out long compressedIons,
                                          bool dataIsSorted)
        {
            builder.InputData(simulationResults, newIons, dataIsSorted);
            builder.ValleyDefinition = ValleyDefinition;
            builder.CustomValleyPercent = CustomValleyPercent;
            builder.PeakWidth = PeakWidth;
            builder.SamplesPerSimulatedPeak = SamplesPerPeak;
            builder.Algorithm(CentroidAlgorithm, MergeWidth);
            builder.ResolvingPower = ResolvingPower;
            builder.SimulatedPeakShape = PeakShape;
            if (builder.CreateProfile())
            {
                distributionData = builder.OutputData();
                compressedIons = builder.MassesAboveLimit();
            }
            else
            {
                distributionData = null;
                compressedIons = 0;
            }
        }

        /// <summary>
        /// Assumes the points are sorted ascending, taking the first point as the lowest mass and
        /// point totalIons − 1 as the highest. The array is returned unchanged; only minMass and
        /// maxMass are updated.
        /// </summary>
        private SimulationResult[] CreateMassWindow(ref double minMass, ref double maxMass, long totalIons, SimulationResult[] newData)
        {
            if (newData.Length > 0)
            {
                var lowMass = newData[0].Mass;
                var highMass = newData[totalIons - 1].Mass;

                // ProfileCentroid equals Centroid, so it also gets the 3% pad. Profile output gets
                // 1.5%.
                var massWindowScale = Style == OutputStyle.Centroid || Style == OutputStyle.Pattern ? .03 : .015;

                var windowRange = CreateMassWindow(lowMass, highMass, massWindowScale);

                minMass = windowRange.Low;
                maxMass = windowRange.High;
            }

            return newData;
        }

        /// <summary>
        /// Turns the raw combined points into the final scan and mass window. Pattern output is
        /// sorted, optionally merged and centroided straight from the points. The other styles go
        /// through ConvertScanToProfile, with or without sorting first.
        /// </summary>
        private void CreateScan(ref SimulationResult[] scan, ref double minMass, ref double maxMass, ProfileBuilder builder, ref long totalIons, ref SimulationResult[] oldData)
        {
            // Set before either branch, so both the Pattern centroid path and the profile path see
            // it.
            builder.CentroidResults = Style != OutputStyle.Profile;
            builder.ExponentialScan = ExponentialScan;

            SimulationResult[] distributionData;
            long compressedIons;

            switch (Style)
            {
                case OutputStyle.Pattern:
                    // Only the valid prefix of totalIons points is sorted; entries beyond it are
                    // ignored.
                    SimulationResult.SortInMassOrder(oldData, 0, (int) totalIons);

                    long mergedIons = 1;
                    SimulationResult[] mergedData;
                    // Merging is skipped while isotope descriptions are kept, because summing
                    // points would keep only the first point's InternalIsotopes.
                    if (MergeClosePatternPeaks && !IncludeIsotopeDescriptionsWithPattern)
                        mergedData = MergeClosePatternPoints(oldData, totalIons, ref mergedIons);
                    else
                    {
                        mergedData = oldData;
                        mergedIons = totalIons;
                    }
                    // Clearing the ref parameter releases the caller's reference to the unmerged
                    // array.
                    oldData = null;

                    builder.InputData(mergedData, mergedIons, true);
                    distributionData = builder.CentroidOutputData();
                    compressedIons = builder.MassesAboveLimit();
                    break;
                default:
                    // SortBeforeProfile resizes and sorts the points and always merges
                    // near-identical masses, whatever MergeClosePatternPeaks says, then tells the
                    // builder the input is sorted. Otherwise the unsorted points go to the builder
                    // with the sorted flag false.
                    if (SortBeforeProfile)
                    {
                        // The array is trimmed first because the sort below covers oldData.Length,
                        // which could include entries past totalIons.
                        if (totalIons < oldData.Length)
                            Array.Resize(ref oldData, (int) totalIons);

                        SimulationResult.SortInMassOrder(oldData, 0, oldData.Length);

                        long mergedProfileIons = 1;
                        var mergedProfileData = MergeClosePatternPoints(oldData, totalIons, ref mergedProfileIons);
                        oldData = null;

                        ConvertScanToProfile(builder, mergedProfileIons, mergedProfileData, out distributionData, out compressedIons, true);
                    }
                    else
                        ConvertScanToProfile(builder, totalIons, oldData, out distributionData, out compressedIons, false);
                    break;
            }

            // A failed profile leaves scan null and the window at the defaults set by
            // InternalSimulate.
            if(distributionData != null)
            {
                var trimmedMassData = RemoveZeros(out totalIons, distributionData, compressedIons);
                scan = CreateMassWindow(ref minMass, ref maxMass, totalIons, trimmedMassData);
            }
        }

        /// <summary>
        /// Resets the outputs and mass statistics, copies the builder-wide options, then runs one
        /// path. The pipelined path is used only when results are wanted; a formula containing '+'
        /// goes to the mixture path; anything else goes to the charge-distribution path. The
        /// builder is disposed when the method returns.
        /// </summary>
        private bool InternalSimulate(out SimulationResult[] scan, out double minMass, out double maxMass, out string parsedElements, bool makeResults, bool parsedElementsRequired)
        {
            scan = null;
            minMass = 0;
            // These defaults are what callers see whenever no points are produced.
            maxMass = 1000;

            _averageIsotopeMass = 0;
            _largestIsotopeMass = 0;

            parsedElements = string.Empty;

            bool isMixtureFormula;

            // With NoMixtureChecks set, a '+' in the formula is never treated as a mixture
            // separator.
            if (NoMixtureChecks)
                isMixtureFormula = false;
            else
                isMixtureFormula = ElementTableBase.IndexOf(FormulaToSimulate, '+') != -1;

            var distribution = new Distribution {Optimizations = PatternOptimizations};
            using (var builder = new ProfileBuilder())
            {
                builder.NormalizeAbundanceSum = NormalizeAbundanceSum;
                builder.PeakShapeCutoff = PeakShapeCutoff;
                builder.FastCentroidMode = FastCentroidMode;
                builder.PowerSeriesOptimization = ProfileGenerationPowerSeriesOptimization;
                builder.MaxProfileScanPoints = MaxProfileScanPoints;
                builder.UseBufferPooling = UseBufferPooling;
                builder.BinDivisions = BinDivisions;
                builder.ProfileCreator = ProfileCreator;

                // The dynamic-range limit comes from PatternOptimizations, the same object given
                // to Distribution, so both stages use one limit.
                builder.DynamicRangeLimit = PatternOptimizations.DynamicRangeLimit;
                builder.IntensityThresholdPercentTheoryInternal = IntensityThresholdPercentTheoryInternal;
                // Analyze passes makeResults false, so it never takes the pipelined path even when
                // PipelinedMode is set.
                if (PipelinedMode & makeResults)
                {
                    scan = SimulatePipelined(FormulaToSimulate, builder, distribution, ref minMass, ref maxMass);
                    return true;
                }
                if (isMixtureFormula) return SimulateMixture(GetMixtureComponents(), ref scan, ref minMass, ref maxMass, distribution, builder, makeResults);
                
                long totalIons;
                // When makeResults is false, no distributions are computed, totalIons stays 0 and
                // CreateScan is skipped; only the statistics are gathered.
                var oldScan = SimulatePatternWithChargeDistribution(FormulaToSimulate, distribution, out totalIons, makeResults, out parsedElements, parsedElementsRequired);
                if (totalIons != 0)
                    CreateScan(ref scan, ref minMass, ref maxMass, builder, ref totalIons, ref oldScan);
            }
            return true;
        }

        /// <summary>
        /// Peptides are parsed as amino-acid sequences with AddWater applied. Other input is
        /// trimmed and parsed as an element formula. Both parsers take the adduct name, the
        /// electron count and the adduct limit. A null result means the parse failed.
        /// </summary>
        private ElementList ParseElements(string workingIon, int adductLimit, FormulaParser formulaParser, int electrons, ref AminoAcidParser aminoAcidParser)
        {
            ElementList elements;
            if(IsPeptide)
            {
                // The amino-acid parser is created on first use and handed back through ref, so
                // the loops in the callers reuse one instance.
                if (aminoAcidParser == null) aminoAcidParser = new AminoAcidParser(AbundanceData);
                elements = aminoAcidParser.ParsePeptide(workingIon, Adduct, electrons, adductLimit, AddWater);
            }
            else 
            {
                var trimmedIon = workingIon.Trim();
                elements = formulaParser.DevelopElementStructuresFromString(trimmedIon, Adduct, electrons, adductLimit, false);
            }
            return elements;
        }

        /// <summary>
        /// Collapses zero runs for Profile output, scales abundances by 1e6 when ScalePattern is
        /// set, and returns exactly totalIons points. Only Profile output has its zeros collapsed;
        /// the other styles just trim the array to compressedIons.
        /// </summary>
        private SimulationResult[] RemoveZeros(out long totalIons, SimulationResult[] distributionData, long compressedIons)
        {
            totalIons = compressedIons;
            var totalZeros = 0;
            if (Style == OutputStyle.Profile)
                totalIons = CalculateZerosToRemoveFromProfile(totalIons, distributionData, out totalZeros);
            // Zero abundances stay zero after scaling, so the zero test below still works on the
            // scaled values.
            var scale = ScalePattern ? 1000000.0 : 1;
            if (totalZeros != 0)
            {
                var finalData = new SimulationResult[totalIons];

                var count = 0;
                var currentTotalZeros = 0;
                for (var i = 0; i < compressedIons; i++)
                {
                    if (distributionData[i].Abundance.Equals(0))
                    {
                        currentTotalZeros++;
                        // The first two zeros of a run are kept. Each later zero moves the second
                        // kept zero to its own mass, so the run spans its full mass range with two
                        // points. For example, [5@m0, 0@m1, 0@m2, 0@m3, 0@m4, 3@m5] becomes [5@m0,
                        // 0@m1, 0@m4, 3@m5].
                        if (currentTotalZeros < 3)
                        {
                            finalData[count].Abundance = 0;
                            finalData[count].Mass = distributionData[i].Mass;
                            count++;
                        }
                        else
                        {
                            finalData[count - 1].Mass = distributionData[i].Mass;
                        }
                    }
                    else
                    {
                        currentTotalZeros = 0;
                        finalData[count].Abundance = distributionData[i].Abundance * scale;
                        finalData[count].Mass = distributionData[i].Mass;
                        count++;
                    }
                }
                return finalData;
            }
            // Without collapsed zeros the input is scaled in place, and only the first totalIons
            // entries are touched.
            if (ScalePattern)
            {
                for (var i = 0; i < totalIons; i++)
                    distributionData[i].Abundance *= 1000000.0;
            }
            // A copy is made only when the builder's array is longer than the valid count.
            if (totalIons == distributionData.Length) return distributionData;
            var data = new SimulationResult[totalIons];
            Array.Copy(distributionData, data, totalIons);
            return data;
        }

        /// <summary>
        /// Writes the new component's scaled points first, then appends the previous points from
        /// oldData after them, so newData holds totalIons points. Charge is always copied;
        /// InternalIsotopes is copied only for Pattern output with descriptions enabled.
        /// </summary>
        private void ScaleAndAppendMixtureComponent(long totalIons, SimulationResult[] oldData, double multiplier, long ionsCalculatedByDistribution, SimulationResult[] distributionData, SimulationResult[] newData)
        {
            var distributionIndex = 0;
            var newDataIndex = 0;

            var addInternalIsotopes = Style == OutputStyle.Pattern && IncludeIsotopeDescriptionsWithPattern;
            var i = 0;
            while (i < ionsCalculatedByDistribution)
            {
                newData[newDataIndex].Abundance = distributionData[distributionIndex].Abundance * multiplier;
                newData[newDataIndex].Mass = distributionData[distributionIndex].Mass;
                newData[newDataIndex].Charge = distributionData[distributionIndex].Charge;
                if (addInternalIsotopes)
                {
                    newData[newDataIndex].InternalIsotopes = distributionData[distributionIndex].InternalIsotopes;
                }
                i++;
                newDataIndex++;
                distributionIndex++;
            }
            var j = 0;
            if (oldData != null)
            {
                while (i < totalIons)
                {
                    newData[newDataIndex] = oldData[j];
                    i++;
                    newDataIndex++;
                    j++;
                }
            }
        }

        /// <summary>
        /// Simulates each component separately and scales it by its multiplier. Each new
        /// component's points go in front of the points from earlier components, in a fresh array,
        /// and the combined set passes through CreateScan once. The average and largest isotope
        /// masses keep summing across components.
        /// </summary>
        private bool SimulateMixture(MixtureComponent[] components, ref SimulationResult[] scan, ref double minMass, ref double maxMass, Distribution distribution, ProfileBuilder builder, bool makeResults)
        {
            long totalIons = 0;
            SimulationResult[] oldData = null;

            foreach (var component in components)
            {
                // A non-positive multiplier stops the whole mixture and returns false, leaving
                // scan null, even when earlier components succeeded.
                if (component.Multiplier <= 0.0)
                    return false;

                long maxCalculatedIons;
                string parsedElements;
                var distributionData = SimulatePatternWithChargeDistribution(component.Formula, distribution, out maxCalculatedIons, makeResults, out parsedElements, false);

                totalIons += maxCalculatedIons;

                // A new array is allocated for every component, sized to the running total of
                // ions.
                var newData = new SimulationResult[totalIons];
                ScaleAndAppendMixtureComponent(totalIons, oldData, component.Multiplier, maxCalculatedIons, distributionData, newData);
                oldData = newData;
            }

            if (totalIons != 0)
                CreateScan(ref scan, ref minMass, ref maxMass, builder, ref totalIons, ref oldData);

            return true;
        }

        /// <summary>
        /// An IPatternBinner adapter for pipelined Pattern output. Bins are created by the
        /// ProfileBuilder, the finished binner is kept when binning ends, and OutputData reads the
        /// filled bins back as mass/abundance points.
        /// </summary>
        private class BinToDistibution: IPatternBinner
        {
            /// <summary>
            /// Bins are checked in groups of 50, one BufferGroup flag per group, so empty groups
            /// are skipped without reading their entries.
            /// </summary>
            private const int BinSize = 50;

            private readonly ProfileBuilder _builder;
            private PatternBinner _bins;

            public BinToDistibution(ProfileBuilder builder)
            {
                _builder = builder;
            }

            public PatternBinner CreateBins(double minMass, double maxMass)
            {
               return _builder.CreateBins(minMass, maxMass);
            }

            /// <summary>
            /// Only the last binner passed in is kept; OutputData reads that one.
            /// </summary>
            public void EndBinning(PatternBinner patternBinner)
            {
                _bins = patternBinner;
            }

            /// <summary>
            /// Returns an empty array when binning never ended. Otherwise the result has BinsFilled
            /// slots, filled with each non-zero intensity in buffer order. For example, a buffer of
            /// length 120 is read as groups starting at 0, 50 and 100, the last covering indices
            /// 100–119.
            /// </summary>
            internal SimulationResult[] OutputData()
            {
                if(_bins == null)
                    return new SimulationResult[0];
                var retVal = new SimulationResult[_bins.BinsFilled];
                var index = 0;
                var buffer = _bins.Bins;
                var bufferArray = buffer.Buffer;
                var molecularMasses = bufferArray.MassArray;
                var intensities = bufferArray.IntensityArray;
                var size = buffer.Length;
                for (var i = 0; i < size; i += BinSize)
                {
                    if (!buffer.BufferGroup[i/BinSize])
                        continue;

                    var maxI = Math.Min(size, i + BinSize);
                    for (var j = i; j < maxI; j++)
                    {
                        double val;
                        if ((val = intensities[j]) != 0)
                        {
                            retVal[index].Mass = molecularMasses[j];
                            retVal[index++].Abundance = val;
                        }
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Streams the distribution straight into a binner (Pattern) or the profile builder (other
        /// styles) instead of collecting all points first, then collapses zeros, scales and sets
        /// the mass window. Only the first charge state and the base adduct limit are simulated.
        /// Points are never sorted or merged here.
        /// </summary>
        private SimulationResult[] SimulatePatternPipelined(string workingIon, Distribution distribution, ProfileBuilder builder, out long totalIons, ref double minMass, ref double maxMass)
        {
            AminoAcidParser aminoAcid = null;
            var elementParser = new FormulaParser(AbundanceData);

            totalIons = 0;
            // ChargeWidth is passed in, but only InitialElectrons is used; this path has no
            // charge-state loop.
            var chargeData = new ChargeData(Charge, ChargeWidth);
            var electrons = chargeData.InitialElectrons;
            var adductData = new AdductData(AdductConcentration == Concentration.One, AdductConcentration == Concentration.Hundred, electrons);
            var adductLimit = adductData.AdductLimit;
            var elements = ParseElements(workingIon, adductLimit, elementParser, electrons, ref aminoAcid);
            if (elements == null) return null;

            ElementList.CalculateStatsFast(elements, Charge, out _averageIsotopeMass, out _largestIsotopeMass);

            builder.CentroidResults = Style != OutputStyle.Profile;
            builder.ExponentialScan = ExponentialScan;

            SimulationResult[] distributionData;
            long newIons;

            switch (Style)
            {
                // In Pattern mode the electron count goes to the pipeliner, so the binned masses
                // arrive already charged.
                case OutputStyle.Pattern:
                    var binner = new BinToDistibution(builder);
                    var publisher = PipelinerFactory.Create(binner, electrons);
                    distribution.ComputeDistribution(elements, publisher);
                    distributionData = binner.OutputData();
                    newIons = distributionData.Length;
                    break;
                default:
                    // The profile pipeliner is built with 0 electrons. The charge is applied to
                    // the output masses afterwards, using the same formula as ApplyCharges.
                    var profilePublisher = PipelinerFactory.Create(builder, 0);
                    distribution.ComputeDistribution(elements, profilePublisher);
                    distributionData = builder.OutputData();
                    newIons = builder.MassesAboveLimit();
                    totalIons = 0;
                    if (electrons != 0)
                    {
                        var electronsAbsolute = Math.Abs(electrons);
                        var electronMass = electrons * 0.0005484;
                        if (electronsAbsolute == 1)
                        {
                            for (var c = 0; c < newIons; c++)
                            {
                                distributionData[c].Mass = distributionData[c].Mass - electronMass;
                            }
                        }
                        else
                        {
                            for (var c = 0; c < newIons; c++)
                            {
                                distributionData[c].Mass = (distributionData[c].Mass - electronMass) / electronsAbsolute;
                            }
                        }
                    }
                    break;
            }
            // A null builder output is returned as is, and the caller's window keeps its defaults.
            if (distributionData == null) return distributionData;
            var output = RemoveZeros(out totalIons, distributionData, newIons);
            return CreateMassWindow(ref minMass, ref maxMass, totalIons, output);
        }

        /// <summary>
        /// For each charge state from InitialElectrons, stepping by ElectronDirection, and for each
        /// adduct count from AdductLimit to MaxAdductLimit, this parses the elements, adds their
        /// stats to the mass fields and, when makeResults is set, computes a weighted, charged
        /// distribution. Each new distribution goes in front of the points gathered so far. Returns
        /// null with totalIons 0 as soon as any parse fails, and all points gathered so far are
        /// dropped.
        /// </summary>
        private SimulationResult[] SimulatePatternWithChargeDistribution(string workingIon, Distribution distribution, out long totalIons, bool makeResults, out string parsedElements, bool parsedElementsRequired)
        {
            parsedElements = string.Empty;

            AminoAcidParser aminoAcid = null;
            var elementParser = new FormulaParser(AbundanceData);
            SimulationResult[] scan = null;

            totalIons = 0;

            var chargeData = new ChargeData(Charge, ChargeWidth);
            var electrons = chargeData.InitialElectrons;

            for (var c = 0; c < chargeData.ChargeDistribution; c++)
            {
                // The weight of the charge state comes from GaussianTable, using the current
                // electrons, Charge and ChargeWidth.
                var weight = GaussianTable.GetChargeDistScale(electrons, Charge, ChargeWidth);
                var adductScale = 1.0;

                var adductData = new AdductData(AdductConcentration == Concentration.One, AdductConcentration == Concentration.Hundred, electrons);
                for (var adductCount = adductData.AdductLimit; adductCount <= adductData.MaxAdductLimit; adductCount++)
                {
                    // High concentration favours the largest adduct counts with 1/n², where n =
                    // MaxAdductLimit − adductCount + 1. With a maximum of 3, count 1 gives 1/9 and
                    // count 3 gives 1.
                    if (AdductConcentration == Concentration.High)
                    {
                        var totalHighConcentrationAdducts = adductData.MaxAdductLimit - adductCount + 1;
                        adductScale = 1.0 / ((double) totalHighConcentrationAdducts * totalHighConcentrationAdducts);
                    }
                    else if (AdductConcentration == Concentration.Low)
                    {
                        // Low concentration favours the smallest counts with 1/(count+1)². Count 0
                        // gives 1 and count 2 gives 1/9.
                        adductScale = 1.0 / ((double)(adductCount + 1)  * (adductCount + 1));
                    }

                    var elements = ParseElements(workingIon, adductCount, elementParser, electrons, ref aminoAcid);
                    if (elements == null)
                    {
                        totalIons = 0;
                        return null;
                    }
                    double chAverageIsotopeMass, chLargestIsotopeMass;
                    // Only the statistics pass that asks for element text calls CalculateStats.
                    // When several charges or adduct counts run, the text from the last parse is
                    // kept.
                    if (parsedElementsRequired)
                        parsedElements = ElementList.CalculateStats(elements, Charge, out chAverageIsotopeMass, out chLargestIsotopeMass);
                    else
                        ElementList.CalculateStatsFast(elements, Charge, out chAverageIsotopeMass, out chLargestIsotopeMass);
                    _averageIsotopeMass += chAverageIsotopeMass;
                    _largestIsotopeMass += chLargestIsotopeMass;

                    if (makeResults)
                    {
                        var addInternalIsotopes = Style == OutputStyle.Pattern && IncludeIsotopeDescriptionsWithPattern;
                        var distributionResult = distribution.ComputeDistribution(elements, addInternalIsotopes);
                        var distributionData = distributionResult.Scan;
                        if (distributionData != null)
                        {     
                            SimulationResult[] combinedData;
                            // The first distribution is transformed in place in its own array.
                            // Later ones get a new array sized to the running total.
                            if (totalIons == 0)
                            {
                                totalIons = distributionResult.NumberOfIonsCalculated;
                                combinedData = distributionData;
                            }
                            else
                            {
                                totalIons += distributionResult.NumberOfIonsCalculated;
                                combinedData = new SimulationResult[totalIons];
                            }

                            // New points always start at index 0, so the combined index matches
                            // the read index into distributionData.
                            var combinedDataIndex = 0;
                            var weightAdjustment = weight * adductScale;

                            int count;
                            // When isotope descriptions are kept, the charge is written into each
                            // point and the InternalIsotopes are copied. The weighted abundance
                            // and charged mass match what ApplyCharges would give.
                            if (addInternalIsotopes)
                            {
                                count = 0;
                                while (count < distributionResult.NumberOfIonsCalculated)
                                {
                                    combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance * weightAdjustment;
                                    // Compute the mass for the peak center using the same formula as
                                    // the distribution routine (since we need the centroid).
                                    if (electrons != 0)
                                    {
                                        // Dividing by |electrons| when it is 1 leaves the shifted
                                        // mass as it is, matching the single-charge branch of
                                        // ApplyCharges.
                                        distributionData[combinedDataIndex].Mass -= electrons * 0.0005484;
                                        distributionData[combinedDataIndex].Mass /= Math.Abs(electrons);
                                    }
                                    combinedData[combinedDataIndex].Mass = distributionData[combinedDataIndex].Mass;
                                    combinedData[combinedDataIndex].InternalIsotopes = distributionData[combinedDataIndex].InternalIsotopes;
                                    combinedData[combinedDataIndex].Charge = (short)electrons;

                                    count++;
                                    combinedDataIndex++;
                                }
                            }
                            else
                            {
                                // The returned count is the number of new points, and the loop
                                // below continues from it when appending.
                                count = ApplyCharges(electrons, distributionResult, distributionData, combinedData, ref combinedDataIndex, weightAdjustment);
                            }

                            var oldDataIndex = 0;
                            // Earlier points are appended after the new ones until the combined
                            // array holds totalIons points.
                            if (scan != null)
                            {
                                while (count < totalIons)
                                {
                                    combinedData[combinedDataIndex] = scan[oldDataIndex];
                                    count++;
                                    combinedDataIndex++;
                                    oldDataIndex++;
                                }
                            }

                            scan = combinedData;
                        }
                    }
                }
                // The charge loop runs ChargeDistribution times, whether or not results are being
                // made.
                electrons += chargeData.ElectronDirection;
            }
            return scan;
        }


        /// <summary>
        /// Applies the same peak, valley, centroid and resolving-power options as
        /// ConvertScanToProfile before streaming. The builder must be configured before the
        /// distribution publishes into it.
        /// </summary>
        private SimulationResult[] SimulatePipelined(string formula, ProfileBuilder builder, Distribution distribution, ref double minMass, ref double maxMass)
        {
            builder.ValleyDefinition = ValleyDefinition;
            builder.CustomValleyPercent = CustomValleyPercent;
            builder.PeakWidth = PeakWidth;
            builder.SamplesPerSimulatedPeak = SamplesPerPeak;
            builder.Algorithm(CentroidAlgorithm, MergeWidth);
            builder.ResolvingPower = ResolvingPower;
            builder.SimulatedPeakShape = PeakShape;

            long totalIons;
            return SimulatePatternPipelined(formula, distribution, builder, out totalIons, ref minMass, ref maxMass);
        }


        #endregion
    }
}
