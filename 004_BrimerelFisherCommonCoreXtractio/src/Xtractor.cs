/*
 * Deconvolutes a centroid spectrum. It repeatedly takes the most intense remaining peak, estimates
 * its charge and fits an averagine isotope pattern over a range of charges. An accepted pattern is
 * subtracted from _inputSpectrum, and its neutral-mass intensity goes into _deconvolvedSpectrum
 * and the grouped ResultData. Deconvolute loads the averagine table, prepares the input from the
 * stored centroid peaks and XtractAttribute settings, runs Xtract, copies results out and can save
 * them. MatchAveragine builds leading summation rows plus per-charge fit rows, EvaluateMatch
 * prunes that list, and SortOutResultPeaks subtracts and records it; ReXtract reuses this chain
 * for one given mass and charge.
 */
using System;
using System.Collections;
using BrimerelFisher.CommonCore.Averagine;
using BrimerelFisher.CommonCore.Basics;
using BrimerelFisher.CommonCore.XtractResult;

namespace BrimerelFisher.CommonCore.Xtraction
{
    /// <summary>
    /// An instance carries state across calls: the stored centroid and profile peaks, the averagine
    /// table loaded by the last run, and the output spectra, which each Deconvolute call clears
    /// before refilling.
    /// </summary>
    public class Xtractor
    {
        #region fields

        /// <summary>
        /// Appended to the result header comment in UpdateResults.
        /// </summary>
        private readonly String _xtractVersion;
        /// <summary>
        /// Settings read at the time of each call, so replacing them through Attributes between
        /// calls changes the next run.
        /// </summary>
        private XtractAttribute _attributes;
        /// <summary> For Xtract data </summary>
        private Averagines _averagineTable;
        /// <summary>
        /// Working copy built from _centroidSpectrum by PrepareSpectrumData; peaks are subtracted
        /// from it during a run and it is cleaned up at the end of each Deconvolute.
        /// </summary>
        private readonly SpectrumData _inputSpectrum;
        /// <summary>
        /// Accumulates the neutral-mass intensity added by SortOutResultPeaks and ProvideRemainder;
        /// UpdateResults copies it into ResultData.DeconvolutedPeaks.
        /// </summary>
        private readonly SpectrumData _deconvolvedSpectrum;
        /// <summary> Obtained profile spectrum (when in profile mode) </summary>
        private ArrayList _profileSpectrum;
        /// <summary> Input centroid spectrum (when in centroid mode) </summary>
        private ArrayList _centroidSpectrum;
        /// <summary>
        /// Content type of _centroidSpectrum; passed to PrepareSpectrumData, and used in
        /// UpdateResults to choose which extra columns the original peaks carry. It is None when no
        /// peaks are set.
        /// </summary>
        private SpectrumContentType _centroidType;
        /// <summary>
        /// Sign applied to every charge before mass conversion, 1 or -1, set by Xtract from
        /// IsNegativeIon; ReXtract uses whatever value the last Xtract left, 1 before any run.
        /// </summary>
        private int _polarity = 1;
        /// <summary> Max. number of preceding peaks taken into account for charge detection </summary>
        private int _chargeDensity = 6;
        /// <summary>
        /// Grouped results, cleared at the start of each Deconvolute and filled by WriteToResult
        /// and UpdateResults; ReXtract adds to them without clearing.
        /// </summary>
        private readonly ResultData _resultData;

        #endregion

        //	constructor
        public Xtractor()
        {
            _xtractVersion = "2.24.3";
            _attributes = new XtractAttribute();
            _inputSpectrum = new SpectrumData(true);
            _resultData = new ResultData();
            _deconvolvedSpectrum = new SpectrumData(false);
        }

        public const int ResultFileVersion = 2;

        #region properties

        /// <summary>
        /// The setter replaces the whole settings object; the change takes effect at the next
        /// Deconvolute, PrepareReXtract or ReXtract call.
        /// </summary>
        public XtractAttribute Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public ResultData Results
        {
            get { return _resultData; }
        }

        public int RemainingInputPeaks
        {
            get { return (_inputSpectrum == null) ? 0 : _inputSpectrum.Count; }
        }

        /// <summary>
        /// Null until the first Deconvolute or PrepareReXtract loads a table; replaced on every
        /// such call.
        /// </summary>
        public Averagines AveragineTable
        {
            get { return _averagineTable; }
        }

        public bool EnableDoEvents { get; set; }

        #endregion

        #region Spectrum getter and setter

        // Set the spectrum type and contents
        public void SetCentroidSpectrum(ArrayList spectrumPeaks, SpectrumContentType contentType)
        {
            // Cleared first so a null argument leaves the instance with no centroid input and type
            // None, rather than the previous spectrum.
            _centroidSpectrum = null;
            _centroidType = SpectrumContentType.None;

            if (spectrumPeaks == null)
            {
                return;
            }
            // ArrayList.Clone is a shallow copy: later changes to the caller's list are not seen,
            // but the peak objects inside are shared with the caller.
            _centroidSpectrum = (ArrayList)spectrumPeaks.Clone();
            _centroidType = contentType;
        }

        public void SetProfileSpectrum(ArrayList spectrumPeaks)
        {
            if (spectrumPeaks != null)
            {
                // Shallow copy as for the centroid list; only UpdateResults reads it, to fill
                // ResultData.ProfileSpectrum.
                _profileSpectrum = (ArrayList)spectrumPeaks.Clone();
            }
            else
            {
                _profileSpectrum = null;
            }
        }
        #endregion

        /*	load averagine table  */
        private bool LoadAveragine(String name)
        {
            // Without a name, the default table from Averagines.CreateObject() is used.
            if (String.IsNullOrEmpty(name) || name.Length < 1)
            {
                _averagineTable = Averagines.CreateObject();
                return _averagineTable != null;
            }

            // try to read file from disk
            _averagineTable = Averagines.CreateObject(name);
            // return result
            return _averagineTable != null;
        }

        //----------------------------------------------------------
        /// <summary>
        /// Xtract the input spectrum and store results inside.
        /// <para>Store the result file as specified in attribute.</para>
        /// </summary>
        /// <returns>1 if the averagine table could not be loaded, 0 = OK</returns>
        public int Deconvolute()
        {
            // Same as Deconvolute(true), so the result file is saved to _attributes.ResultFileName
            // after a successful run.
            return Deconvolute(true);
        }

        //----------------------------------------------------------
        /// <summary>
        /// Xtract the input spectrum and store results inside.
        /// </summary>
        /// <param name="doWriteFile">flag: write result file</param>
        /// <returns>1 if the averagine table could not be loaded, 0 = OK</returns>
        public int Deconvolute(bool doWriteFile)
        {
            // Stays 1 unless the spectrum gets prepared and processed, so 1 is also returned when
            // PrepareSpectrumData leaves the spectrum unprepared, not only on an averagine load
            // failure.
            var errCode = 1;

            if (_deconvolvedSpectrum != null)
            {
                // Output of the previous run is cleared before anything can fail, so an early
                // return leaves empty results rather than stale ones.
                _deconvolvedSpectrum.CleanUp();
            }

            if (_resultData != null)
            {
                _resultData.CleanUp();
            }

            if (!LoadAveragine(_attributes.AveragineTableName))
            {
                return errCode;
            }

            // The input spectrum uses these settings during preparation and subtraction, so they
            // are assigned before PrepareSpectrumData.
            _inputSpectrum.XtractAttributes = _attributes;
            _inputSpectrum._addRemainderAfterwards = _attributes.AddRemainderAfterwards;
            _inputSpectrum.IsPositivePolarity = (_attributes.IsNegativeIon == false);

            // Filters and prepares the stored centroid peaks with the mass window, signal-to-noise
            // and intensity thresholds and resolution settings; IsPrepared then reports whether
            // this worked.
            _inputSpectrum.PrepareSpectrumData(_centroidSpectrum, _centroidType, _attributes.StartMass,
                _attributes.EndMass, _attributes.ThresholdSN, _attributes.ThresholdLowestIntensity,
                _attributes.RemainderThreshold, _attributes.ResolutionAt400, _attributes.IgnorePeakResolution,
                _attributes.ResolutionDistribution);

            if (_inputSpectrum.IsPrepared)
            {
                // Runs the peak-by-peak deconvolution; its output lands in _deconvolvedSpectrum
                // and _resultData.
                Xtract();
                // UpdateResults must come before the CleanUp below, because it reads the estimated
                // resolution and the remainder peaks from _inputSpectrum.
                UpdateResults();
                if(doWriteFile)
                {
                    // Saved after UpdateResults so the file includes header, input and deconvolved
                    // data.
                    WriteResultFile();
                }
                errCode = 0;
            }

            // Runs whether or not preparation succeeded.
            _inputSpectrum.CleanUp();

            return errCode;
        }

        /// <summary>
        /// Xtract the input spectrum at specified monoisotopic, and store results.
        /// <para>Store the result file as specified in attribute.</para>
        /// </summary>
        /// <param name="monoisotopicMass">mass at which to try xtract</param>
        /// <param name="doWriteFile">flag: write result file</param>
        /// <returns>1 if the averagine table could not be loaded, 0 = OK</returns>
        public int Deconvolute(double monoisotopicMass, bool doWriteFile)
        {
            // Mirrors Deconvolute(bool) step by step; only the extraction call differs.
            var errCode = 1;

            if (_deconvolvedSpectrum != null)
            {
                _deconvolvedSpectrum.CleanUp();
            }

            if (_resultData != null)
            {
                _resultData.CleanUp();
            }

            if (!LoadAveragine(_attributes.AveragineTableName))
            {
                return errCode;
            }

            _inputSpectrum._addRemainderAfterwards = _attributes.AddRemainderAfterwards;
            _inputSpectrum.XtractAttributes = _attributes;
            _inputSpectrum.IsPositivePolarity = (_attributes.IsNegativeIon == false);

            _inputSpectrum.PrepareSpectrumData(_centroidSpectrum, _centroidType, _attributes.StartMass,
                _attributes.EndMass, _attributes.ThresholdSN, _attributes.ThresholdLowestIntensity,
                _attributes.RemainderThreshold, _attributes.ResolutionAt400, _attributes.IgnorePeakResolution,
                _attributes.ResolutionDistribution);

            if (_inputSpectrum.IsPrepared)
            {
                // Searches charges only for this mass; its row count or -1 is discarded, so
                // errCode 0 below means preparation succeeded, not that a match was found.
                Xtract(monoisotopicMass);
                UpdateResults();
                if (doWriteFile)
                {
                    WriteResultFile();
                }
                errCode = 0;
            }

            _inputSpectrum.CleanUp();

            return errCode;
        }

        //-----------------------------------------------------------------
        /// <summary>
        /// m/z = (mass + charge * AdductMass) / abs(charge)
        /// </summary>
        /// <param name="dMass">M</param>
        /// <param name="iCharge">z</param>
        /// <param name="xtractAttribute">contains custom adduct mass | adduct mass</param>
        /// <returns>m/z</returns>
        public double MassToMtoz(double dMass, int iCharge, XtractAttribute xtractAttribute)
        {
            // The custom adduct path evaluates the summary formula directly. With adduct mass a,
            // mass 1000 at charge 2 gives (1000 + 2a) / 2 = 500 + a, and at charge -2 gives (1000
            // - 2a) / 2 = 500 - a. A charge of 0 gives an infinite or NaN double result.
            if (xtractAttribute.UseCustomAdductMass)
            {
                double adductMass = xtractAttribute.CustomAdductMass;
                return (dMass + (iCharge * adductMass)) / Math.Abs(iCharge);
            }
            else
            {
                // Otherwise the conversion is delegated to Calculator with the named adduct
                // element.
                return Calculator.MassToMtoz(dMass, iCharge, xtractAttribute.AdductElement);
            }
        }

