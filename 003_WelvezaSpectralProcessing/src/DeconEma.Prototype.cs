/*
 * Infers neutral masses from a centroided peak list. It guesses a charge for each intense peak and
 * walks the adjacent charge states to collect a charge ladder. RunDeconEma takes the most intense
 * peaks in an m/z window and builds ladders with the denatured or native walk. It keeps masses
 * inside the range, error-checks ladders longest first, and merges those within a dalton
 * tolerance. The resulting inferred masses can then be deduplicated by summed intensity and
 * filtered against sampled noise. Peak collections are re-sorted in place and matched peaks get
 * their Charge overwritten, so call order decides what order and charges a caller sees.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.IntegralTransforms;
using Welveza.Tools;
using Welveza.MassSpectrometry;
using System.Threading;
using MathNet.Numerics.LinearAlgebra.Double;
using TopDownProteomics.MassSpectrometry;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Welveza.SpectralProcessing
{
    public partial class DeconEma: IAnalysisToInferMass
    {
        #region Filtering
        /// <summary>
        /// Proton mass used by every m/z-to-mass conversion in the charge-ladder walks and in
        /// CalculateMzForNewCharge.
        /// </summary>
        private const double ProtonMass = 1.007276466;

        /// <summary>
        /// Runs one deconvolution pass and returns merged results that survive error checking and
        /// the top-peak and neighbour-charge filters. The pass has two steps, each with its own
        /// progress reports: ladder building from the top peaks, then assembly of those ladders.
        /// deconIterationIndex only scales the progress values. Cancellation stops either loop
        /// early, but whatever was gathered so far still goes through the later steps and is
        /// returned.
        /// </summary>
        private DeconResultCollection RunDeconEma(MSPeakCollection peakList, int minMass, int maxMass, int minimumNumberOfTopPeaks, double windowStart, double windowEnd, AnalysisDataType typeOfAnalysis, double[,] spectrum, int deconIterationIndex, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            DeconResultCollection detectedResultCollection = new DeconResultCollection();
            DeconResultCollection deconResults = new DeconResultCollection();
            int numberOfPeaksToProcessPerIteration = this.Parameters.GetParameter<int>(DeconParameters.NumberOfPeaksToProcessPerIteration);
            int numberOfIterations = this.Parameters.GetParameter<int>(DeconParameters.NumberofIterations);
            bool useSummedIntensity = this.Parameters.GetParameter<bool>(DeconParameters.UseSummmedIntensity);
            double peakTolerancePPM = Convert.ToDouble(this.Parameters.GetParameter(DeconParameters.PeakTolerancePPM));

            // Score threshold handed to ErrorCheckDeconResult: 0.1 for native data, 0.2 for every
            // other analysis type.
            double scoreThreshold = .2;
            if (typeOfAnalysis == AnalysisDataType.Native)
            {
                scoreThreshold = .1;
            }

            // TopPeaksFromPeakList sorts peakList in place by descending intensity. The next line
            // restores ascending m/z, which runIntensePeakFaster needs for its BinarySearch and
            // for reading the m/z extent from First and Last.
            MSPeakCollection topPeaks = TopPeaksFromPeakList(peakList, numberOfPeaksToProcessPerIteration, windowStart, windowEnd);
            peakList.Sort(new AscendingMZComparer());

            // fire peaklist event
            this.NewPeakList?.Invoke(topPeaks, EventArgs.Empty);

            int minimumCharge = this.Parameters.GetParameter<int>(DeconParameters.MinimumCharge);
            int maximumCharge = this.Parameters.GetParameter<int>(DeconParameters.MaximumCharge);

            // Report progress four times over the peaks
            int progressWorttle = 4;
            // Math.Max keeps the interval at least 1, so the modulo below never divides by zero
            // when there are fewer than four peaks. With 10 peaks the interval is 10/4 = 2, so
            // progress is reported at i = 0, 2, 4, 6 and 8.
            int progressInterval = Math.Max(1, topPeaks.Count / progressWorttle);

            for (int i = 0; i < topPeaks.Count; i++)
            {
                MSPeak topPeak = topPeaks[i];
                // Check for cancellation
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                if (i % progressInterval == 0 && progress != null)
                {
                    // Progress runs from 0 up to (deconIterationIndex+1)/(2·NumberofIterations)
                    // across the first step. With 2 iterations and index 0, 20 peaks and i = 10,
                    // it reports 0.5 · 1/4 = 0.125.
                    progress.Report((double)i / topPeaks.Count*((double)(deconIterationIndex + 1)/((double)(this.Parameters.GetParameter<int>(DeconParameters.NumberofIterations) * 2))));
                }

                DeconResultCollection lastStepResults = new DeconResultCollection();
                // Lowest starting charge is the integer part of minMass/m/z plus one, capped at
                // minimumCharge. With minMass 5000 and m/z 1000.5 this gives (int)5.997 = 5. If
                // minimumCharge is 2, the start becomes 2.
                int minChargeStartingPoint = (int)((minMass / topPeak.Mz) + 1);
                if (minChargeStartingPoint > minimumCharge)
                    minChargeStartingPoint = minimumCharge;

                // Highest starting charge is the integer part of maxMass/m/z plus one, raised to
                // at least one above the minimum start and capped at maximumCharge. With maxMass
                // 50000 and m/z 1000.5 this gives 50, which stays 50 when maximumCharge is 60.
                int maxChargeStartingPoint = Math.Min(maximumCharge,Math.Max(minChargeStartingPoint+1,(int)((maxMass / topPeak.Mz) + 1)));
                // Denatured data uses the ppm-scaled walk bounded by the charge parameters, and
                // native data uses the walk bounded only by the spectrum's m/z extent. Any other
                // analysis type leaves lastStepResults empty, so that top peak contributes
                // nothing.
                if (typeOfAnalysis == AnalysisDataType.Denatured)
                {
                    lastStepResults = runIntensePeakFaster(minChargeStartingPoint, minimumCharge, maxChargeStartingPoint, maximumCharge, peakTolerancePPM, topPeak, peakList, lastStepResults, 0, useSummedIntensity);
                }
                else if (typeOfAnalysis == AnalysisDataType.Native)
                {
                    lastStepResults = runNativeIntensePeak(minChargeStartingPoint, maxChargeStartingPoint, topPeak, peakList, lastStepResults, 0, false);
                }

                if (lastStepResults.Count != 0)
                {
                    foreach (DeconResult result in lastStepResults)
                    {
                        // Both mass bounds are exclusive, so a result exactly at minMass or
                        // maxMass is dropped.
                        if (result.AverageMass > minMass && result.AverageMass < maxMass)
                        {
                            deconResults.Add(result);
                        }
                    }
                }
            }

            if (progress != null)
            {
                progress.Report((double)(deconIterationIndex + 1)/((double)(numberOfIterations * 2)));
            }

            // Second Step Going To Assemble Those Into Combined Attempts where possible
            List<DeconResult> finalResults = new List<DeconResult>();

            if(deconResults.Count > 0)
            {
                // Longer ladders are error-checked first, so they seed finalResults and shorter
                // ladders at the same mass only merge into them. OrderByDescending is stable, so
                // ties keep the order in which the top peaks were processed.
                List<DeconResult> deconResultsOrdered = deconResults.OrderByDescending(d => d.NumberofPeaks).ToList();

                double massGroupinTolerance = this.Parameters.GetParameter<double>(DeconParameters.MassGroupingDaltonTolerance);

                bool errorCheckEfficiency = this.Parameters.GetParameter<bool>(DeconParameters.MoreEfficientErrorChecking);

                // Progress reporting for second step - report five times over the results
                int secondStepProgressWorttle = 5;
                int secondStepTotalItems = deconResultsOrdered.Count;
                int secondStepProgressInterval = Math.Max(1, secondStepTotalItems / secondStepProgressWorttle);

                for (int i = 0; i< deconResultsOrdered.Count; i++)
                {
                    // Check for cancellation
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // The parameter is passed negated. Only the LegPeak flag of the returned
                    // result decides whether it is kept.
                    DeconResult assemblyAttempt = ErrorCheckDeconResult(deconResultsOrdered[i], spectrum, peakList, scoreThreshold, typeOfAnalysis, !errorCheckEfficiency, true);

                    if (assemblyAttempt.LegPeak)
                    {
                        // Because we go so far down in charge states in the assembly attempts, its very difficult to get incorrect ones.
                        // Rather than build a smart algorithm, we can just say...
                        // If we already have one. Don't record the larger one. We are going in the correct direction, or approaching of
                        // maximum likehood.
                        bool needsNewResult = true;
                        double currentMass = assemblyAttempt.AverageMass;
                        foreach (DeconResult result in finalResults)
                        {
                            // Open interval test. With an existing mass of 15000 and a tolerance
                            // of 2, any attempt with 14998 < mass < 15002 merges. There is no
                            // break, so an attempt inside the windows of several existing results
                            // merges into each of them.
                            if (result.AverageMass + massGroupinTolerance > currentMass && result.AverageMass - massGroupinTolerance < currentMass)
                            {
                                needsNewResult = false;
                                // The merged result accumulates the top-peak m/z values of every
                                // attempt folded into it, which the minimumNumberOfTopPeaks test
                                // below counts.
                                result.TopPeakMZs.AddRange(assemblyAttempt.TopPeakMZs);

                                // Add any charge states that the result doesn't already have.
                                AddAnyNewChargeStatesToResult(result,assemblyAttempt);
                            }
                        }
                        if (needsNewResult)
                        {
                            finalResults.Add(assemblyAttempt);
                        }
                    }

                    // Report progress at each interval
                    if (i % secondStepProgressInterval == 0 && progress != null)
                    {
                        // Second-step progress runs from (idx+1)/(2N) up to 2·(idx+1)/(2N). With N
                        // = 2, idx = 0, 8 items and i = 4, it reports 1.5 · 1/4 = 0.375.
                        progress.Report((1.0 + (double)i / (double)secondStepTotalItems) * ((double)(deconIterationIndex + 1) / (double)(this.Parameters.GetParameter<int>(DeconParameters.NumberofIterations) * 2)));
                    }
                }
            }
            
            foreach (DeconResult result in finalResults)
            {
                // If the peak list contains the most intense peak, or any incorrectly charge+- 1's
                if ( result.TopPeakMZs.Count >= minimumNumberOfTopPeaks
                    && PeaksDirectlyNeighboringResultsMostIntensePeak(result))
                {
                    detectedResultCollection.Add(result);
                }
            }

            if (progress != null)
            {
                progress.Report((double)(deconIterationIndex + 1) / ((double)numberOfIterations));
            }

            return detectedResultCollection;
        }

        /// <summary>
        /// Copies peaks from newResult into result when their charge is not already present, but
        /// only if newResult has strictly more peaks. Peaks are added by reference. result.PeakList
        /// grows inside the loop, so a second peak in newResult with an already-added charge is
        /// skipped.
        /// </summary>
        private void AddAnyNewChargeStatesToResult(DeconResult result, DeconResult newResult)
        {
            // Add any charge states that the result doesn't already have.
            if (newResult.PeakList.Count > result.PeakList.Count)
            {
                foreach (MSPeak peak in newResult.PeakList)
                {
                    int chargeState = peak.Charge;
                    bool resultHadChargeState = false;
                    foreach (MSPeak resultPeak in result.PeakList)
                    {
                        if (resultPeak.Charge == chargeState)
                        {
                            resultHadChargeState = true;
                        }
                    }
                    if (!resultHadChargeState)
                    {
                        result.PeakList.Add(peak);
                    }
                }
            }
        }

        /// <summary>
        /// Deconvolves around the single peak nearest targetMZ using the fixed 0.3 Da walk, then
        /// error-checks and deduplicates the ladders. A nearby duplicate is simply dropped, without
        /// merging its charge states or top-peak m/z values.
        /// </summary>
        private DeconResultCollection RunTargetedDecon(MSPeakCollection peakList, double targetMZ, int minMass, int maxMass, int numResults, double[,] spectrum)
        {
            DeconResultCollection detectedResultCollection = new DeconResultCollection();
            DeconResultCollection deconResults = new DeconResultCollection();

            // Charge 0 is written onto the chosen peak. An empty peakList makes findClosestPeak
            // throw when it reads index 0.
            MSPeak topPeak = findClosestPeak(peakList, targetMZ, 0);

            // sorts by decending intensity
            DeconResultCollection tempDecons = new DeconResultCollection();
            // Reorders the caller's peak list in place by descending intensity before the walk.
            peakList.Sort(new DescendingIntensityComparer());

            // The charge range comes straight from the mass range with no clamping to the charge
            // parameters. With m/z 800, minMass 10000 and maxMass 40000, charges 13 through 51 are
            // tried.
            int maxChargeStartingPoint = (int)((maxMass / topPeak.Mz) + 1);
            int minChargeStartingPoint = (int)((minMass / topPeak.Mz) + 1);

            tempDecons = runIntensePeak(minChargeStartingPoint, maxChargeStartingPoint, topPeak, peakList, tempDecons, 0, true);

            foreach (DeconResult result in tempDecons)
            {
                if (result.AverageMass > minMass && result.AverageMass < maxMass)
                {
                    deconResults.Add(result);
                }
            }
            if (deconResults.Count > 0)
            {
                // AverageResultPeaks re-sorts each result's peak list by descending charge.
                AverageResultPeaks(deconResults);
                double massGroupinTolerance = this.Parameters.GetParameter<double>(DeconParameters.MassGroupingDaltonTolerance);
                List<DeconResult> byChargeTotalCheckFirst = deconResults.OrderByDescending(d => d.NumberofPeaks).ToList();
                for (int i = 0; i < byChargeTotalCheckFirst.Count; i++)
                {
                    bool errorCheckEfficiency = this.Parameters.GetParameter<bool>(DeconParameters.MoreEfficientErrorChecking);
                    // The threshold is fixed at 0.2 with the denatured type regardless of the
                    // data. The last argument is false, where RunDeconEma passes true.
                    DeconResult assemblyAttempt = ErrorCheckDeconResult(byChargeTotalCheckFirst[i], spectrum, peakList, .2, AnalysisDataType.Denatured, !errorCheckEfficiency, false);
                    if (assemblyAttempt.LegPeak)
                    {
                        // Because we go so far down in charge states in the assembly attempts, its very difficult to get incorrect ones
                        // Rather than build a smart algorithm, we can just say... If we already have one, dont record the larger one
                        // We are going in the correct direction, or approaching of maximum likehood.
                        bool needsNewResult = true;
                        foreach (DeconResult result in detectedResultCollection)
                        {
                            if (result.AverageMass + massGroupinTolerance > assemblyAttempt.AverageMass && result.AverageMass - massGroupinTolerance < assemblyAttempt.AverageMass)
                            {
                                needsNewResult = false;
                            }
                        }
                        if (needsNewResult)
                        {
                            detectedResultCollection.Add(assemblyAttempt);
                        }
                    }
                }
            }

            return detectedResultCollection;
        }

        /// <summary>
        /// For each starting charge c, treats topPeak as charge c, walks upward then downward
        /// through charges within [minCharge, maxCharge], and keeps the ladder if it passes the
        /// mass-dependent peak-count gate. The window is a fixed 0.3 Da. Each step predicts the m/z
        /// from the previous prediction rather than from the matched peak, so matched-peak errors
        /// do not accumulate.
        /// </summary>
        private DeconResultCollection runIntensePeak(int minCharge, int maxCharge, MSPeak topPeak, MSPeakCollection main_peakList, DeconResultCollection scoredResults, double intensityCutoff, bool sumAllIntensities)
        {
            for (int c = minCharge; c <= maxCharge; c++)
            {
                DeconResult decon_result = new DeconResult();
                decon_result.PeakList.Add(topPeak);
                // This sets Charge on the shared topPeak object itself, so each loop pass
                // overwrites the charge set by the previous pass.
                decon_result.PeakList[0].Charge = c;
                decon_result.AverageMass = ProteomicsUtility.ConvertMzToMass(topPeak.Mz, c, ProtonMass);
                double peakTolerance = .3;
                int failureToMatch = 0;

                double lastMZ = topPeak.Mz;
                int lastCharge = c;
                //ascend
                for (int z = c + 1; z <= maxCharge; z++)
                {
                    double candMZ = CalculateMzForNewCharge(lastMZ, lastCharge, z);
                    MSPeakCollection possiblePeaksRegion = new MSPeakCollection();

                    possiblePeaksRegion = main_peakList.FindAllWithinMassTolerance(candMZ, Tolerance.Create(peakTolerance, MassUnit.Daltons));
                    if (possiblePeaksRegion.Count > 0)
                    {
                        // findClosestPeak writes charge z onto the matched peak in the shared
                        // list.
                        decon_result.PeakList.Add(findClosestPeak(possiblePeaksRegion, candMZ, z));
                    }
                    else
                    {
                        decon_result.TotalZeros++;
                        failureToMatch++;
                    }
                    // The first miss ends the walk in this direction, so a ladder is always an
                    // unbroken run of charges and TotalZeros grows by at most one per direction.
                    if (failureToMatch > 0)
                        break;

                    lastMZ = candMZ;
                    lastCharge = z;
                }

                //descend
                failureToMatch = 0;
                lastMZ = topPeak.Mz;
                lastCharge = c;

                for (int z = c - 1; z >= minCharge; z--)
                {
                    double candMZ = CalculateMzForNewCharge(lastMZ, lastCharge, z);
                    MSPeakCollection possiblePeaksRegion = new MSPeakCollection();
                    possiblePeaksRegion = main_peakList.FindAllWithinMassTolerance(candMZ, Tolerance.Create(peakTolerance, MassUnit.Daltons));

                    if (possiblePeaksRegion.Count > 0)
                    {
                        decon_result.PeakList.Add(findClosestPeak(possiblePeaksRegion, candMZ, z));

                    }
                    else
                    {
                        decon_result.TotalZeros++;
                        failureToMatch++;
                    }
                    if (failureToMatch > 0)
                        break;

                    lastMZ = candMZ;
                    lastCharge = z;
                }

                decon_result.NumberofPeaks = decon_result.PeakList.Count;

                // Before this moment - Added to control main "bad distribution issues"
                if ((decon_result.AverageMass > 50000 && decon_result.NumberofPeaks > 4) ||
                       (decon_result.AverageMass <= 50000 && decon_result.NumberofPeaks > 3) ||
                       (decon_result.AverageMass < 30000 && decon_result.NumberofPeaks > 2) ||
                       (decon_result.AverageMass < 20000 && decon_result.NumberofPeaks > 1))
                {
                    DeconResult assmbldResult = new DeconResult(decon_result, sumAllIntensities);
                    assmbldResult.Charge = c;
                    scoredResults.Add(assmbldResult);
                }
            }
            return scoredResults;
        }

        /// <summary>
        /// Denatured ladder walk whose tolerance is the larger of 0.3 Da and the ppm tolerance
        /// scaled by the candidate mass. Upward steps stop at the charge that would fall below the
        /// lowest observed m/z, or at maxChargeOfDistribution. Downward steps stop near the highest
        /// observed m/z, but not below minChargeOfDistribution. main_peakList must be nonempty and
        /// sorted by ascending m/z.
        /// </summary>
        private static DeconResultCollection runIntensePeakFaster(int minStartingCharge, int minChargeOfDistribution, int maxStartingCharge, int maxChargeOfDistribution, double peakTolerancePPM, MSPeak topPeak, MSPeakCollection main_peakList, DeconResultCollection scoredResults, double intensityCutoff, bool sumAllIntensities)
        {
            double minMZ = main_peakList.First().Mz;
            double maxMZ = main_peakList.Last().Mz;
            double topPeakMz = topPeak.Mz;

            // BinarySearch runs on a copy of the list and assumes ascending m/z order. The index
            // seeds the ref search position for both walks.
            int topPeakIndex = main_peakList.ToList().BinarySearch(topPeak, new AscendingMZComparer());

            double peakTolerance = .3;
            for (int c = minStartingCharge; c <= maxStartingCharge; c++)
            {
                DeconResult decon_result = new DeconResult();
                decon_result.PeakList.Add(topPeak);
                decon_result.PeakList[0].Charge = c;
                decon_result.AverageMass = ProteomicsUtility.ConvertMzToMass(topPeakMz, c, ProtonMass);

                // The ppm tolerance is scaled by neutral mass, then used as the m/z window. At 10
                // ppm, a 20000 Da candidate gives 0.2 Da, so the 0.3 Da floor applies, while a
                // 50000 Da candidate gives 0.5 Da.
                double peakTolerancePPMForCharge = (decon_result.AverageMass / 1e6) * peakTolerancePPM;

                double daltonTolerance = Math.Max(peakTolerance, peakTolerancePPMForCharge);
                int failureToMatch = 0;

                double lastMZ = topPeakMz;
                int lastCharge = c;
                int searchIndex = topPeakIndex;

                //ascend
                int minIndex = (int)(decon_result.AverageMass / minMZ);

                if (minIndex > maxChargeOfDistribution)
                {
                    minIndex = maxChargeOfDistribution;
                }

                for (int z = c + 1; z <= minIndex; z++)
                {
                    double candMZ = CalculateMzForNewCharge(lastMZ, lastCharge, z);
                    MSPeakCollection possiblePeaksRegion = new MSPeakCollection();

                    // Higher charges lie at lower m/z. The search position is passed by ref so it
                    // can carry over between steps, and it is reset to the top peak's index before
                    // the downward walk.
                    possiblePeaksRegion = main_peakList.FindAllWithinMassToleranceDown(candMZ, Tolerance.Create(daltonTolerance, MassUnit.Daltons), ref searchIndex);
                    if (possiblePeaksRegion.Count > 0)
                    {
                        decon_result.PeakList.Add(findClosestPeak(possiblePeaksRegion, candMZ, z));
                    }
                    else
                    {
                        decon_result.TotalZeros++;
                        failureToMatch++;
                    }
                    if (failureToMatch > 0)
                        break;

                    lastMZ = candMZ;
                    lastCharge = z;
                }

                //descend
                failureToMatch = 0;
                lastMZ = topPeakMz;
                lastCharge = c;
                searchIndex = topPeakIndex;

                // Lowest charge whose m/z stays at or below the highest observed m/z. With mass
                // 20000 and a last m/z of 2500 this is 8, raised to minChargeOfDistribution if
                // that is larger, for example 10.
                int maxIndex = (int)(decon_result.AverageMass / maxMZ);

                if (maxIndex < minChargeOfDistribution)
                {
                    maxIndex = minChargeOfDistribution;
                }

                for (int z = c - 1; z >= maxIndex; z--)
                {
                    double candMZ = CalculateMzForNewCharge(lastMZ, lastCharge, z);
                    MSPeakCollection possiblePeaksRegion = new MSPeakCollection();
                    possiblePeaksRegion = main_peakList.FindAllWithinMassTolerance(candMZ, Tolerance.Create(daltonTolerance, MassUnit.Daltons), ref searchIndex);

                    if (possiblePeaksRegion.Count > 0)
                    {
                        decon_result.PeakList.Add(findClosestPeak(possiblePeaksRegion, candMZ, z));

                    }
                    else
                    {
                        decon_result.TotalZeros++;
                        failureToMatch++;
                    }
                    if (failureToMatch > 0)
                        break;

                    lastMZ = candMZ;
                    lastCharge = z;
                }

                decon_result.NumberofPeaks = decon_result.PeakList.Count;

                // Before this moment - Added to control main "bad distribution issues"
                if ((decon_result.AverageMass > 50000 && decon_result.NumberofPeaks > 4) ||
                       (decon_result.AverageMass <= 50000 && decon_result.NumberofPeaks > 3) ||
                       (decon_result.AverageMass < 30000 && decon_result.NumberofPeaks > 2) ||
                       (decon_result.AverageMass < 20000 && decon_result.NumberofPeaks > 1))
                {
                    // The assembled result records the starting top peak's m/z, which RunDeconEma
                    // later counts and concatenates when merging.
                    DeconResult assmbldResult = new DeconResult(decon_result, new List<double>() { topPeakMz }, sumAllIntensities, true, true);
                    assmbldResult.Charge = c;
                    scoredResults.Add(assmbldResult);
                }
            }

            return scoredResults;
        }

        /// <summary>
        /// Finds the most intense peak and reports whether any peak sits at exactly one charge
        /// above or below it. With charges 10, 11 and 12 and the strongest at 12, charge 11
        /// matches. On equal intensity Aggregate keeps the later peak, and an empty peak list makes
        /// Aggregate throw.
        /// </summary>
        private bool PeaksDirectlyNeighboringResultsMostIntensePeak(DeconResult deconResult)
        {
            bool matchesLower = false;
            bool matchesHigher = false;

            int mostIntenseCharge = deconResult.PeakList.Aggregate((x, y) => x.Intensity > y.Intensity ? x : y).Charge;
            foreach (MSPeak peak in deconResult.PeakList)
            {
                if (peak.Charge - 1 == mostIntenseCharge)
                {
                    matchesLower = true;
                }
                else if (peak.Charge + 1 == mostIntenseCharge)
                {
                    matchesHigher = true;
                }
            }

            if (matchesLower || matchesHigher)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Native ladder walk. minCharge and maxCharge only bound the starting charge. The walk
        /// itself is limited by the observed m/z extent, and any ladder with at least two peaks is
        /// kept, with no mass-dependent gate. The tolerance is the larger of 0.3 Da and the ppm
        /// parameter scaled by mass, read again for each starting charge.
        /// </summary>
        private DeconResultCollection runNativeIntensePeak(int minCharge, int maxCharge, MSPeak topPeak, MSPeakCollection main_peakList, DeconResultCollection scoredResults, double intensityCutoff, bool sumAllIntensities)
        {
            double minMZ = main_peakList.First().Mz;
            double maxMZ = main_peakList.Last().Mz;

            for (int c = minCharge; c <= maxCharge; c++)
            {
                DeconResult decon_result = new DeconResult();
                decon_result.PeakList.Add(topPeak);

                double topPeakMz = topPeak.Mz;

                decon_result.PeakList[0].Charge = c;
                decon_result.AverageMass = ProteomicsUtility.ConvertMzToMass(topPeakMz, c, ProtonMass);

                double peakTolerance = .3;

                double peakTolerancePPM = Convert.ToDouble(this.Parameters.GetParameter(DeconParameters.PeakTolerancePPM));

                double peakTolerancePPMForAverageMass = (decon_result.AverageMass / 1000000.0) * peakTolerancePPM;
                double daltonTolerance = Math.Max(peakTolerance, peakTolerancePPMForAverageMass);

                int failureToMatch = 0;

                double lastMZ = topPeakMz;
                int lastCharge = c;

                //ascend
                {
                    //Check that we aren't trying to go to high of a charge state for the given mass size
                    int minIndex = (int)((decon_result.AverageMass / minMZ));
                    for (int z = c + 1; z <= minIndex; z++)
                    {
                        double candMZ = CalculateMzForNewCharge(lastMZ, lastCharge, z);
                        MSPeakCollection possiblePeaksRegion = new MSPeakCollection();

                        possiblePeaksRegion = main_peakList.FindAllWithinMassTolerance(candMZ, Tolerance.Create(daltonTolerance, MassUnit.Daltons));
                        
                        if (possiblePeaksRegion.Count > 0)
                        {
                            decon_result.PeakList.Add(findClosestPeak(possiblePeaksRegion, candMZ, z));
                        }
                        else
                        {
                            decon_result.TotalZeros++;
                            failureToMatch++;
                        }
                        if (failureToMatch > 0)
                            break;

                        lastMZ = candMZ;
                        lastCharge = z;
                    }
                }
                //descend
                {
                    failureToMatch = 0;
                    lastMZ = topPeakMz;
                    lastCharge = c;

                    //Check that we aren't trying to go to low of a charge state for the given mass size
                    int minIndex = (int)((decon_result.AverageMass / maxMZ));
                    for (int z = c - 1; z >= minIndex; z--)
                    {
                        double candMZ = CalculateMzForNewCharge(lastMZ, lastCharge, z);
                        MSPeakCollection possiblePeaksRegion = new MSPeakCollection();

                        possiblePeaksRegion = main_peakList.FindAllWithinMassTolerance(candMZ, Tolerance.Create(daltonTolerance, MassUnit.Daltons));

                        if (possiblePeaksRegion.Count > 0)
                        {
                            decon_result.PeakList.Add(findClosestPeak(possiblePeaksRegion, candMZ, z));
                        }
                        else
                        {
                            decon_result.TotalZeros++;
                            failureToMatch++;
                        }
                        if (failureToMatch > 0)
                            break;

                        lastMZ = candMZ;
                        lastCharge = z;
                    }
                }

                decon_result.NumberofPeaks = decon_result.PeakList.Count;

                if (decon_result.NumberofPeaks > 1)
                {
                    DeconResult assmbldResult = new DeconResult(decon_result, new List<double>() { topPeakMz }, sumAllIntensities, false, true);
                    assmbldResult.Charge = c;
                    scoredResults.Add(assmbldResult);
                }
            }

            return scoredResults;
        }
        #endregion

        #region Post Processing Utilities
        /// <summary>
        /// Sorts each result's peak list in place by descending charge, so later steps see charges
        /// from high to low.
        /// </summary>
        private void AverageResultPeaks(DeconResultCollection result)
        {
            for (int q = 0; q < result.Count; q++)
            {
                List<double> chargeDifferences = new List<double>();
                result[q].PeakList.Sort(new DescendingChargeComparer());

                for (int i = 0; i < result[q].PeakList.Count - 1; i++)
                {
                    //Check that the charges are sequential
                    if (result[q].PeakList[i].Charge - result[q].PeakList[i + 1].Charge == 1)
                    {
                        double diffRatio = ((result[q].PeakList[i].Mz - 1.0078) / (result[q].PeakList[i + 1].Mz - result[q].PeakList[i].Mz));
                        chargeDifferences.Add((result[q].PeakList[i + 1].Mz - 1.0078) * diffRatio);
                    }
                }
                double[] chargeDifferencesArray = new double[chargeDifferences.Count];
                for (int j = 0; j < chargeDifferences.Count; ++j)
                {
                    chargeDifferencesArray[j] = chargeDifferences[j];
                }
            }
        }

        /// <summary>
        /// Collects the most intense peaks whose m/z lies strictly inside the window, up to
        /// numberOfPeaksToReturn. The caller's list is left sorted by descending intensity. The
        /// count is checked after each peak, so a limit of 0 still returns the most intense peak if
        /// it lies in the window, and otherwise returns nothing.
        /// </summary>
        private MSPeakCollection TopPeaksFromPeakList(MSPeakCollection peakList, int numberOfPeaksToReturn, double windowStart, double windowEnd)
        {
            MSPeakCollection toReturn = new MSPeakCollection();
            peakList.Sort(new DescendingIntensityComparer());
            for (int i = 0; i < peakList.Count; i++)
            {
                if (peakList[i].Mz > windowStart && peakList[i].Mz < windowEnd)
                {
                    toReturn.Add(peakList[i]);
                }
                if (toReturn.Count >= numberOfPeaksToReturn)
                {
                    break;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Returns the peak nearest peakMZ and writes the charge onto that shared object. Ties keep
        /// the earlier peak because the comparison is strict. The list must be nonempty, since
        /// index 0 is read first.
        /// </summary>
        private static MSPeak findClosestPeak(MSPeakCollection peakList, double peakMZ, int charge)
        {
            MSPeak closest = peakList[0];
            if (peakList.Count > 1)
            {
                foreach (MSPeak p in peakList)
                {
                    if (Math.Abs(closest.Mz - peakMZ) > Math.Abs(p.Mz - peakMZ))
                    {
                        closest = p;
                    }
                }
            }
            closest.Charge = charge;
            return closest;
        }

        /// <summary>
        /// Turns a profile spectrum (row 0 m/z, row 1 intensity) into apex peaks. Each positive
        /// point starts a group that absorbs the following points while their m/z stays strictly
        /// within peakWidth of the starting m/z. The highest point in the group becomes the peak,
        /// with charge 0. With width 0.05 and points at 500.00, 500.02, 500.04 and 500.06 with
        /// intensities 1, 5, 3 and 2, the apex is 500.02 and 500.06 starts the next group.
        /// </summary>
        private static MSPeakCollection FormPeaks(double[,] spectrum, double peakWidth)
        {
            MSPeakCollection toReturn = new MSPeakCollection();
            int size = spectrum.GetLength(1);

            int i = 0;
            while (i < size)
            {
                if (spectrum[1, i] > 0) //if arrayPosition > 0 thats a peak
                {
                    //create a peak 
                    //save arrayPosition for its position on spectrum
                    //store a value for its intensity
                    List<MzIntensityPair> mzIntensityPairs = new List<MzIntensityPair>();
                    int momentaryPosition = i;
                    double initialMZ = spectrum[0, i];
                    i++;
                    // Find the other portions of the peak
                    while (i < size && spectrum[0, i] > initialMZ - peakWidth && spectrum[0, i] < initialMZ + peakWidth)
                    {
                        if (spectrum[1, i] > spectrum[1, momentaryPosition])
                        {
                            momentaryPosition = i;
                        }
                        mzIntensityPairs.Add(new MzIntensityPair(spectrum[0, i], spectrum[1, i]));
                        i = i + 1;
                    }
                    if (mzIntensityPairs.Count > 5 && i < size)
                    {
                        mzIntensityPairs.Add(new MzIntensityPair(spectrum[0, i], spectrum[1, i]));
                    }
                    toReturn.Add(new MSPeak(spectrum[0, momentaryPosition], spectrum[1, momentaryPosition], 0, new Noise(spectrum[0, momentaryPosition],0,0), ""));
                }
                else
                {
                    i++;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Sorts peakList by ascending m/z, then walks spectrum and peaks together. Each peak is
        /// replaced with a new MSPeak whose intensity sums the in-window points that do not exceed
        /// the peak's own intensity. For a peak at 600.0 with intensity 10, width 0.1 and points of
        /// 4, 10 and 12, the new intensity is 14.
        /// </summary>
        private static void SumPeakIntensities(double[,] spectrum, MSPeakCollection peakList, double peakWidth)
        {
            int spectrumLength = spectrum.GetLength(1);
            int peakListLength = peakList.Count;
            peakList.Sort(new AscendingMZComparer());
            int j = 0;
            int i = 0;
            while (i < spectrumLength && j < peakListLength)
            {
                if (spectrum[0, i] > (peakList[j].Mz - peakWidth) && spectrum[0, i] < (peakList[j].Mz + peakWidth))
                {
                    List<MzIntensityPair> mzIntensityPairs = new List<MzIntensityPair>();
                    MSPeak p = peakList[j];
                    while (i < spectrumLength && spectrum[0, i] > (p.Mz - peakWidth) && spectrum[0, i] < (p.Mz + peakWidth))
                    {
                        if (spectrum[1, i] <= p.Intensity)
                        {
                            mzIntensityPairs.Add(new MzIntensityPair(spectrum[0, i], spectrum[1, i]));
                        }
                        i = i + 1;
                    }
                    MSPeak m = peakList[j];
                    peakList[j] = new MSPeak(m.Mz, mzIntensityPairs.Sum(x => x.Intensity), 0, m.Noise, "");
                    j = j + 1;
                    i = i + 1;
                }
                else
                {
                    i = i + 1;
                }
            }
        }

        /// <summary>
        /// Converts to neutral mass at the old charge, then back to m/z at the new charge, using
        /// ProtonMass both ways.
        /// </summary>
        private static double CalculateMzForNewCharge(double oldMz, int oldCharge, int newCharge)
        {
            return ProteomicsUtility.ConvertMassToMz(ProteomicsUtility.ConvertMzToMass(oldMz, oldCharge, ProtonMass), newCharge, ProtonMass);
        }
        #endregion


        #region Into Mass

        /// <summary>
        /// Convert DeconResults into List of IInferredNeutralMass
        /// </summary>
        private List<IInferredNeutralMass> CreatedInferredMassListFromDeconResultList(IEnumerable<DeconResult> deconResults)
        {
            var toReturn = new List<IInferredNeutralMass>();
            foreach(var result in deconResults)
            {
                IInferredNeutralMass inferredMass = CreateInferredMass(result);
                toReturn.Add(inferredMass);
            }
            return toReturn;
        }
        private static IInferredNeutralMass CreateInferredMass(DeconResult deconResult)
        {
            return new DeconInferredMass(deconResult);
        }
        
        /// <summary>
        /// Removes, in place, every mass that has a stronger neighbour within the grouping
        /// tolerance (open interval). On equal SumIntensity the lower index survives unless it was
        /// already marked. For masses 10000 and 10001 with tolerance 2 and intensities 5 and 8,
        /// index 0 is removed. With equal intensities, index 1 is removed. Removal goes by
        /// reference through List.Remove after all pairs are compared.
        /// </summary>
        private void GroupMassesByMassTolerance(List<IInferredNeutralMass> neutralMasses)
        {
            double massGroupingTolerance = this.Parameters.GetParameter<double>(DeconParameters.MassGroupingDaltonTolerance);

            var massesToRemove = new List<int>();
            
            var neutralMassesToRemove = new List<IInferredNeutralMass>();

            for (int i = 0; i < neutralMasses.Count; i++)
            {
                for (int j = 0; j < neutralMasses.Count; j++)
                {
                    if (j != i)
                    {
                        if (neutralMasses[i].Mass + massGroupingTolerance > neutralMasses[j].Mass && neutralMasses[i].Mass - massGroupingTolerance < neutralMasses[j].Mass)
                        {
                            if (neutralMasses[i].SumIntensity >= neutralMasses[j].SumIntensity && !massesToRemove.Contains(j))
                            {
                                // keep i, mark j for remove
                                if ((neutralMasses[i].SumIntensity == neutralMasses[j].SumIntensity && !massesToRemove.Contains(i)) || neutralMasses[i].SumIntensity > neutralMasses[j].SumIntensity)
                                {
                                    massesToRemove.Add(j);
                                    neutralMassesToRemove.Add(neutralMasses[j]);
                                }
                            }
                            else if(neutralMasses[i].SumIntensity < neutralMasses[j].SumIntensity && !massesToRemove.Contains(i))
                            {
                                // keep j, mark i for remove
                                massesToRemove.Add(i);
                                neutralMassesToRemove.Add(neutralMasses[i]);
                            }
                        }
                    }
                }
            }

            for (int i = 0; i<neutralMassesToRemove.Count; i++)
            {
                neutralMasses.Remove(neutralMassesToRemove[i]);
            }
        }

        /// <summary>
        /// Applies descending signal-to-noise tiers down to the configured cutoff, inserted into
        /// the ladder if absent. A cutoff of 6 gives tiers 50, 20, 10, 7.5 and 6. Each result is
        /// placed under the first tier it passes. Within a tier, results are ordered by descending
        /// charge-state count, and results that pass no tier are dropped.
        /// </summary>
        private List<IInferredNeutralMass> TieredFilteringResultsBySignalNoise(ICollection<IInferredNeutralMass> deconResultCollection, IMzSpectrum precursorSpectrumData)
        {
            //Tiered Filtering By ChargeState Signal Noise
            List<double> signalToNoisesDescending = new List<double>() { 50, 20, 10, 7.5, 5, 4, 3, 1 }; // so we can keep going down iteratively if there aren't enough results.
            double signalToNoiseCutoff = this.Parameters.GetParameter<double>(DeconParameters.SignalToNoiseResultCutoff);
            if (!signalToNoisesDescending.Contains(signalToNoiseCutoff))
            {
                signalToNoisesDescending.Add(signalToNoiseCutoff);
            }
            signalToNoisesDescending = signalToNoisesDescending.OrderByDescending(x => x).ToList();

            List<IInferredNeutralMass> resultsStillLeftUnAdded = deconResultCollection.ToList();
            List<IInferredNeutralMass> finalResultCollection = new List<IInferredNeutralMass>();

            foreach (var signalToNoise in signalToNoisesDescending)
            {
                if (signalToNoise >= signalToNoiseCutoff)
                {
                    // Sort results ok
                    List<IInferredNeutralMass> anotherResultSet = FilterLowSignalNoiseResults(resultsStillLeftUnAdded, precursorSpectrumData, signalToNoise);
                    anotherResultSet = anotherResultSet.OrderByDescending(x => x.ChargeStates.Count).ToList();
                    foreach (var result in anotherResultSet)
                    {
                        finalResultCollection.Add(result);
                        resultsStillLeftUnAdded.Remove(result);
                    }
                }
            }
            return finalResultCollection;
        }

        /// <summary>
        /// Single-pass filter at the configured cutoff, delegated to
        /// FilterLowSignalNoiseResultsFaster.
        /// </summary>
        private List<IInferredNeutralMass> FilteringResultsBySignalNoise(List<IInferredNeutralMass> deconResults, IMzSpectrum precursorSpectrumData)
        {
            double signalToNoiseCutoff = this.Parameters.GetParameter<double>(DeconParameters.SignalToNoiseResultCutoff);
            return FilterLowSignalNoiseResultsFaster(deconResults, precursorSpectrumData, signalToNoiseCutoff);
        }
        
        /// <summary>
        /// Returns the masses whose charge states clear snCutoff against sampled noise, leaving the
        /// input collection unchanged. With snCutoff at or below zero, or no sampled noise, every
        /// mass is kept. Each mass must have at least one charge state, and each charge state must
        /// carry a most abundant m/z, or an exception is thrown.
        /// </summary>
        private List<IInferredNeutralMass> FilterLowSignalNoiseResults(ICollection<IInferredNeutralMass> deconResultCollection, IMzSpectrum precursorSpectrumData, double snCutoff)
        {
            List<IInferredNeutralMass> neutralMasses = deconResultCollection.ToList();
            if (snCutoff > 0)
            {
                ISampledNoise sampleNoise = precursorSpectrumData.SampledNoise;
                List<IInferredNeutralMass> neutralMassResultsToRemove = new List<IInferredNeutralMass>();

                if (sampleNoise != null)
                {
                    double[] noiseMZData = sampleNoise.GetMz();
                    double[] noiseIntensityData = sampleNoise.GetIntensity();
                    int totalNoiseSamples = noiseMZData.Length;
                    for (int index = 0; index < neutralMasses.Count; index++) // by all results
                    {
                        List<bool> isGoodSignal = new List<bool>();
                        List<IInferredChargeState> chargeStateCollection = neutralMasses[index].ChargeStates.OrderByDescending(z => z.Charge).ToList();
                        int numChargeStates = chargeStateCollection.Count;
                        int currentNoiseIndex = 0;
                        int currentChargeStateIndex = 0;
                        int previousNoiseIndex = 0;
                        double currentMostAbundantMz = GetMostAbundantMz(chargeStateCollection[currentChargeStateIndex]);
                        // For each charge state, high charge first, the noise samples are scanned
                        // from index 0 until the distance to the charge state's m/z stops
                        // shrinking. The ratio then uses the sample at the stopping index. For
                        // noise m/z 100, 200, 300 and 400 and a target of 290, that is the sample
                        // at 400. If the scan runs off the end, the remaining charge states get no
                        // entry and count as failing.
                        while (currentNoiseIndex < totalNoiseSamples && currentChargeStateIndex < numChargeStates)
                        {
                            double distanceMzMove = Math.Abs(noiseMZData[currentNoiseIndex] - currentMostAbundantMz);
                            if (Math.Abs(noiseMZData[previousNoiseIndex] - currentMostAbundantMz) > distanceMzMove || currentNoiseIndex == 0)
                            {
                                previousNoiseIndex = currentNoiseIndex;
                                currentNoiseIndex++;
                            }
                            else
                            {
                                // A zero noise intensity gives an infinite ratio, which passes. A
                                // zero charge-state intensity over zero noise gives NaN, which
                                // fails.
                                if ((chargeStateCollection[currentChargeStateIndex].Intensity / noiseIntensityData[currentNoiseIndex]) > snCutoff)//how intense is the charge state at that notch, relative to the noise
                                {
                                    isGoodSignal.Add(true);
                                }
                                else
                                {
                                    isGoodSignal.Add(false);
                                }
                                currentChargeStateIndex++;
                                if (currentChargeStateIndex < chargeStateCollection.Count)
                                {
                                    currentMostAbundantMz = GetMostAbundantMz(chargeStateCollection[currentChargeStateIndex]);
                                }
                                currentNoiseIndex = 0;
                            }
                        }
                        int numberOfChargeStatesCurated = 0;
                        int numberofChargeStatesDeconvolved = 0;
                        for (int i = 0; i < isGoodSignal.Count; i++)
                        {
                            if (isGoodSignal[i])// our good signal/charge states we wanted to count
                            {
                                numberOfChargeStatesCurated += 1;
                                // isGoodSignal entries line up with chargeStateCollection because
                                // each is added in charge order. Only passing charge states of
                                // type DeconChargeState count toward the deconvolved total.
                                if (chargeStateCollection[i] is DeconChargeState)
                                {
                                    numberofChargeStatesDeconvolved++;
                                }
                            }
                        }
                        double averageMass = neutralMasses[index].Mass;
                        // Minimum deconvolved and passing counts by mass: 2 and 2 below 5000, 2
                        // and 3 from 5000 to 13000, 3 and 4 above 13000, 4 and 5 above 18000, and
                        // 5 and 6 above 30000. A 20000 Da mass with 5 passing states, 4 of them
                        // deconvolved, is kept.
                        if ((averageMass > 30000 && numberofChargeStatesDeconvolved < 5) ||
                            (averageMass > 18000 && numberofChargeStatesDeconvolved < 4) ||
                            (averageMass > 13000 && numberofChargeStatesDeconvolved < 3) ||
                            (averageMass >= 5000 && numberofChargeStatesDeconvolved < 2) ||
                            (averageMass < 5000 && numberofChargeStatesDeconvolved < 2) ||
                            (averageMass > 30000 && numberOfChargeStatesCurated < 6) ||
                            (averageMass > 18000 && numberOfChargeStatesCurated < 5) ||
                            (averageMass > 13000 && numberOfChargeStatesCurated < 4) ||
                            (averageMass >= 5000 && numberOfChargeStatesCurated < 3) ||
                            (averageMass < 5000 && numberOfChargeStatesCurated < 2))
                        {
                            neutralMassResultsToRemove.Add(neutralMasses[index]);
                        }
                    }
                }
                foreach (var result in neutralMassResultsToRemove)
                {
                    neutralMasses.Remove(result);
                }
            }
            return neutralMasses;
        }

        /// <summary>
        /// Throws TopDownException when the charge state has no most abundant m/z, which stops the
        /// whole noise filter.
        /// </summary>
        private double GetMostAbundantMz(IInferredChargeState chargeState)
        {
            double? mz = chargeState.MostAbundantMz;
            if (!mz.HasValue)
            {
                throw new TopDownException("Most abundant m/z is not set.");
            }
            return mz.Value;
        }

        #endregion
    }
}
