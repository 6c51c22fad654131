/*
 * Infers neutral average masses from a centroided m/z spectrum by copying the chosen m/z range
 * into a two-row array (row 0 m/z, row 1 intensity), reducing it to peaks by one of three noise
 * paths, grouping those peaks and running the decon on them. InferTargetedWindowMassAux repeats
 * this for a configured number of passes, removing each pass's found points before the next one.
 * It then groups the masses, filters them by signal-to-noise and, for denatured data, puts the
 * screened top masses first. The first pass stores its peaks in a shared originalPeakCollection
 * through ref for the later additional-mass search. Single-m/z targeting tries a supplied analysis
 * over a window first and falls back to a hull-based targeted decon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Accord;
using Accord.Math;
using Accord.Statistics;
using MathNet.Numerics;
using Welveza;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    public partial class DeconEma : IAnalysisToInferMass
    {

        #region Construction

        /// <summary>
        /// Every inference path reads its settings through Parameters, so a usable DeconParameters
        /// instance is created here with its defaults.
        /// </summary>
        public DeconEma()
        {
            Parameters = new DeconParameters();
        }

        /// <summary>
        /// The reference is stored as given, so later edits to that same parameters object change
        /// the settings of later calls.
        /// </summary>
        public DeconEma(DeconParameters parameters)
        {
            Parameters = parameters;
        }


        #endregion

        /// <inheritdoc/>
        public DeconParameters Parameters { get; set; }

        /// <inheritdoc/>
        public MassType MassType => MassType.Average;

        /// <inheritdoc/>
        public PeakDataType PeakDataType => PeakDataType.Centroid;

        /// <inheritdoc/>
        public event EventHandler NewPeakList;

        /// <inheritdoc/>
        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum averagedData, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            //this is the equivalent of running inferMass with the first and last mz in the spectrum
            return InferMass(averagedData, averagedData.FirstMz, averagedData.LastMz, cancellationToken, progress);
        }

        /// <inheritdoc/>
        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            //this will run infermass with the firstmz and lastmz in a certain startMz-endMz range being used as the overall spectrum
            return InferMass(spectrum, startMz, endMz, startMz, endMz, cancellationToken, progress);
        }


        /// <inheritdoc/>
        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, double windowStartMz, double windowEndMz, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            // The decon runs with startMz..endMz as both the data range and the window;
            // windowStartMz..windowEndMz is applied only by the acceptance loop below.
            ICollection<IInferredNeutralMass> results = InferTargetedWindowMassAux(spectrum, startMz, endMz, startMz, endMz, cancellationToken, progress);

            
            //remove any results that don't have a charge state inside the window
            List<IInferredNeutralMass> listOfAcceptedResults = new List<IInferredNeutralMass>();
            // A null result gives an empty accepted list, which the cutoff returns as an empty
            // list.
            if (results !=null)
            {
                foreach (IInferredNeutralMass mass in results)
                {
                    foreach(IInferredChargeState chargeState in mass.ChargeStates)
                    {
                        // Bounds are inclusive; with a window of 800–900, a mass with charge
                        // states at 750 and 850 is kept, and the break adds it once even when
                        // several of its states fall inside.
                        if (chargeState.AverageMz >= windowStartMz && chargeState.AverageMz <= windowEndMz)
                        {
                            listOfAcceptedResults.Add(mass);
                            break;
                        }
                    }
                }
            }
            // Accepted masses keep the decon's order, so the cutoff keeps the first ones in that
            // order.
            return ApplyMaxNumberResultsCutoff(listOfAcceptedResults);
            
        }




        /// <summary>
        /// The limit is read by string key and converted with Convert.ToInt32; with a limit of 5
        /// and 3 results, Take(3) returns all three, and a negative limit makes Take return
        /// nothing.
        /// </summary>
        private ICollection<IInferredNeutralMass> ApplyMaxNumberResultsCutoff(ICollection<IInferredNeutralMass> allDeconResults)
        {
            int maximumNumberResults = Convert.ToInt32(Parameters.GetParameter("MaximumNumberOfResults"));
            int numberResultsToGet = Math.Min(maximumNumberResults, allDeconResults.Count);
            return allDeconResults.Take(numberResultsToGet).ToList();
        }

        /// <summary>
        /// Copies the requested m/z slice into a 2×N array, runs one decon pass on it and wraps the
        /// results; peakCollection is passed through by ref so the first pass can fill it.
        /// </summary>
        private List<IInferredNeutralMass> InferMassAux(IMzSpectrum averagedData, ref MSPeakCollection peakCollection, AnalysisDataType typeOfAnalysis,
            double startMZ, double endMZ, double windowStart, double windowEnd, int deconIterationIndex, CancellationToken cancellationToken, IProgress<double> progress,
            int minimumNumberOfTopPeaks = 1)
        {
            // An empty spectrum yields an empty list before any array is sized from its length.
            if (averagedData.Length == 0)
            {
                return new List<IInferredNeutralMass>();
            }
            double[,] spectrum = new double[2, averagedData.Length];
            double[] mzValues = averagedData.GetMz();
            double[] intensities = averagedData.GetIntensity();
            // The spectrum is trimmed only when the requested range differs from the full
            // spectrum; otherwise the else branch copies every point.
            if (startMZ != averagedData.FirstMz || endMZ != averagedData.LastMz)
            {
                // The start index is the first point whose m/z is strictly above startMZ, so a
                // point exactly at startMZ is left out. The end index counts the points up to
                // endMZ and serves as an exclusive end. For m/z 100, 200, 300, 400 with a range of
                // 150–350, start is 1 and end is 3, which keeps 200 and 300.
                int adjustStartMZIndex = -1;
                int adjustEndMZIndex = 0;
                for (int i = 0; i < mzValues.Length; i++)
                {
                    if (mzValues[i] > startMZ && adjustStartMZIndex < 0)
                    {
                        adjustStartMZIndex = i;
                    }
                    if (mzValues[i] > endMZ)
                    {
                        break;
                    }
                    adjustEndMZIndex++;
                }

                // Returns an empty list when no point lies above startMZ, none lies at or below
                // endMZ, or the slice would hold no points.
                if (adjustStartMZIndex < 0 || adjustEndMZIndex == 0 || adjustEndMZIndex - adjustStartMZIndex <= 0)
                {
                    return new List<IInferredNeutralMass>();
                }

                spectrum = new double[2, adjustEndMZIndex - adjustStartMZIndex];
                int spectrumIndex = 0;
                for (int i = adjustStartMZIndex; i < adjustEndMZIndex; i++)
                {
                    spectrum[0, spectrumIndex] = mzValues[i];
                    spectrum[1, spectrumIndex] = intensities[i];
                    spectrumIndex++;
                }
            }
            else
            {
                for (int i = 0; i < averagedData.Length; i++)
                {

                    spectrum[0, i] = mzValues[i];
                    spectrum[1, i] = intensities[i];
                }
            }


            DeconParameters deconParamers = Parameters;
            IEnumerable<DeconResult> deconResults = null;

            // The mass bounds and result count are read as int here. MaximumNumberOfResults only
            // affects how many peaks the noise-reduction path asks for, and the window and pass
            // index go on to RunDeconEma.
            deconResults = DeconEmaAdjusted(spectrum, averagedData, ref peakCollection,
                deconParamers.GetParameter<int>(DeconParameters.MinimumMass),
                deconParamers.GetParameter<int>(DeconParameters.MaximumMass),
                deconParamers.GetParameter<int>(DeconParameters.MaximumNumberOfResults),
                deconParamers.GetParameter<bool>(DeconParameters.NoiseReduction), minimumNumberOfTopPeaks, windowStart, windowEnd,
                typeOfAnalysis, deconIterationIndex, cancellationToken, progress);

            return CreatedInferredMassListFromDeconResultList(deconResults);
        }

        private IEnumerable<DeconResult> DeconEmaAdjusted(double[,] spectrum, IMzSpectrum originalSpectrum, ref MSPeakCollection originalPeakCollection,
            int minMass, int maxMass, int numResults, bool noiseReduction, int minimumNumberOfTopPeaks, double windowStart, double windowEnd,
            AnalysisDataType typeOfAnalysis, int deconIterationIndex, CancellationToken cancellationToken, IProgress<double> progress)
        {
            // This cutoff is used only by the sampled-noise branch below.
            double signalToNoiseResultCutoff = Parameters.GetParameter<double>(DeconParameters.SignalToNoiseResultCutoff);

            double[,] peaks;

            // Selects one of three ways of turning the raw slice into a two-row peak array;
            // whichever is used, FormPeaks then builds the peak collection from it.
            if (noiseReduction)
            {
                // The peak count depends on numResults: 10 by default, 15 when numResults is
                // exactly 3, and 23 above 4, so values of 4 or of 2 and below keep 10.
                int peaksNum = 10;
                if (numResults > 2 && numResults < 4)
                {
                    peaksNum = 15;
                }
                else if (numResults > 4)
                {
                    peaksNum = 23;
                }

                // Searches the whole m/z span of the slice, from its first to its last column.
                peaks = QuickerHullSearch(spectrum, peaksNum, spectrum[0, 0], spectrum[0, spectrum.GetLength(1) - 1], 0.67);

                List<Tuple<double, double>> keypoints = [];
                // peaks.Length / 2 is the column count of the two-row array.
                for (int i = 0; i < peaks.Length / 2; i++)
                {
                    keypoints.Add(new Tuple<double, double>(peaks[0, i], peaks[1, i]));
                }

                // The hull-search output is sorted by m/z and written back into the same array,
                // because FormPeaks receives it in column order.
                List<Tuple<double, double>> keypointsCorrectOrder = keypoints.OrderBy(x => x.Item1).ToList();
                for (int i = 0; i < keypointsCorrectOrder.Count(); i++)
                {
                    peaks[0, i] = keypointsCorrectOrder[i].Item1;
                    peaks[1, i] = keypointsCorrectOrder[i].Item2;
                }
            }
            else
            {
                if (Parameters.GetParameter<bool>(DeconParameters.ExponentialMovingAverageNoiseReduction))
                {
                    //window is 1% of the spectrum length
                    var ExponentialMovingAverageWindow = Math.Max(1, spectrum.GetLength(1) / 100);

                    double[] emaResults = ExponentialMovingAverage(spectrum, ExponentialMovingAverageWindow);

                    peaks = EMA_noiseCutoff(spectrum, emaResults, ExponentialMovingAverageWindow, 1);
                }
                else 
                {
                    // Uses the noise sampled on the full original spectrum rather than on the
                    // trimmed slice.
                    peaks = SampledNoiseSpectralCutoff(spectrum, originalSpectrum.SampledNoise, signalToNoiseResultCutoff);
                }
            }
            

            MSPeakCollection peakCollection = FormPeaks(peaks, 0.4);

            //assign originalPeak collection
            if (originalPeakCollection == null)
            {
                originalPeakCollection = new MSPeakCollection();
                foreach (MSPeak peak in peakCollection)
                {
                    originalPeakCollection.Add(new MSPeak(peak.Mz, peak.Intensity, peak.Charge, peak.Noise, peak.ScanFilter));
                }
            }

            // Runs after the copy above, so anything it changes in peakCollection is not seen in
            // originalPeakCollection.
            SumPeakIntensities(spectrum, peakCollection, 0.4);

            IEnumerable<DeconResult> deconResults =
                RunDeconEma(peakCollection, minMass, maxMass, minimumNumberOfTopPeaks, windowStart, windowEnd, typeOfAnalysis, spectrum,
                deconIterationIndex, cancellationToken, progress);

            return deconResults;
        }


        /// <inheritdoc/>
        public ICollection<IInferredNeutralMass> InferTargetedMass(IMzSpectrum averagedData, double targetedMZ, double targetWindow, IAnalysisToInferMass targetedInferMass)
        {
            // An empty spectrum returns at once, which also protects InferTargetedMassAux, since
            // it does not check for emptiness itself.
            if (averagedData.Length == 0)
            {
                return new List<IInferredNeutralMass>();
            }
            if (targetedInferMass != null)
            {
                // Centres the window on the target and clips it to the spectrum; a target of 800
                // with a window of 20 gives 790–810, and a FirstMz of 795 raises the start to 795.
                double startMzForTargetedDecon = Math.Max(averagedData.FirstMz, targetedMZ - targetWindow / 2);
                double endMzForTargetedDecon = Math.Min(averagedData.LastMz, targetedMZ + targetWindow / 2);
                // Calls the supplied analysis without a cancellation token or progress reporter.
                ICollection<IInferredNeutralMass> targetedMass = targetedInferMass.InferMass(averagedData, startMzForTargetedDecon, endMzForTargetedDecon);

                // A non-empty delegate result is returned as it is, without this class's result
                // cutoff.
                if (targetedMass.Count > 0)
                {
                    return targetedMass;
                }
            }
            return InferTargetedMassAux(averagedData, targetedMZ);
        }


        /// <inheritdoc/>
        public ICollection<IInferredNeutralMass> InferTargetedWindowMass(IMzSpectrum spectrum, double startMz, double endMz, double windowStartMz, double windowEndMz, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            // Unlike InferMass, the window bounds are passed through to the decon itself.
            ICollection<IInferredNeutralMass> allDeconResults = InferTargetedWindowMassAux(spectrum, startMz, endMz, windowStartMz, windowEndMz, cancellationToken, progress);

            return ApplyMaxNumberResultsCutoff(allDeconResults);
        }

        /// <summary>
        /// Runs the iterative passes and returns the final ordered list; with cancellation it
        /// returns topMasses as it stands, which may still be empty.
        /// </summary>
        private ICollection<IInferredNeutralMass> InferTargetedWindowMassAux(IMzSpectrum spectrum, double startMz, double endMz, double windowStartMz, double windowEndMz, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            // Starts as null so the first InferMassAux call fills it; later passes keep that
            // first-pass collection.
            MSPeakCollection originalPeakCollection = null;
            List<IInferredNeutralMass> topMasses = new List<IInferredNeutralMass>();
            List<IInferredNeutralMass> allDeconResults = new List<IInferredNeutralMass>();


            AnalysisDataType typeOfAnalysis = Parameters.GetParameter<AnalysisDataType>(DeconParameters.AnalysisDataType); ;

            // With zero passes the loop does nothing, and only the post-processing on an empty
            // list runs.
            int numIterations = Parameters.GetParameter<int>(DeconParameters.NumberofIterations);


            for (int i = 0; i < numIterations; i++)
            {
                // Cancellation is checked before each pass, and a cancelled run also skips the
                // post-processing below.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Denatured passes require at least two top peaks, extend each mass with further
                // charge states found on the current arrays, filter by signal-to-noise and screen
                // the top masses.
                if (typeOfAnalysis == AnalysisDataType.Denatured)
                {
                    var currentMasses = InferMassAux(spectrum, ref originalPeakCollection, AnalysisDataType.Denatured,
                        startMz, endMz, windowStartMz, windowEndMz, i, cancellationToken, progress, minimumNumberOfTopPeaks: 2);

                    List<IInferredNeutralMass> updatedDeconOutput = LookForAdditionalChargeStatesFaster(spectrum.GetMz(), spectrum.GetIntensity(), currentMasses, new List<int>());

                    updatedDeconOutput = FilteringResultsBySignalNoise(updatedDeconOutput, spectrum);

                    // Updates topMasses through ref and replaces the contents of
                    // updatedDeconOutput in place, so the list added next is the screened one.
                    ScreenForOffByNChargeStates(updatedDeconOutput, ref topMasses, allDeconResults);

                    allDeconResults.AddRange(updatedDeconOutput);
                    // Found points are removed only between passes, because the spectrum is not
                    // searched again after the last one.
                    if (i < numIterations - 1) //search For all masses
                    {
                        spectrum = RemoveFoundPointsFaster(spectrum, updatedDeconOutput, false);
                    }
                }
                else
                {
                    // Native passes need only one top peak and skip the extra charge-state search
                    // and screening.
                    var currentMasses = InferMassAux(spectrum, ref originalPeakCollection, AnalysisDataType.Native,
                        startMz, endMz, windowStartMz, windowEndMz, i, cancellationToken, progress, minimumNumberOfTopPeaks: 1);

                    allDeconResults.AddRange(currentMasses);

                    if (i < numIterations - 1) //search For all masses
                    {
                        spectrum = RemoveFoundPoints(spectrum, currentMasses, true);
                    }
                }

            }

            if (cancellationToken.IsCancellationRequested == false)
            {
                // The grouping works on the list in place; its return value, if any, is not used.
                GroupMassesByMassTolerance(allDeconResults);

                double signalToNoiseResultCutoff = Parameters.GetParameter<double>(DeconParameters.SignalToNoiseResultCutoff);
                // This filter sees the spectrum after the last removal, not the original data.
                allDeconResults = FilterLowSignalNoiseResultsNative(allDeconResults, spectrum, signalToNoiseResultCutoff);



                if (typeOfAnalysis == AnalysisDataType.Denatured)
                {
                    CheckForHarmonicsInFinalResults(allDeconResults);
                    // Every result is cast to DeconInferredMass, so any other implementation here
                    // throws InvalidCastException. Ordering is by the number of top-peak m/z
                    // values, then by geometric-mean signal-to-noise, both descending.
                    List<IInferredNeutralMass> topToBottomPotentialCandidates = allDeconResults.OrderByDescending(x => ((DeconInferredMass)x).DeconResult.TopPeakMZs.Count).ThenByDescending(y => ((DeconInferredMass)y).GeoMeanSignalToNoise).ToList();
                    //fills in arrays with the top candidates first then all the rest that were filtered out
                    topMasses.AddRange(topToBottomPotentialCandidates.Where(x => !topMasses.Contains(x)));

                    // Both bounds are strict and read as double, so a mass exactly at MinimumMass
                    // or MaximumMass is dropped.
                    topMasses = topMasses.Where(x => x.Mass > Parameters.GetParameter<double>(DeconParameters.MinimumMass) && x.Mass < Parameters.GetParameter<double>(DeconParameters.MaximumMass)).ToList();

                    if (Parameters.GetParameter<bool>(DeconParameters.LookForAdditionalMasses))
                    {
                        // The search uses the peaks from the first pass, taken before any points
                        // were removed.
                        topMasses = LookForAdditionalMassesAroundFoundMasses(topMasses, originalPeakCollection, Parameters, true);
                    }
                }
                else
                {
                    // Native results are returned without reordering or the mass-range filter.
                    topMasses = allDeconResults;
                }
            }
            return topMasses;
        }


        /// <summary>
        /// Its effects go through the ref topMasses and the in-place rewrite of updatedDeconOutput;
        /// the caller ignores the returned list.
        /// </summary>
        private List<IInferredNeutralMass> ScreenForOffByNChargeStates(List<IInferredNeutralMass> updatedDeconOutput, ref List<IInferredNeutralMass> topMasses, List<IInferredNeutralMass> allDeconResults, double massTolerance = 1500)
        {
            //make sure there are at least 2 potential masses found
            if (updatedDeconOutput.Count < 2)
            {
                // With fewer than two masses, neither topMasses nor updatedDeconOutput is changed.
                return new List<IInferredNeutralMass>();
            }

            // The reference mass is the index MathUtility.IndexOfMax picks over each result's
            // TopPeakIntensity.
            int indexOfMasterMass = MathUtility.IndexOfMax<IInferredNeutralMass>(updatedDeconOutput, x => ((DeconInferredMass)x).DeconResult.TopPeakIntensity);
            IInferredNeutralMass masterdMass = updatedDeconOutput[indexOfMasterMass];
            List<IInferredNeutralMass> massesPotentiallyNeededAdded = new List<IInferredNeutralMass>();
            List<IInferredChargeState> chargeStateListAddedPreviously = new List<IInferredChargeState>();

            // The reference mass joins topMasses only when the list is empty; otherwise it is only
            // used as the mass to check against.
            if (topMasses == null || !topMasses.Any())
            {
                topMasses = [masterdMass];
                massesPotentiallyNeededAdded.Add(masterdMass);
            }
            else
            {
                massesPotentiallyNeededAdded.Add(masterdMass);
            }


            // Collects the charge states of every current top mass for the overlap count further
            // down.
            foreach (var mass in topMasses)
            {
                chargeStateListAddedPreviously.AddRange(mass.ChargeStates);
            }

            foreach (var massNeedingCheck in massesPotentiallyNeededAdded)
            {
                // The reference charge state is the first one that has the highest average
                // intensity.
                var maxChargeStateIntensity = massNeedingCheck.ChargeStates.Max(x => x.AverageIntensity);
                var topChargeStateFromTopHit = massNeedingCheck.ChargeStates.First(x => x.AverageIntensity == maxChargeStateIntensity);
                for (int i = 0; i < updatedDeconOutput.Count; i++)
                {
                    IInferredNeutralMass tertiaryMass = updatedDeconOutput[i];

                    // A candidate must not already be a top mass and must lie strictly within
                    // massTolerance of the checked mass, which is 1500 by default.
                    if (!topMasses.Contains(tertiaryMass) && tertiaryMass.Mass + massTolerance > massNeedingCheck.Mass && tertiaryMass.Mass - massTolerance < massNeedingCheck.Mass)
                    {
                        //this is to look at the charge state of the topchargestate minus the lowest intensity -1 next hit, and compare to +1 for the child
                        var ChargeStatesLess1LowestIntensity = tertiaryMass.ChargeStates.Where(y => y.LowestChargeStateInFeature < 0);
                        if (ChargeStatesLess1LowestIntensity.Any())
                        {
                            // Only the first charge state with LowestChargeStateInFeature below 0
                            // is compared. If the top state is at 1000.0, a candidate state at
                            // 1006 (difference 6) adds the whole mass, while one at 1012 does not.
                            var differenceFromFirstOne = ChargeStatesLess1LowestIntensity.First().AverageMz - topChargeStateFromTopHit.AverageMz;
                            if (10 > differenceFromFirstOne && -10 < differenceFromFirstOne)
                            {
                                chargeStateListAddedPreviously.AddRange(tertiaryMass.ChargeStates);
                                topMasses.Add(tertiaryMass);
                            }
                        }
                    }
                }
            }

            List<IInferredNeutralMass> massesToKeepForNonTargetedMasses = new();
            // Top masses are always kept. Another mass is examined if it lies below 1.5 times the
            // first top mass, or if some earlier result's mass times 2 plus the tolerance exceeds
            // it while that mass halved minus the tolerance is below it.
            for (int i = 0; i < updatedDeconOutput.Count; i++)
            {
                IInferredNeutralMass currentMass = updatedDeconOutput[i];
                if (!topMasses.Contains(currentMass))
                {
                    //cycle through masses to remove ones that are mostly charge reduced version of primary hits
                    int chargeReducedCount = 0;
                    if (currentMass.Mass < topMasses.First().Mass * 1.5 || allDeconResults.Any(x => x.Mass * 2 + massTolerance > currentMass.Mass && x.Mass / 2 - massTolerance < currentMass.Mass))
                    {
                        // Counts charge states that exactly match a recorded one in AverageMz and
                        // HighestChargeStateInFeature. Masses that are not examined keep a count
                        // of 0 and survive. With a first top mass of 20000, a 25000 mass sharing
                        // two such states is dropped, while one sharing a single state is kept.
                        foreach (var chargeState in currentMass.ChargeStates)
                        {
                            var match = chargeStateListAddedPreviously?.Where(x => x.AverageMz == chargeState.AverageMz);
                            if (match != null && match.Any(x => x.HighestChargeStateInFeature == chargeState.HighestChargeStateInFeature))
                            {
                                chargeReducedCount++;
                            }
                        }
                    }
                    //keep any unique masses, which are masses that aren't overly charge reduced overlaps
                    //Tunable parameter to say how many previous masses are allowed to contain the same charge state
                    if (chargeReducedCount < 2)
                    {
                        massesToKeepForNonTargetedMasses.Add(currentMass);
                    }
                }
                else
                {
                    massesToKeepForNonTargetedMasses.Add(currentMass);
                }
            }
            // The caller's list object is emptied and refilled, so its reference sees the reduced
            // set in the original order.
            updatedDeconOutput.Clear();
            updatedDeconOutput.AddRange(massesToKeepForNonTargetedMasses); //this is the more constrained masses to return from the deconvoluton
            return topMasses;
        }



        /// <summary>
        /// Copies the whole spectrum with no range trimming, runs the targeted decon and keeps the
        /// first MaximumNumberOfResults masses, read by string key.
        /// </summary>
        private ICollection<IInferredNeutralMass> InferTargetedMassAux(IMzSpectrum averagedData, double targetMZ)
        {
            double[,] spectrum = new double[2, averagedData.Length];
            double[] mzValues = averagedData.GetMz();
            double[] intensities = averagedData.GetIntensity();
            for (int i = 0; i < averagedData.Length; i++)
            {
                spectrum[0, i] = mzValues[i];
                spectrum[1, i] = intensities[i];
            }


            DeconParameters deconParamers = Parameters;
            IEnumerable<DeconResult> deconResults = DeconTargetedMZ(spectrum, targetMZ, deconParamers.GetParameter<int>(DeconParameters.MinimumMass),
                deconParamers.GetParameter<int>(DeconParameters.MaximumMass), deconParamers.GetParameter<int>(DeconParameters.MaximumNumberOfResults),
                deconParamers.GetParameter<bool>(DeconParameters.NoiseReduction));
            var initialMasses = CreatedInferredMassListFromDeconResultList(deconResults);

            int numReportedMasses = Math.Min(deconParamers.GetParameter<int>("MaximumNumberOfResults"), initialMasses.Count);

            return initialMasses.Take(numReportedMasses).ToList();
        }


        private IEnumerable<DeconResult> DeconTargetedMZ(double[,] spectrum, double targetedMZ, int minMass, int maxMass, int numResults, bool noiseReduction)
        {
            int peakCount = 30;

            // Always asks for 30 peaks over the full m/z span of the spectrum.
            double[,] peaks = QuickerHullSearch(spectrum, peakCount, spectrum[0, 0], spectrum[0, spectrum.GetLength(1) - 1], 0.67);

            // Uses a grouping tolerance of 0.3, tighter than the 0.4 used in the untargeted path.
            MSPeakCollection peakCollection = FormPeakCollectionFromSpectrum(peaks, 0.3);

            IEnumerable<DeconResult> deconResults = RunTargetedDecon(peakCollection, targetedMZ, minMass, maxMass, numResults, spectrum);

            DeconResultCollection results = [];
            for (int i = 0; i < deconResults.Count(); i++)
            {
                // A result is kept only if the check returns non-null and that result has LegPeak
                // set.
                DeconResult fitResult = errorCheckTargetedDeconResult(deconResults.ElementAt(i), spectrum, 0.2);
                if (fitResult != null)
                {
                    if (fitResult.LegPeak)
                    {
                        results.Add(fitResult);
                    }
                }
            }

            return results;
        }


        /// <summary>
        /// Sorts the points by m/z, thins the low-m/z points, then builds the peak collection from
        /// the result.
        /// </summary>
        private MSPeakCollection FormPeakCollectionFromSpectrum(double[,] spectrum, double peakTolerance = 0.4)
        {
            List<Tuple<double, double>> unsortedTuples = [];
            for (int i = 0; i < spectrum.Length / 2; i++)
            {
                unsortedTuples.Add(new Tuple<double, double>(spectrum[0, i], spectrum[1, i]));
            }
            //needs to be ordered by mz for below to work
            List<Tuple<double, double>> sortedTuples = unsortedTuples.OrderBy(x => x.Item1).ToList();

            //for the Infer Targeted Singular MZ
            //remove low intensity guys from start, take extra peaks into account when doing it
            double maxTargetMZ = 500;

            // Collects the leading points with m/z up to 1150 (650 + 500); stopping at the first
            // larger value depends on the sort above.
            List<Tuple<double, double>> tuplesNeededSetup = new List<Tuple<double, double>>();
            for (int i = 0; i < sortedTuples.Count(); i++)
            {
                if (sortedTuples[i].Item1 > 650 + maxTargetMZ)
                {
                    break;
                }
                tuplesNeededSetup.Add(sortedTuples[i]);
            }

            // With one or no leading points, the original array in its original order goes to
            // FormPeaks unchanged.
            if (tuplesNeededSetup.Count > 1)
            {
                double averageStartValues = tuplesNeededSetup.Average(x => x.Item2);
                int originalAmtOfPoints = tuplesNeededSetup.Count;
                // Removes the leading points below their mean intensity: for intensities 10, 20
                // and 30 the mean is 20, so only 10 goes, because the test is strict.
                tuplesNeededSetup.RemoveAll(x => x.Item2 < averageStartValues);

                //redone spectrum
                spectrum = new double[2, tuplesNeededSetup.Count + sortedTuples.Count - originalAmtOfPoints];
                // The new array holds the surviving leading points followed by every point above
                // 1150, in m/z order.
                for (int i = 0; i < tuplesNeededSetup.Count; i++)
                {
                    spectrum[0, i] = tuplesNeededSetup[i].Item1;
                    spectrum[1, i] = tuplesNeededSetup[i].Item2;
                }
                // Writing of the untouched higher-m/z points starts right after the survivors,
                // reading from the first point past the original leading group.
                int startIndexNeededForNotTakingStupidPoints = tuplesNeededSetup.Count;
                for (int i = originalAmtOfPoints; i < sortedTuples.Count(); i++)
                {
                    spectrum[0, startIndexNeededForNotTakingStupidPoints] = sortedTuples[i].Item1;
                    spectrum[1, startIndexNeededForNotTakingStupidPoints] = sortedTuples[i].Item2;
                    startIndexNeededForNotTakingStupidPoints++;
                }
            }



            MSPeakCollection peakCollection = FormPeaks(spectrum, peakTolerance);

            return peakCollection;
        }
    }
}