        //-----------------------------------------------------------------
        /// <summary>
        /// mass = m/z * abs(charge) - (charge * AdductMass)
        /// </summary>
        /// <param name="dMtoz">M/z</param>
        /// <param name="iCharge">z</param>
        /// <param name="xtractAttribute">contains custom adduct mass | adduct mass</param>
        /// <returns>mass</returns>
        public static double MtozToMass(double dMtoz, int iCharge, XtractAttribute xtractAttribute)
        {
            // Inverse of MassToMtoz for the custom adduct: with adduct mass a, m/z 500 + a at
            // charge 2 gives (500 + a) * 2 - 2a = 1000. Static, so the attributes must be passed
            // in.
            if (xtractAttribute.UseCustomAdductMass)
            {
                double adductMass = xtractAttribute.CustomAdductMass;
                return dMtoz * Math.Abs(iCharge) - (iCharge * adductMass);
            }
            else
            {
                return Calculator.MtozToMass(dMtoz, iCharge, xtractAttribute.AdductElement);
            }
        }

        /// <summary>
        /// tolerance prevents fictive components within the halfwidth via tuning
        /// </summary>
        /// <param name="mass">mass to correct</param>
        /// <param name="tolerance">tolerance for right deviation</param>
        /// <returns>corrected mass</returns>
        private double CorrectMassByDisabledRange(double mass, double tolerance)
        {
            // Shifts only when the ReferenceTuned bit is set in OptionalSets and the input
            // spectrum reports the mass through CheckDisabledMass; otherwise the mass comes back
            // unchanged. Xtract passes the whole width of the limited pattern as tolerance, so a
            // hit moves the position down by that full width.
            if (_inputSpectrum != null &&
                (_attributes.OptionalSets & (int)XtractAttribute.Optional.ReferenceTuned) ==
                (int)XtractAttribute.Optional.ReferenceTuned &&
                _inputSpectrum.CheckDisabledMass(mass, tolerance))
            {
                mass -= tolerance; // correct the mass
            }

            return mass;
        }

        /// <summary>
        /// Subtracts an accepted match from the input spectrum and books it. It expects the list as
        /// left by EvaluateMatch returning 0: row 0 is the surviving summation row, and rows from 1
        /// on are per-charge fits at the same mass. Returns true when at least one per-charge row
        /// had a positive AveraginePeakSum and went through subtraction.
        /// </summary>
        private bool SortOutResultPeaks(ArrayList matchResults,
                                        double averagineSearchMass, AveragineEntry averagineEntry)
        {
            // With no rows nothing is written, so WriteToResult below is only reached with a
            // non-empty list and always returns a group here.
            if (matchResults.Count <= 0)
            {
                return false;
            }

            var returnCode = false;
            var editMatchResult = (MatchResult)matchResults[0];
            // Mass of the summation row, handed to every subtraction call below as the reference
            // mass of the match.
            var massOfMeasuredMIExposed = editMatchResult.Mass;

            for (var index = 1; index < matchResults.Count; index++)
            {
                editMatchResult = (MatchResult)matchResults[index];
                // Reset because the total is rebuilt from what the subtraction calls below hand
                // back, not from the theoretical pattern.
                editMatchResult.SubtractedIntensity = 0.0;

                /* substraction step */
                int charge = editMatchResult.Charge;

                // Rows whose missing entries outweighed their measured ones in GetFitnessFactor
                // are skipped and contribute nothing.
                if (editMatchResult.AveraginePeakSum <= 0.0)
                {
                    continue;
                }

                /*	get mass of the most abundant isotopic peak */
                double mostAbundantEstMass = MassToMtoz(editMatchResult.AvgMonoisotopicMass,
                                                        (charge * _polarity), _attributes);

                // Despite its name, mostAbundantEstMass is the m/z of the first averagine entry,
                // since it comes from AvgMonoisotopicMass; entry j lies j spacings of
                // Formula.DeltaC13Mass / charge above it. Each entry asks for its percentage of
                // NormalizedMostIntensity; for example, an 80 percent entry with
                // NormalizedMostIntensity 500 asks for 400.
                for (int j = 0; j < averagineEntry.NumberOfEntries; j++)
                {
                    double subtractPeakIntensity = (averagineEntry.GetIntensity(j) / 100)
                                                   * editMatchResult.NormalizedMostIntensity;
                    /*	find mass of the isotopic peak */
                    double massToSubtract = mostAbundantEstMass + (j * (Formula.DeltaC13Mass / charge));

                    // Entries under 3 percent are flagged to SubtractIntensityByMass.
                    bool isIntensityBelowThreshold = averagineEntry.GetIntensity(j) < 3;
                    double subtractedIntensity = subtractPeakIntensity;
                    // subtractedIntensity starts at the requested amount and is passed by ref;
                    // whatever value comes back is what is booked on the row and added below. A
                    // positive returned mass gates the addition to the deconvolved spectrum.
                    double subtractedMass = _inputSpectrum.SubtractIntensityByMass(massToSubtract, subtractPeakIntensity,
                            charge, _attributes.RemainderThreshold, massOfMeasuredMIExposed,
                            isIntensityBelowThreshold, _attributes.OptionalSets, ref subtractedIntensity);

                    editMatchResult.SubtractedIntensity += subtractedIntensity;

                    // The intensity is divided by the charge and placed at the neutral mass of
                    // that m/z; for example, 400 at charge 4 adds 100.
                    if (subtractedMass > 0.0)
                    {
                        /* when substraction took place successfully */
                        _deconvolvedSpectrum.AddIntensityToMass(
                            subtractedIntensity / charge, MtozToMass(massToSubtract, (charge * _polarity), _attributes), 0, false);
                    }
                }

                returnCode = true;

                // Calls EnableMassRange with true over this charge's pattern, from 0.5 below its
                // first entry to 0.5 above its last entry.
                _inputSpectrum.EnableMassRange(true, mostAbundantEstMass - 0.5,
                                               mostAbundantEstMass + (averagineEntry.NumberOfEntries * (Formula.DeltaC13Mass / charge)) + 0.5);
            }

            // Booked even when no row was subtracted; every row then has SubtractedIntensity 0.
            ResultGroup resultGroup = WriteToResult(matchResults, averagineSearchMass);
            // Hands the group's final monoisotopic mass to the deconvolved spectrum as reference
            // mass.
            _deconvolvedSpectrum.UpdateReferenceMass(0, resultGroup.MonoisotopicMass);

            // Runs once after every row's subtraction, so it sees the spectrum with the whole
            // match removed.
            _inputSpectrum.CleanoutSinglePeaks();

            return returnCode;
        }

        /// <summary>
        /// Removes charges isolated from a consecutive run, walking from startCharge down or up
        /// through the sorted list. A gap between neighbours sets singleFound, a second gap in a
        /// row zeroes the element between them, and a trailing gap zeroes the end element. Example,
        /// upward from 3 in [2, 3, 4, 6, 9]: 4 to 6 sets the flag, 6 to 9 zeroes 6, and the end
        /// check zeroes 9, leaving [2, 3, 4]. Zero marks a deletion, which relies on charges never
        /// being 0.
        /// </summary>
        private static void RemoveSingleCharges(ArrayList chargeList, int startCharge, bool isUpwards)
        {
            // Stays 0 when startCharge is not in the list, so the walk then starts at the first
            // element.
            int position = 0;
            for (int j = 0; j < chargeList.Count; j++)
            {
                if ((int)chargeList[j] == startCharge)
                {
                    position = j;
                    break;
                }
            }

            int begin = position;
            int end = 0;

            int step;
            // Upward starts one above position and runs to the list end; downward keeps end at 0,
            // starts at position and compares each element with the one below it.
            if (isUpwards)
            {
                end = chargeList.Count;
                begin += 1;
                step = 1;
            }
            else
            {
                step = -1;
            }

            bool singleFound = false;

            while (begin != end)
            {
                if ((int)chargeList[begin - 1] != (int)chargeList[begin] - 1)
                {
                    if (singleFound)
                    {
                        chargeList[begin - 1] = 0;
                    }
                    else
                    {
                        singleFound = true;
                    }
                }
                else
                {
                    singleFound = false;
                }
                begin += step;
            }

            // Upward, end was the list count; it is moved back to the last valid index before the
            // trailing-gap check.
            if (isUpwards)
            {
                end--;
            }

            if (singleFound)
            {
                chargeList[end] = 0;
            }

            // Walks backwards so RemoveAt does not shift indices still to be visited.
            for (int j = chargeList.Count - 1; j >= 0; j--)
            {
                if ((int)chargeList[j] == 0)
                {
                    chargeList.RemoveAt(j);
                }
            }
        }

        //-----------------------------------------------------------------
        /// <summary>
        /// Function: remove any discontinuity in ascending charge state sequence
        /// </summary>
        /// <param name="chargeList">list of charges</param>
        /// <param name="maxHitCharge">highest fit charge</param>
        /// <returns>0</returns>
        private static int CheckForDiscontinuousCharge(ArrayList chargeList, int maxHitCharge)
        {
            /* sort in ascending order */
            chargeList.Sort();

            // Sorting first lets RemoveSingleCharges treat neighbours as adjacent charges. Both
            // passes are anchored at the charge of the best-fitting row, which is never removed;
            // for example, [1, 3, 4, 5] from 4 drops 1 on the downward pass.
            RemoveSingleCharges(chargeList, maxHitCharge, false);
            RemoveSingleCharges(chargeList, maxHitCharge, true);

            return 0;
        }

        /// <summary>
        /// Keeps only per-charge rows whose charge survives CheckForDiscontinuousCharge. The first
        /// pass records a charge whenever it differs from the previous row's, which fits
        /// MatchAveragine emitting rows grouped by charge. It also notes the charge of the row with
        /// the highest FitWeights as anchor. Summation rows before nSummationEntries are never
        /// removed.
        /// </summary>
        private static void EraseAllDiscontinuousCharges(int nSummationEntries, ref ArrayList resultList)
        {
            var maxCharge = 0;
            var chargeList = new ArrayList();
            var maxFitWeights = 0.0;
            var maxHitCharge = 0;
            var numCharges = 0;

            for (var index = nSummationEntries; index < resultList.Count; index++)
            {
                var eraseResult = (MatchResult)resultList[index];
                if (eraseResult == null)
                {
                    continue;
                }

                // maxCharge holds the previous row's charge here, not a maximum.
                if (maxCharge != eraseResult.Charge)
                {
                    maxCharge = eraseResult.Charge;
                    chargeList.Add(maxCharge);
                    numCharges++;
                }

                if (maxFitWeights >= eraseResult.FitWeights)
                {
                    continue;
                }

                maxFitWeights = eraseResult.FitWeights;
                maxHitCharge = maxCharge;
            }

            if (chargeList.Count > 0)
            {
                numCharges = CheckForDiscontinuousCharge(chargeList, maxHitCharge);
            }

            // Deletes rows in place; the index only advances when a row is kept, so no row is
            // skipped after a RemoveAt.
            var musterChargeCounter = nSummationEntries;
            while (musterChargeCounter < resultList.Count)
            {
                var thisMatchResult = (MatchResult)resultList[musterChargeCounter];
                if (thisMatchResult == null)
                {
                    continue;
                }

                maxCharge = 0;
                for (var index = 0; index < chargeList.Count; index++)
                {
                    if ((int)chargeList[index] != thisMatchResult.Charge)
                    {
                        continue;
                    }

                    maxCharge = thisMatchResult.Charge;
                    break;
                }

                // delete result row if charge not found in chargeStates
                if (maxCharge <= 0)
                {
                    resultList.RemoveAt(musterChargeCounter);
                }
                else
                {
                    musterChargeCounter++;
                }
            }

            chargeList.Clear();
        }

