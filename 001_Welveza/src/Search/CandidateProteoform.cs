/*
 * Pairs a result chemical proteoform with its per-position residues, each wrapped with any
 * modification placed on it, for use as a search candidate. Create derives the residues from the
 * proteoform, and CreateWithCustomResidues takes them as given. CreateWithoutBiologicalInfo also
 * computes the mass from the residues and supplies a placeholder biological proteoform. Mass
 * queries go straight to the held proteoform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welveza;
using Welveza.Proteomics;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Search
{
    public class CandidateProteoform : ICandidateProteoform
    {
        /// <summary>
        /// Private, so instances come only from the static factories.
        /// </summary>
        CandidateProteoform(IResultChemicalProteoform proteoform, IResidue[] sequence)
        {
            Proteoform = proteoform;
            Residues = sequence;
        }

        public IResultChemicalProteoform Proteoform { get; set; }
        public Memory<IResidue> Residues { get; set; }

        public double GetMass(MassType massType)
        {
            return Proteoform.GetMass(massType);
        }

        public static CandidateProteoform Create(IResultChemicalProteoform resultChemicalProteoform, ICoreInformationProvider coreInformationProvider)
        {
            IResidue[] residues = GetResidues(resultChemicalProteoform, coreInformationProvider);

            return new CandidateProteoform(resultChemicalProteoform, residues);
        }

        public static CandidateProteoform CreateWithoutBiologicalInfo(IChemicalProteoform chemicalProteoform, ICoreInformationProvider coreInformationProvider)
        {
            IResidue[] residues = GetResidues(chemicalProteoform, coreInformationProvider);

            var mass = Tools.ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(
                residues,
                coreInformationProvider);


            // Every member of the placeholder throws NotImplementedException, so nothing built
            // here can be asked for biological details such as the isoform or positions.
            return new CandidateProteoform(new ResultChemicalProteoform(chemicalProteoform,
                mass.GetMass(MassType.Monoisotopic),
                mass.GetMass(MassType.Average),
                new ThrowingBiologicalProteoform()), residues);

        }

        public static CandidateProteoform CreateWithCustomResidues(IResultChemicalProteoform resultChemicalProteoform, IResidue[] residues)
        {
            return new CandidateProteoform(resultChemicalProteoform, residues);
        }

        /// <summary>
        /// Builds one residue per sequence character from the provider, then wraps each residue
        /// that carries an indexed modification, then wraps the first and last residues for
        /// terminal modifications. Each wrap goes on top of what is already there, so a first
        /// residue with both an indexed and an N-terminal modification ends up wrapped twice.
        /// </summary>
        private static IResidue[] GetResidues(IChemicalProteoform chemicalProteoform, ICoreInformationProvider coreInformationProvider)
        {
            var residues = new IResidue[chemicalProteoform.Sequence.Length];

            for (var i = 0; i < residues.Length; ++i)
            {
                residues[i] = coreInformationProvider.GetResidue(chemicalProteoform.Sequence[i]);
            }

            if (chemicalProteoform.Modifications != null)
            {
                foreach (var mod in chemicalProteoform.Modifications)
                {
                    // Modification indexes must lie within the sequence; an index outside it
                    // throws IndexOutOfRangeException.
                    residues[mod.Index] = new Welveza.Biochemistry.ModifiedResidue(residues[mod.Index],
                        coreInformationProvider.GetModification(mod));
                }
            }

            // An empty sequence with a terminal modification throws here, because it has no first
            // or last residue.
            if (chemicalProteoform.NTerminalModification != null)
                residues[0] = new Welveza.Biochemistry.ModifiedResidue(residues[0],
                    coreInformationProvider.GetModification(chemicalProteoform.NTerminalModification));


            if (chemicalProteoform.CTerminalModification != null)
                residues[residues.Length - 1] = new Welveza.Biochemistry.ModifiedResidue(residues[residues.Length - 1],
                    coreInformationProvider.GetModification(chemicalProteoform.CTerminalModification));

            return residues;
        }

        class ThrowingBiologicalProteoform : IBiologicalProteoform
        {
            public IProteinIsoformSummary Isoform => throw new NotImplementedException();

            public IChemicalProteoform ChemicalProteoform => throw new NotImplementedException();

            public int StartIndex => throw new NotImplementedException();

            public int EndIndex => throw new NotImplementedException();

            public string Description => throw new NotImplementedException();

            public ICollection<IProteinFeature> AppliedSequenceFeatures => throw new NotImplementedException();
        }
    }
}
