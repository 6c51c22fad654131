/*
 * Holds one isotope cluster: a monoisotopic mass starting at zero, an initially empty list of
 * isotope peaks, and a result list the constructor leaves unset.
 */
using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.Element
{
    public class IsotopeCluster
    {
        public IsotopeCluster()
        {
            MonoisotopicMass = 0.0;
            ListOfIsotopes = new List<IsotopePeak>();
        }

        public List<IsotopePeak> ListOfIsotopes { get; set; }

        public double MonoisotopicMass { get; set; }

        public System.Collections.Generic.LinkedList<CompositionResult> ResultList { get; set; }
    }
}
