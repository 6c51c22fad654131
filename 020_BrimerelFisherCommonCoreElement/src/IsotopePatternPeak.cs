using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Some helper function and a collection of object needed to conduct charge determination
    /// </summary>
    public class IsotopePatternPeak
    {
        /// <summary>
        /// Noisy signal neighborhood to be used for the comparison against the label peak.
        /// </summary>
        public double Noise { get; set; }

        /// <summary>
        /// Pattern flags for the current peak.
        /// </summary>
        public PatternFlags Flags { get; set; }

        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        public double Intensity { get; set; }
        /// <summary>
        /// Gets or sets the mass.
        /// </summary>
        public double Mass { get; set; }
        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        public int Resolution { get; set; }

        /// <summary>
        /// Index of the corresponding label peak in a list of label peaks (e.g. labels array).
        /// </summary>
        public int PatternStart { get; set; }

        /// <summary>
        /// DaughterPeaks idx into labels of all daughter peaks
        /// </summary>
        public List<int> DaughterPeaks { get; set; }
        

        /// <summary>
        /// Type of the current daughter peak.
        /// </summary>
        public int PeakType { get; set; }

        /// <summary>
        /// Index of this peak in the list it was created for.
        /// </summary>
        public int LabelIndex { get; set; }

        /// <summary>
        /// Parent mass
        /// </summary>
        public double ParentMass { get; set; }

        /// <summary>
        /// Take some interesting results from composition as a starting point for the SD results.
        /// </summary>
        public ReadOnlyCollection<CompositionResult> ResultList { get; set; }

        /// <summary>
        /// Charge determined by isotope pattern matching
        /// </summary>
        public int MatchedCharge{ get; set; }

        /// <summary>
        /// Builds one peak per centroid; the mass, intensity, resolution and noise arrays are read
        /// as having equal length, driven by the mass array.
        /// </summary>
        public static List<IsotopePatternPeak> ConvertScanToPeaks(CentroidStream stream, double threshold, bool percentageThreshold)
        {
            if (percentageThreshold)
            {
                // A percentage threshold is scaled by base peak intensity, so 5 with a base peak
                // of 2e6 gives an absolute threshold of 1e5.
                threshold = stream.BasePeakIntensity * threshold / 100.0;
            }
            double[] massList = stream.Masses;
            double[] intensityList = stream.Intensities;
            double[] resolutionList = stream.Resolutions;
            double[] noiseList = stream.Noises;

            int length = massList.Length;
            var isotopePatternPeaks = new List<IsotopePatternPeak>(length);
            for (int i = 0; i < length; ++i)
            {
                var label = new IsotopePatternPeak
                {
                    Flags = intensityList[i] >= threshold ? PatternFlags.NotFlagged : PatternFlags.Excluded,
                    Intensity = intensityList[i],
                    Noise = noiseList[i],
                    Mass = massList[i],
                    Resolution = (int) resolutionList[i],
                    LabelIndex = i
                };
                isotopePatternPeaks.Add(label);
            }
            return isotopePatternPeaks;
        }
    }
}