        /*  averages all results for same mass (from different charge states)
         *  and returns the most matching mass (max weighted fit):
         *  leftDeviation and rightDeviation take the lower confidence range for
         *  min. deviation
         *  looks for averagineSearchMass in all other results
         */
        private double SummationAveragingAndMaximumSearch(int nSummationEntries,
                                                          ArrayList resultList, double leftDeviation,
                                                          double rightDeviation, out double averageNormalizationFactor)
        {
            // Masses are compared after rounding to hundredths with (long)(m * 100 + 0.5):
            // 1234.567 and 1234.5651 both become 123457, while 1234.5649 becomes 123456.
            double maximumFitWeights;

            // For each summation row, adds up AveraginePeakSum, FitWeights and
            // NormalizedMostIntensity of every per-charge row at the same rounded mass.
            // MatchAveragine gives per-charge rows the same mass grid as the summation rows, so
            // each row lands on its matching summation row.
            for (var musterRow = 0; musterRow < nSummationEntries; musterRow++)
            {
                var muster = (MatchResult)resultList[musterRow];
                if (muster == null)
                {
                    continue;
                }

                var counter = 0;
                var index = 0;
                for (var upstreamResult = nSummationEntries; upstreamResult < resultList.Count; upstreamResult++)
                {
                    var resultEntry = (MatchResult)resultList[upstreamResult];
                    if (resultEntry == null)
                    {
                        continue;
                    }

                    if ((long)(muster.Mass * 100 + 0.5) != (long)(resultEntry.Mass * 100 + 0.5))
                    {
                        continue;
                    }

                    muster.AveraginePeakSum += resultEntry.AveraginePeakSum;
                    muster.FitWeights += resultEntry.FitWeights;
                    muster.NormalizedMostIntensity += resultEntry.NormalizedMostIntensity;
                    // DeviationFactor is averaged only over rows below 1.0; PeakCount, which
                    // starts from the summation row's own value, counts them.
                    if (resultEntry.DeviationFactor < 1.0)
                    {
                        muster.PeakCount++;
                        muster.DeviationFactor += resultEntry.DeviationFactor;
                    }

                    if (resultEntry.RealMonoisotopicMZ > 0.0)
                    {
                        muster.RealMonoisotopicMZ += resultEntry.RealMonoisotopicMZ;
                        index++;
                    }
                    counter++;
                }

                // RealMonoisotopicMZ becomes the mean of the positive values found; for example,
                // 500.10 and 500.14 give 500.12. Rows without a measured monoisotopic peak are
                // left out.
                if (index > 0)
                {
                    muster.RealMonoisotopicMZ /= index;
                }

                // 100 is above the starting value 99 in EraseAllUnusedMasses, so a summation row
                // without accepted deviations never becomes the reported minimum there.
                if (muster.PeakCount == 0)
                {
                    muster.DeviationFactor = 100.0;
                }
                else
                {
                    muster.DeviationFactor /= muster.PeakCount;
                }

                // Rows without any match keep their sums and skip the per-match averages.
                if (counter <= 0)
                {
                    continue;
                }

                // AvgNormFactor is the mean normalized most-abundant intensity over the matched
                // rows; EvaluateMatch rejects the match when the chosen row's value is not
                // positive.
                muster.AvgNormFactor = muster.NormalizedMostIntensity / counter;
                muster.ScalingFactor /= counter;
            }

            maximumFitWeights = 0.0;
            double monoisotopicMass = 0.0;
            averageNormalizationFactor = 0.0;

            // Picks the summation row with the largest summed FitWeights; ties keep the earlier
            // row because the comparison is strict. If no row has positive FitWeights, mass and
            // factor stay 0.
            for (var musterRow = 0; musterRow < nSummationEntries; musterRow++)
            {
                var muster = (MatchResult)resultList[musterRow];
                if (muster == null || muster.FitWeights <= maximumFitWeights)
                {
                    continue;
                }

                maximumFitWeights = muster.FitWeights;
                monoisotopicMass = muster.Mass;
                averageNormalizationFactor = muster.AvgNormFactor;
            }

            var monisotopicMarkerPos = 0;
            MatchResult largestResult = null;
            // Finds the first per-charge row at the chosen mass; the rows right before and after
            // it are examined next.
            for (var upstreamResult = nSummationEntries; upstreamResult < resultList.Count; upstreamResult++)
            {
                var mResult = (MatchResult)resultList[upstreamResult];
                if (mResult == null || (long)(monoisotopicMass * 100 + 0.5) != (long)(mResult.Mass * 100 + 0.5))
                {
                    continue;
                }

                largestResult = mResult;
                monisotopicMarkerPos = upstreamResult;
                break;
            }

            // A neighbour row one mass unit below (left) or above (right) the chosen mass lends
            // its DeviationFactor. For example, with chosen mass 5000.00 and a previous row at
            // 4999.00, both sides round to 500000, so that row's factor becomes leftDeviation.
            if (monisotopicMarkerPos >= 0 && monisotopicMarkerPos < resultList.Count)
            {
                if (monisotopicMarkerPos > 0)
                {
                    var mResult = (MatchResult)resultList[monisotopicMarkerPos - 1];
                    if (mResult != null && (long)(monoisotopicMass * 100 + 0.5) == (long)((mResult.Mass + 1) * 100 + 0.5))
                    {
                        leftDeviation = mResult.DeviationFactor;
                    }
                }

                if (monisotopicMarkerPos < resultList.Count - 1)
                {
                    var mResult = (MatchResult)resultList[monisotopicMarkerPos + 1];
                    if (mResult != null && (long)(monoisotopicMass * 100 + 0.5) == (long)((mResult.Mass - 1) * 100 + 0.5))
                    {
                        rightDeviation = mResult.DeviationFactor;
                    }
                }
            }

            // Without NoOffsetAdjustment the deviations go onto the first row at the chosen mass;
            // with it, the values set in MatchAveragine stay. The parameters are passed by value,
            // so EvaluateMatch's 0.0 values are the defaults.
            if (largestResult != null && (_attributes.OptionalSets & (int)XtractAttribute.Optional.NoOffsetAdjustment) == 0)
            {
                largestResult.DeviationLeft = leftDeviation;
                largestResult.DeviationRight = rightDeviation;
            }

            return monoisotopicMass;
        }

        /// <summary>
        /// Deletes every row, summation or per-charge, whose rounded mass differs from
        /// monoisotopicMass, keeping nulls. Returns the smallest positive DeviationFactor among the
        /// kept rows, or 99 when none is positive.
        /// </summary>
        private static double EraseAllUnusedMasses(ref ArrayList resultList, double monoisotopicMass)
        {
            double maxDeviationFactor = 99.0;
            for (int j = 0; j < resultList.Count; j++)
            {
                var thisResult = (MatchResult)resultList[j];
                if (thisResult == null)
                {
                    continue;
                }

                if ((long)(monoisotopicMass * 100 + 0.5) != (long)(thisResult.Mass * 100 + .5))
                {
                    /* remove this row */
                    resultList.RemoveAt(j);
                    // Steps back so the element shifted into position j is not skipped.
                    j--;
                }
                else if (thisResult.DeviationFactor > 0.0 && maxDeviationFactor > thisResult.DeviationFactor)
                {
                    maxDeviationFactor = thisResult.DeviationFactor;
                }
            }

            return maxDeviationFactor;
        }

        /// <summary>
        /// Runs the pruning steps in order: charge continuity, then summation and best-mass search,
        /// then removal of the other masses. Returns -1 for no summation rows, no per-charge row or
        /// no positive normalization factor, 5 when the smallest deviation exceeds MaxDeviation, 4
        /// when the chosen mass is not positive, else 0. Past the first check, the list is changed
        /// in place.
        /// </summary>
        private int EvaluateMatch(ref ArrayList resultList, int nSummationEntries)
        {
            var returnCode = -1;

            // Needs at least one summation row and at least one row after them.
            if (nSummationEntries <= 0 || resultList.Count < nSummationEntries + 1)
            {
                return returnCode;
            }

            // Runs before summation so rows of discarded charges do not add to the sums.
            EraseAllDiscontinuousCharges(nSummationEntries, ref resultList);

            double leftDeviation = 0.0;
            double rightDeviation = 0.0;
            double averagineNormalizationFactor;
            var maximumMass = SummationAveragingAndMaximumSearch(nSummationEntries, resultList,
                                                                 leftDeviation, rightDeviation, out averagineNormalizationFactor);
            // Uses the chosen mass and leaves that mass's summation row first, followed by its
            // per-charge rows, as SortOutResultPeaks and WriteToResult expect.
            double minDeviation = EraseAllUnusedMasses(ref resultList, maximumMass);

            // The checks are ordered, so a failed fit reports -1 even when deviation or mass would
            // also fail.
            if (averagineNormalizationFactor <= 0.0)
            {
                returnCode = -1; /* fit criteria failed */
            }
            else if (minDeviation > _attributes.MaxDeviation)
            {
                returnCode = 5; /* max deviation exceeded */
            }
            else if (maximumMass <= 0.0)
            {
                returnCode = 4; /* no mass found */
            }
            else
            {
                returnCode = 0;
            }

            return returnCode;
        }

        /// <summary>
        /// Create the data array avec Gaussian peak 
        /// </summary>
        /// <param name="gaussPeaks">array to store the generated peaks</param>
        /// <param name="startMass">Start Mass to view</param>
        /// <param name="endMass">End Mass to view</param>
        /// <param name="startIndex">Start index at which to make conversion</param>
        /// <param name="deltaMass">Delta defined step</param>
        /// <returns>Count of created peaks</returns>
        private int CentroidsToGaussianPeaks(ref double[] gaussPeaks,
                                             double startMass, double endMass, int startIndex, ref double deltaMass)
        {
            // Builds an evenly sampled profile of the window by spreading each usable centroid as
            // a Gaussian. The step is 400 / EstimatedResolutionAt400 shared over half the stick
            // count: at resolution 60000 with 8 sticks, 400 / 60000 / 4 ≈ 0.00167, so a window of
            // 1.7 gets about 1020 points.
            int nrSticks = _inputSpectrum.NumberSticks;
            deltaMass = 400.0 / _inputSpectrum.EstimatedResolutionAt400 / (nrSticks / 2.0);
            // The lower limit keeps the point count bounded for very high resolution or many
            // sticks.
            if (deltaMass < 0.0001)
            {
                deltaMass = 0.0001;
            }

            var nrViewPoints = (int)((endMass - startMass) / deltaMass + 0.5);
            // viewStep is the exact step after rounding the point count, so the points fill the
            // window exactly.
            double viewStep = (endMass - startMass) / nrViewPoints;
            gaussPeaks = new double[nrViewPoints];
            // Peaks a little past the window end are still drawn, so their left tails reach into
            // it.
            double endTestMass = endMass + (deltaMass * nrSticks * 2);

            /* transform all peaks by gaussian function into viewer */
            for (int m = startIndex; m < _inputSpectrum.Count; m++)
            {
                var peakData = _inputSpectrum.GetAt(m);
                /* until maxMass is reached */
                if (peakData.Mass > endTestMass)
                {
                    break;
                }

                // Only peaks with Flags equal to 0 are drawn.
                if (peakData.Flags != 0)
                {
                    continue;
                }

                double mass = peakData.Mass;
                double intensity = peakData.Intensity;

                /* transform peak data to point along x-axis */
                var left = (int)((mass - startMass) / viewStep);
                // left is the sample containing the peak and midMass that sample's centre; diff is
                // the peak's offset from it in samples, so the Gaussian is centred on the actual
                // mass.
                double midMass = startMass + (left * viewStep) + viewStep / 2;

                if (mass <= 0.0)
                {
                    continue;
                }

                double diff = (mass - midMass) / viewStep;
                // The Gaussian spans range + 1 samples, at least nrSticks and wider for a larger
                // HalfHeightPeakWidthRelation. x runs from about -0.5 to 0.5 across the span, and
                // the exponent is multiplied by 1.2 * (range + 1); with range 8, the ends fall to
                // exp(-0.25 * 10.8) ≈ 0.067 of the intensity.
                var range = (int)(nrSticks * peakData.HalfHeightPeakWidthRelation + 0.5);
                if (range < nrSticks)
                {
                    range = nrSticks;
                }

                double parameter = ((range + 1) * 1.2);

                for (var j = 0; j <= range; j++)
                {
                    /* x is offset along f(x) */
                    double x = (j - diff - (range / 2.0)) / range;
                    /* calculate gaussian function */
                    double gaussValue = Math.Exp(-x * x * parameter);

                    double intensityValue = intensity * gaussValue;
                    int idx = left - (range / 2) + j;
                    // Samples outside the array are skipped, so peaks near the window edges are
                    // clipped.
                    if (idx < 0 || idx >= nrViewPoints)
                    {
                        continue;
                    }

                    // Assigned, not added: where two peaks' spans overlap, the later peak's values
                    // replace the earlier ones at shared samples.
                    gaussPeaks[idx] = intensityValue;
                }
            }

            return nrViewPoints;
        }

