/*
 * Assigns a charge to each single ion from its slope. AssignMatrix gives every ion its candidate
 * charges, with likelihoods read from the slope-charge density matrix. The public Assign then
 * repeats one pass. It splits each unresolved guess into weighted ions, one per candidate charge,
 * and builds a KDE mass spectrum from them. It centroids that spectrum and resolves every guess
 * that has a candidate mass inside a window around the tallest peak. The loop stops when no
 * guesses are left, when the spectrum or the split ion set is empty, or when a pass resolves
 * nothing.
 */
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Kernel;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;

namespace Welveza.I2MS.SpectrumCreation;

public class DistributedSupportChargeAssigner : IChargeAssigner
{
    /// <summary>
    /// These are the parameter keys with their defaults. A NumberOfAveragedIons of 0 means the
    /// constructor derives the value from the charge finder.
    /// </summary>
    public class Parameters : ParametersBase
    {
        public static string NumberOfAveragedIons = nameof(NumberOfAveragedIons);
        public static string MzTolerance = nameof(MzTolerance);
        /// <summary>
        /// The key string differs from the member name, so stored parameters must use "KDECutoff".
        /// </summary>
        public static string KdeCutoff = "KDECutoff";

        public override void EnsureDefaultValues()
        {
            SetParameter(NumberOfAveragedIons, 0, false);
            SetParameter(MzTolerance, 5.0, false);
            SetParameter(KdeCutoff, 3, false);
        }
    }

    private MultiSampleChargeFinder _chargeFinder;
    private SlopeChargeDensityMatrix _slopeChargeDensityMatrix;
    private ParallelOptions _parallelOptions;


    public DistributedSupportChargeAssigner(
        Parameters parameters,
        MultiSampleChargeFinder chargeFinder,
        SlopeChargeDensityMatrix slopeChargeDensityMatrix,
        ParallelOptions parallelOptions)
    {
        _chargeFinder = chargeFinder;
        _slopeChargeDensityMatrix = slopeChargeDensityMatrix;
        _parallelOptions = parallelOptions;

        NumberOfAveragedIons = parameters.GetParameter<int>(Parameters.NumberOfAveragedIons);
        MzTolerance = parameters.GetParameter<double>(Parameters.MzTolerance);
        KdeCutoff = parameters.GetParameter<double>(Parameters.KdeCutoff);

        // Only a zero value is replaced, with the charge finder's required sample count; any other
        // configured value is used as given.
        if (NumberOfAveragedIons == 0)
        {
            NumberOfAveragedIons = chargeFinder.FindRequiredNumberSamples();
        }
    }

    public int NumberOfAveragedIons { get; }

    public double MzTolerance { get; }

