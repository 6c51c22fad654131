/*
 * Immutable holder for the counts and modification names that a parser's summary reports. The
 * constructor stores each value as given, keeping the caller's modifications collection reference.
 */
using Welveza.Proteomics;
using System.Collections.Generic;

namespace Welveza.IO
{
    public class ProteinDatabaseSummary: IProteinDatabaseSummary
    {
        public ProteinDatabaseSummary(int totalEntries, ICollection<string> modifications, int snpCount, int disulfideBondCount)
        {
            TotalEntries = totalEntries;
            Modifications = modifications;
            SnpCount = snpCount;
            DisulfideBondCount = disulfideBondCount;
        }

        public int TotalEntries { get; }

        public ICollection<string> Modifications { get; }

        public int SnpCount { get; }

        public int DisulfideBondCount { get; }
    }
}
