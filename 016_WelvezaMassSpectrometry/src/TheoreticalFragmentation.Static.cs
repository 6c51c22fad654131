/*
 * Builds the theoretical fragment set for a residue sequence by accumulating the formulas of N-
 * and C-terminal fragments of each length, collecting internal fragments, then applying each ion
 * type's shift to the terminal ones and optionally adding W ions. CreateFromSequence and
 * CreateFromProteoform turn their input into residues, plus modified residues and terminal
 * modifications for proteoforms, and then call CreateFromResidues. Each fragment in the result is
 * keyed by chemical formula in one dictionary shared with CreateFragment, so fragments with equal
 * formulas merge into one chemical fragment that carries several named fragments. With proline
 * removal on, CZ ions and some internal fragments next to proline are dropped.
 */
using Welveza.Biochemistry;
using Welveza.Proteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace Welveza.MassSpectrometry
{
    /// <summary>
    /// Represents the theoretical masses of a protein's fragments.
    /// </summary>
    public partial class TheoreticalFragmentation
    {
        /// <summary>
        /// Creates an instance of a theoretical fragmentation from an amino acid sequence.
        /// </summary>
        /// <param name="sequence">The sequence of amino acids to create theoretical ions for.</param>
        /// <param name="ionTypes">The ion types to use.</param>
        /// <param name="coreInformationProvider">The core information provider.</param>
        /// <param name="minimumFragmentSize">The minimum fragment size to use.</param>
        /// <param name="includeInternalFragments">Whether internal fragments should be included.</param>
        /// <param name="removeNTerminalProlineCZFragments">
        /// Whether N-terminal proline to CZ fragments should be removed from the results.
        /// </param>
        /// <param name="createWIons">Whether to create W-ions along with Z-ions.</param>
        public static TheoreticalFragmentation CreateFromSequence(
            string sequence,
            IEnumerable<IIonType> ionTypes,
            ICoreInformationProvider coreInformationProvider,
            int minimumFragmentSize = 2,
            bool includeInternalFragments = true,
            bool removeNTerminalProlineCZFragments = false,
            bool createWIons = false
        )
        {
            // Each character is resolved to a residue by the provider, and no terminal
            // modifications are passed, so the terminal formulas start empty.
            return CreateFromResidues(
                sequence.Select(coreInformationProvider.GetResidue).ToArray(),
                ionTypes,
                coreInformationProvider,
                minimumFragmentSize,
                includeInternalFragments,
                null,
                null,
                removeNTerminalProlineCZFragments,
                createWIons
            );
        }

        /// <summary>
        /// Constructs a TheoreticalFragmentation instance from a chemical proteoform instance.
        /// </summary>
        /// <param name="proteoform">The proteoform to use for fragment generation.</param>
        /// <param name="ionTypes">The ion types to use.</param>
        /// <param name="informationProvider">The information provider for dependent data.</param>
        /// <param name="minimumFragmentSize">The minimum size of a fragment.</param>
        /// <param name="includeInternalFragments">Whether internal fragments should be included in the result.</param>
        /// <param name="removeNTerminalProlineCZFragments">Whether proline to CZ fragments should be removed.</param>
        /// <param name="createWIons">Whether W-ions along with Z-ions.</param>
        public static TheoreticalFragmentation CreateFromProteoform(
            IChemicalProteoform proteoform,
            IEnumerable<IIonType> ionTypes,
            ICoreInformationProvider informationProvider,
            int minimumFragmentSize = 2,
            bool includeInternalFragments = true,
            bool removeNTerminalProlineCZFragments = false,
            bool createWIons = false
        )
        {
            // One residue per sequence character, in order, so a modification's Index addresses
            // this array directly.
            IResidue[] residues = [.. proteoform.Sequence.Select(informationProvider.GetResidue)];

            // add modifications
            if (proteoform.Modifications != null)
            {
                // A second modification at the same index wraps the already modified residue, so
                // modifications at one position stack. An index outside the sequence throws from
                // the array access.
                foreach (IIndexedModificationIdentifier mod in proteoform.Modifications)
                {
                    IModification modification = informationProvider.GetModification(mod);
                    int zeroBased = mod.Index;

                    residues[zeroBased] = new ModifiedResidue(residues[zeroBased], modification);
                }
            }

            // Terminal modifications are not put on residues; they are passed on separately and
            // seed the running terminal formulas in CreateFromResidues.
            IModification? nTerminalModification = proteoform.NTerminalModification != null
                ? informationProvider.GetModification(proteoform.NTerminalModification)
                : null;

            IModification? cTerminalModification = proteoform.CTerminalModification != null
                ? informationProvider.GetModification(proteoform.CTerminalModification)
                : null;

            return CreateFromResidues(
                residues,
                ionTypes,
                informationProvider,
                minimumFragmentSize,
                includeInternalFragments,
                nTerminalModification,
                cTerminalModification,
                removeNTerminalProlineCZFragments,
                createWIons
            );
        }

        /// <summary>
        /// Constructs a TheoreticalFragmentation instance from a span of residues.
        /// </summary>
        /// <param name="residues">A span of residues.</param>
        /// <param name="ionTypes">The ion types to use when generating the fragments.</param>
        /// <param name="coreInformationProvider">The core information provider.</param>
        /// <param name="minimumFragmentSize">The minimum size of a fragment.</param>
        /// <param name="includeInternalFragments">Whether internal fragments should be included in the result.</param>
        /// <param name="nTerminalModification">An optional N-terminal modification.</param>
        /// <param name="cTerminalModification">An optional C-terminal modification.</param>
        /// <param name="removeNTerminalProlineCZFragments">Whether proline to CZ fragments should be removed.</param>
        /// <param name="createWIons">Whether W-ions (w and w-1) along with Z-ions should be created.</param>
        public static TheoreticalFragmentation CreateFromResidues(
            Memory<IResidue> residues,
            IEnumerable<IIonType> ionTypes,
            ICoreInformationProvider coreInformationProvider,
            int minimumFragmentSize = 2,
            bool includeInternalFragments = true,
            IModification? nTerminalModification = null,
            IModification? cTerminalModification = null,
            bool removeNTerminalProlineCZFragments = false,
            bool createWIons = false
        )
        {
            // A single residue, or none, has no cleavage site, so an empty fragmentation is
            // returned.
            if (residues.Length <= 1)
            {
                return new TheoreticalFragmentation(Array.Empty<TheoreticalChemicalFragment>());
            }

            // Precompute chemical formulas of each residue for performance.
            ChemicalFormula[] residueFormulae = new ChemicalFormula[residues.Length];

            for (int i = 0; i < residues.Length; i++)
            {
                // Formulas are read once here and reused by both the terminal accumulation and the
                // nested internal loop.
                residueFormulae[i] = residues.Span[i].GetChemicalFormula();
            }

            // Set process variables.
            int length = residues.Length;

            // Each terminal root is paired with the residue just after its cleavage site, which is
            // the residue the proline check inspects later.
            List<(TheoreticalChemicalFragment, IResidue)> nTerminalFragments = [];

            List<(TheoreticalChemicalFragment, IResidue)> cTerminalFragments = [];

            // Shared with CreateFragment: one chemical fragment per distinct formula, whether it
            // comes from an internal or an ion-shifted terminal fragment. The unshifted terminal
            // roots are never added, so they are absent from the result.
            Dictionary<ChemicalFormula, TheoreticalChemicalFragment> uniqueFragments = [];

            // Process the fragments.
            ChemicalFormula nTerminalFormula = nTerminalModification?.GetChemicalFormula() ?? ChemicalFormula.Empty;

            ChemicalFormula cTerminalFormula = cTerminalModification?.GetChemicalFormula() ?? ChemicalFormula.Empty;

            List<IIonType> ionTypeList = [.. ionTypes];

            for (int i = 0; i < length; i++)
            {
                // Only positions before the last residue form terminal fragments, so a full-length
                // fragment is never made. With length 5 the sizes are 1 to 4 from each end.
                if (i < length - 1)
                {
                    ChemicalFormula nResidueFormula = residueFormulae[i];
                    nTerminalFormula = nTerminalFormula.Add(nResidueFormula);
                    ChemicalFormula cResidueFormula = residueFormulae[length - i - 1];
                    cTerminalFormula = cTerminalFormula.Add(cResidueFormula);
                    // i + 1 is the fragment size. With minimumFragmentSize 2 and length 5, i = 1
                    // gives the N-terminal range [0,2) and the C-terminal range [3,5).
                    if (i + 1 >= minimumFragmentSize)
                    {
                        TheoreticalChemicalFragment nTerminalChemicalFragment = new TheoreticalChemicalFragment(
                            nTerminalFormula
                        );

                        nTerminalChemicalFragment.NamedFragments.Add(
                            new TheoreticalNamedFragment(nTerminalChemicalFragment)
                            {
                                NTerminalCleavageSiteIndex = 0,
                                CTerminalCleavageSiteIndex = i + 1,
                            }
                        );

                        // For the N-terminal fragment covering 0..i, the residue at i + 1 follows
                        // the cleavage.
                        nTerminalFragments.Add((nTerminalChemicalFragment, residues.Span[i + 1]));

                        TheoreticalChemicalFragment cTerminalChemicalFragment = new TheoreticalChemicalFragment(
                            cTerminalFormula
                        );

                        cTerminalChemicalFragment.NamedFragments.Add(
                            new TheoreticalNamedFragment(cTerminalChemicalFragment)
                            {
                                NTerminalCleavageSiteIndex = length - i - 1,
                                CTerminalCleavageSiteIndex = length,
                            }
                        );

                        // For the C-terminal fragment, the residue at length - i - 1 is its own
                        // first residue, which is again the residue just after the cleavage site.
                        cTerminalFragments.Add((cTerminalChemicalFragment, residues.Span[length - i - 1]));
                    }
                }

                // This stays true unless proline removal is on and no non-CZ ion pair is present
                // at both termini. When it is false, internal fragments whose boundary residue is
                // proline are skipped below.
                bool fragmentationAllowed =
                    !removeNTerminalProlineCZFragments || HasNonElectronBasedInternalFragments(ionTypeList);

                // now process internal fragments
                if (i != 0 & includeInternalFragments)
                {
                    if (!fragmentationAllowed)
                    {
                        // The fragment's first residue is checked with a null ion type, so a
                        // proline here always returns false and skips every internal fragment
                        // starting at i.
                        if (!ShouldGenerateElectronBasedFragment(residues.Span[i], null))
                        {
                            continue;
                        }
                    }

                    ChemicalFormula cumulativeFormula = residueFormulae[i];

                    // cumulativeFormula is extended after each body pass, so inside the body it
                    // covers residues [i, j). For example, with i = 1 and j = 3 it holds residues
                    // 1 and 2.
                    for (int j = i + 1; j < length; cumulativeFormula = cumulativeFormula.Add(residueFormulae[j]), j++)
                    {
                        // j - i is the internal fragment's length. With length 5 and minimum 2
                        // this yields [1,3), [1,4) and [2,4).
                        if (j - i >= minimumFragmentSize)
                        {
                            if (!fragmentationAllowed)
                            {
                                // The residue at j lies just past the fragment's end. If it is a
                                // proline, only this end point is skipped, and the loop continues
                                // extending the formula.
                                if (!ShouldGenerateElectronBasedFragment(residues.Span[j], null))
                                {
                                    continue;
                                }
                            }

                            TheoreticalChemicalFragment internalFragment;

                            // Internal fragments with equal formulas, such as repeated
                            // subsequences, share one chemical fragment, and each occurrence adds
                            // its own named fragment with its site range.
                            if (uniqueFragments.ContainsKey(cumulativeFormula))
                            {
                                internalFragment = uniqueFragments[cumulativeFormula];
                            }
                            else
                            {
                                internalFragment = new TheoreticalChemicalFragment(cumulativeFormula);

                                uniqueFragments.Add(cumulativeFormula, internalFragment);
                            }

                            internalFragment.NamedFragments.Add(
                                new TheoreticalNamedFragment(internalFragment)
                                {
                                    NTerminalCleavageSiteIndex = i,
                                    CTerminalCleavageSiteIndex = j,
                                }
                            );
                        }
                    }
                }
            }

            // Every ion type is applied to every terminal root on its side, so the number of
            // shifted fragments is the number of roots times the number of ion types per terminus.
            foreach (IIonType ionType in ionTypeList)
            {
                ChemicalFormula shiftFormula = IonTypeUtility.GetTerminalShiftFormula(
                    ionType,
                    coreInformationProvider
                );

                List<(TheoreticalChemicalFragment, IResidue)> fragmentList;

                // Any terminus value other than N selects the C-terminal roots.
                if (ionType.Terminus == Terminus.N)
                {
                    fragmentList = nTerminalFragments;
                }
                else
                {
                    fragmentList = cTerminalFragments;
                }

                foreach ((TheoreticalChemicalFragment fragment, IResidue residue) in fragmentList)
                {
                    // Passing the shared dictionary lets a shifted terminal fragment merge with an
                    // internal fragment or another ion that has the same formula.
                    CreateFragment(fragment, shiftFormula, ionType, residue, removeNTerminalProlineCZFragments, uniqueFragments);
                }
            }

            if (createWIons)
            {
                // The table is indexed by residue letter offset from 'A', with 26 entries. An
                // empty entry means no W ion is created for that letter.
                string[] wIonTypes = ["", "", "C3H4N", "CHO2", "C2H3O2", "", "", "", "C2H2", "", "C3H8N", "C3H7", "C2H5", "CH2NO", "", "C2H5O", "C2H4NO", "C3H8N3", "HO", "HO", "HSe", "CH3", "", "C3H7", "", ""];
                // Each W ion type copies the base formulas of the C-terminal CZ ion type and adds
                // its entry as an extra subtraction.
                IIonType zIonType = coreInformationProvider.GetIonType(IonPair.CZ, Terminus.C);

                WIonType[] customWIonTypes = new WIonType[wIonTypes.Length];

                for (int i = 0; i < customWIonTypes.Length; i++)
                {
                    if (wIonTypes[i] != string.Empty) 
                    {
                        customWIonTypes[i] = new WIonType(zIonType, wIonTypes[i], coreInformationProvider);
                    }
                }

                foreach ((TheoreticalChemicalFragment fragment, IResidue residue) in cTerminalFragments)
                {
                    // The residue is the C-terminal fragment's first residue. Symbols are expected
                    // to be letters A to Z, since any other value falls outside the 26-entry
                    // table.
                    WIonType? wIon = customWIonTypes[residue.Symbol - 'A'];

                    if (wIon != null)
                    {
                        ChemicalFormula shiftFormula = wIon.ShiftFormula;

                        // W ions have IonPair WCleavage, so the CZ proline filter inside
                        // CreateFragment never removes them.
                        CreateFragment(fragment, shiftFormula, wIon, residue, removeNTerminalProlineCZFragments, uniqueFragments);
                    }
                }
            }

            // The result holds internal fragments and ion-shifted terminal fragments, each with a
            // distinct formula.
            return new TheoreticalFragmentation(uniqueFragments.Values);
        }

        /// <summary>
        /// Applies one ion type's shift to a terminal root and files the shifted fragment under its
        /// formula in the shared dictionary.
        /// </summary>
        private static void CreateFragment(
            TheoreticalChemicalFragment root,
            ChemicalFormula shiftFormula,
            IIonType ionType,
            IResidue residue,
            bool removeNTerminalProlineCZFragments,
            Dictionary<ChemicalFormula, TheoreticalChemicalFragment> uniqueFragments
        )
        {
            // Only CZ ions are filtered. For those, ShouldGenerateElectronBasedFragment returns
            // false exactly when the residue after the cleavage is proline.
            if (removeNTerminalProlineCZFragments && ionType.IonPair == IonPair.CZ)
            {
                if (!ShouldGenerateElectronBasedFragment(residue, ionType))
                {
                    return;
                }                    
            }

            // The root is never modified. The shifted formula is a new value, so one root can be
            // shifted by several ion types.
            ChemicalFormula formula = root.ChemicalFormula.Add(shiftFormula);

            TheoreticalChemicalFragment chemicalFragment;

            // assign an existing fragment (with a unique chemical formula) if it already exists
            if (uniqueFragments.ContainsKey(formula))
            {
                chemicalFragment = uniqueFragments[formula];
            }
            else
            {
                chemicalFragment = new TheoreticalChemicalFragment(formula);

                uniqueFragments.Add(formula, chemicalFragment);
            }

            chemicalFragment.NamedFragments.Add(
                new TheoreticalNamedFragment(chemicalFragment)
                {
                    IonType = ionType,

                    NTerminalCleavageSiteIndex = root.NamedFragments.Single().NTerminalCleavageSiteIndex,

                    CTerminalCleavageSiteIndex = root.NamedFragments.Single().CTerminalCleavageSiteIndex,
                }
            );
        }

        /// <summary>
        /// Returns false only for a proline when the ion type is null (the internal-fragment case)
        /// or has IonPair CZ; every other residue, and a proline with any other ion pair, returns
        /// true.
        /// </summary>
        private static bool ShouldGenerateElectronBasedFragment(IResidue residue, IIonType? ionType)
        {
            if (residue.Symbol != 'P')
            {
                return true;
            }

            if (ionType == null)
            {
                return false;
            }

            if (ionType.IonPair == IonPair.CZ)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true as soon as a non-CZ ion pair has been seen at both the N and C terminus, in
        /// either order. CZ types are ignored, and an empty list returns false.
        /// </summary>
        private static bool HasNonElectronBasedInternalFragments(List<IIonType> ionTypes)
        {
            ICollection<IIonType> nTerminalIonTypes = new List<IIonType>();
            ICollection<IIonType> cTerminalIonTypes = new List<IIonType>();

            // since internal fragments (of PZ for example) could be necessary even if one of the nTerminal fragments are done away with
            // we have to determine whether or not all SpecificFragmentTypes that could possibly create Nterminal doublet ions are NOT being used
            foreach (IIonType ionType in ionTypes)
            {
                if (ionType.IonPair != IonPair.CZ)
                {
                    if (ionType.Terminus == Terminus.N)
                    {
                        // Each N-terminal type is compared with the C-terminal types seen so far,
                        // and the C-terminal branch mirrors this, so a matching pair is found
                        // whichever of the two comes first.
                        foreach (IIonType complementaryIonType in cTerminalIonTypes)
                        {
                            if (ionType.IonPair == complementaryIonType.IonPair)
                            {
                                return true;
                            }
                        }

                        nTerminalIonTypes.Add(ionType);
                    }
                    else
                    {
                        foreach (IIonType complementaryIonType in nTerminalIonTypes)
                        {
                            if (ionType.IonPair == complementaryIonType.IonPair)
                            {
                                return true;
                            }
                        }

                        cTerminalIonTypes.Add(ionType);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A C-terminal ion type built from the CZ type's base formulas plus a per-residue extra
        /// loss, reporting its own Id and IonPair.
        /// </summary>
        private class WIonType : IIonType
        {
            public WIonType(IIonType zIonType, string extraLoss, IElementProvider elementProvider)
            {
                BaseAdditionFormula = zIonType.BaseAdditionFormula;

                BaseSubtractFormula = zIonType.BaseSubtractFormula;

                CustomSubtractFormula = extraLoss;

                // This runs after the formula properties are assigned, because the utility is
                // given this instance and reads them.
                ShiftFormula = IonTypeUtility.GetTerminalShiftFormula(this, elementProvider);
            }

            public string Id => "W";

            public string ShortName => "W";

            public Terminus Terminus => Terminus.C;

            public IonPair IonPair => IonPair.WCleavage;

            public string BaseAdditionFormula { get; }

            public string BaseSubtractFormula { get; }

            public string CustomAdditionFormula { get; }

            public string CustomSubtractFormula { get; }

            public ChemicalFormula ShiftFormula { get; }

            public bool Equals(IIonType other)
            {
                if (other == null)
                {
                    return false;
                }

                // CustomAdditionFormula is left out of the comparison. Two W types with equal base
                // formulas and the same extra loss compare equal.
                return Id == other.Id &&
                    CustomSubtractFormula == other.CustomSubtractFormula &&
                    BaseAdditionFormula == other.BaseAdditionFormula &&
                    BaseSubtractFormula == other.BaseSubtractFormula;
            }

            /// <summary>
            /// The mass is that of the precomputed shift formula, not of any fragment.
            /// </summary>
            public double GetMass(MassType massType)
            {
                return ShiftFormula.GetMass(massType);
            }
        }
    }
}