        // detect charge states using patterson function described in
        // 'J.Am.Soc.Mass.Spectrom.(1996)7,710-715'
        private double DetectCharge(double startMz, double endMz, int endCharge, ref double secondCharge)
        {
            // Returns the charge estimate from Science.PattersonCharge for the window startMz to
            // endMz, or 0 when the window spans fewer than two peak indices. A further estimate
            // comes back through secondCharge. Xtract names these the other way round: its
            // secondCharge is this return value and its firstCharge the ref argument.
            int startIndex = 0;
            int endIndex = 0;

            _inputSpectrum.PeakByMass(endMz, true, ref endIndex);
            _inputSpectrum.PeakByMass(startMz, false, 0.0, ref startIndex);
            if (endIndex - startIndex < 1)
            {
                return 0.0;
            }

            // Initial value only; CentroidsToGaussianPeaks overwrites it with the actual sample
            // step, which is then passed on to PattersonCharge.
            double deltaMass = 1.0;
            double[] gausPeakList = null;

            int listCount = CentroidsToGaussianPeaks(ref gausPeakList, startMz, endMz, startIndex, ref deltaMass);

            double av = 0.0;
            Calculator.Average(gausPeakList, listCount, ref av);
            // Dividing every sample by the mean gives the profile a mean of 1 whatever the
            // absolute intensities.
            av = 1.0 / av;
            for (int l = 0; l < listCount; l++)
            {
                gausPeakList[l] = gausPeakList[l] * av;
            }
            double[] gaussianPeakPattern = null;
            var detectedCharge = 0;
            // _chargeDensity is 6 or 12, set by Xtract from the ExtendedChargePattern option; the
            // pattern and detected-charge outputs are not used here.
            return Science.PattersonCharge(gausPeakList, listCount, endCharge, _chargeDensity, ref gaussianPeakPattern, ref detectedCharge, deltaMass, ref secondCharge);
        }

        /// <summary>
        /// Calculate the offset by the observed isotopic peaks, considering the found charge.
        /// </summary>
        /// <param name="mz">given position of first isotopic peak</param>
        /// <param name="averagineEntry">calculated pattern for the given monoisotopic mass</param>
        /// <param name="detectedCharge">charge which fits best</param>
        /// <returns>m/z of the candidate peak which fits the theoretical pattern best, 0 if none</returns>
        private double AdjustToPattern(double mz, AveragineEntry averagineEntry, int detectedCharge)
        {
            // Guards the division by charge and the pattern lookups below.
            if (detectedCharge <= 0 || averagineEntry == null)
            {
                return 0.0;
            }

            const double head = 1.0;
            double nominalCharge = detectedCharge;
            // Candidates are all input peaks within one spacing of Formula.DeltaC13Mass / charge
            // on either side of mz; each one is tried as the pattern's most abundant entry.
            double startMz = mz - head * Formula.DeltaC13Mass / nominalCharge;
            double endMz = mz + head * Formula.DeltaC13Mass / nominalCharge;

            var index = 0;
            var peakData = _inputSpectrum.FirstPeakByMass(startMz, out index);

            if (peakData == null || peakData.Mass > endMz)
            {
                return 0.0;
            }

            var mzWithMaxFittingCount = 0.0;
            var maxFittingCount = 0;
            var maximumNormalizedFittingResult = 0.0;
            // Entries at or below 5 percent of the pattern maximum are not scored.
            const double previousIsotopicPeakHighestIntensity = 0.05;

            var candidateMass = startMz;
            // Re-fetched by index because the loop variable doubles as the result of the
            // PeakByMass lookups in the inner loop.
            peakData = _inputSpectrum.GetAt(index);
            while (peakData != null && peakData.Mass <= endMz)
            {
                candidateMass = peakData.Mass;
                // Start of the pattern if this candidate were the most abundant entry; entry j
                // then lies j spacings above it.
                var candidateMz = candidateMass - averagineEntry.IndexOfMostAbundant * Formula.DeltaC13Mass / nominalCharge;
                double normalizedFittingResultSum = 0.0;
                int normalizedFittingCount = 0;
                for (int j = 0; j < averagineEntry.NumberOfEntries; j++)
                {
                    if (averagineEntry.GetIntensity(j) / 100.0 <= previousIsotopicPeakHighestIntensity)
                    {
                        continue;
                    }

                    double am = candidateMz + j * (Formula.DeltaC13Mass / nominalCharge);
                    peakData = _inputSpectrum.PeakByMass(am);
                    if (peakData == null || peakData.Intensity <= 0)
                    {
                        continue;
                    }

                    double norm = averagineEntry.GetIntensity(j) / 100.0;
                    // The score sums pattern fraction times measured intensity; for example,
                    // entries of 100 and 60 percent matched by 1000 and 500 give 1000 + 300 =
                    // 1300.
                    normalizedFittingResultSum += norm * peakData.Intensity;
                    normalizedFittingCount++;
                }

                // The highest match count is tracked over all candidates, not only for the
                // best-scoring one.
                if (normalizedFittingCount > maxFittingCount)
                {
                    maxFittingCount = normalizedFittingCount;
                }
                // Strictly greater, so among equal scores the lowest-mass candidate wins; with no
                // positive score the result stays 0.
                if (normalizedFittingResultSum > maximumNormalizedFittingResult)
                {
                    maximumNormalizedFittingResult = normalizedFittingResultSum;
                    mzWithMaxFittingCount = candidateMass;
                }

                index++;
                peakData = _inputSpectrum.GetAt(index);
            }

            candidateMass = mzWithMaxFittingCount;

            // For a charge above 3, at most two matched entries for every candidate reject the
            // result, which then returns 0.
            if (maxFittingCount <= 2 && detectedCharge > 3)
            {
                mzWithMaxFittingCount = 0.0;
            }
            return mzWithMaxFittingCount;
        }

        /// <summary>
        /// Moves disabled input into the remainder list. With AddRemainderAfterwards set, it then
        /// hands each remainder peak's intensity to the deconvolved spectrum in proportion to
        /// Intensity / Charge of the peaks in its ReferenceList. Example: remainder 90 with
        /// references 100 at charge 2 and 40 at charge 1 gives weights 50 and 40, shares 50 and 40,
        /// and adds 25 and 40 at the reference masses.
        /// </summary>
        private void ProvideRemainder()
        {
            // Runs even when the remainder is not redistributed, so UpdateResults still sees
            // disabled input as remainder.
            _inputSpectrum.AddDisabledInputToRemainder();
            if (!_attributes.AddRemainderAfterwards)
            {
                return;
            }

            foreach (var peakData in _inputSpectrum.RemainderPeakList)
            {
                if (peakData.Intensity <= 0 || peakData.ReferenceList == null)
                {
                    continue;
                }
                double intensitySum = 0.0;
                foreach (CentroidPeak referencePeakData in peakData.ReferenceList)
                {
                    intensitySum += referencePeakData.Intensity / referencePeakData.Charge;
                }

                if (intensitySum <= 0)
                {
                    continue;
                }
                foreach (CentroidPeak referencePeakData in peakData.ReferenceList)
                {
                    var diff = peakData.Intensity * ((referencePeakData.Intensity / referencePeakData.Charge) / intensitySum);
                    if (diff > 0)
                    {
                        _deconvolvedSpectrum.AddIntensityToMass(diff / referencePeakData.Charge,
                                                                referencePeakData.Mass, referencePeakData.Base,
                                                                false);
                    }
                }
                // Zeroed so UpdateResults, which skips peaks without intensity, does not also
                // report the redistributed intensity as remainder.
                peakData.Intensity = 0.0;
            }
        }

