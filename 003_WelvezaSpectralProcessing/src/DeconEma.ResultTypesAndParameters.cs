/*
 * Holds the result and helper types used by DeconEma, plus the DeconParameters option keys and
 * their defaults. DeconResult objects are built empty or copied from another result, and each copy
 * gets its own peak objects. A copy can also sum peak intensities, sort the peaks by m/z or
 * recompute a charge-weighted average mass. Noise looks up the noise row that covers an m/z value
 * and turns an intensity into a signal-to-noise ratio. The comparers order MSPeak objects for
 * sorting, and the enum selects the analysis mode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MathNet.Numerics.LinearAlgebra;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using TopDownProteomics.IO.MzML;

namespace Welveza.SpectralProcessing;

public partial class DeconEma : IAnalysisToInferMass
{
    #region Private Classes

    private partial class DeconResult
    {
        /// <summary>
        /// The getter hands back the stored list itself, so a caller that changes it also changes
        /// this result.
        /// </summary>
        public List<double> TopPeakMZs
        {
            get => _topPeakMZs;
            set => _topPeakMZs = value;
        }

        /// <summary>
        /// Intensity of the most intense peak in PeakList; 0 when it is empty.
        /// </summary>
        public double TopPeakIntensity => _peakList.Count == 0 ? 0 : _peakList.Max(x => x.Intensity);

        /// <summary>
        /// Creates an empty result. The peak list, counts and intensity start at zero, and the
        /// lists start empty.
        /// </summary>
        public DeconResult()
        {
            _peakList = new MSPeakCollection();
            _averageMass = 0;
            _numberofPeaks = 0;
            _totalZeros = 0;
            _intensity = 0;
            _legPeak = true;
            _harmonicPeaks = new List<double>();
            _topPeakMZs = new List<double>();
        }

        /// <summary>
        /// Rebuilds every peak as a new MSPeak, so changes to the copy's peaks leave the source's
        /// peaks alone. Intensity is the first peak's intensity, so the source must have at least
        /// one peak. With allIntensities it is the sum of all peaks instead; for intensities 50, 30
        /// and 20 that gives 50 or 100.
        /// </summary>
        public DeconResult(DeconResult result, bool allIntensities = false)
        {
            _peakList = new MSPeakCollection();

            foreach (var t in result.PeakList)
            {
                var p = new MSPeak(t.Mz, t.Intensity, t.Charge, t.Noise, t.ScanFilter);
                _peakList.Add(p);
            }

            _averageMass = result.AverageMass;
            _numberofPeaks = result.NumberofPeaks;
            _totalZeros = result.TotalZeros;
            _harmonicPeaks = result.HarmonicPeaks;
            _legPeak = true;
            var intensity = result.PeakList[0].Intensity;
            // The reference is assigned directly, so this copy and its source share one top-m/z
            // list.
            _topPeakMZs = result.TopPeakMZs;

            if (allIntensities)
            {
                intensity = 0;

                foreach (var peak in result.PeakList)
                {
                    intensity += peak.Intensity;
                }
            }

            _intensity = intensity;
        }

        /// <summary>
        /// Works like the copy constructor above, but takes the top-m/z list from the caller. It
        /// can also sort the copied peaks or recompute the average mass.
        /// </summary>
        public DeconResult(DeconResult result, List<double> topPeakMZs, bool allIntensities = false,
            bool recalculateAverageMass = false, bool sortPeakList = false)
        {
            _peakList = new MSPeakCollection();

            foreach (var t in result.PeakList)
            {
                var p = new MSPeak(t.Mz, t.Intensity, t.Charge, t.Noise, t.ScanFilter);
                _peakList.Add(p);
            }

            if (sortPeakList)
            {
                // The sort changes only the new list. The mass loop below still reads the source
                // peaks in their original order.
                _peakList.Sort(new AscendingMZComparer());
            }

            // Each peak's weight is its intensity divided by its charge. For peaks at masses M1
            // and M2, one with intensity 100 and charge 10 and one with intensity 100 and charge
            // 20, the weights are 10 and 5, so the mass is (10·M1 + 5·M2) / 15.
            if (recalculateAverageMass)
            {
                var massSum = 0d;
                var intensitySum = 0d;

                foreach (var peak in result.PeakList)
                {
                    var currentIntensity = peak.Intensity / peak.Charge;
                    intensitySum += currentIntensity;
                    var mass = ProteomicsUtility.ConvertMzToMass(peak.Mz, peak.Charge);
                    massSum += mass * currentIntensity;
                }

                _averageMass = massSum / intensitySum;
            }
            else
            {
                _averageMass = result.AverageMass;
            }

            _numberofPeaks = result.NumberofPeaks;
            _totalZeros = result.TotalZeros;
            _harmonicPeaks = result.HarmonicPeaks;
            _legPeak = true;
            var intensity = result.PeakList[0].Intensity;
            _topPeakMZs = topPeakMZs;

            if (allIntensities)
            {
                intensity = 0;

                foreach (var peak in result.PeakList)
                {
                    intensity += peak.Intensity;
                }
            }

            _intensity = intensity;
        }

        //Return a new copy of the DeconResult
        public object Clone()
        {
            // Goes through the first copy constructor with allIntensities false. The clone's
            // Intensity is therefore the first peak's intensity, even if this result held a sum.
            return new DeconResult(this);
        }
    }

    public class Noise
    {
        private double _mz;
        private double _level;
        private double _baseline;

        public double MZ
        {
            get => _mz;
            set => _mz = value;
        }

        public double Level
        {
            get => _level;
            set => _level = value;
        }

        public double Baseline
        {
            get => _baseline;
            set => _baseline = value;
        }

        public Noise(double mz, double level, double baseline)
        {
            _mz = mz;
            _level = level;
            _baseline = baseline;
        }

        /// <summary>
        /// Row 0 of the array holds m/z values in ascending columns, row 1 holds levels and row 2
        /// holds baselines. For m/z columns 100, 200 and 300, an m/z of 250 picks column 200, and
        /// 350 falls through to column 300.
        /// </summary>
        public static Noise GetNoise(double mz, double[,] noise)
        {
            if (mz < noise[0, noise.GetLowerBound(1)])
            {
                throw new ArgumentOutOfRangeException("m/z value of {0} is below the lower bound of the noise array");
            }

            // The loop stops one column early because each step also reads column i + 1.
            for (var i = noise.GetLowerBound(1); i < noise.GetUpperBound(1); i++)
            {
                if (mz >= noise[0, i] && mz < noise[0, i + 1])
                {
                    return new Noise(noise[0, i], noise[1, i], noise[2, i]);
                }
            }

            // Any m/z at or above the last column's m/z uses that last column.
            return new Noise(noise[0, noise.GetUpperBound(1)], noise[1, noise.GetUpperBound(1)],
                noise[2, noise.GetUpperBound(1)]);
        }

        public static double CalculateSignalToNoise(double intensity, Noise noise)
        {
            // With intensity 110, baseline 10 and level 20, the ratio is (110 − 10) / 20 = 5.
            return (intensity - noise.Baseline) / noise.Level;
        }
    }

    //Used to sort MSpeak objects into descending order based on the intensity
    private class DescendingIntensityComparer : IComparer<MSPeak>
    {
        public int Compare(MSPeak x, MSPeak y)
        {
            //Add Error Checking. If either of the X, Y values are NULL an exception is thrown
            if (x == null || y == null)
            {
                throw new TopDownException("One or both peaks are null.");
            }

                // The result of CompareTo is negated, so the higher intensity sorts first.
                return -x.Intensity.CompareTo(y.Intensity);
        }
    }

    private class DescendingChargeComparer : IComparer<MSPeak>
    {
        public int Compare(MSPeak x, MSPeak y)
        {
            //Add Error Checking. If either of the X, Y values are NULL an exception is thrown
            if (x == null || y == null)
            {
                throw new TopDownException("One or both peaks are null.");
            }

                // The result of CompareTo is negated, so the higher charge sorts first.
                return -x.Charge.CompareTo(y.Charge);
        }
    }

    private class AscendingMZComparer : IComparer<MSPeak>
    {
        public int Compare(MSPeak x, MSPeak y)
        {
            //Add Error Checking. If either of the X, Y values are NULL an exception is thrown
            if (x == null || y == null)
            {
                throw new TopDownException("One or both peaks are null.");
            }

                return x.Mz.CompareTo(y.Mz);
        }
    }

    #endregion

    public enum AnalysisDataType
    {
        Denatured,
        Native,
        TargetingOnly,
        TargetingAndDenatured,
        TopDownHarmonicSpacingPrecursorHarmonicCheck
    }
}

/// <summary>
/// Each static string is a key into the ParametersBase store, and EnsureDefaultValues gives each
/// key its default.
/// </summary>
[DataContract]
public class DeconParameters : ParametersBase
{
    #region Public Fields

    public static string MinimumMass = "MinimumMass";
    public static string MaximumMass = "MaximumMass";
    public static string MinimumCharge = "MinimumCharge";
    public static string MaximumCharge = "MaximumCharge";
    public static string MaximumNumberOfResults = "MaximumNumberOfResults";
    public static string NoiseReduction = "NoiseReduction";
    public static string IsNegativeCharged = "IsNegativeCharged";
    public static string NumberofIterations = "NumberofIterations";
    public static string SignalToNoiseResultCutoff = "SignalToNoiseResultCutoff";
    /// <summary>
    /// The stored key is "PeaksPerIteration", not the field's name.
    /// </summary>
    public static string NumberOfPeaksToProcessPerIteration = "PeaksPerIteration";
    public static string AnalysisDataType = "AnalysisDataType";

    public static string PeakTolerancePPM = "PeakTolerancePPM";

    public static string MassGroupingDaltonTolerance = "MassGroupingDaltonTolerance";
    public static string MoreEfficientErrorChecking = "MoreEfficientErrorChecking";

    public static string UseSummmedIntensity = "UseSummmedIntensity";

    // Search for additional masses around the found masses
    public static string LookForAdditionalMasses = "LookForAdditionalMasses";
    public static string MzToleranceWhenLookingForAdditionalMasses = "MzToleranceWhenLookingForAdditionalMasses";

    public static string ExponentialMovingAverageNoiseReduction = "ExponentialMovingAverageNoiseReduction";

    #endregion

    #region Public Methods

    public override void EnsureDefaultValues()
    {
        SetParameter(MinimumMass, 3000, false);
        SetParameter(MaximumMass, 70000, false);
        SetParameter(MinimumCharge, 1, false);
        SetParameter(MaximumCharge, 100, false);
        SetParameter(MaximumNumberOfResults, 10, false);
        SetParameter(NoiseReduction, false, false);
        SetParameter(IsNegativeCharged, false, false);
        SetParameter(NumberofIterations, 2, false);
        SetParameter(SignalToNoiseResultCutoff, 1, false);
        // Inside this class, the bare name AnalysisDataType means the string field above, so the
        // enum needs the DeconEma prefix.
        SetParameter(AnalysisDataType, DeconEma.AnalysisDataType.Denatured, false);
        SetParameter(NumberOfPeaksToProcessPerIteration, 30, false);
        SetParameter(PeakTolerancePPM, 5, false);
        SetParameter(MassGroupingDaltonTolerance, 5, false);
        SetParameter(MoreEfficientErrorChecking, true, false);
        SetParameter(UseSummmedIntensity, false, false);

        // Search for additional masses around the found masses
        SetParameter(LookForAdditionalMasses, false, false);
        SetParameter(MzToleranceWhenLookingForAdditionalMasses, 12, false);

        SetParameter(ExponentialMovingAverageNoiseReduction, false, false);
    }

    #endregion
}
