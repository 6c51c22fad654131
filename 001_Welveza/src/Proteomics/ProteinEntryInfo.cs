/*
 * Pairs a protein entry with an optional collection of feature error messages, which stays null
 * when none is passed.
 */
using System.Collections.Generic;

namespace Welveza.Proteomics
{
    public class ProteinEntryInfo : IProteinEntryInfo
    {
        public ProteinEntryInfo(IProteinEntry proteinEntry, ICollection<string> featureErrors = null)
        {
            ProteinEntry = proteinEntry;
            FeatureErrors = featureErrors;
        }

        public IProteinEntry ProteinEntry { get; set; }
        public ICollection<string> FeatureErrors { get; set; }
    }
}