        /*  xtraction algorithm */
        private void Xtract()
        {
            // Main loop: each pass picks the most intense remaining m/z and tries to fit it, then
            // either consumes a match or excludes the search window, until no input peaks are
            // left. _chargeDensity and _polarity are set here for all helpers of this run.
            _chargeDensity = ((_attributes.OptionalSets & (int)XtractAttribute.Optional.ExtendedChargePattern) ==
                                  (int)XtractAttribute.Optional.ExtendedChargePattern)
                                 ? 12
                                 : 6;
            _polarity = _attributes.IsNegativeIon ? -1 : 1;

            var startingMass = _attributes.StartMass;
            var endingMass  = _attributes.EndMass;
            bool scanDone = false;
            
            // When MassByMaxIntensity returns no positive mass, one extra pass (scanDone) runs at
            // charge 1. It is skipped when StartCharge is above 1 or that pass has already run.
            while (_inputSpectrum.Count > 0)  // while there are still input peaks left
            {
                double maxIntensityMass = _inputSpectrum.MassByMaxIntensity();

                /* when there is no mass with non zero intensity */
                if (maxIntensityMass <= 0.0)
                {
                    if (scanDone || _attributes.StartCharge > 1  )
                    {
                        break;
                    }

                    scanDone = true;
                    _inputSpectrum.EnableMassRange(true, 0, 0);
                }
                // Asymmetric search window from 0.4 below to 1.3 above the peak; used for charge
                // detection and excluded afterwards when nothing fits.
                var minSearchRange = maxIntensityMass - 0.4;
                var maxSearchRange = maxIntensityMass + 1.3;


                var detectionEndCharge = _attributes.EndCharge;

                double firstCharge = 0.0;
                bool rightNeighbourXtractionFailed = false;
                // Set false only when SortOutResultPeaks consumes a match, which sends the outer
                // loop straight to its next peak.
                bool outerWhileCanceled = true;

                // the main loop, in which the sticks are eliminated and processed        
                do
                {
                    int detectedCharge;

                    // The charge comes from one of three sources: 1 during the final scan, the
                    // alternative saved by an earlier failed attempt, or a fresh DetectCharge over
                    // the window.
                    if (scanDone)
                    {
                        detectedCharge = 1;
                        _inputSpectrum.EnableMassRange(true, 0, 0);
                        firstCharge = 0;
                        rightNeighbourXtractionFailed = false;
                    }
                    else if (rightNeighbourXtractionFailed)
                    {
                        // Rounds the saved alternative, so 3.4 gives 3 and 3.6 gives 4, and clears
                        // it so this retry happens only once.
                        detectedCharge = (int)(firstCharge + 0.5);
                        firstCharge = 0;
                        rightNeighbourXtractionFailed = false;
                    }
                    else
                    {
                        /*	get charge state and weightiness of scale data based on detected
                         *  charge state */
                        firstCharge = ((_attributes.OptionalSets & (int)XtractAttribute.Optional.NoChargeCorrection) ==
                                       (int)XtractAttribute.Optional.NoChargeCorrection)
                                          ? -1
                                          : 0;

                        // The -1 or 0 placed in firstCharge enters DetectCharge through its ref
                        // argument before being overwritten with the alternative estimate.
                        var secondCharge = DetectCharge(minSearchRange, maxSearchRange, detectionEndCharge, ref firstCharge);
                        detectedCharge = (int)(secondCharge + 0.5);

                        // An alternative is kept only with NoChargeCorrection set. It then
                        // replaces the main estimate when that one lies more than 0.2 from an
                        // integer (2.6 lies 0.4 from 3), and the main estimate is kept in
                        // firstCharge for a retry.
                        if (firstCharge > 0)
                        {
                            if ((_attributes.OptionalSets & (int)XtractAttribute.Optional.NoChargeCorrection) == 0)
                            {
                                firstCharge = 0;
                            }
                            else if (Math.Abs(secondCharge - (int)(secondCharge + 0.5)) > 0.2)
                            {
                                detectedCharge = (int)(firstCharge + 0.5);
                                firstCharge = secondCharge;
                            }
                        }
                    }

                    // Rejects charges outside StartCharge to detectionEndCharge, and charges whose
                    // doubled isotope spacing is below the peak width m/z / resolution. Example:
                    // m/z 1000 at resolution 10000 gives width 0.1, so charges above 20 times
                    // Formula.DeltaC13Mass are refused.
                    if (detectedCharge > detectionEndCharge || detectedCharge < _attributes.StartCharge
                        || (2 * Formula.DeltaC13Mass / detectedCharge) < (maxIntensityMass / _inputSpectrum.CalculateResolution(maxIntensityMass)))
                    /*
                     *  Note: If deltaIsoTDa > FWHM Peak width then split deconvolution will not make sense, the following
                     *  three lines are added to protect against that.
                     */
                    {
                        // continue in a do-while jumps to the condition, so the block is retried
                        // with the saved alternative only when one exists; otherwise the inner
                        // loop ends.
                        rightNeighbourXtractionFailed = (firstCharge > 0);
                        continue;
                    }

                    // Taking the peak's m/z as the first entry gives the mass used to look up the
                    // pattern and later reported as AveragineMass; AdjustToPattern then refines
                    // the position.
                    var monoisotopicMass = MtozToMass(maxIntensityMass, (detectedCharge * _polarity), _attributes);
                    var averagineEntry = _averagineTable.GetInterpolatedAveragineDistribution(monoisotopicMass);

                    // AdjustToPattern returns the m/z of the best-fitting input peak near the
                    // maximum, taken as the most abundant entry, or 0 when none qualifies.
                    double estMass = AdjustToPattern(maxIntensityMass, averagineEntry, detectedCharge);
                    /*	transform estimated mass into m/z of the most abundant isotopic peak */
                    /* check whether estimated mass is within mass range  for xtraction */

                    if (estMass <= 0)
                    {
                        rightNeighbourXtractionFailed = (firstCharge > 0);
                        continue;
                    }

                    // Limits the pattern to entries of at least 5 percent; NumberOfLimitedEntries
                    // then gives the tolerance width below.
                    averagineEntry.LimitEntriesByMinThreshold(5);
                    // Shifts the chosen most-abundant m/z down by IndexOfMostAbundant spacings, so
                    // despite its name the value is the m/z of the first pattern entry.
                    double mostAbundantEstMass = (estMass -
                                                 averagineEntry.IndexOfMostAbundant * Formula.DeltaC13Mass /
                                                 detectedCharge);
                    mostAbundantEstMass = CorrectMassByDisabledRange(mostAbundantEstMass,
                        averagineEntry.NumberOfLimitedEntries() * Formula.DeltaC13Mass / detectedCharge);

                    // Neutral mass of the refined first-entry position; this, not
                    // monoisotopicMass, is the mass that gets matched.
                    double ma = MtozToMass(mostAbundantEstMass, (detectedCharge * _polarity), _attributes);
                    // Charge range from the mass and the attributes' window: mass 10000 with
                    // StartMass 400 and EndMass 2000 gives charge1 = round(10000 / 2000) = 5 and
                    // charge2 = round(10000 / 400) = 25, both then capped at EndCharge.
                    var charge1 = Math.Max(1, (int)(ma / endingMass + 0.5));
                    var charge2 = (int)(ma / startingMass + 0.5);

                    charge1 = Math.Min(detectionEndCharge, charge1);
                    charge2 = Math.Min(detectionEndCharge, charge2);

                    var resultList = new ArrayList();
                    // Matches charges charge1 to charge2, starting from the detected one;
                    // MatchAveragine returns 0 rows, and EvaluateMatch then -1, when
                    // detectedCharge lies outside that range.
                    var nSummations = MatchAveragine(ma, detectedCharge, averagineEntry, charge1, charge2,
                        false, ref resultList);

                    var returnCode = EvaluateMatch(ref resultList, nSummations);

                    if (returnCode == 0)
                    {
                        // A consumed match ends the inner loop; if nothing was subtracted and an
                        // alternative charge exists, that charge is tried next.
                        outerWhileCanceled = !SortOutResultPeaks(resultList, monoisotopicMass, averagineEntry);
                        rightNeighbourXtractionFailed = (firstCharge > 0) && outerWhileCanceled;
                    }
                    else if (scanDone)
                    {
                        // During the charge-1 scan, continue goes to the loop condition, which is
                        // false there, so a failed match ends the inner loop.
                        continue;
                    }
                    else
                    {
                        rightNeighbourXtractionFailed = (firstCharge > 0);
                    }
                } while (rightNeighbourXtractionFailed);
                // After a consumed match the window is left as is and the next pass picks a new
                // maximum.
                if (!outerWhileCanceled)
                {
                    continue;
                }

                // The charge-1 scan makes a single pass that ends the loop unless it consumed a
                // match.
                if (scanDone)
                {
                    break;
                }

                // Marks the failed window with EnableMassRange(false, ...) before the next pass
                // picks a new maximum.
                _inputSpectrum.EnableMassRange(false, minSearchRange, maxSearchRange);
            }

            // Redistribution of leftover intensity runs once, after all peaks have been processed.
            ProvideRemainder();
        }

        /// <summary>
        /// Looks for one given monoisotopic mass. Charges are tried from the middle of the allowed
        /// range upward, then from just below the middle downward, stopping at the first match that
        /// is accepted and subtracted; for example, charges 5 to 25 are tried as 15 to 25, then 14
        /// down to 5. Returns the row count of that match, or -1.
        /// </summary>
        private int Xtract(double monoisotopicMass)
        {
            int returnCode = -1;

            double startingMass = _attributes.StartMass;
            double endingMass = _attributes.EndMass;
            // Charge bounds follow the same mass-over-window rule as in Xtract, then are clamped
            // to StartCharge and EndCharge.
            int charge1 = Math.Max(1, (int)(monoisotopicMass / endingMass + 0.5));
            int charge2 = (int)(monoisotopicMass / startingMass + 0.5);
            if (charge1 < _attributes.StartCharge)
            {
                charge1 = _attributes.StartCharge;
            }
            if (charge2 > _attributes.EndCharge)
            {
                charge2 = _attributes.EndCharge;
            }

            int i = charge1 + ((charge2 - charge1) / 2);
            bool retryLowerCharge = false;

            bool doIt = true;
            while (doIt)
            {
                // Switches to the downward run once above charge2; if charge1 exceeds charge2, i
                // falls below charge1 in the first pass and the loop ends.
                if (i > charge2)
                {
                    retryLowerCharge = true;
                    i = charge1 + ((charge2 - charge1) / 2) - 1;
                }

                if (i < charge1)
                {
                    break;
                }

                double moz = MassToMtoz(monoisotopicMass, (i * _polarity), _attributes);
                AveragineEntry averagineEntry = _averagineTable.GetInterpolatedAveragineDistribution(monoisotopicMass);
                averagineEntry.LimitEntriesByMinThreshold(5);
                double mostAbundantEstMass = moz + (averagineEntry.IndexOfMostAbundant * Formula.DeltaC13Mass / i);
                // A charge is only tried when an input peak sits where the pattern's most abundant
                // entry would be.
                if (_inputSpectrum.PeakByMass(mostAbundantEstMass) != null)
                {
                    var resultList = new ArrayList();
                    // isConstraint true limits MatchAveragine to the given mass instead of a
                    // window of neighbouring grid masses.
                    var nSummations = MatchAveragine(monoisotopicMass, i, averagineEntry, charge1, charge2,
                        true, ref resultList);

                    // SortOutResultPeaks runs only when EvaluateMatch returns 0, because &&
                    // short-circuits.
                    if (EvaluateMatch(ref resultList, nSummations) == 0 && SortOutResultPeaks(resultList, monoisotopicMass, averagineEntry))
                    {
                        returnCode = resultList.Count;
                        break;
                    }
                }

                if (retryLowerCharge)
                {
                    i--;
                }
                else
                {
                    i++;
                }
            }

            return returnCode;
        }

        // interface for artificial monoisotopic intensification
        public int PrepareReXtract(ArrayList centroidSpectrum, SpectrumContentType spectrumType)
        {
            // Prepares the input spectrum from the given peaks for later ReXtract calls; returns 0
            // when PrepareSpectrumData succeeds, else -1. Unlike Deconvolute, it ignores the
            // result of the averagine load and does not set XtractAttributes or polarity on the
            // input spectrum. It also does not clear earlier results, so ReXtract calls add to
            // them.
            int returnCode = -1;

            LoadAveragine(_attributes.AveragineTableName);
            _inputSpectrum._addRemainderAfterwards = _attributes.AddRemainderAfterwards;

            if (_inputSpectrum.PrepareSpectrumData(centroidSpectrum, spectrumType, _attributes.StartMass,
                _attributes.EndMass, _attributes.ThresholdSN, _attributes.ThresholdLowestIntensity,
                _attributes.RemainderThreshold, _attributes.ResolutionAt400, _attributes.IgnorePeakResolution,
                _attributes.ResolutionDistribution))
            {
                returnCode = 0;
            }

            return returnCode;
        }

        public void CleanUpReXtract()
        {
            // Pairs with PrepareReXtract; call it after the last ReXtract.
            _inputSpectrum.CleanUp();
        }

        //--------------------------------------
        public int ReXtract(double monoisotopicMass, int charge, double averagineMass, bool constrain)
        {
            // The private overload looks up the pattern for averagineMass, or for the monoisotopic
            // mass when averagineMass is not positive.
            return ReXtract(monoisotopicMass, charge, averagineMass, null, constrain);
        }

        //--------------------------------------
        //	interface for partial search
        public int ReXtract(double monoisotopicMass, int charge, AveragineEntry averagineEntry, bool constrain)
        {
            // Passing 0 as averagineMass uses the given entry as is; that 0 also becomes the
            // group's AveragineMass.
            return ReXtract(monoisotopicMass, charge, 0, averagineEntry, constrain);
        }

        //---------------------------------------
        private int ReXtract(double monoisotopicMass, int charge,
                             double averagineMass, AveragineEntry averagineEntry, bool constrain)
        {
            // Needs a prepared input and at least one of a positive mass, a positive averagine
            // mass or a given pattern; otherwise -1.
            if (_inputSpectrum == null || !_inputSpectrum.IsPrepared
                || (monoisotopicMass <= 0 && averagineMass <= 0 && averagineEntry == null))
            {
                return -1;
            }

            // Without a pattern, the table entry is looked up by averagineMass when positive, else
            // by monoisotopicMass.
            if (averagineEntry == null && _averagineTable != null)
            {
                if (averagineMass <= 0)
                {
                    averagineMass = monoisotopicMass;
                }
                averagineEntry = _averagineTable.GetInterpolatedAveragineDistribution(averagineMass);
            }

            var returnCode = -1;

            var resultList = new ArrayList();
            var nSummations = 0;

            // Without a mass, the pattern's own MonoisotopicMass is placed at the given charge and
            // snapped by AdjustToPattern to the best-fitting input peak as most abundant entry. It
            // is then shifted down to the first entry and converted back to a mass.
            if (monoisotopicMass <= 0 && averagineEntry != null)
            {
                var moz = MassToMtoz(averagineEntry.MonoisotopicMass, (charge * _polarity), _attributes);
                moz = AdjustToPattern(moz, averagineEntry, charge);
                moz -= (averagineEntry.IndexOfMostAbundant * Formula.DeltaC13Mass / charge);
                monoisotopicMass = MtozToMass(moz, (charge * _polarity), _attributes);
            }

            // Begin, end and detected charge are all the given charge, so only that charge is
            // matched.
            nSummations = MatchAveragine(monoisotopicMass, charge, averagineEntry, charge, charge,
                constrain, ref resultList);

            returnCode = EvaluateMatch(ref resultList, nSummations);
            // A match that only fails the MaxDeviation check is still subtracted; 0 then means at
            // least one row was subtracted and -1 that none was. The codes -1 and 4 from
            // EvaluateMatch pass through unchanged.
            if (returnCode == 0 || returnCode == 5)
            {
                returnCode = SortOutResultPeaks(resultList, averagineMass, averagineEntry)
                                 ? 0
                                 : -1;
            }

            return returnCode;
        }

