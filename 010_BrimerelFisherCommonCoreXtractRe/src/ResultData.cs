using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BrimerelFisher.CommonCore.XtractResult
{
    /// <summary>
    /// The result of one Xtract run: the header with the settings used, the groups of charge states
    /// found for each monoisotopic mass, the input and profile spectra and the deconvoluted peaks.
    /// </summary>
    [Serializable]
    public class ResultData
    {
        public ResultHeader ResultHeader { get; set; } = new ResultHeader();

        public List<ResultGroup> ResultItems { get; set; } = new List<ResultGroup>();

        public ResultSpectrum InputSpectrum { get; set; } = new ResultSpectrum();

        public ResultSpectrum ProfileSpectrum { get; set; } = new ResultSpectrum();

        public List<ResultPeak> DeconvolutedPeaks { get; set; } = new List<ResultPeak>();

        /// <summary>
        /// Returns the first group whose monoisotopic mass is within the tolerance (Da) of the given
        /// mass, or null.
        /// </summary>
        public ResultGroup GetGroup(double monoisotopicMass, double tolerance)
        {
            foreach (var group in ResultItems)
            {
                if (Math.Abs(group.MonoisotopicMass - monoisotopicMass) <= tolerance)
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Releases the results of the last run.
        /// </summary>
        public void CleanUp()
        {
            ResultItems.Clear();
            DeconvolutedPeaks.Clear();
            InputSpectrum.Clear();
            ProfileSpectrum.Clear();
        }

        /// <summary>
        /// Writes the result as XML.
        /// </summary>
        public void Save(string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(ResultData)).Serialize(stream, this);
            }
        }
    }
}
