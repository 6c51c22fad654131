// Stands in for the TopDownProteomics package (residues and where a modification may sit).
using System.Collections.Generic;
using TopDownProteomics.Chemistry;

namespace TopDownProteomics.Biochemistry
{
    /// <summary>A residue (amino acid) of a sequence.</summary>
    public interface IResidue : IHasChemicalFormula, IHasMass
    {
        char Symbol { get; }
        string Name { get; }
    }

    /// <summary>Looks residues up by their one-letter symbol.</summary>
    public interface IResidueProvider
    {
        IResidue GetResidue(char symbol);
        IEnumerable<IResidue> GetResidues();
    }

    /// <summary>Where on a sequence a modification may sit.</summary>
    public enum ModificationTerminalSpecificity
    {
        /// <summary>No restriction.</summary>
        Any,
        /// <summary>Any residue of the sequence.</summary>
        Anywhere,
        /// <summary>The N-terminus.</summary>
        N,
        /// <summary>The C-terminus.</summary>
        C,
        /// <summary>The N-terminus of a peptide.</summary>
        NTerminalPeptide,
        /// <summary>The N-terminus of a protein.</summary>
        NterminalProtein
    }
}