        ///<summary>
        /// Returns a DeconvolutedSpectrum in the array list. The spectrum in the array
        /// is based on the content type.
        ///</summary>
        /// <param name="contentType">Int content type 1,2,3 or 4</param>
        /// <param name="monoisotopicMassOnly">Monoisotopic masses are returned without including envelope</param>
        /// <returns> ArrayList of double[2] of position-Intensity, 
        /// or ArrayList of double[3] Position-Intensity-SignalToNoise,
        /// or ArrayList of double[4] position-Intensity-Noise-Base,
        /// or ArrayList of double[5] position-Intensity-Resolution-Noise-Base
        /// in the monoisotopic mass list if monoisotopicMassesOnly is true
        /// or the intensity spectral list if monoisotopicMassesOnly is false
        /// </returns>
        public ArrayList GetDeconvolutedSpectrum(SpectrumContentType contentType, bool monoisotopicMassOnly)
        {
            // Only content types 1 to 4 are served; any other value gives null.
            if ((int)contentType < 1 || (int)contentType > 4)
            {
                return null;
            }

            ArrayList array = null;

            // Monoisotopic-only output has one row per result group with the group mass and summed
            // intensity; every extra column is filled with 0.
            if (monoisotopicMassOnly)
            {
                array = new ArrayList();
                foreach (ResultGroup group in _resultData.ResultItems)
                {
                    /* the arraylist double[] contents must be positon, itensity, signalToNoise */
                    double[] peaks = null;
                    switch (contentType)
                    {
                        case SpectrumContentType.PositionIntensityNoiseBaseline:
                            peaks = new double[4];
                            peaks[0] = group.MonoisotopicMass;
                            peaks[1] = group.SumIntensity;
                            peaks[2] = 0;
                            peaks[3] = 0;
                            break;
                        case SpectrumContentType.PositionIntensityResolutionNoiseBaseline:
                            peaks = new double[5];
                            peaks[0] = group.MonoisotopicMass;
                            peaks[1] = group.SumIntensity;
                            peaks[2] = 0;
                            peaks[3] = 0;
                            peaks[4] = 0;
                            break;
                        case SpectrumContentType.PositionIntensity:
                            peaks = new double[2];
                            peaks[0] = group.MonoisotopicMass;
                            peaks[1] = group.SumIntensity;
                            break;
                        case SpectrumContentType.PositionIntensityResolution:
                            peaks = new double[3];
                            peaks[0] = group.MonoisotopicMass;
                            peaks[1] = group.SumIntensity;
                            peaks[2] = 0;
                            break;
                    }
                    if (peaks != null)
                    {
                        array.Add(peaks);
                    }
                }
            }
            else
            {
                // Otherwise the whole deconvolved spectrum is converted by SpectrumDataToArray in
                // the requested layout.
                array = _deconvolvedSpectrum.SpectrumDataToArray(contentType);
            }

            return array;
        }

        /// <summary>
        /// Condenses a pruned match into one ResultGroup. The neutral mass is averaged over the
        /// per-charge rows, weighted by SubtractedIntensity / Charge, and either merged into a
        /// group found by GetGroup with tolerance 0.01 or stored as a new group. Row 0, the
        /// summation row, is skipped. Returns null only for an empty list.
        /// </summary>
        private ResultGroup WriteToResult(ArrayList matchResults, double averagineSearchMass)
        {
            double maxIntensityDivCharge = 0.0;
            double avgMass = 0.0;
            ResultGroup resultElement = null;

            // test the result and write it to resulttable
            if (matchResults.Count > 0)
            {
                MatchResult mr = (MatchResult)matchResults[0];
                for (int count = 1; count < matchResults.Count; count++)
                {
                    mr = (MatchResult)matchResults[count];

                    double monoisotopicMass;
                    // Uses the measured monoisotopic m/z when one was found, else the mass
                    // averaged from the pattern positions.
                    if (mr.RealMonoisotopicMZ > 0)
                    {
                        monoisotopicMass = MtozToMass(mr.RealMonoisotopicMZ, (mr.Charge * _polarity), _attributes);
                    }
                    else
                    {
                        monoisotopicMass = mr.AvgMonoisotopicMass;
                    }

                    // Example: rows at 10000.0 with weight 30 and 10000.2 with weight 10 give
                    // avgMass (300000 + 100002) / 40 = 10000.05 and a total of 40.
                    avgMass += monoisotopicMass * (mr.SubtractedIntensity / mr.Charge);
                    maxIntensityDivCharge += mr.SubtractedIntensity / mr.Charge;
                }

                // With nothing subtracted the weights sum to 0 and avgMass stays 0.
                if (maxIntensityDivCharge > 0)
                {
                    avgMass /= maxIntensityDivCharge;
                }

                resultElement = _resultData.GetGroup(avgMass, 0.01);
                if (resultElement != null)
                {
                    resultElement.GetMatch(mr.Charge);
                }

                if (resultElement == null)
                {
                    resultElement = new ResultGroup()
                    {
                        SumIntensity = Math.Round(maxIntensityDivCharge, 2),
                        MonoisotopicMass = Math.Round(avgMass, 4),
                        AveragineMass = Math.Round(averagineSearchMass, 4)
                    };
                    _resultData.ResultItems.Add(resultElement);
                }
                else
                {
                    if (maxIntensityDivCharge > 0)
                    {
                        // Merging weights the stored group and the new match by their summed
                        // intensities: 10000.00 with 40 and 10000.02 with 10 give (400000 +
                        // 100000.2) / 50 = 10000.004.
                        avgMass = (resultElement.MonoisotopicMass
                                   * resultElement.SumIntensity + avgMass * maxIntensityDivCharge)
                                  / (resultElement.SumIntensity + maxIntensityDivCharge);
                        resultElement.MonoisotopicMass = Math.Round(avgMass, 4);
                    }

                    resultElement.SumIntensity += Math.Round(maxIntensityDivCharge, 2);
                }

                // A charge already present in the group keeps its existing ResultMatch; only new
                // charges are added. Deviation values are multiplied by 100 and rounded to one
                // decimal.
                for (int jj = 1; jj < matchResults.Count; jj++)
                {
                    mr = (MatchResult)matchResults[jj];
                    var result = resultElement.GetMatch(mr.Charge);
                    if (result == null)
                    {
                        result = new ResultMatch()
                        {
                            ChargeState = mr.Charge,
                            DeviationFactor = Math.Round(mr.DeviationFactor * 100, 1),
                            ScalingFactor = Math.Round(mr.ScalingFactor, 3),
                            AveragedMonoisotopicMass = Math.Round(mr.AvgMonoisotopicMass, 4),
                            CalcMonoisotopicMtoz = Math.Round(MassToMtoz(mr.Mass, (mr.Charge * _polarity), _attributes), 5),
                            MonoisotopicMass = Math.Round(MtozToMass(mr.RealMonoisotopicMZ, (mr.Charge * _polarity), _attributes), 4),
                            MonoisotopicMtoz = Math.Round(mr.RealMonoisotopicMZ, 5),
                            MostAbundantIntensity = Math.Round(mr.NormalizedMostIntensity, 2),
                            MostAbundantMtoz = Math.Round(mr.RealMostAbundantMZ, 5),
                            SumIntensity = Math.Round(mr.SubtractedIntensity, 2),
                            DeviationLeft = Math.Round(mr.DeviationLeft * 100, 1),
                            DeviationRight = Math.Round(mr.DeviationRight * 100, 1)
                        };
                        resultElement.Items.Add(result);
                    }
                }
            }

            return resultElement;
        }

        //	update results for output
        private void UpdateResults()
        {
            // Copies the settings and the estimated resolution into the header; this must run
            // while _inputSpectrum still holds its prepared state, before Deconvolute cleans it
            // up.
            _resultData.ResultHeader.AveragineFileName = _attributes.AveragineTableName;
            _resultData.ResultHeader.StartMass = _attributes.StartMass;
            _resultData.ResultHeader.EndMass = _attributes.EndMass;
            _resultData.ResultHeader.StartCharge = _attributes.StartCharge;
            _resultData.ResultHeader.EndCharge = _attributes.EndCharge;
            _resultData.ResultHeader.MaxDeviation = _attributes.MaxDeviation;
            _resultData.ResultHeader.AdductElement = _attributes.AdductElement;
            _resultData.ResultHeader.UseCustomAdductMass = _attributes.UseCustomAdductMass;
            _resultData.ResultHeader.CustomAdductMass = _attributes.CustomAdductMass;
            _resultData.ResultHeader.RemainingIntensity = _attributes.RemainderThreshold;
            _resultData.ResultHeader.ResolutionAt400 = _inputSpectrum.EstimatedResolutionAt400;
            _resultData.ResultHeader.IsNegativeIon = _inputSpectrum.IsPositivePolarity == false;
            _resultData.ResultHeader.SNThreshold = _attributes.ThresholdSN;
            _resultData.ResultHeader.SpectrumFileName = _attributes.SpectrumFileName;
            // The header comment carries the fixed _xtractVersion string.
            _resultData.ResultHeader.Comment = "Xtract " + _xtractVersion;
            _resultData.ResultHeader.ResolutionDistribution = (int)_attributes.ResolutionDistribution;
            _resultData.ResultHeader.ThresholdLowestIntensity = _attributes.ThresholdLowestIntensity;
            // The two flags are true for the content types whose names include Resolution and
            // NoiseBaseline respectively, telling SpectrumArray which extra columns the original
            // centroid peaks hold.
            _resultData.InputSpectrum.SpectrumArray(_attributes.StartMass, _attributes.EndMass, _centroidSpectrum,
                _inputSpectrum.EstimatedResolutionAt400,
                _centroidType == SpectrumContentType.PositionIntensityResolution ||
                _centroidType == SpectrumContentType.PositionIntensityResolutionNoiseBaseline,
                _centroidType == SpectrumContentType.PositionIntensityNoiseBaseline ||
                _centroidType == SpectrumContentType.PositionIntensityResolutionNoiseBaseline);
            // Uses the profile set by SetProfileSpectrum, within the same mass window.
            _resultData.ProfileSpectrum.SpectrumArray(_attributes.StartMass,
                _attributes.EndMass, _profileSpectrum);

            // Every deconvolved peak becomes a ResultPeak carrying its Base as ReferenceMass.
            for (int index = 0; index < _deconvolvedSpectrum.Count; index++)
            {
                CentroidPeak peakData = _deconvolvedSpectrum.GetAt(index);
                var resultSpectrumValues = new ResultPeak(peakData.Mass, peakData.Intensity)
                {
                    ReferenceMass = peakData.Base
                };
                _resultData.DeconvolutedPeaks.Add(resultSpectrumValues);
            }

            // Remainder peaks with positive intensity are passed on as mass, intensity pairs;
            // those zeroed by ProvideRemainder are left out.
            var peakList = new ArrayList();
            for (int index = 0; index < _inputSpectrum.RemainderPeakList.Count; index++)
            {
                CentroidPeak peakData = _inputSpectrum.RemainderPeakList[index];
                if (peakData.Intensity <= 0)
                {
                    continue;
                }
                double[] remainderPeak = new double[2];
                remainderPeak[0] = peakData.Mass;
                remainderPeak[1] = peakData.Intensity;
                peakList.Add(remainderPeak);
            }
            _resultData.InputSpectrum.AddRemainderPeaks(peakList, 6.5e-6);
        }

        // save the result file
        public void WriteResultFile()
        {
            // Public, so callers can save after Deconvolute(false); it writes whatever _resultData
            // holds at the time.
            _resultData.Save(_attributes.ResultFileName);
        }

