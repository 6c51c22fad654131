/*
 * Turns a list of mass/abundance points into a simulated profile spectrum and, on request,
 * centroids that profile back into peaks. InputData records the points and their mass range.
 * CreateProfile then either hands the work to an IProfileCreator, or runs InitializeProfile to lay
 * out a linear or exponentially spaced mass grid and a peak-shape table. It then adds each point's
 * peak shape onto that grid, directly for sorted input or through PatternBinner bins for unsorted
 * input, optionally rescales to the input abundance sum, and runs the Centroider. CreateBins and
 * EndBinning split the binned path so a caller can fill the bins itself. Grid spacing, table and
 * step counts are instance fields shared by these steps, so InitializeProfile has to run before
 * any profile is written.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Holds one profile at a time in instance fields, so an instance serves one build at a time;
    /// Dispose hands a pooled profile buffer back when buffer pooling is on.
    /// </summary>
    internal class ProfileBuilder : IDisposable, IProfileBuilder, IPatternBinner
    {
        /// <summary>
        /// Default for PeakShapeCutoff; the value is passed to the PeakEnvelope each time a table
        /// is built, so it bounds how far the tabulated peak shape reaches.
        /// </summary>
        public const double DefaultPeakShapeCutoff = 1.0e-8;
        /// <summary>
        /// CalculateProfileStep rejects any grid that would need this many points or more, which
        /// makes InitializeProfile return false.
        /// </summary>
        public const int DefaultMaxProfileScanPoints = 20000000;
        /// <summary>
        /// Cap on the block length FillProfileMasses uses when PowerSeriesOptimization is larger,
        /// and so also on the size of its table of factor powers.
        /// </summary>
        public const int MaxPowerSeriesOptimization = 50;
        public int MaxProfileScanPoints { get; set; } = DefaultMaxProfileScanPoints;
        /// <summary>
        /// Builds the peak-shape table; CreateProfileTable copies the cutoff and shape into it
        /// before each build, so changes made after construction still take effect.
        /// </summary>
        private readonly PeakEnvelope _envelope = new PeakEnvelope();
        /// <summary>
        /// Used in two roles: the size of each flagged group of bins scanned by the
        /// CreateProfileFrom*Bins methods, and the divisor that turns the grid step into
        /// _subFactor, the merge distance for sorted input.
        /// </summary>
        private const int NumberOfSubSamples = 50;
        private readonly PatternBinner _patternBinner;
        /// <summary>
        /// Input points; only the first _pointsInCentScan entries are read.
        /// </summary>
        private SimulationResult[] _scan;
        /// <summary>
        /// _factor is the grid step, added per point on a linear scan and multiplied per point on
        /// an exponential one; _envelopeStep is the spacing of the peak-shape table in the same
        /// sense.
        /// </summary>
        private double _factor = 1.0, _envelopeStep = 1.0;

        private double _outputMassLimitLow;
        private double _outputMassLimitHigh;
        /// <summary>
        /// One fiftieth of the grid step, additive or multiplicative as _factor is; sorted points
        /// closer than this to a run's first point are merged into one.
        /// </summary>
        private double _subFactor;
        /// <summary>
        /// Table index that corresponds to half the peak width; CalculateProfileMassSteps spreads
        /// that half width over this many table steps.
        /// </summary>
        private int _valleyIndex;
        /// <summary>
        /// Table index at which writing stops on each side of an apex; beyond it the shape is
        /// treated as zero.
        /// </summary>
        private int _cutoffIndex;
        private double _massRange;
        /// <summary>
        /// Number of table steps between neighboring grid points, so each grid point further from
        /// an apex reads this much further along the table.
        /// </summary>
        private double _envelopeStepsPerProfilePoint;
        /// <summary>
        /// _envelopeStepsPerProfilePoint rounded to the nearest whole number, used on the
        /// integer-step path.
        /// </summary>
        private int _intSteps;
        /// <summary>
        /// Five grid points' worth of table steps, used to check an unrolled block of five writes
        /// against the cutoff before it is done.
        /// </summary>
        private double _fiveStep;
        /// <summary>
        /// Running total of the abundances placed on the grid; NormalizeData scales the profile so
        /// that it sums to this value.
        /// </summary>
        private double _abundanceSum;
        private double _logEnvelopeStep;
        private double _inverseLogEnvelopeStep;
        /// <summary>
        /// Number of valid entries in _scan, as passed to InputData.
        /// </summary>
        private long _pointsInCentScan;
        /// <summary>
        /// Selects multiplicative grid and table spacing (constant relative step) instead of
        /// additive spacing.
        /// </summary>
        private bool _exponentialScan;
        private int _resolvingPower;
        private int _pointsInProfScan;
        /// <summary>
        /// Peak-shape values sampled every _envelopeStep from the apex outwards, read with linear
        /// interpolation.
        /// </summary>
        private double[] _currentEnvelope;
        private ValleyDefinition _valleyDefinition;
        private PeakShape _peakShape;
        private double _lowMass;
        private double _highMass;
        /// <summary>
        /// _lowMassLimit and _highMassLimit follow _lowMass and _highMass, except that the clamp to
        /// zero in CalculateProfileMassLimits only touches _lowMass.
        /// </summary>
        private double _lowMassLimit;
        private double _highMassLimit;
        /// <summary>
        /// Grid masses and the abundances summed onto them; both arrays have _pointsInProfScan
        /// entries and share indices.
        /// </summary>
        private double[] _profileMasses;
        private double[] _profileAbundances;
        /// <summary>
        /// Only set by SetResults; CalculateCentroinderThreshold divides it by DynamicRangeLimit.
        /// </summary>
        private double _maxProfileAbundance;
        /// <summary>
        /// Pooled buffer behind _profileMasses and _profileAbundances when UseBufferPooling is set;
        /// Dispose returns it.
        /// </summary>
        private ProfileBuffer _profileBuffer;
        private SimulationResult[] _centroidedScan;
        private double _minValueInScan;
        private double _maxValueInScan;
        /// <summary>
        /// When true, InputData takes the first and last entries as the mass extremes and
        /// CreateProfile feeds the points straight onto the grid without binning.
        /// </summary>
        private bool _dataIsSorted;
        private double _linewidth;
        private bool _resultsToBeCentroided;
        private int _samplesPerSimulatedPeak;
        private CentroidAlgorithm _algorithm;
        private double _mergeWidth;
        /// <summary>
        /// Minimum spacing, in bins, between occupied bins for fast centroiding; values of 2 or
        /// less turn fast mode off, and InitializeProfile resets it to 0.
        /// </summary>
        private int _numberOfOutputSamplesToPeakLimit;
        /// <summary>
        /// Per-entry increments of _currentEnvelope; a value at fractional index x is
        /// envelope[(int)x] plus the fraction times deltas[(int)x].
        /// </summary>
        private double[] _envelopeDeltas;
        /// <summary>
        /// True when _envelopeStepsPerProfilePoint is within 0.0001 of a whole number, which lets
        /// CreateProfileForPeak keep one fraction for every point and step the table index by whole
        /// numbers.
        /// </summary>
        private bool _isIntegerStep;

        public ProfileBuilder()
        {
            // Defaults: 8 grid points per peak width, 50% valley, resolving power 20000, Gaussian
            // shape, 0.5 peak width; with these a linear grid step is 0.5 / 8 = 0.0625.
            _patternBinner = new PatternBinner();
            SamplesPerSimulatedPeak = 8;
            ValleyDefinition = ValleyDefinition.FiftyPercentPeakDefinition;
            ResolvingPower = 20000;
            SimulatedPeakShape = PeakShape.Gaussian;

            PeakShapeCutoff = DefaultPeakShapeCutoff;
            _envelope.PeakShapeCutoff = PeakShapeCutoff;
            _envelope.SimulatedPeakShape = _peakShape;

            // Default centroider setup: robust baseline step detection with a merge width of 3,
            // passed to each Centroider created in CentroidTheData.
            Algorithm(CentroidAlgorithm.RobustBaselineStepDetection, 3);
            PeakWidth = 0.5;

            _pointsInCentScan = 0;
            FastCentroidMode = false;
        }

        public SimulationResult[] Pattern
        {
            set => _scan = value;
            get => _scan;
        }

        internal double DynamicRangeLimit { get; set; }

        public int PowerSeriesOptimization { get; set; }

        internal double[] ProfileMasses => _profileMasses;
        internal double[] ProfileAbundances => _profileAbundances;


        /// <summary>
        /// Number of centroided peaks; set to the input count first and replaced once centroiding
        /// has produced results.
        /// </summary>
        private long _pointsInReCentScan; // re-centroided data		


        internal SimulationResult[] CentroidedScan => _centroidedScan;
        /// <summary>
        /// Mass span of the input as last found by InputData or set by DataMassLimits.
        /// </summary>
        public BrimerelFisher.CommonCore.Data.Business.Range ScanDataRange => new BrimerelFisher.CommonCore.Data.Business.Range(_minValueInScan, _maxValueInScan);


        public bool NormalizeAbundanceSum { get; set; }
        public int BinDivisions { get; set; }

        /// <summary>
        /// Write-only switch: when set, CreateProfile centroids the profile, and OutputData and
        /// MassesAboveLimit report centroids instead of profile points.
        /// </summary>
        public bool CentroidResults
        {
            set => _resultsToBeCentroided = value;
        }

        /// <summary>
        /// InitializeProfile recomputes all six of these from the scan range, and InputData does so
        /// for the linear-scan limits, so values set here last only until one of those runs.
        /// </summary>
        public void SetMassLimits(double low, double high)
        {
            _outputMassLimitLow = low;
            _outputMassLimitHigh = high;
            _lowMass = low;
            _highMass = high;
            _lowMassLimit = low;
            _highMassLimit = high;
        }

        /// <summary>
        /// More than one bin per grid point means bins are finer than the grid and are mapped down
        /// by dividing the bin index by BinDivisions.
        /// </summary>
        private bool AccurateBinning => BinDivisions > 1;


        // Helper functions

        private static void NormalizeData(double abundanceSum, double[] dataArray, int points)
        {
            // Scales the first points entries so that they add up to abundanceSum; for example [1,
            // 3] with abundanceSum 2 gives a factor of 0.5 and [0.5, 1.5]. A zero or negative
            // total leaves the data untouched, which avoids dividing by zero on an empty profile.
            double binSum = 0.0;
            int i;
            for (i = 0; i < points; i++)
            {
                binSum += dataArray[i];
            }

            if (binSum > 0.0)
            {
                double factor = abundanceSum / binSum;
                for (i = 0; i < points; i++)
                {
                    dataArray[i] *= factor;
                }
            }
        }

        public int SamplesPerSimulatedPeak
        {
            set => _samplesPerSimulatedPeak = value;
        }

        public bool ExponentialScan
        {
            get => _exponentialScan;
            set => _exponentialScan = value;
        }

        public double PeakWidth
        {
            set => _linewidth = value;
        }

        public ValleyDefinition ValleyDefinition
        {
            set => _valleyDefinition = value;
        }

        public float CustomValleyPercent { get; set; }

        public PeakShape SimulatedPeakShape
        {
            internal get => _peakShape;
            set => _peakShape = value;
        }

        public double IntensityThresholdPercentTheoryInternal { get; set; }

        public void Algorithm(CentroidAlgorithm algorithm, double mergeWidth)
        {
            _algorithm = algorithm;
            _mergeWidth = mergeWidth;
        }

        public int ResolvingPower
        {
            get => _resolvingPower;
            set => _resolvingPower = value;
        }

        internal int PointsInProfScan => _pointsInProfScan;


        /*---------------------------------------------------------------------*/
        // External user functions

        public void InputData(SimulationResult[] simulationResults, long validResults, bool dataIsSorted)
        {
            // validResults may be smaller than the array length; everything after it is ignored.
            _pointsInCentScan = validResults;
            _scan = simulationResults;
            _dataIsSorted = dataIsSorted;
            if (dataIsSorted)
            {
                // For sorted data the first and last valid masses are taken as the extremes, so at
                // least one valid entry is expected here.
                _pointsInReCentScan = _pointsInCentScan; // preliminary assumption, to be corrected when we get the results from the centroider
                _minValueInScan = _scan[0].Mass;
                _maxValueInScan = _scan[_pointsInCentScan - 1].Mass;
            }
            else {
                FindMinAndMaxOfScan(simulationResults);
            }

            // Recomputes the linear-scan limits from the new extremes and the current peak width.
            CalcualteMassRange();
        }

        private void FindMinAndMaxOfScan(SimulationResult[] simulationResults)
        {
            // With no valid points the extremes stay at 1e50 and 0.0, an inverted range.
            var minValueInScan = 1e50;
            var maxValueInScan = 0.0;
            long size = _pointsInCentScan;
            _pointsInReCentScan = _pointsInCentScan; // preliminary assumption, to be corrected when we get the results from the centroider

            if (size > 0)
            {
                minValueInScan = simulationResults[0].Mass;
                maxValueInScan = minValueInScan;

                // Each pass reads one mass and, only when that mass already lies inside the
                // current [min, max], reads the following one too in the same pass. For masses 5,
                // 3, 7, 6: min and max start at 5; 3 sets min; 7 sets max; the trailing loop then
                // checks 6, giving 3 to 7.
                int size1 = (int)size - 1;
                int i = 1;
                // The values of the subsequent mass values are scanned in pairs :
                // In order for small masses to be accounted for and counted as 
                // min or max, the masses not only have to be in the right order in the pair
                // but they only get counted if they are bigger than the
                // minValueInScan so far (or smaller than the maxValueInScan). 
                while (i < size1)
                {
                    double mass = simulationResults[i++].Mass;
                    if (mass >= minValueInScan)
                    {
                        if (mass <= maxValueInScan)
                        {
                            mass = simulationResults[i++].Mass;
                            if (mass >= minValueInScan)
                            {
                                if (mass > maxValueInScan)
                                {
                                    maxValueInScan = mass;
                                }
                            }
                            else {
                                minValueInScan = mass;
                            }
                        }
                        else {
                            maxValueInScan = mass;
                        }
                    }
                    else {
                        minValueInScan = mass;
                    }
                }

                // now, for the edge case with a size2 of an odd number, we need to check one more value
                for (; i < size; i++)
                {
                    double mass = simulationResults[i].Mass;
                    if (mass >= minValueInScan)
                    {
                        if (mass > maxValueInScan)
                        {
                            maxValueInScan = mass;
                        }
                    }
                    else {
                        minValueInScan = mass;
                    }
                }
            }

            _minValueInScan = minValueInScan;
            _maxValueInScan = maxValueInScan;
        }

        /// <summary>
        /// Lets a caller give the mass extremes directly instead of having them found from the
        /// input, as CreateBins does.
        /// </summary>
        internal void DataMassLimits(double min, double max)
        {
            _minValueInScan = min;
            _maxValueInScan = max;
            CalcualteMassRange();
        }


        /// <summary>
        /// Applies only to a linear scan; for an exponential scan the limits are left for
        /// CalculateProfileMassLimits to set.
        /// </summary>
        private void CalcualteMassRange()
        {
            // The lowMass and highMass limits where the peak shape will still be calculated 
            // are calculated in CalculateProfileMassLimits()
            // and 8*linewidth away from the peak (in non-exponential scan).

            if (!_exponentialScan)
            {
                // With the default 0.5 width, a lowest mass of 1.0 gives 1.0 - 4.0 = -3.0, so the
                // lower limit becomes 0.1 to stay above zero.
                if (_minValueInScan - 8.0 * _linewidth <= 0.0)
                {
                    _lowMassLimit = _lowMass = 0.1;
                }
                else {
                    _lowMassLimit = _lowMass = _minValueInScan - 8.0 * _linewidth;
                }

                _highMassLimit = _highMass = _maxValueInScan + 8.0 * _linewidth;
            }
        }


        // MassesAboveLimit gives number of valid data points in the scan.

        public long MassesAboveLimit()
        {
            // Counts the array OutputData would return for the same setting.
            if (_resultsToBeCentroided)
            {
                return _pointsInReCentScan;
            }

            return _pointsInProfScan;
        }

        /// <summary>
        /// Returns the input points as they are, not a profile or centroid list.
        /// </summary>
        public SimulationResult[] CentroidOutputData() => _scan;

        public SimulationResult[] OutputData()
        {
            // Returns the centroid array itself, so changes by the caller show up in this
            // instance.
            if (_resultsToBeCentroided)
            {
                // Return re-centroided data!
                return _centroidedScan;
            }


            // Profile output is copied into a new array of mass/abundance pairs, so the pooled
            // buffers can be released afterwards without affecting it.
            var returnArray = new SimulationResult[_pointsInProfScan];
            for (var i = 0; i < _pointsInProfScan; i++)
            {
                returnArray[i].Mass = _profileMasses[i];
                returnArray[i].Abundance = _profileAbundances[i];
            }

            return returnArray;
        }

        public double PeakShapeCutoff { set; get; }

        public PatternBinner Binner => _patternBinner;

        public bool CreateProfile()
        {
            (var status, Func<Centroider, ProfileBuilder, System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult>> peakFinder) = MakePeakFinder();
            if (!status)
            {
                return false;
            }

            if (peakFinder == null)
            {
                // A failed initialization means the grid would have needed MaxProfileScanPoints or
                // more points.
                if (!InitializeProfile())
                {
                    return false;
                }

                bool sortedData = false;
                if (_dataIsSorted)
                {
                    AddSortedData();
                }
                else {
                    // For unsorted input a true result means fast mode already produced the
                    // centroid list from the bins, so normalization and centroiding are skipped.
                    sortedData = AddUnsortedData();
                }

                if (sortedData)
                {
                    return true;
                }
            }

            // Reached both after the local grid build and on the ProfileCreator path, where the
            // creator's peak finder does the centroiding.
            NormalizeAndCentroid(peakFinder);
            return true;
        }

        /// <summary>
        /// Second half of the externally driven binned path: after CreateBins and the caller's
        /// filling of the bins, this builds the profile or fast peaks, and normalizes and centroids
        /// only when fast mode did not run.
        /// </summary>
        public void EndBinning(PatternBinner patternBinner)
        {
            if (!AddBinnedData(patternBinner))
            {
                NormalizeAndCentroid();
            }
        }

        internal void NormalizeAndCentroid(Func<Centroider, ProfileBuilder, System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult>> peakFinder = null)
        {
            int points = _pointsInProfScan;

            // Here we normalize the profile and intensity data 
            // up to the total sum of abundances
            if (NormalizeAbundanceSum)
            {
                // Scales the grid so that its total matches the summed input abundance, undoing
                // the height the peak shape adds.
                NormalizeData(_abundanceSum, _profileAbundances, points);
            }


            // Re-centroid the scan if the user has requested it
            if (_resultsToBeCentroided)
            {
                CentroidTheData(peakFinder);
            }
        }

        /// <summary>
        /// Returns success plus the peak finder to use; without a ProfileCreator the finder is null
        /// and the Centroider's own FindPeaks is used instead.
        /// </summary>
        private Tuple<bool, Func<Centroider, ProfileBuilder, System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult>>> MakePeakFinder()
        {
            Func<Centroider, ProfileBuilder, System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult>> peakFinder = null;
            bool status = true;
            if (ProfileCreator != null)
            {
                status = ProfileCreator.Create(this);
                if (status)
                {
                    peakFinder = ProfileCreator.FindPeaks;
                }
            }

            return new Tuple<bool, Func<Centroider, ProfileBuilder, System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult>>>(status, peakFinder);
        }



        /// <summary>
        /// Calls MakePeakFinder again, so a set ProfileCreator runs Create once more before
        /// centroiding; when that fails nothing is centroided and the last centroids stay.
        /// </summary>
        internal void CentroidTheData()
        {
            (var status, Func<Centroider, ProfileBuilder, System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult>> peakFinder) = this.MakePeakFinder();
            if (status)
            {
                CentroidTheData(peakFinder);
            }
        }


        private void CentroidTheData(Func<Centroider, ProfileBuilder, System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult>> peakFinder)
        {
            // Centroids the current grid arrays over the first _pointsInProfScan points, with the
            // merge width and algorithm chosen through Algorithm.
            var centroider = new Centroider(_profileMasses, _profileAbundances, _pointsInProfScan, _mergeWidth);
            centroider.Algorithm = _algorithm;
            var results = peakFinder != null ? peakFinder(centroider, this) : centroider.FindPeaks();
            ReplaceCentroidData(results);
        }


        /// <summary>
        /// Threshold for peak finding: the highest profile abundance divided by DynamicRangeLimit,
        /// for example 1000 / 10000 = 0.1.
        /// </summary>
        public double CalculateCentroinderThreshold() => _maxProfileAbundance / DynamicRangeLimit;

        private bool AddUnsortedData()
        {
            // Bins are sized from _pointsInProfScan, so InitializeProfile has to have run; the
            // binner is then anchored at the grid's first mass and step.
            CreateOutputBins(_patternBinner, UseBufferPooling);
            _patternBinner.BinData(_scan, _pointsInCentScan);
            var status = AddBinnedData(_patternBinner);
            if (UseBufferPooling)
            {
                // The pooled bin buffer is only released after AddBinnedData has finished reading
                // it.
                ProfileBufferPool.Release(_patternBinner.Bins.Buffer);
            }

            return status;
        }

        /// <summary>
        /// Externally driven binned path: sets the mass extremes, lays out the grid and creates
        /// empty bins that the caller fills before calling EndBinning.
        /// </summary>
        public PatternBinner CreateBins(double minMass, double maxMass)
        {
            DataMassLimits(minMass, maxMass);
            InitializeProfile();

            CreateOutputBins(_patternBinner);
            return _patternBinner;
        }


        internal void CreateOutputBins(PatternBinner binner, bool useBufferPooling = false)
        {
            // Passing _factor and the grid's first mass makes each coarse bin line up with one
            // grid point; with accurate binning each grid point spans BinDivisions bins.
            binner.BinDivisions = BinDivisions;
            binner.ExponentialScan = ExponentialScan;
            binner.CreateOutputBins(_pointsInProfScan, useBufferPooling);
            binner.Initialize(_factor, _outputMassLimitLow);
        }


        /// <summary>
        /// Returns true only when fast mode built the centroid list straight from the bins;
        /// otherwise the peak shape is spread onto a newly allocated grid and false is returned.
        /// </summary>
        public bool AddBinnedData(PatternBinner patternBinner)
        {
            // Assumes output bins are already cleared to zero on construction, or when they are re-allocated.

            int numberOfBinsSet = patternBinner.BinsFilled;
            var dataBins = patternBinner.Bins;

            var nativePeaks = false;

            // Fast mode needs centroiding requested, FastCentroidMode set, no accurate binning and
            // well separated occupied bins; then every occupied bin can serve as a peak without
            // building a profile.
            if (GetFastModePermitted(_numberOfOutputSamplesToPeakLimit, dataBins))
            {
                // As the profile is the same as the output we don't need to create the profile:
                // Now we complete centroiding based on filled bin indices. 
                if (!dataBins.Normalized)
                {
                    dataBins.NormalizeBins();
                }

                _centroidedScan = FastPeakList.CreateFastPeakList(dataBins, numberOfBinsSet);
                _pointsInReCentScan = _centroidedScan.Length;
                nativePeaks = true;
            }
            else {
                // Allocate an array to hold the output values:
                CreateProfileBuffers();
                // The grid masses are filled before any shape is added, because
                // CreateProfileForPeak compares each apex mass with them.
                FillProfileMasses(_outputMassLimitLow, _factor);

                CreateProfileFromUnsortedBins(dataBins);
            }

            return nativePeaks;
        }


        private void AddSortedData()
        {
            // Used to turn a mass into a grid index on an exponential scan.
            double logFactor = Math.Log(_factor);

            // Allocate an array to hold the output values:
            CreateProfileBuffers();
            FillProfileMasses(_outputMassLimitLow, _factor);

            CreateProfileFromSortedBins(_scan, _pointsInCentScan, logFactor);
        }


        //
        // Using a table of values as a function of delta compute the profile arrays for the output
        // First compute the limits for the profile result array and the profile index spacing required
        // The job of this function is to find the set of profile masses for which we will compute
        // profile abundances.
        internal bool InitializeProfile()
        {
            // The fast-mode spacing limit and every grid and table value are reset here, so
            // nothing from an earlier build carries over.
            _numberOfOutputSamplesToPeakLimit = 0;

            // Set the _profileStepper default values at the start of each profile
            _outputMassLimitLow = 0.0;
            _outputMassLimitHigh = 0.0;
            _factor = 1.0;
            _subFactor = 0.0;
            _valleyIndex = 0;
            _cutoffIndex = 0;
            _massRange = 0.0;
            _envelopeStep = 1.0;

            // Widens the scan extremes into _lowMass and _highMass so peak tails fit; the factor
            // it computes is overwritten by CalculateProfileStep below.
            CalculateProfileMassLimits(ref _factor, ref _massRange);


            _outputMassLimitLow = _lowMass;
            _outputMassLimitHigh = _highMass;

            // Moves the grid start so the lowest input mass falls on a grid point and counts the
            // grid points; fails when there are too many.
            if (!CalculateProfileStep(ref _outputMassLimitLow, _outputMassLimitHigh, out _factor, out _subFactor))
            {
                return false;
            }

            // Turns the valley percent into a fraction of the apex height: 100 gives 0.5 for the
            // 50% definition and 10 gives 0.05 for the 10% one.
            double intensityAtValley = CalculateProfileValleyIndex() / 200.0;
            CreateProfileTable(intensityAtValley);
            // Runs after the table is built because the table's valley index sets the table
            // spacing.
            CalculateProfileMassSteps();

            // Starts the abundance total at zero; the CreateProfileFrom* methods add to it as they
            // place peaks.
            _abundanceSum = 0.0;
            return true;
        }

        private void CreateProfileTable(double intensityAtValley)
        {
            // Copies the current cutoff and shape into the envelope so property changes since
            // construction are used.
            _envelope.PeakShapeCutoff = PeakShapeCutoff;
            _envelope.SimulatedPeakShape = _peakShape;
            ProfilePeakEnvelope profile = _envelope.ComputeProfileTablesForPeakShape(intensityAtValley);
            _currentEnvelope = profile.Envelope;
            _envelopeDeltas = profile.EnvelopeDeltas;
            _valleyIndex = profile.ValleyIndex;
            _cutoffIndex = profile.CutoffIndex;
        }

        private bool GetFastModePermitted(int numberOfOutputSamplesToPeakLimit, FlaggedDataBuffer buffer)
        {
            // Occupied bins closer than the limit but not adjacent disable fast mode. With a limit
            // of 5, occupied bins 10 and 13 are 3 apart and fail, bins 10 and 11 are adjacent and
            // pass, and bins 10 and 20 pass.
            var numberOfBins = buffer.Length;
            if (!_resultsToBeCentroided || !FastCentroidMode || numberOfOutputSamplesToPeakLimit <= 2)
            {
                return false;
            }

            // The fast mode is disabled when accurate binning is used
            if (AccurateBinning)
            {
                return false;
            }

            // Here we scan forwards checking the density of full bins. 
            var nZeroBins = 0;
            bool firstFlagFound = false;

            // AccurateBinning has already returned above, so step is 1 here and the limit equals
            // the given sample count.
            int step = AccurateBinning ? BinDivisions : 1;
            int limit = numberOfOutputSamplesToPeakLimit * step;

            var bufferIntensity = buffer.Buffer.IntensityArray;
            for (int i = 0; i < numberOfBins; i++)
            {
                double abundance = bufferIntensity[i];
                // Counts positions since the last occupied bin; on reaching the next occupied bin
                // it holds their distance, 1 for neighbors.
                nZeroBins++;
                if (abundance != 0)
                {
                    if (firstFlagFound)
                    {
                        if (nZeroBins < limit && nZeroBins != 1)
                        {
                            return false;
                        }
                    }
                    else {
                        firstFlagFound = true;
                    }

                    nZeroBins = 0;
                }
            }

            return true;
        }

        public bool UseBufferPooling { get; set; }
        public bool FastCentroidMode { get; set; }
        public IProfileCreator ProfileCreator { get; set; }

        private void CreateProfileBuffers()
        {
            // The arrays are summed into with +=; freshly created arrays start at zero.
            if (UseBufferPooling)
            {
                _profileBuffer = ProfileBufferPool.Allocate(_pointsInProfScan);
                _profileMasses = _profileBuffer.MassArray;
                _profileAbundances = _profileBuffer.IntensityArray;
            }
            else {
                _profileMasses = new double[_pointsInProfScan];
                _profileAbundances = new double[_pointsInProfScan];
            }
        }

        // In the following, we are scanning sorted binned data. 
        // The smeared results are packed together first, if they are within the length of sub-sample.
        // Then the profile (the smearing) for the packed results is created

        private void CreateProfileFromSortedBins(SimulationResult[] scanSegment, long scanSegmentLength,
            double logFactor)
        {
            for (int i = 0; i < scanSegmentLength; i++)
            {
                int apexMassIndex;
                double apexMass = scanSegment[i].Mass;
                var apexAbundance = scanSegment[i].Abundance;
                double nextDataMass;
                if (_exponentialScan)
                {
                    // Points closer than one fiftieth of a grid step to the run's first point are
                    // merged. On the default linear grid that is 0.0625 / 50 = 0.00125, so 100.0
                    // and 100.001 merge while 100.002 starts a new peak.
                    nextDataMass = apexMass * _subFactor;
                }
                else {
                    nextDataMass = apexMass + _subFactor;
                }


                // The merge bound stays fixed at the run's first mass, so a run spans at most one
                // sub-step from its start however many points it takes in.
                while (i < scanSegmentLength - 1)
                {
                    if (scanSegment[i + 1].Mass >= nextDataMass)
                    {
                        break;
                    }

                    i++;
                    double addMass = scanSegment[i].Mass;
                    double addAbundance = scanSegment[i].Abundance;
                    double mergedAbundance = apexAbundance + addAbundance;
                    // Abundance-weighted mean: 100.0 with abundance 2 and 100.001 with abundance 2
                    // give 100.0005 with abundance 4.
                    apexMass = (apexMass * apexAbundance + addMass * addAbundance) / mergedAbundance;
                    apexAbundance = mergedAbundance;
                }

                if (_exponentialScan)
                {
                    // Grid index from the mass ratio: mass = low · factor^index, so index =
                    // ln(mass / low) / ln(factor), truncated.
                    apexMassIndex = (int)(Math.Log(apexMass / _outputMassLimitLow) / logFactor);
                }
                else {
                    // Linear grid index, truncated: with a grid start of 99.5 and step 0.0625,
                    // mass 100.0 gives (0.5 / 0.0625) = 8.
                    apexMassIndex = (int)((apexMass - _outputMassLimitLow) / _factor);
                }

                if (apexMassIndex < 0 || apexMassIndex >= _pointsInProfScan)
                {
                    // Stops at the first merged peak whose index falls outside the grid; with
                    // ascending data every later peak would be past the top as well.
                    break;
                }

                _abundanceSum += apexAbundance;
                CreateProfileForPeak(apexAbundance, apexMass, apexMassIndex);
            }
        }


        private void CreateProfileFromUnsortedBins(FlaggedDataBuffer scanSegment)
        {
            // Here we scan the lowest mass bins, picking up those with bit flags 
            // set as we go We then access the appropriate data buffer containing the 
            // mass and abundance values and call CreateProfileForPeak with these details.
            if (AccurateBinning)
            {
                // Normalized bins hold a mass per bin, while non-normalized bins hold a value that
                // is divided by the bin's abundance to give the mass.
                if (scanSegment.Normalized)
                {
                    CreateProfileFromAccurateBins(scanSegment);
                }
                else {
                    CreateProfileFromAccurateNonNormalBins(scanSegment);
                }
            }
            else {
                if (scanSegment.Normalized)
                {
                    CreateProfileFromCoarseBins(scanSegment);
                }
                else {
                    CreateProfileFromCoarseNonNormalBins(scanSegment);
                }
            }
        }

        // We scan the flags which are set for every set of bins, 
        // and for the sets which have at least one bin set
        // we then select that sub-array for further processing.


        private void CreateProfileFromCoarseBins(FlaggedDataBuffer buffer)
        {
            // One flag per group of NumberOfSubSamples bins says whether any bin in the group
            // holds data, so empty groups are skipped without reading their bins.
            bool[] groupFlags = buffer.BufferGroup;
            ProfileBuffer buildBuffer = buffer.Buffer;
            double[] massArray = buildBuffer.MassArray;
            double[] intensityArray = buildBuffer.IntensityArray;
            long scanSegmentLength = buffer.Length;
            int profileStepLocation = 0;
            int k = 0;
            while (profileStepLocation < scanSegmentLength)
            {
                if (groupFlags[k])
                {
                    // The last group may be shorter than 50 bins.
                    int maxSubSample = Math.Min((int)scanSegmentLength, profileStepLocation + NumberOfSubSamples);
                    // The unrolled loop handles four bins per pass, advancing bin three times
                    // inside and once in the for step; stopping three short keeps bin + 3 below
                    // the group end, and the loop below handles the leftover bins.
                    int sampleLimit = maxSubSample - 3;
                    int bin;
                    for (bin = profileStepLocation; bin < sampleLimit; bin++)
                    {
                        if (intensityArray[bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            // For coarse bins the bin index is the grid index, because the bins
                            // were created with the grid's start and step.
                            CreateProfileForPeak(abundance, massArray[bin], bin);
                        }

                        if (intensityArray[++bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin], bin);
                        }

                        if (intensityArray[++bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin], bin);
                        }

                        if (intensityArray[++bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin], bin);
                        }
                    }

                    for (; bin < maxSubSample; bin++)
                    {
                        if (intensityArray[bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin], bin);
                        }
                    }
                }

                // Moves to the next group and its flag together, so k always indexes the flag of
                // the group starting at profileStepLocation.
                profileStepLocation += NumberOfSubSamples;
                k++;
            }
        }

        private void CreateProfileFromCoarseNonNormalBins(FlaggedDataBuffer buffer)
        {
            bool[] groupFlags = buffer.BufferGroup;
            ProfileBuffer buildBuffer = buffer.Buffer;
            double[] massArray = buildBuffer.MassArray;
            double[] intensityArray = buildBuffer.IntensityArray;
            long scanSegmentLength = buffer.Length;
            int profileStepLocation = 0;
            int k = 0;
            while (profileStepLocation < scanSegmentLength)
            {
                if (groupFlags[k])
                {
                    int maxSubSample = Math.Min((int)scanSegmentLength, profileStepLocation + NumberOfSubSamples);
                    int sampleLimit = maxSubSample - 3;
                    int bin;
                    for (bin = profileStepLocation; bin < sampleLimit; bin++)
                    {
                        if (intensityArray[bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            // The stored mass is divided by the abundance to recover the bin's
                            // mass before the shape is placed; the four unrolled reads and the
                            // tail loop do the same.
                            CreateProfileForPeak(abundance, massArray[bin] / abundance, bin);
                        }

                        if (intensityArray[++bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin] / abundance, bin);
                        }

                        if (intensityArray[++bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin] / abundance, bin);
                        }

                        if (intensityArray[++bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin] / abundance, bin);
                        }
                    }

                    for (; bin < maxSubSample; bin++)
                    {
                        if (intensityArray[bin] != 0.0)
                        {
                            double abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin] / abundance, bin);
                        }
                    }
                }

                profileStepLocation += NumberOfSubSamples;
                k++;
            }
        }


        private void CreateProfileFromAccurateBins(FlaggedDataBuffer buffer)
        {
            // When populating the bins at high resolution, they will generally be sparse.
            // A flag per group of 50 bins indicates whether any of those bins contain data.
            ProfileBuffer buildBuffer = buffer.Buffer;
            long scanSegmentLength = buffer.Length;
            // A local total is kept and added to the field once at the end; it shadows the field
            // of the same name inside this method.
            double _abundanceSum = 0.0;
            int numberOfProfilePoints = _pointsInProfScan;
            double[] massArray = buildBuffer.MassArray;
            double[] intensityArray = buildBuffer.IntensityArray;
            int profileStepLocation = 0;
            int k = 0;
            while (profileStepLocation < scanSegmentLength)
            {
                if (buffer.BufferGroup[k])
                {
                    int bin;
                    int maxSubSample = Math.Min((int)scanSegmentLength, profileStepLocation + NumberOfSubSamples);
                    for (bin = profileStepLocation; bin < maxSubSample; bin++)
                    {
                        if (intensityArray[bin] != 0.0)
                        {
                            // Each grid point spans BinDivisions bins, so for example with 4
                            // divisions bin 4003 maps to grid point 1000.
                            int bin2 = bin / BinDivisions;
                            if (bin2 >= numberOfProfilePoints)
                            {
                                // Leaves only this group's loop; later groups hold higher bins,
                                // which map past the grid end as well and break at their first
                                // occupied bin.
                                break;
                            }

                            var abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            CreateProfileForPeak(abundance, massArray[bin], bin2);
                        }
                    }
                }

                profileStepLocation += NumberOfSubSamples;
                k++;
            }

            // Adds the local total to the field.
            this._abundanceSum += _abundanceSum;
        }


        private void CreateProfileFromAccurateNonNormalBins(FlaggedDataBuffer buffer)
        {
            // When populating the bins at high resolution, they will generally be sparse.
            // A flag per group of 50 bins indicates whether any of those bins contain data.
            ProfileBuffer buildBuffer = buffer.Buffer;
            long scanSegmentLength = buffer.Length;
            double _abundanceSum = 0.0;
            int numberOfProfilePoints = _pointsInProfScan;
            double[] massArray = buildBuffer.MassArray;
            double[] intensityArray = buildBuffer.IntensityArray;
            int profileStepLocation = 0;
            int k = 0;
            while (profileStepLocation < scanSegmentLength)
            {
                if (buffer.BufferGroup[k])
                {
                    int bin;
                    int maxSubSample = Math.Min((int)scanSegmentLength, profileStepLocation + NumberOfSubSamples);
                    for (bin = profileStepLocation; bin < maxSubSample; bin++)
                    {
                        if (intensityArray[bin] != 0.0)
                        {
                            // Same mapping as the normalized version: bin index divided by
                            // BinDivisions gives the grid point.
                            int bin2 = bin / BinDivisions;
                            if (bin2 >= numberOfProfilePoints)
                            {
                                break;
                            }

                            var abundance = intensityArray[bin];
                            _abundanceSum += abundance;
                            // Non-normalized bins give the mass only after division by the
                            // abundance.
                            CreateProfileForPeak(abundance, massArray[bin] / abundance, bin2);
                        }
                    }
                }

                profileStepLocation += NumberOfSubSamples;
                k++;
            }

            // Adds the local total to the field.
            this._abundanceSum += _abundanceSum;
        }

        // Write the profile (gaussian or similar shape) to the array of abundances        
        private void CreateProfileForPeak(double apexAbundance,
            double apexMass,
            int apexMassIndex)
        {
            double[] profileArray = _profileAbundances;
            double[] massArray = _profileMasses;
            // The given index comes from truncation and may be off by one; these two checks move
            // it so the grid mass at the index is at or below the apex and the next one is above
            // it, except at the grid's ends.
            if (apexMass < massArray[apexMassIndex] && apexMassIndex != 0)
            {
                apexMassIndex--;
            }

            if (apexMassIndex < _pointsInProfScan - 1 && apexMass >= massArray[apexMassIndex + 1])
            {
                apexMassIndex++;
            }

            double envelopeIndex;
            if (_exponentialScan)
            {
                // Apex offset above its grid point in table steps; on an exponential scan it is
                // the log of the mass ratio divided by the log of the table step.
                envelopeIndex = Math.Log(apexMass / massArray[apexMassIndex]) * _inverseLogEnvelopeStep;
            }
            else {
                envelopeIndex = (apexMass - massArray[apexMassIndex]) / _envelopeStep;
            }

            int integerEnvelopeIndex = (int)envelopeIndex;
            double[] envelope = _currentEnvelope;
            double[] envelopeDeltas = _envelopeDeltas;
            double envelopeStepsPerProfilePoint = _envelopeStepsPerProfilePoint;
            int previousApex = _cutoffIndex;
            // The apex's own grid point gets the table value at the offset, linearly interpolated
            // between neighboring entries.
            profileArray[apexMassIndex] += apexAbundance *
                                           (envelope[integerEnvelopeIndex] +
                                            (envelopeIndex - integerEnvelopeIndex) *
                                            envelopeDeltas[integerEnvelopeIndex]);
            int indexOfPoint = apexMassIndex;
            double profileIndex = envelopeIndex;
            // Number of grid points the shape covers on one side; if an apex is closer than three
            // of those spans' worth to an array end, the bounds-checked loops are used instead of
            // the unrolled ones.
            var numberOfSearchesTowardsLowMass = (int)(previousApex / envelopeStepsPerProfilePoint);

            if (_isIntegerStep)
            {
                var intSteps = _intSteps;
                // Unrolled low-side writes continue while five more whole steps stay below the
                // cutoff: with a cutoff of 500 and 25 steps per point, blocks run while the index
                // is under 375.
                int limit = previousApex - (intSteps * 5);
                if (indexOfPoint - numberOfSearchesTowardsLowMass < 3)
                {
                    // Bounds-checked low-side walk: each grid point down reads the table one grid
                    // spacing further out until the cutoff or the array start is reached.
                    while (indexOfPoint-- > 0)
                    {
                        profileIndex += envelopeStepsPerProfilePoint;
                        integerEnvelopeIndex = (int)profileIndex;
                        if (integerEnvelopeIndex >= previousApex)
                        {
                            break;
                        }

                        profileArray[indexOfPoint] += apexAbundance *
                                                      (envelope[integerEnvelopeIndex] +
                                                       (profileIndex - integerEnvelopeIndex) *
                                                       envelopeDeltas[integerEnvelopeIndex]);
                    }
                }
                else {
                    // Here are expanded, optimised integer operations
                    integerEnvelopeIndex = (int)profileIndex;

                    // With a whole number of table steps per grid point, the fractional part of
                    // the table position is the same for every low-side point, so it is computed
                    // once.
                    double fractionPart = profileIndex - integerEnvelopeIndex;
                    while (integerEnvelopeIndex < limit)
                    {
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                    }

                    // Finishes the low side one point at a time until the table index reaches the
                    // cutoff.
                    while ((integerEnvelopeIndex += intSteps) < previousApex)
                    {
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                    }
                }

                indexOfPoint = apexMassIndex;
                // The high side starts from the negated offset, so the first grid point above the
                // apex sits one spacing minus the offset along the table.
                profileIndex = -envelopeIndex;
                var integerIndex = (int)(profileIndex + envelopeStepsPerProfilePoint);
                // Keeps the first high-side table index from being a whole step or more below zero
                // by shifting it up by that whole number of steps.
                if (integerIndex < 0)
                {
                    profileIndex += -integerIndex;
                }

                int lastIndexOfPoint = _pointsInProfScan - 1;
                limit = previousApex - (intSteps * 5);
                // Near the top of the grid the bounds-checked loop is used so writes stop at the
                // last point.
                if (indexOfPoint + numberOfSearchesTowardsLowMass > lastIndexOfPoint - 3)
                {
                    while (indexOfPoint++ < lastIndexOfPoint)
                    {
                        profileIndex += envelopeStepsPerProfilePoint;
                        integerEnvelopeIndex = (int)profileIndex;
                        if (integerEnvelopeIndex >= previousApex)
                        {
                            break;
                        }

                        profileArray[indexOfPoint] += apexAbundance *
                                                      (envelope[integerEnvelopeIndex] +
                                                       (profileIndex - integerEnvelopeIndex) *
                                                       envelopeDeltas[integerEnvelopeIndex]);
                    }
                }
                else {
                    integerEnvelopeIndex = (int)profileIndex;
                    // The fraction for all high-side points is taken from the position one whole
                    // step past the start.
                    double fractionPart = profileIndex + intSteps - (int)(profileIndex + intSteps);
                    while (integerEnvelopeIndex < limit)
                    {
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex += intSteps] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                    }

                    // Finishes the high side one point at a time until the cutoff.
                    while ((integerEnvelopeIndex += intSteps) < previousApex)
                    {
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex] +
                            fractionPart * envelopeDeltas[integerEnvelopeIndex]);
                    }
                }
            }
            else {
                // Non-integer path: the table position is advanced by the fractional step for
                // every grid point, so each point has its own interpolation fraction.
                double doubleIntSteps = _fiveStep;

                if (indexOfPoint - numberOfSearchesTowardsLowMass < 3)
                {
                    while (indexOfPoint-- > 0)
                    {
                        profileIndex += envelopeStepsPerProfilePoint;
                        integerEnvelopeIndex = (int)profileIndex;
                        if (integerEnvelopeIndex >= previousApex)
                        {
                            break;
                        }

                        profileArray[indexOfPoint] += apexAbundance *
                                                      (envelope[integerEnvelopeIndex] +
                                                       (profileIndex - integerEnvelopeIndex) *
                                                       envelopeDeltas[integerEnvelopeIndex]);
                    }
                }
                else {
                    double fiveStepIndex;
                    int fiveStepEnvelopeIndex;
                    // Each block checks the position five points ahead against the cutoff first;
                    // the fifth write then reads that checked position and sets profileIndex to
                    // it, so the block never reads past the cutoff.
                    while ((fiveStepEnvelopeIndex = (int)(fiveStepIndex = profileIndex + doubleIntSteps)) < previousApex)
                    {
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex =
                            (int)(profileIndex += envelopeStepsPerProfilePoint)] + (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex =
                            (int)(profileIndex += envelopeStepsPerProfilePoint)] + (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex =
                            (int)(profileIndex += envelopeStepsPerProfilePoint)] + (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex =
                            (int)(profileIndex += envelopeStepsPerProfilePoint)] + (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[fiveStepEnvelopeIndex] +
                            ((profileIndex = fiveStepIndex) - fiveStepEnvelopeIndex) *
                            envelopeDeltas[fiveStepEnvelopeIndex]);
                    }

                    // Finishes the low side one point at a time once fewer than five points remain
                    // before the cutoff.
                    while ((integerEnvelopeIndex = (int)(profileIndex += envelopeStepsPerProfilePoint)) <
                           previousApex)
                    {
                        profileArray[--indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex] +
                            (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                    }
                }

                indexOfPoint = apexMassIndex;
                // Same high-side start as in the integer path: the negated offset plus one spacing
                // reaches the first grid point above the apex.
                profileIndex = -envelopeIndex;

                var integerIndex = (int)(profileIndex + envelopeStepsPerProfilePoint);
                if (integerIndex < 0)
                {
                    profileIndex += -integerIndex;
                }

                int lastIndexOfPoint = _pointsInProfScan - 1;
                if (indexOfPoint + numberOfSearchesTowardsLowMass > lastIndexOfPoint - 3)
                {
                    while (indexOfPoint++ < lastIndexOfPoint)
                    {
                        profileIndex += envelopeStepsPerProfilePoint;
                        integerEnvelopeIndex = (int)profileIndex;
                        if (integerEnvelopeIndex >= previousApex)
                        {
                            break;
                        }

                        profileArray[indexOfPoint] += apexAbundance *
                                                      (envelope[integerEnvelopeIndex] +
                                                       (profileIndex - integerEnvelopeIndex) *
                                                       envelopeDeltas[integerEnvelopeIndex]);
                    }
                }
                else {
                    double fiveStepIndex;
                    int fiveStepEnvelopeIndex;
                    // Same five-point block for the high side, checked against the cutoff before
                    // the block is written.
                    while ((fiveStepEnvelopeIndex = (int)(fiveStepIndex = profileIndex + doubleIntSteps)) < previousApex)
                    {
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex =
                            (int)(profileIndex += envelopeStepsPerProfilePoint)] + (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex =
                            (int)(profileIndex += envelopeStepsPerProfilePoint)] + (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex =
                            (int)(profileIndex += envelopeStepsPerProfilePoint)] + (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex =
                            (int)(profileIndex += envelopeStepsPerProfilePoint)] + (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[fiveStepEnvelopeIndex] +
                            ((profileIndex = fiveStepIndex) - fiveStepEnvelopeIndex) *
                            envelopeDeltas[fiveStepEnvelopeIndex]);
                    }

                    // Finishes the high side one point at a time until the cutoff.
                    while ((integerEnvelopeIndex = (int)(profileIndex += envelopeStepsPerProfilePoint)) <
                           previousApex)
                    {
                        profileArray[++indexOfPoint] += apexAbundance * (envelope[integerEnvelopeIndex] +
                            (profileIndex - integerEnvelopeIndex) *
                            envelopeDeltas[integerEnvelopeIndex]);
                    }
                }
            }
        }


        private void CalculateProfileMassSteps()
        {
            _numberOfOutputSamplesToPeakLimit = 0;

            
            // Exponential table step: the resolving-power ratio, for example (20000 + 0.5) / 20000
            // = 1.000025, split into _valleyIndex equal multiplicative steps. With the default
            // grid factor 1.00000625 and a valley index of 100, that is ln(1.00000625) /
            // ln(1.000025^(1/100)) ≈ 25 table steps per grid point.
            if (_exponentialScan)
            {
                double factor = (_resolvingPower + 0.5) / _resolvingPower;
                _envelopeStep = Math.Pow(factor, (1.0 / _valleyIndex));
                _logEnvelopeStep = Math.Log(_envelopeStep);
                _inverseLogEnvelopeStep = 1 / _logEnvelopeStep;
                _envelopeStepsPerProfilePoint = Math.Log(_factor) / Math.Log(_envelopeStep);
            }
            else {
                // Linear table step: half the peak width over the valley index, since the
                // resolving-power terms cancel. With width 0.5 and a valley index of 100 that is
                // 0.0025, and a 0.0625 grid step spans 25 table steps.
                _envelopeStep = (_resolvingPower + _linewidth / 2 - _resolvingPower) / _valleyIndex;
                _envelopeStepsPerProfilePoint = _factor / _envelopeStep;
            }

            _fiveStep = _envelopeStepsPerProfilePoint * 5.0;
            // Whole-number checks allow 0.0001 of floating-point error, so 24.99995 counts as 25
            // steps.
            _intSteps = (int)(_envelopeStepsPerProfilePoint + .5);
            _isIntegerStep = _envelopeStepsPerProfilePoint > _intSteps - 0.0001 &&
                             _envelopeStepsPerProfilePoint < _intSteps + 0.0001;
        }

        /// <summary>
        /// Returns the Intensity percentage for this phase of the calculation.
        /// </summary>
        /// <returns>percentage factor</returns>
        private double CalculateProfileValleyIndex()
        {
            double profileValleyPercent;
            // Returns a percent that InitializeProfile halves and turns into a fraction, so the
            // 50% definition returns 100; unknown values fall back to that same 100.
            switch (_valleyDefinition)
            {
                case ValleyDefinition.FiftyPercentPeakDefinition:
                    profileValleyPercent = 100;
                    break;
                case ValleyDefinition.TenPercentPeakDefinition:
                    profileValleyPercent = 10;
                    break;
                case ValleyDefinition.CustomPercentPeakDefinition:
                    // A custom percent is halved in the same way, so 40 gives a valley height of
                    // 0.2 of the apex.
                    profileValleyPercent = CustomValleyPercent;
                    break;
                default:
                    profileValleyPercent = 100;
                    break;
            }

            return profileValleyPercent;
        }

        //
        // Here we use integer stepping to optimise the creation of the mass array. The relevant constant sets
        // the number of steps.
        //
        private void FillProfileMasses(double gaussianLimitsLow, double factor)
        {
            double[] massArray = _profileMasses;
            int points = _pointsInProfScan;
            if (_exponentialScan)
            {
                // Blocks of up to 50 points start from an exact power, so rounding from repeated
                // multiplication never carries past one block.
                if (PowerSeriesOptimization > 1)
                {
                    int searchSteps;
                    int step = Math.Min(PowerSeriesOptimization, MaxPowerSeriesOptimization);

                    var bufferedfactor = new double[step];
                    // Index 0 stays unset because each block's first mass is computed directly.
                    for (int i = 1; i < step; i++)
                    {
                        bufferedfactor[i] = Math.Pow(factor, i);
                    }

                    for (int i = 0; i < points; i = searchSteps)
                    {
                        searchSteps = i + step;

                        if (searchSteps > points)
                        {
                            searchSteps = points;
                        }

                        // Each block's first mass is computed from the grid start with Math.Pow.
                        double baseMass = massArray[i] = gaussianLimitsLow * Math.Pow(factor, i);
                        int j = i + 1;

                        // Each group of five takes its first mass from the power table and the
                        // next four by multiplying by factor once each; the loop below covers the
                        // last few points of the block.
                        int limit = searchSteps - 4;
                        for (; j < limit; j += 5) // steps of 5 for speed
                        {
                            massArray[j + 4] = factor * (massArray[j + 3] = factor *
                                (massArray[j + 2] = factor * (massArray[j + 1] =
                                    factor * (massArray[j] =
                                        baseMass * bufferedfactor[j - i]))));
                        }

                        for (; j < searchSteps; j++)
                        {
                            massArray[j] = baseMass * bufferedfactor[j - i];
                        }
                    }
                }
                else {
                    for (int i = 0; i < points; i++)
                    {
                        massArray[i] = gaussianLimitsLow * Math.Pow(factor, i);
                    }
                }
            }
            else {
                for (int i = 0; i < points; i++)
                {
                    // Linear masses are computed from the index, not by repeated addition, so
                    // rounding does not build up along the grid.
                    massArray[i] = gaussianLimitsLow + i * factor;
                }
            }
        }


        private bool CalculateProfileStep(ref double lowMass, double highMass, out double factor, out double subFactor)
        {
            double pointsInProfScan;
            if (_exponentialScan)
            {
                factor = ExponentialProfileStepFactor;
                // Merge distance for sorted input: one fiftieth of a grid step in log terms, so
                // fifty sub-steps multiply to one grid step.
                subFactor = Math.Exp(Math.Log(factor) / NumberOfSubSamples);
                // Don't set low_mass to exactly be the _minValueInScan, as this will always lead to
                // it anchoring at the profile-index-0. We need to offset the start by part of one
                // exponential scan step and define lowMass as slightly smaller than _minValueInScan.

                // The number calculated gaurantees that profileStartMass<=minValueInScan<profileStartMass*step
                double numberOfPeakSearchesTowardsHighMass = Math.Log(_minValueInScan / lowMass) / Math.Log(factor);

                // low_mass is now the profile starting mass
                double partofStepPastProfileStart = numberOfPeakSearchesTowardsHighMass -
                                                    (int)numberOfPeakSearchesTowardsHighMass;
                // Raising the start by the fractional part of the step count leaves a whole number
                // of steps from the start to the lowest input mass, so that mass falls on a grid
                // point.
                lowMass = lowMass * Math.Pow(factor, partofStepPastProfileStart);

                // We can calculate the number of points in the profile now
                pointsInProfScan = Math.Log(highMass / lowMass) / Math.Log(factor);
            }
            else {
                // Grid step is the peak width over the points per peak, 0.5 / 8 = 0.0625 by
                // default.
                factor = _linewidth / _samplesPerSimulatedPeak;
                subFactor = factor / NumberOfSubSamples;
                // See comment above for exponential case. Do same for linear scan.
                double partofStepPastProfileStart = (_minValueInScan - lowMass) / factor -
                                                    (int)((_minValueInScan - lowMass) / factor);
                // Same alignment on a linear grid: with a start of 0 and lowest mass 1.03, 1.03 /
                // 0.0625 = 16.48, so the start moves to 0.48 × 0.0625 = 0.03 and the lowest mass
                // becomes grid point 16.
                lowMass = lowMass + partofStepPastProfileStart * factor;
                pointsInProfScan = (highMass - lowMass) / factor;
            }


            // A grid of MaxProfileScanPoints or more points is rejected, and the previous
            // _pointsInProfScan is kept.
            if (pointsInProfScan < MaxProfileScanPoints)
            {
                _pointsInProfScan = (int)pointsInProfScan;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Relative grid step on an exponential scan: 1 + 1 / (20000 × 8) = 1.00000625 with the
        /// defaults.
        /// </summary>
        private double ExponentialProfileStepFactor => 1 + (1.0 / (_resolvingPower * (double)_samplesPerSimulatedPeak));

        private void CalculateProfileMassLimits(ref double factor, ref double massRange)
        {
            // Margin around the data in peak widths: 10 for the uniform-injection shape, 3
            // otherwise.
            int nint = _peakShape == PeakShape.InstantaneousUniformInjectionModel ? 10 : 3;
            // This function calculates a possible new value for low mass to give range allowance
            // for side peaks
            if (_exponentialScan)
            {
                // The margin ratio is the grid factor raised to samples × margin, about 1.00015
                // for 24 default steps, so a lowest mass of 1000 gives a lower limit near 999.85.
                factor = ExponentialProfileStepFactor;
                double range = 1.0;
                for (int i = 0; i < _samplesPerSimulatedPeak * nint; i++)
                {
                    range *= factor;
                }

                _lowMassLimit = _lowMass = _minValueInScan / range;
                _highMassLimit = _highMass = _maxValueInScan * range;
                massRange = _maxValueInScan - _minValueInScan;
                // A margin of at least one hundredth of the data's mass range is kept; for data
                // from 1000 to 1100 that is 1, so the lower limit moves from 999.85 to 999 and the
                // upper limit becomes at least 1101.
                double smallerRange = massRange / 100.0;
                if (_lowMassLimit > _minValueInScan - smallerRange)
                {
                    _lowMassLimit = _lowMass = _minValueInScan - smallerRange;
                }

                if (_highMassLimit < _maxValueInScan + smallerRange)
                {
                    _highMassLimit = _highMass = _maxValueInScan + smallerRange;
                }
            }
            else {
                // Linear margin is a whole number of peak widths, for example 3 × 0.5 = 1.5 on
                // each side.
                _lowMassLimit = _lowMass = _minValueInScan - nint * _linewidth;
                _highMassLimit = _highMass = _maxValueInScan + nint * _linewidth;
            }

            if (_lowMass < 0.0)
            {
                // Only _lowMass is clamped at zero; _lowMassLimit keeps the negative value.
                _lowMass = 0.0;
            }
        }


        private void ReplaceCentroidData(System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult> results)
        {
            // Replaces the centroid list with the peak finder's output, copying each result's mass
            // and intensity.
            _pointsInReCentScan = results.Count;
            _centroidedScan = new SimulationResult[_pointsInReCentScan];
            for (var i = 0; i < _pointsInReCentScan; i++)
            {
                CentroidResult result = results[i];
                _centroidedScan[i].Mass = result.Mass;
                _centroidedScan[i].Abundance = result.Intensity;
            }
        }

        public void Dispose()
        {
            // Without pooling there is nothing to return; the grid arrays are cleared first
            // because they belong to the pooled buffer being released.
            if (UseBufferPooling)
            {
                _profileAbundances = null;
                _profileMasses = null;
                ProfileBufferPool.Release(_profileBuffer);
            }
        }

        public void SetResults(ProfileResult result)
        {
            // Adopts a profile computed elsewhere, such as by a ProfileCreator, so that
            // normalization, centroiding, output and the centroider threshold work on it as on a
            // locally built grid.
            _profileMasses = result.ProfileMasses;
            _profileAbundances = result.ProfileAbundances;
            _abundanceSum = result.AbundanceSum;
            _pointsInProfScan = result.PointsInProfScan;
            _maxProfileAbundance = result.MaxProfileAbundance;
        }
    }
}
