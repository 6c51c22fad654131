using System;
using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.XtractResult
{
    /// <summary>
    /// One deconvoluted monoisotopic mass with the charge states it was found at.
    /// </summary>
    [Serializable]
    public class ResultGroup
    {
        public double MonoisotopicMass { get; set; }

        public double SumIntensity { get; set; }

        public double AveragineMass { get; set; }

        public List<ResultMatch> Items { get; set; } = new List<ResultMatch>();

        /// <summary>
        /// Returns the match of the given charge state, or null.
        /// </summary>
        public ResultMatch GetMatch(int chargeState)
        {
            return Items.Find(match => match.ChargeState == chargeState);
        }
    }
}