        //-----------------------------------------------------------------
        /// <summary>
        /// Scale of the averagine pattern which fits the measured intensities best
        /// </summary>
        /// <param name="measured">measured data points</param>
        /// <param name="averagine">averagine with resolution adjusted</param>
        /// <param name="length">measured length</param>
        /// <returns>normalization factor</returns>
        private double GetNormalizationFactor(double[] measured, double[] averagine, int length)
        {
            // Least-squares scale of the theoretical pattern onto the measured one: sum(measured *
            // theoretical) / sum(theoretical squared). Missing entries, which are negative, count
            // as intensity 1. Example: measured 50, 100, 40 against theoretical 50, 100, 45 gives
            // 14300 / 14525 ≈ 0.985.
            int maxIntensityPos = 0;
            double norm = 0.0;

            double sumc = 0.0;
            double sumaa = 0.0;

            for (int index = 0; index < length; index++)
            {
                double aver = averagine[index];
                // Also records where the theoretical pattern peaks; the overlap pass uses the
                // measured value at that position as its reference.
                if (aver > norm)
                {
                    maxIntensityPos = index;
                    norm = aver;
                }
                double intensity = 1;
                if (measured[index] >= 0)
                {
                    intensity = measured[index];
                }

                sumc += intensity * aver;
                sumaa += aver * aver;
            }

            double averagineNormalizationFactor = sumc / sumaa;
            // With ConsiderOverlaps, entries that exceed the fitted pattern by more than 10
            // percent of the measured reference count as overlaps and are left out of a second
            // fit.
            if (!_attributes.ConsiderOverlaps)
            {
                return averagineNormalizationFactor;
            }

            // consider overlaps
            const double maxOverlap = 0.1;
            var offsetFactor = new double[length];

            int numOverlaps = 0;
            int numOnOffsets = 0;
            for (int j = 0; j < length; j++)
            {
                offsetFactor[j] = (measured[j] - averagine[j] * averagineNormalizationFactor) / measured[maxIntensityPos];
                if (offsetFactor[j] > maxOverlap)
                {
                    numOverlaps++;
                }
                else
                {
                    if (measured[j] > averagine[maxIntensityPos] * averagineNormalizationFactor * 0.2)
                    {
                        numOnOffsets++;
                    }
                }
            }

            // The refit runs only when at least a third of the entries are within the 10 percent
            // limit and above 20 percent of the fitted maximum; with 6 entries, at least 2 must
            // qualify.
            if (numOnOffsets < length / 3.0)
            {
                return averagineNormalizationFactor;
            }

            sumc = 0.0;
            sumaa = 0.0;

            for (int j = 0; j < length; j++)
            {
                // The refit also drops missing and zero entries, which the first fit counted as 1
                // and 0.
                if (offsetFactor[j] > maxOverlap || measured[j] <= 0)
                {
                    continue;
                }

                double aver = averagine[j];
                double intensity = measured[j];
                sumc += intensity * aver;
                sumaa += aver * aver;
            }

            averagineNormalizationFactor = sumc / sumaa;
            return averagineNormalizationFactor;
        }

        /// <summary>
        /// Mean absolute deviation between measured and scaled theoretical entries relative to
        /// mostAbundantIntensity; smaller is better. Example: scaled 50, 100, 45 against measured
        /// 50, 100, 40 with mostAbundantIntensity 100 gives deviations 0, 0 and -0.05, so 0.05 / 3
        /// ≈ 0.017. averaginePeakSum returns the theoretical sum of measured entries minus that of
        /// missing ones; nAveraginePeakSum counts the measured entries.
        /// </summary>
        private double GetFitnessFactor(double[] measured, double[] averagine, AveragineEntry averagineEntry,
                                        double mostAbundantIntensity, int charge, double scale, double noise,
                                        out double averaginePeakSum, out int nAveraginePeakSum)
        {
            averaginePeakSum = 0.0;
            nAveraginePeakSum = 0;

            double weights = 0.0;
            var nFitWeights = 0;
            double deviationSum = 0.0;

            var plusMinus = 1.0;

            for (int i = 0; i < measured.GetLength(0); i++)
            {
                // Zero counts as measured, so an entry that MatchAveragine set to 0 adds its full
                // theoretical height as deviation. Slots after an early stop in MatchAveragine are
                // 0 in both arrays; they add no deviation but still raise the count.
                if (measured[i] >= 0)
                {
                    var currentObservedIntensity = measured[i];
                    double deviation = (currentObservedIntensity - averagine[i] * scale) / mostAbundantIntensity;
                    // Excess over the pattern is damped when ConsiderOverlaps is set: divided by 5
                    // below charge 3 and by 4 otherwise.
                    if (deviation > 0)
                    {
                        if (_attributes.ConsiderOverlaps)
                        {
                            if (charge < 3)
                            {
                                deviation /= 5;
                            }
                            else
                            {
                                deviation /= 4;
                            }
                        }
                    }
                    else
                    {
                        if ((_attributes.OptionalSets & (int)XtractAttribute.Optional.SmoothDeviation) > 0)
                        {
                            // With SmoothDeviation, shortfalls where the scaled entry is under 1.2
                            // times the noise are multiplied by (scaled / noise) * 1.2, following
                            // C# precedence, so entries near the noise weigh less.
                            if (averagine[i] * scale < noise * 1.2)
                            {
                                deviation *= ((averagine[i] * scale) / noise * 1.2);
                            }
                        }
                    }
                    deviationSum += Math.Abs(deviation);
                    nFitWeights++;
                    averaginePeakSum += averagine[i];
                    nAveraginePeakSum++;
                }
                else
                {
                    // Missing entries add a penalty only for charges above 2; lower charges just
                    // lose them from averaginePeakSum. Missing entries within a third of the
                    // limited pattern around its most abundant entry raise plusMinus, which
                    // multiplies the result under KeepTunedWeight.
                    if (charge > 2) // extend pattern?
                    {
                        if (i >= averagineEntry.IndexOfMostAbundantLimited - (averagineEntry.NumberOfLimitedEntries() / 3) &&
                            i <= averagineEntry.IndexOfMostAbundantLimited + (averagineEntry.NumberOfLimitedEntries() / 3))
                        {
                            plusMinus += (0.1 / (averagineEntry.NumberOfLimitedEntries() / 3));
                        }

                        if (averagine[i] * scale < noise * 1.2 &&
                            (_attributes.OptionalSets & (int)XtractAttribute.Optional.SmoothDeviation) > 0)
                        {
                            deviationSum += averagine[i] * scale / mostAbundantIntensity *
                                            (averagine[i] * scale / noise * 1.2);
                            nFitWeights++;
                        }
                        else
                        {
                            deviationSum += averagine[i] * scale / mostAbundantIntensity;
                            nFitWeights++;
                        }
                    }
                    averaginePeakSum -= averagine[i];
                }
            }

            // With nothing counted, the result stays 0.
            if (nFitWeights > 0)
            {
                weights = deviationSum / nFitWeights;
            }

            if ((_attributes.OptionalSets & (int)XtractAttribute.Optional.KeepTunedWeight) > 0)
            {
                weights *= plusMinus;
            }

            return weights;
        }

        /// <summary>
        /// Applies only to charge 1: compares the second measured entry with the first, in percent,
        /// against a band that grows with the m/z passed in. Example: m/z 1000 and
        /// ExpectedIntensityError 5 give 35 to 70, and entries 100 and 55 give 55, inside. With
        /// NoRestMonoIntCompensation, a missing entry or a ratio outside the band raises deviation
        /// to MaxDeviation / 100 + 0.1, above MatchAveragine's non-constrained limit. The ratio is
        /// returned for DeviationRight.
        /// </summary>
        private double CalculateRatioA0A1(int currentCharge, double[] measuredIntensities, double currentMass, double ratioA0A1, ref double deviation)
        {
            if (currentCharge != 1)
            {
                return ratioA0A1;
            }
            if (measuredIntensities[0] <= 0 || measuredIntensities.GetLength(0) <= 1 || measuredIntensities[1] <= 0)
            {
                if ((_attributes.OptionalSets & (int)XtractAttribute.Optional.NoRestMonoIntCompensation) > 0)
                {
                    deviation = (_attributes.MaxDeviation / 100.0) + 0.1;
                }
                return ratioA0A1;
            }
            double minDeviation = (0.04 * currentMass - _attributes.ExpectedIntensityError);
            double maxDeviation = (0.065 * currentMass + _attributes.ExpectedIntensityError);
            ratioA0A1 = (measuredIntensities[1] / (measuredIntensities[0]) * 100);

            if (!((minDeviation <= ratioA0A1) && (ratioA0A1 <= maxDeviation)))
            {
                if ((_attributes.OptionalSets & (int)XtractAttribute.Optional.NoRestMonoIntCompensation) > 0)
                {
                    deviation = (_attributes.MaxDeviation / 100.0) + 0.1;
                }
            }
            return ratioA0A1;
        }

        /// <summary>
        /// With SelfAdapteRemainderThreshold, the cut-off becomes the noise-based detection limit
        /// as a percentage of the most abundant intensity. It is raised to at least 5 percent for
        /// patterns of more than 10 entries, or 2 percent for more than 5, and returned as a
        /// fraction. Example: noise 10, ThresholdSN 3 and intensity 2000 give 1.5 percent, raised
        /// to 2 for 8 entries, so 0.02. Otherwise the passed fraction comes back unchanged.
        /// </summary>
        private double CalculateDistributionThreshold(AveragineEntry averagineEntry, double distributionThreshold, double noise, 
            double currentMostAbundantIntensity)
        {

            if ((_attributes.OptionalSets & (int)XtractAttribute.Optional.SelfAdapteRemainderThreshold) <= 0)
            {
                return distributionThreshold;
            }

            distributionThreshold = 100* noise * _attributes.ThresholdSN / currentMostAbundantIntensity;

            if (averagineEntry.NumberOfEntries > 10)
            {
                if (distributionThreshold < 5.0)
                {
                    distributionThreshold = 5.0;
                }
            }
            else if (averagineEntry.NumberOfEntries > 5 && distributionThreshold < 2.0)
            {
                distributionThreshold = 2.0;
            }
            return distributionThreshold / 100.0;
        }