    public double KdeCutoff { get; }

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, IProgress<double>? progress = null, CancellationToken token = default)
    {
        ParallelOptions parallelOptions = _parallelOptions;

        // Ions with no positive likelihood are left out by AssignMatrix and never reach the
        // output.
        IList<GuessedChargeAssignedIon> guesses = AssignMatrix(ions).ToList();
        IList<IChargeAssignedIon> assignedIons = new List<IChargeAssignedIon>(guesses.Count);

        // This is the fixed sampling rate of the binner that is rebuilt on every pass.
        const double binSampleRate = 0.1;

        while (guesses.Count > 0)
        {
            // Each guess becomes one ion per candidate charge, with weights that sum to 1 for that
            // guess.
            IChargeAssignedIon[] spectralIons = guesses.SelectMany(SplitIons).ToArray();

            // current max is because guessed charges may have been evaluated to 0
            if (spectralIons.Length == 0)
            {
                // The remaining guesses are discarded here without being added to the output,
                // unlike the empty-centroid case below.
                guesses = Array.Empty<GuessedChargeAssignedIon>();
                break;
            }

            KdeMassSpectrumCreator.Parameters parameters = new();
            // KdeCutoff is passed as the kernel cutoff in sigma units.
            parameters.SetParameter(KdeMassSpectrumCreator.Parameters.CutoffSigma, KdeCutoff, true);

            // The creator and its kernel and binner factories are rebuilt each pass with identical
            // settings; only the input ions change.
            IBandwidthCalculator resolutionBandwidthCalculator = new ResolutionBandwidthCalculator(140000, 200, 1.0);
            IKernelFactory normalDistributionFactory = new NormalDistributionFactory(resolutionBandwidthCalculator);
            IBinnerFactory binnerFactory = new BinnerFactory((minMass, maxMass, cutOffSigma) =>
                new FixedSampleRateBinner(binSampleRate, minMass, maxMass, cutOffSigma));

            KdeMassSpectrumCreator creator = new(parameters, normalDistributionFactory, binnerFactory, parallelOptions);

            ISpectralIon[] ions1 = spectralIons;
            IProfileSpectrum profileSpectrum = creator.Create(ions1);

            Centroider centroider = new();

            ICentroidSpectrum centroidSpectrum = centroider.CalculateCentroidData(profileSpectrum);

            // With no peaks left, every remaining guess is accepted at its initial charge, which
            // is its highest-likelihood candidate.
            if (centroidSpectrum.Length == 0)
            {
                assignedIons.AddRange(guesses);
                guesses = Array.Empty<GuessedChargeAssignedIon>();
                break;
            }

            // Each pass resolves the guesses that fall on the single tallest peak.
            int maxIntIndex = centroidSpectrum.GetIntensity().IndexOfMax(d => d);

            double maxIntMz = centroidSpectrum.GetMz()[maxIntIndex];

            double[]? resolutionArray = centroidSpectrum.GetResolution();
            if(resolutionArray == null)
            {
                throw new Exception("Resolution array is null.");
            }

            double resolution = resolutionArray[maxIntIndex];

            // The window width is the peak position divided by its resolution, clamped to the
            // range 0.1 to 1.0. For example, a peak at 20000 with resolution 100000 gives 0.2, so
            // the window runs from 19999.9 to 20000.1.
            double mzWindow = maxIntMz / resolution;

            if (mzWindow > 1.0)
            {
                mzWindow = 1.0;
            }

            if (mzWindow < 0.1)
            {
                mzWindow = 0.1;
            }

            double startMz = maxIntMz - mzWindow / 2.0;
            double endMz = maxIntMz + mzWindow / 2.0;

            IList<GuessedChargeAssignedIon> lateGuesses = new List<GuessedChargeAssignedIon>();
            foreach (GuessedChargeAssignedIon guess in guesses)
            {
                // A guess with a single candidate needs no peak to confirm it, so it is accepted
                // on the first pass.
                if (guess.ChargeToScore.Count == 1)
                {
                    assignedIons.Add(guess);
                    continue;
                }
                bool found = false;
                // The first candidate in the dictionary's enumeration whose mass lies in the
                // window wins, and later candidates are not checked.
                foreach (KeyValuePair<int, double> pair in guess.ChargeToScore)
                {
                    double mass = ProteomicsUtility.ConvertMzToMass(guess.Mz, pair.Key);
                    if (mass >= startMz && mass <= endMz)
                    {
                        // The collapsed ion keeps only the chosen charge and its score, so its
                        // Charge and Mass now reflect that charge.
                        CollapsedGuessedChargeAssignedIon tmp = new(guess, pair);
                        assignedIons.Add(tmp);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    lateGuesses.Add(guess);
                }
            }

            // If no guess was resolved, the remaining guesses are accepted at their initial
            // charges. Without this check the loop would repeat the same pass forever.
            if (lateGuesses.Count == guesses.Count)
            {
                assignedIons.AddRange(lateGuesses);
                break;
            }

            guesses = lateGuesses;
        }

        return assignedIons;
    }

    /// <summary>
    /// Sorts the ions by m/z, groups them within MzTolerance of each group's first ion, and runs
    /// the charge finder on the outlier-filtered slopes of each full group.
    /// </summary>
    private IEnumerable<GuessedChargeAssignedIon> Assign(IList<ISingleIon> cips)
    {
        List<double> currentSlopes = new List<double>();
        int ionCount = 0;

        if (cips.Count < 1)
            return Array.Empty<GuessedChargeAssignedIon>();

        //orders the ions by mass so that the ions can be averaged
        ISingleIon[] chargeIons = cips.ToArray();
        System.Array.Sort(chargeIons, (x, y) => { return x.Mz.CompareTo(y.Mz); });
        double currentMass = chargeIons[0].Mz;
        List<ISingleIon> currentBullpin = new List<ISingleIon>();
        List<GuessedChargeAssignedIon> assignedIons = new(chargeIons.Length);

        for (int i = 0; i < chargeIons.Length; i++)
        {
            // A group is processed at the top of the next iteration, once it holds
            // NumberOfAveragedIons ions.
            if (ionCount % NumberOfAveragedIons == 0 && ionCount != 0)
            {
                int count = currentBullpin.Count();
                IOrderedEnumerable<ISingleIon> orderedIons = currentBullpin.OrderBy(p => p.Slope);
                // This is the median slope. For an odd count the same middle element is taken
                // twice and halved. For slopes 1, 2, 3, 4 it averages 2 and 3, giving 2.5.
                float averageSlope = (float)(orderedIons.ElementAt(count / 2).Slope + orderedIons.ElementAt((count - 1) / 2).Slope);
                averageSlope /= 2;
                List<ISingleIon> remove = new List<ISingleIon>();

                //strips out ions that have too high or too low slopes
                foreach (ISingleIon ion in currentBullpin)
                {
                    // Only slopes within a factor of 1.3 of the median are kept; a median of 2.5
                    // keeps the range from about 1.923 to 3.25.
                    if (ion.Slope > averageSlope * 1.3 || ion.Slope < averageSlope / 1.3)
                    {
                        remove.Add(ion);
                    }
                }

                foreach (ISingleIon ion in remove)
                {
                    currentBullpin.Remove(ion);
                }

                currentSlopes = new List<double>();
                foreach (ISingleIon ion in currentBullpin)
                {
                    currentSlopes.Add(ion.Slope);
                }

                if (currentSlopes.Count > 0)
                {
                    //this is our SampleCipsForCharge equivalent
                    IChargeFinderResultSet results = _chargeFinder.FindCharge(currentSlopes);

                    IChargeFinderResult newResult = results.BestResult;

                    //this adds charge states to the charge assigner
                    foreach (ISingleIon ion in currentBullpin)
                    {
                        // Every surviving ion gets the candidates scoring above 0.1, with the best
                        // result's charge as its initial charge.
                        assignedIons.Add(new GuessedChargeAssignedIon(ion, results.Results
                            .Where(r => r.Score > 0.1)
                            .ToDictionary(r => r.Charge, r => r.Score), newResult.Charge));
                    }
                }

                currentBullpin = new List<ISingleIon>();
                currentSlopes = new List<double>();
                ionCount = 0;
            }

            if (ionCount == 0)
            {
                currentMass = chargeIons[i].Mz;
                currentBullpin.Add(chargeIons[i]);
                currentSlopes.Add(chargeIons[i].Slope);
                ionCount++;
            }
            else if (chargeIons[i].Mz < currentMass + MzTolerance)
            {
                // An ion within MzTolerance of the group's first m/z joins the group.
                currentBullpin.Add(chargeIons[i]);
                currentSlopes.Add(chargeIons[i].Slope);
                ionCount++;
            }
            else
            {
                // An ion beyond the tolerance starts a new group, and the ions of the unfinished
                // group are not assigned.
                currentMass = chargeIons[i].Mz;
                currentBullpin = new List<ISingleIon> { chargeIons[i] };
                currentSlopes = new List<double> { chargeIons[i].Slope };
                ionCount = 1;
            }
        }

        return assignedIons;
    }

    private IEnumerable<GuessedChargeAssignedIon> AssignMatrix(IList<ISingleIon> cips)
    {
        foreach (ISingleIon ion in cips)
        {
            // The slope window spans 100 matrix slope steps and is centred on the ion's slope.
            double delta = _slopeChargeDensityMatrix.SlopeDelta * 100d;
            double[] chargeLikelihoods = _slopeChargeDensityMatrix.GetChargeLikelihoods(ion.Slope - delta / 2d, ion.Slope + delta / 2d);

            IDictionary<int, double> chargeDictionary = new Dictionary<int, double>();

            for (int i = 0; i < chargeLikelihoods.Length; i++)
            {
                double likelihood = chargeLikelihoods[i];
                if (likelihood > 0)
                {
                    // Index i maps to charge i + 1, and only positive likelihoods are kept.
                    chargeDictionary.Add(i + 1, likelihood);
                }
            }

            if (chargeDictionary.Count > 0)
            {
                // The initial charge is the highest-likelihood candidate; for example, likelihoods
                // {1: 0.2, 2: 0.5} give charge 2.
                yield return new GuessedChargeAssignedIon(ion, chargeDictionary, chargeDictionary.FirstWithMax(k => k.Value).Key);
            }
        }
    }

    private IEnumerable<IChargeAssignedIon> SplitIons(GuessedChargeAssignedIon ion)
    {
        IDictionary<int, double> chargeResultsNeutral = ion.ChargeToScore;

        // Scores are normalised so they sum to 1; for example, 0.6 and 0.2 become 0.75 and 0.25.
        double totalScore = chargeResultsNeutral.Sum(r => r.Value);

        //split each ion into mass arrays and their corresponding scores.
        foreach (KeyValuePair<int, double> charge in chargeResultsNeutral)
        {
            double score = charge.Value / totalScore;

            if (score > 0.0)
            {
                // The normalised score is passed on as the weight of this charge variant of the
                // ion.
                yield return new WrappingChargeAssignedIon(ion, charge.Key, score, 0);
            }
        }
    }

    /// <summary>
    /// Wraps a single ion with its candidate charges. Mass is recomputed from the current Charge,
    /// intensities are fixed at 1.0, and ChargeScore is always 0.
    /// </summary>
    private class GuessedChargeAssignedIon : IChargeAssignedIon
    {
        private ISingleIon _ion;
        private IDictionary<int, double> _chargeToScore;

        public GuessedChargeAssignedIon(ISingleIon ion, IDictionary<int, double> chargeToScore, int charge)
        {
            _ion = ion;
            _chargeToScore = chargeToScore;
            Charge = charge;
        }
        public IDictionary<int, double> ChargeToScore => _chargeToScore;

        public int ScanNumber => _ion.ScanNumber;

        public int IonNumber => _ion.IonNumber;

        public double Mass => ProteomicsUtility.ConvertMzToMass(_ion.Mz, Charge);

        public int Charge { get; set; }

        public double ChargeScore => 0;

        public double MzIntensity => 1.0;

        public double MassIntensity => 1.0;

        public double Mz => _ion.Mz;

        public double Slope => _ion.Slope;

        public double? TimeOfBirth => _ion.TimeOfBirth;

        public double? TimeOfDeath => _ion.TimeOfDeath;

        public int StoriGroupId => _ion.StoriGroupId;

        public double? RSquared => _ion.RSquared;

        public bool IsMultiIonProduct => _ion.IsMultiIonProduct;

        public double InverseInjectionTimeSeconds => _ion.InverseInjectionTimeSeconds;

        public double? FrequencyCorrectionMzDistance => _ion.FrequencyCorrectionMzDistance;
    }

    private class CollapsedGuessedChargeAssignedIon : GuessedChargeAssignedIon
    {
        /// <summary>
        /// The dictionary is narrowed to the single chosen pair, and that pair's charge becomes the
        /// ion's Charge.
        /// </summary>
        public CollapsedGuessedChargeAssignedIon(GuessedChargeAssignedIon guessedChargeAssignedIon, KeyValuePair<int, double> pair)
            : base(guessedChargeAssignedIon, new Dictionary<int, double> { [pair.Key] = pair.Value }, pair.Key)
        {
        }
    }
}