        /// <summary>
        /// Builds the list EvaluateMatch works on: first summation rows at charge endCharge + 1,
        /// one per candidate start position around monoisotopicMass, then one row per charge and
        /// candidate position whose fit passes. At every charge the candidate masses lie on the
        /// same grid, monoisotopicMass plus whole multiples of Formula.DeltaC13Mass, so rows can be
        /// matched to summation rows by rounded mass. Returns the number of summation rows.
        /// </summary>
        private int MatchAveragine(double monoisotopicMass, int detectedCharge, AveragineEntry averagineEntry,
                                   int beginCharge, int endCharge, bool isConstraint, ref ArrayList resultList)
        {
            const double minIsInTheoreticPattern = 0.2;
            if (averagineEntry == null)
            {
                return 0;
            }

            // Zero summation rows make EvaluateMatch return -1.
            if (beginCharge > endCharge || beginCharge > detectedCharge || detectedCharge > endCharge)
            {
                return 0;
            }

            // half is NumberOfEntries / 2 rounded up (4 for 7 entries); positions run from half
            // spacings below to just under half spacings above, giving about 2 * half summation
            // rows. isConstraint gives a single row.
            var i = endCharge + 1;
            double moz = MassToMtoz(monoisotopicMass, i * _polarity, _attributes);
            var minMz = moz - (int)(averagineEntry.NumberOfEntries / 2.0 + 0.5) * (Formula.DeltaC13Mass / i);
            var maxMz = moz + (int)(averagineEntry.NumberOfEntries / 2.0 + 0.5) * (Formula.DeltaC13Mass / i);
            if (isConstraint)
            {
                minMz = moz;
                maxMz = moz + 0.0001;
            }

            var nSummationEntries = 0;

            /* enumerate simulations */
            while (minMz < maxMz)
            {
                // Summation rows carry only charge, mass and the expected most-abundant m/z;
                // SummationAveragingAndMaximumSearch fills their sums later.
                double thisMz = minMz + averagineEntry.IndexOfMostAbundant * (Formula.DeltaC13Mass / i);
                var matchResult = new MatchResult()
                {
                    Charge = i,
                    Mass = MtozToMass(minMz, (i * _polarity), _attributes),
                    RealMostAbundantMZ = thisMz
                };

                resultList.Add(matchResult);
                nSummationEntries++;

                minMz += Formula.DeltaC13Mass / i;
            }

            // Starts at 20 percent, lowered to the pattern's entry two above the most abundant
            // when that entry is smaller.
            var distributionThreshold = minIsInTheoreticPattern;
            if (distributionThreshold > averagineEntry.GetIntensity(averagineEntry.IndexOfMostAbundant + 2) / 100)
            {
                distributionThreshold = averagineEntry.GetIntensity(averagineEntry.IndexOfMostAbundant + 2) / 100;
            }

            /* loop to find all charge states */
            var currentMonoisotopicMass = monoisotopicMass;
            // Charges are visited outward from detectedCharge: upward to endCharge, then from just
            // below detectedCharge downward. For example, begin 3, end 6 and detected 4 give 4, 5,
            // 6, then 3.
            for (var j = beginCharge; j <= endCharge; j++)
            {
                i = detectedCharge + j - beginCharge;
                // Going downward restarts the position chain from the given mass instead of from
                // the highest charge's refined mass.
                if (i == endCharge + 1)
                {
                    currentMonoisotopicMass = monoisotopicMass;
                }

                if (i > endCharge)
                {
                    i = detectedCharge + endCharge - i;
                }
                var chargeMoz = MassToMtoz(monoisotopicMass, i * _polarity, _attributes);

                minMz = MassToMtoz(currentMonoisotopicMass, i * _polarity, _attributes);
                double thisMz = minMz + averagineEntry.IndexOfMostAbundant * (Formula.DeltaC13Mass / i);
                // No peak at the expected most-abundant m/z skips this charge and leaves the
                // chained mass unchanged.
                var currentInputPeak = _inputSpectrum.PeakByMass(thisMz);
                if (currentInputPeak == null)
                {
                    continue;
                }

                // The position is corrected by the peak's offset from the prediction, divided by
                // HalfHeightPeakWidthRelation, and the corrected mass seeds the next charge.
                var deltaInputMass = (currentInputPeak.Mass - thisMz) / currentInputPeak.HalfHeightPeakWidthRelation;
                thisMz = minMz + deltaInputMass;
                currentMonoisotopicMass = MtozToMass(thisMz, i * _polarity, _attributes);

                minMz = thisMz - (int)(averagineEntry.NumberOfEntries / 2.0 + 0.5) * (Formula.DeltaC13Mass / i);
                // Scanned positions follow the measured shift, but the reported Mass uses offset,
                // built from the unshifted mass, so results of different charges meet on the
                // common grid.
                var offset = chargeMoz - (int)(averagineEntry.NumberOfEntries / 2.0 + 0.5) * (Formula.DeltaC13Mass / i);
                maxMz = thisMz + (int)(averagineEntry.NumberOfEntries / 2.0 + 0.5) * (Formula.DeltaC13Mass / i);
                if (isConstraint)
                {
                    minMz = thisMz;
                    maxMz = thisMz + .0001;
                    offset = chargeMoz;
                }

                double spacing = Formula.DeltaC13Mass / i;
                // Convert.ToInt32 rounds to the nearest integer, giving one slot more than the
                // whole spacings in the window; the break below stops at maxMz.
                int numCentreTests = 1 + Convert.ToInt32((maxMz - minMz) / spacing);
                for (int k = 0; k < numCentreTests; k++)
                {
                    double millz = minMz + k * spacing;
                    if (!(millz < maxMz))
                    {
                        break;
                    }
                    double millzOffset = offset + k * spacing;
                    thisMz = millz + averagineEntry.IndexOfMostAbundant * (Formula.DeltaC13Mass / i);

                    /*	get intensity for the monoisotopic peak */
                    currentInputPeak = _inputSpectrum.PeakByMass(thisMz);
                    if (currentInputPeak == null)
                    {
                        continue;
                    }

                    /* find the matching last mass of spectrum (to get difference) */
                    var mostAbundantIntensity = currentInputPeak.Intensity;
                    var noise = currentInputPeak.Noise;
                    var realMMZ = currentInputPeak.Mass;

                    // Recomputed for each candidate from its own noise and intensity when the
                    // adaptive option is on.
                    distributionThreshold = CalculateDistributionThreshold(averagineEntry, distributionThreshold, noise, mostAbundantIntensity);

                    var realMonoisotopicMZ = 0.0;
                    /* find the matching monoisotopic mass of spectrum (to get difference) */
                    currentInputPeak = _inputSpectrum.PeakByMass(millz);
                    if (currentInputPeak != null)
                    {
                        realMonoisotopicMZ = currentInputPeak.Mass;
                    }

                    // The intensity threshold is noise times ThresholdSN, raised to
                    // LowestIntensityThreshold and to at least 1.
                    var threshold = noise * _attributes.ThresholdSN;
                    if (threshold < _inputSpectrum.LowestIntensityThreshold)
                    {
                        threshold = _inputSpectrum.LowestIntensityThreshold;
                    }

                    if (threshold < 1)
                    {
                        threshold = 1;
                    }
                    // Limits the pattern to entries at or above the threshold in whole percent
                    // (0.2 gives 20); the arrays below are sized by that limited count.
                    averagineEntry.LimitEntriesByMinThreshold((int)(distributionThreshold * 100));

                    var numMeasuredPeaks = averagineEntry.NumberOfLimitedEntries();
                    var numberOfPeaks = 0;
                    var weightedSpacingSum = 0.0;
                    var ratioA0A1 = 0.0;

                    /* gather data for every isotopic peak point */
                    var measuredIntensities = new double[numMeasuredPeaks];
                    var theoreticalIntensities = new double[numMeasuredPeaks];
                    var massValues = new double[numMeasuredPeaks];
                    var isotopicPeakStarted = false;
                    var limitedEntrieIndex = 0;

                    // Collects the contiguous block of entries at or above the threshold, stopping
                    // at the first entry below it once the block has begun.
                    for (var m = 0; m < averagineEntry.NumberOfEntries; m++)
                    {
                        double currentEntryIntensity = averagineEntry.GetIntensity(m);
                        if (currentEntryIntensity < distributionThreshold * 100)
                        {
                            if (isotopicPeakStarted)
                            {
                                break; // fine structure of theoretic distribution finished
                            }
                            continue;
                        }

                        isotopicPeakStarted = true;
                        var testMz = millz + m * (Formula.DeltaC13Mass / i);
                        theoreticalIntensities[limitedEntrieIndex] = currentEntryIntensity;

                        /* currentInputPeak is better then only local as it bound from one test candidate to another */
                        currentInputPeak = _inputSpectrum.PeakByMass(testMz);
                        /* find the corresponding intensity for the measured peaks */
                        if (currentInputPeak != null)
                        {
                            measuredIntensities[limitedEntrieIndex] = currentInputPeak.Intensity;
                            massValues[limitedEntrieIndex] = currentInputPeak.Mass;

                            // Each found peak gives an estimate of the first entry's m/z, its mass
                            // minus m spacings; the mean of these becomes AvgMonoisotopicMass.
                            weightedSpacingSum += massValues[limitedEntrieIndex] - (m * (Formula.DeltaC13Mass / i));
                            numberOfPeaks++;
                        }
                        else
                        {
                            measuredIntensities[limitedEntrieIndex] = -1; // unknown value
                            // Unless constrained, a missing peak at or next to the most abundant
                            // limited entry drops the candidate by zeroing the counter.
                            if (!isConstraint &&
                                limitedEntrieIndex >= averagineEntry.IndexOfMostAbundantLimited - 1 &&
                                limitedEntrieIndex <= averagineEntry.IndexOfMostAbundantLimited + 1)
                            {
                                limitedEntrieIndex = 0;
                                break; // needs at least 3 peaks
                            }
                            // A missing entry near the core that should lie clearly above the
                            // threshold is set to 0 when MassByMassList returns a positive mass
                            // there, so it counts as measured; otherwise it stays -1.
                            if (!isConstraint &&
                                limitedEntrieIndex >= averagineEntry.IndexOfMostAbundantLimited - averagineEntry.NumberOfLimitedEntries() / 3 &&
                                limitedEntrieIndex <= averagineEntry.IndexOfMostAbundantLimited + averagineEntry.NumberOfLimitedEntries() / 3 &&
                                currentEntryIntensity * mostAbundantIntensity > threshold * 1.1)
                            {
                                if (_inputSpectrum.MassByMassList(testMz) > 0)
                                {
                                    /* it's most likely just below the signaltonoise ratio or data are missing */
                                    measuredIntensities[limitedEntrieIndex] = 0;
                                }
                                else if (i > 2)
                                {
                                    measuredIntensities[limitedEntrieIndex] = -1;
                                }
                            }
                        }
                        limitedEntrieIndex++;
                    }

                    if (limitedEntrieIndex <= 0)
                    {
                        continue;
                    }

                    /* calculate averaginePeakSum */
                    double averagineNormalizationFactor = GetNormalizationFactor(measuredIntensities, theoreticalIntensities, numMeasuredPeaks);
                    var normalizedMostIntensity = averagineEntry.GetIntensity(averagineEntry.IndexOfMostAbundant) * averagineNormalizationFactor;
                    // fit, stored as ScalingFactor, is the fitted most-abundant height relative to
                    // the measured most-abundant intensity.
                    var fit = normalizedMostIntensity / mostAbundantIntensity;
                    // Fits whose most-abundant height falls under the intensity threshold are
                    // dropped.
                    if (normalizedMostIntensity < threshold)
                    {
                        continue;
                    }

                    double averaginePeakSum;
                    int numAveraginesPeaksInRange;
                    var deviationFactor = GetFitnessFactor(measuredIntensities, theoreticalIntensities, averagineEntry,
                        normalizedMostIntensity, i, averagineNormalizationFactor, noise,
                        out averaginePeakSum, out numAveraginesPeaksInRange);

                    ratioA0A1 = CalculateRatioA0A1(i, measuredIntensities, realMMZ, ratioA0A1, ref deviationFactor);

                    // Accepted when constrained with at least one measured entry and deviation up
                    // to 1.0. Otherwise it needs at least two measured entries and deviation up to
                    // MaxDeviation percent taken as a fraction.
                    if ((isConstraint && numAveraginesPeaksInRange > 0 && deviationFactor <= 1.0) 
                        || (numAveraginesPeaksInRange >= 2 && deviationFactor <= _attributes.MaxDeviation / 100.0))
                    {
                        // FitWeights grows with the matched pattern share and falls with
                        // deviation; sum 195 at deviation 0.017 gives about 11500.
                        var fitWeight = averaginePeakSum * 1.0 / deviationFactor;
                        resultList.Add(new MatchResult()
                        {
                            Charge = i,
                            Mass = MtozToMass(millzOffset, (i * _polarity), _attributes),
                            RealMonoisotopicMZ = realMonoisotopicMZ,
                            RealMostAbundantMZ = realMMZ,
                            AveraginePeakSum = averaginePeakSum,
                            PeakCount = numAveraginesPeaksInRange,
                            DeviationFactor = deviationFactor,
                            NormalizedMostIntensity = normalizedMostIntensity,
                            FitWeights = fitWeight,
                            ScalingFactor = fit,
                            AvgMonoisotopicMass = MtozToMass(weightedSpacingSum / numberOfPeaks, (i * _polarity), _attributes),
                            DeviationLeft = ((_attributes.OptionalSets & (int)XtractAttribute.Optional.NoOffsetAdjustment) > 0) ? 0.052 * realMMZ / 100 : 0,
                            DeviationRight = ((_attributes.OptionalSets & (int)XtractAttribute.Optional.NoOffsetAdjustment) > 0) ? ratioA0A1 / 100 : 0
                        });
                    }
                }
            }
            return nSummationEntries;
        }
    }
}
