/*
 * Computes proteoform masses and chemical formulas by starting from one water and adding each
 * residue and each modification, with residues and most modifications resolved through an
 * ICoreInformationProvider, and converts proteoforms to and from ProForma terms. The mass and
 * formula paths share one rule: identifiers in the "CustomMass" or "CustomFormula" sets carry
 * their own modification object, read through TryGetModification, and every other set is resolved
 * by the provider. ProForma text is parsed and written through the same "PSI-MOD" to "MOD"
 * substitution held in the two static fields. Converting a ProFormaTerm back to a proteoform sends
 * every descriptor through GetModification, which tries the optional lookup first and then the
 * accession, mass and formula keys. Smaller helpers build residue arrays with side-chain
 * modifications applied, sum an isotopic distribution, and scan a sequence for N-glycan motifs.
 */
using Welveza.Biochemistry;
using Welveza.Proteomics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Proteomics;
using TopDownProteomics.ProForma;
using TopDownProteomics.ProForma.Validation;

namespace Welveza.Tools
{
    /// <summary>
    /// Stateless apart from the two read-only-in-practice strings below, so every method can be
    /// called in any order and from any thread that owns its own arguments.
    /// </summary>
    public static class ProteomicsUtilityExtended
    {
        /// <summary>
        /// Text substituted in both directions of ProForma handling: CreateProForma rewrites input
        /// before parsing and WriteString rewrites output after writing.
        /// </summary>
        private static string _obsoletePsiModId = "PSI-MOD";
        /// <summary>
        /// Replacement is plain substring substitution over the whole string, so it applies
        /// wherever "PSI-MOD" appears, not only in accession prefixes.
        /// </summary>
        private static string _updatedPsiModId = "MOD";

        #region Proteins

        #region Proteoform Mass

        /// <summary>
        /// Treats the sequence as a free peptide: one water for the two termini plus each residue,
        /// with monoisotopic and average sums kept in parallel. An empty sequence returns the water
        /// mass alone; for "GA" the result is water + G + A for each mass type.
        /// </summary>
        public static IDualMass GetUnmodifiedSequenceMass(string sequence, ICoreInformationProvider infoProvider)
        {
            double monoMass = infoProvider.GetWaterMass(MassType.Monoisotopic);
            double avMass = infoProvider.GetWaterMass(MassType.Average);
            foreach (char t in sequence)
            {
                // Each character is looked up by the provider, so lowercase or non-residue letters
                // depend entirely on what the provider does with them.
                var residue = infoProvider.GetResidue(t);
                monoMass += residue.GetMass(MassType.Monoisotopic);
                avMass += residue.GetMass(MassType.Average);
            }

            return new MassPair(monoMass, avMass);
        }

        /// <summary>
        /// Get the dual mass of a proteoform from an array of amino acids.
        /// </summary>
        /// <param name="aminoAcids"></param>
        /// <param name="infoProvider"></param>
        /// <returns></returns>
        public static IDualMass GetProteoformMassFromAminoAcids(this Memory<IResidue> aminoAcids, ICoreInformationProvider infoProvider)
        {
            // Passing Length - 1 as an inclusive right bound covers the whole memory; for an empty
            // memory the right bound is -1, the loop never runs and only water is returned.
            return GetProteoformMassFromAminoAcids(aminoAcids, infoProvider, 0, aminoAcids.Length - 1);
        }

        /// <summary>
        /// Get the mass of a proteoform from an array of amino acids.
        /// </summary>
        /// <param name="aminoAcids"></param>
        /// <param name="infoProvider"></param>
        /// <param name="leftIndex"></param>
        /// <param name="rightIndex"></param>
        /// <returns></returns>
        public static IDualMass GetProteoformMassFromAminoAcids(Memory<IResidue> aminoAcids, ICoreInformationProvider infoProvider, int leftIndex, int rightIndex)
        {
            // Both bounds are inclusive and one water is added for the range, so a subrange is
            // weighed as a standalone peptide; bounds 2 and 4 sum residues 2, 3 and 4 plus water.
            // Each IResidue's reported mass is taken as given, including anything a wrapped
            // residue adds. Indices outside the span throw from span indexing.
            double monoMass = infoProvider.GetWaterMass(MassType.Monoisotopic);
            double avMass = infoProvider.GetWaterMass(MassType.Average);

            // The span is taken once before the loop because Memory can only be indexed through
            // its span.
            var span = aminoAcids.Span;

            for (int i = leftIndex; i <= rightIndex; i++)
            {
                var residue = span[i];
                monoMass += residue.GetMass(MassType.Monoisotopic);
                avMass += residue.GetMass(MassType.Average);
            }

            return new MassPair(monoMass, avMass);
        }

        /// <summary>
        /// Compute proteoform mass based on the chemical structure
        /// </summary>
        /// <param name="chemicalProteoform"></param>
        /// <param name="infoProvider"></param>
        /// <returns></returns>
        public static IDualMass GetProteoformMass(this IChemicalProteoform chemicalProteoform, ICoreInformationProvider infoProvider)
        {
            // Starts from the unmodified sequence and then adds N-terminal, C-terminal and
            // side-chain deltas; the order does not change the sum beyond floating-point rounding.
            IDualMass dualMass = GetUnmodifiedSequenceMass(chemicalProteoform.Sequence, infoProvider);
            double monoMass = dualMass.GetMass(MassType.Monoisotopic);
            double avMass = dualMass.GetMass(MassType.Average);

            // Terminal modifications are optional; a null terminal contributes nothing.
            IModificationIdentifier nTerminalMod = chemicalProteoform.NTerminalModification;
            if (nTerminalMod != null)
            {
                UpdateMasses(infoProvider, ref monoMass, ref avMass, nTerminalMod);
            }

            IModificationIdentifier cTerminalMod = chemicalProteoform.CTerminalModification;
            if (cTerminalMod != null)
            {
                UpdateMasses(infoProvider, ref monoMass, ref avMass, cTerminalMod);
            }

            // A proteoform with no side-chain modifications may hold null here rather than an
            // empty collection.
            if (chemicalProteoform.Modifications != null)
            {
                foreach (IModificationIdentifier modification in chemicalProteoform.Modifications)
                {
                    UpdateMasses(infoProvider, ref monoMass, ref avMass, modification);
                }
            }

            return new MassPair(monoMass, avMass);
        }

        /// <summary>
        /// Adds one modification's delta to both running masses through the ref parameters, so the
        /// caller's totals accumulate across calls.
        /// </summary>
        private static void UpdateMasses(ICoreInformationProvider infoProvider, ref double monoMass, ref double avMass, IModificationIdentifier mod)
        {
            // If it's a custom mass/formula, don't go to the information provider.
            if (mod.ModificationSetId == "CustomMass" || mod.ModificationSetId == "CustomFormula")
            {
                // Custom modifications are read from the identifier itself; if TryGetModification
                // fails or yields null, the modification adds zero to both masses instead of going
                // to the provider.
                if (mod.TryGetModification(out IModification customMod) && customMod != null)
                {
                    monoMass += customMod.GetDeltaMass(MassType.Monoisotopic);
                    avMass += customMod.GetDeltaMass(MassType.Average);
                }
            }
            else
            {
                // Every non-custom set, including PSI-MOD, RESID and Unimod, is resolved by set id
                // and number through the provider.
                IModification modification = infoProvider.GetModification(mod);
                monoMass += modification.GetDeltaMass(MassType.Monoisotopic);
                avMass += modification.GetDeltaMass(MassType.Average);
            }
        }

        #endregion

        #region Chemical Formula 

        /// <summary>
        /// Gets the chemical formula for chemical proteoform.
        /// </summary>
        /// <param name="chemicalProteoform"></param>
        /// <param name="infoProvider"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ChemicalFormula GetChemicalFormula(this IChemicalProteoform chemicalProteoform, ICoreInformationProvider infoProvider)
        {
            // Only the proteoform is checked; infoProvider is used directly by the following
            // lines.
            if (chemicalProteoform == null) { throw new ArgumentNullException(nameof(chemicalProteoform)); }
            // The formula starts at one water, matching the mass path, and each Add result is
            // assigned back so the running value is always the returned formula.
            ChemicalFormula chemicalFormula = ChemicalFormula.Water(infoProvider);
            // All residues are resolved before any formula work, so an unresolvable residue fails
            // before any addition.
            IResidue[] residues = chemicalProteoform.Sequence.Select(aa => infoProvider.GetResidue(aa)).ToArray();
            for (int i = 0; i < residues.Length; i++)
            {
                chemicalFormula = chemicalFormula.Add(residues[i].GetChemicalFormula());
            }

            // Side-chain formulas are added before terminal ones here, the reverse of the mass
            // path; the total is the same either way.
            if (chemicalProteoform.Modifications?.Count > 0)
            {
                foreach (IIndexedModificationIdentifier modificationIdentifier in chemicalProteoform.Modifications)
                {
                    chemicalFormula = chemicalFormula.Add(GetFormulaForModificationIdentifier(modificationIdentifier, infoProvider));
                }
            }

            // A terminal modification adds its formula exactly as a side-chain one does; no water
            // or hydrogen is adjusted for the terminus.
            if (chemicalProteoform.NTerminalModification != null)
            {
                chemicalFormula = chemicalFormula.Add(GetFormulaForModificationIdentifier(chemicalProteoform.NTerminalModification, infoProvider));
            }

            if (chemicalProteoform.CTerminalModification != null)
            {
                chemicalFormula = chemicalFormula.Add(GetFormulaForModificationIdentifier(chemicalProteoform.CTerminalModification, infoProvider));
            }

            return chemicalFormula;
        }

        /// <summary>
        /// Gets the chemical formula for a modification identifier.
        /// </summary>
        /// <param name="modificationIdentifier"></param>
        /// <param name="infoProvider"></param>
        /// <returns></returns>
        private static ChemicalFormula GetFormulaForModificationIdentifier(IModificationIdentifier modificationIdentifier, ICoreInformationProvider infoProvider)
        {
            // If it's a custom mass/formula, don't go to the information provider.
            if (modificationIdentifier.ModificationSetId == "CustomMass" || modificationIdentifier.ModificationSetId == "CustomFormula")
            {
                // A custom identifier whose TryGetModification fails or yields null falls through
                // to the provider below, unlike UpdateMasses, where such a modification simply
                // adds nothing.
                if (modificationIdentifier.TryGetModification(out IModification customMod) && customMod != null)
                {
                    return customMod.GetChemicalFormula();
                }
            }

            // The provider's modification supplies the formula for every other set.
            return infoProvider.GetModification(modificationIdentifier).GetChemicalFormula();
        }

        #endregion

        /// <summary>
        /// Parses the hash into indexed identifiers via ProteomicsUtility and resolves each one to
        /// a concrete modification at the same index.
        /// </summary>
        public static ICollection<IIndexedModification> CreateModificationsFromHash(string hashCode, ICoreInformationProvider informationProvider)
        {
            List<IIndexedModification> mods = new List<IIndexedModification>();
            // Custom sets get no special case here; every identifier from the hash is sent to the
            // provider.
            foreach (IIndexedModificationIdentifier modificationIdentifier in ProteomicsUtility.CreateModificationsFromHash(hashCode))
            {
                IModification modification = informationProvider.GetModification(modificationIdentifier);
                // The identifier's index is carried over unchanged, so positions in the result
                // match the hash.
                mods.Add(new IndexedModification(modification, modificationIdentifier.Index));
            }

            return mods;
        }

        #endregion

        /// <summary>
        /// Create a modification identifier from a ProForma text.
        /// </summary>
        /// <param name="proformaAccession"></param>
        /// <returns></returns>
        public static IModificationIdentifier CreateModificationIdentifierFromProformaAccession(string proformaAccession)
        {
            // Splits the accession at its first colon; without a colon IndexOf returns -1 and the
            // Substring call below throws ArgumentOutOfRangeException.
            int colonIndex = proformaAccession.IndexOf(':');

            // The prefix is lowercased and trimmed, so "UNIMOD:35", "Unimod:35" and " unimod :35"
            // all select the Unimod case.
            string modDbKey = proformaAccession.Substring(0, colonIndex).ToLower().Trim();

            switch (modDbKey)
            {
                case "mod":
                    // The ProForma "MOD" prefix maps to the "PSI-MOD" set id used by the rest of
                    // this class; "MOD:00035" gives ("PSI-MOD", 35). A non-numeric remainder makes
                    // Convert.ToInt32 throw.
                    return new ModificationIdentifier("PSI-MOD", Convert.ToInt32(proformaAccession.Substring(colonIndex + 1)));
                // For "RESID:AA0037" the text after the colon is "AA0037", dropping two characters
                // leaves "0037", and the identifier is ("RESID", 37).
                case "resid":
                    // Drop the "AA" from the beginning of the accession.
                    return new ModificationIdentifier("RESID", Convert.ToInt32(proformaAccession.Substring(colonIndex + 1).Substring(2)));
                case "unimod":
                    // "UNIMOD:35" becomes ("Unimod", 35).
                    return new ModificationIdentifier("Unimod", Convert.ToInt32(proformaAccession.Substring(colonIndex + 1)));
                default:
                    // Any other prefix returns null rather than throwing, so callers must handle a
                    // null identifier.
                    return null;
            }
        }

        #region Proforma Conversion

        /// <summary>
        /// Create a proteoform from a ProForma text.
        /// </summary>
        /// <param name="proFormaText"></param>
        /// <returns></returns>
        public static ProFormaTerm CreateProForma(this string proFormaText)
        {
            // The substitution runs before parsing, so the parser sees "MOD" wherever the input
            // had "PSI-MOD".
            var fixId = proFormaText.Replace(_obsoletePsiModId, _updatedPsiModId);
            ProFormaParser parser = new ProFormaParser();
            // A new parser is created for each call, so no parser state is shared between calls.
            ProFormaTerm proteoform = parser.ParseString(fixId);

            return proteoform;
        }

        public static string WriteString(this ProFormaTerm proForma)
        {
            // Output receives the same substitution, so written text never contains "PSI-MOD".
            var strng = new ProFormaWriter().WriteString(proForma);
            return strng.Replace(_obsoletePsiModId, _updatedPsiModId);
        }

        /// <summary>
        /// Turns one identifier into a single ProForma descriptor: accession text for database
        /// sets, and a mass or formula value for custom sets.
        /// </summary>
        public static ProFormaDescriptor GetProFormaDescriptor(this IModificationIdentifier modIdentifier)
        {
            // The return value is ignored; modification is only inspected below for the evidence
            // type None.
            modIdentifier.TryGetModification(out IModification modification);
            // Throws NotSupportedException for any set id GetEvidenceType does not map, so an
            // unsupported set fails here before any descriptor is built.
            var evidence = GetEvidenceType(modIdentifier);

            // For custom mods anyway.
            if (evidence == ProFormaEvidenceType.None)
            {
                // "CustomMass", "CustomFormula" and "DeltaM" all reach this branch and are told
                // apart only by the concrete modification type.
                if (modification is CustomMassModification customMassMod)
                {
                    // The format keeps an explicit sign and up to four decimals with no leading
                    // zero: 15.99491 gives "+15.9949", -17.02655 gives "-17.0266", 0.5 gives
                    // "+.5". ToString gets no culture here, so the decimal separator follows the
                    // current culture.
                    return new ProFormaDescriptor(ProFormaKey.Mass, evidence, customMassMod.GetDeltaMass(MassType.Monoisotopic).ToString("+#.####;-#.####"));
                }
                else if (modification is CustomFormulaModification customFormulaMod)
                {
                    // A formula modification is written as its formula string under the Formula
                    // key.
                    return new ProFormaDescriptor(ProFormaKey.Formula, evidence, customFormulaMod.CustomFormula.GetChemicalFormulaString());
                }
                else
                {
                    // Reached for a None-evidence set whose stored modification is neither custom
                    // type, including when TryGetModification produced nothing.
                    throw new TopDownException("Unknown Modification with Evidence type of None.");
                }
            }

            // Zero padding follows each database's accession style: RESID 37 gives "RESID:AA0037",
            // PSI-MOD 35 gives "MOD:00035", Unimod 35 gives "UNIMOD:35".
            // CreateModificationIdentifierFromProformaAccession and GetModification read these
            // forms back.
            string value = evidence switch
            {
                ProFormaEvidenceType.Resid => $"RESID:AA{modIdentifier.ModificationId:0000}",
                ProFormaEvidenceType.PsiMod => $"MOD:{modIdentifier.ModificationId:00000}",
                ProFormaEvidenceType.Unimod => $"UNIMOD:{modIdentifier.ModificationId}",
                _ => $"{modIdentifier.ModificationSetId}:{modIdentifier.ModificationId}",
            };

            return new ProFormaDescriptor(ProFormaKey.Accession, evidence, value);
        }

        /// <summary>
        /// Get a ProForma representation of a proteoform.
        /// </summary>
        /// <param name="proteoform"></param>
        /// <param name="additionalTags"></param>
        /// <returns></returns>
        public static ProFormaTerm GetProForma(this IChemicalProteoform proteoform, IEnumerable<ProFormaTag> additionalTags = null, IList<ProFormaUnlocalizedTag> unlocalizedTags = null)
        {
            // additionalTags is copied into a new list, so tags appended below never change the
            // caller's sequence; tags stays null when there is nothing to add.
            List<ProFormaTag> tags = additionalTags != null ? additionalTags.ToList() : null;
            // Terminal descriptor lists stay null unless a terminal modification exists, so an
            // unmodified terminus is passed to ProFormaTerm as null, not as an empty list.
            List<ProFormaDescriptor> nTerminalDescriptors = null;
            List<ProFormaDescriptor> cTerminalDescriptors = null;

            if (proteoform.NTerminalModification != null)
            {
                var descriptor = proteoform.NTerminalModification.GetProFormaDescriptor();
                nTerminalDescriptors ??= new List<ProFormaDescriptor>();
                nTerminalDescriptors.Add(descriptor);
            }

            if (proteoform.CTerminalModification != null)
            {
                var descriptor = proteoform.CTerminalModification.GetProFormaDescriptor();
                cTerminalDescriptors ??= new List<ProFormaDescriptor>();
                cTerminalDescriptors.Add(descriptor);
            }

            // Modifications are enumerated as indexed identifiers because each tag needs the
            // residue index.
            if (proteoform.Modifications?.Any() == true)
            {
                foreach (IIndexedModificationIdentifier mod in proteoform.Modifications)
                {
                    var descriptor = mod.GetProFormaDescriptor();
                    tags ??= new();
                    // Each side-chain modification gets its own one-descriptor tag, so two
                    // modifications at the same index become two separate tags.
                    tags.Add(new ProFormaTag(mod.Index, new List<ProFormaDescriptor> { descriptor }));
                }
            }

            return new ProFormaTerm(proteoform.Sequence, tags, nTerminalDescriptors, cTerminalDescriptors, null, unlocalizedTags, null, null);
        }

        public static string GetProFormaString(this IChemicalProteoform proteoform, IEnumerable<ProFormaTag> additionalTags = null, IList<ProFormaUnlocalizedTag> unlocalizedTags = null)
        {
            // Builds the term and writes it through WriteString, so the "PSI-MOD" substitution
            // also applies here.
            return proteoform.GetProForma(additionalTags, unlocalizedTags).WriteString();
        }

        /// <summary>
        /// Converts a parsed term into a proteoform holding only the sequence, at most one
        /// modification per terminus, and a flat list of indexed side-chain modifications. Features
        /// with no place in that model throw instead of being dropped.
        /// </summary>
        public static IChemicalProteoform GetChemicalProteoform(this ProFormaTerm term, ICoreInformationProvider infoProvider, IProteoformModificationLookup modificationLookup = null)
        {
            IModificationIdentifier nTerminalModification = null;
            IModificationIdentifier cTerminalModification = null;
            List<IIndexedModificationIdentifier> modifications = null;

            // BTWN
            if (term.UnlocalizedTags?.Any() == true)
            {
                // Unlocalized and labile modifications have no position to attach to in the
                // result, so their presence stops the conversion.
                throw new NotSupportedException("Unlocalized tags are not supported.");
            }

            // LABILE
            if (term.LabileDescriptors?.Any() == true)
            {
                throw new NotSupportedException("Labile modifications are not supported.");
            }

            // N-Term
            if (term.NTerminalDescriptors?.Any() == true)
            {
                // A terminus holds exactly one modification, so two or more descriptors on one
                // terminus throw.
                if (term.NTerminalDescriptors.Count > 1) { throw new ProFormaProteoformConversionException(term); }

                // Terminal descriptors go straight to GetModification, without GetTagDescriptors'
                // key priority and with no info text.
                nTerminalModification = GetModification(term.NTerminalDescriptors.First(), infoProvider, modificationLookup);
            }

            // C-Term
            if (term.CTerminalDescriptors?.Any() == true)
            {
                if (term.CTerminalDescriptors.Count > 1) { throw new ProFormaProteoformConversionException(term); }
                cTerminalModification = GetModification(term.CTerminalDescriptors.First(), infoProvider, modificationLookup);
            }

            // Internal mods.
            if (term.Tags?.Any() == true)
            {
                // Each tag yields at most one modification, chosen by GetTagDescriptors.
                foreach (var tag in term.Tags)
                {
                    modifications ??= new();
                    modifications.AddRange(GetIndexedModifications(tag, infoProvider, modificationLookup));
                }
            }

            // Internal grouped mods.
            if (term.TagGroups?.Any() == true)
            {
                foreach (var tagGroup in term.TagGroups)
                {
                    modifications ??= new();
                    // A tag group yields one modification repeated at each member's index.
                    modifications.AddRange(GetIndexedModifications(tagGroup, infoProvider, modificationLookup));
                }
            }

            // Global Modifications
            // These are added as multiple individual mods per targeted amino acid.
            if (term.GlobalModifications?.Any() == true)
            {
                // Maps each target residue letter to the modifications that apply to it, so the
                // sequence can be scanned once afterwards.
                Dictionary<char, List<IModification>> aaToGlobalMods = new();

                foreach (var globalMod in term.GlobalModifications)
                {
                    // Global entries with no target amino acids are passed over without adding
                    // anything.
                    if (globalMod.TargetAminoAcids?.Any() == true)
                    {
                        foreach (char aa in globalMod.TargetAminoAcids)
                        {
                            foreach (var descriptor in globalMod.Descriptors)
                            {
                                // Each descriptor is resolved once per target letter; a global
                                // entry with targets C and M and one descriptor is resolved twice.
                                var modification = GetModification(descriptor, infoProvider, modificationLookup);

                                if (!aaToGlobalMods.ContainsKey(aa)) { aaToGlobalMods[aa] = new(); }
                                aaToGlobalMods[aa].Add(modification);
                            }
                        }
                    }
                }

                // The dictionary stays empty when every global entry lacked targets, and then the
                // sequence scan is skipped.
                if (aaToGlobalMods.Any())
                {
                    // Global modifications are appended after the localized ones, so a residue can
                    // carry both. With C and M targeted and sequence "MCM", one modification is
                    // added at each of 0, 1 and 2.
                    for (int i = 0; i < term.Sequence.Length; i++)
                    {
                        char c = term.Sequence[i];
                        if (aaToGlobalMods.TryGetValue(c, out var globalMods) && globalMods != null)
                        {
                            foreach (var mod in globalMods)
                            {
                                modifications ??= new();
                                // The character comparison is case-sensitive, so a lowercase
                                // target letter matches nothing in an uppercase sequence.
                                modifications.Add(new IndexedModification(mod, i));
                            }
                        }
                    }
                }
            }

            // Modifications stays null when no tag, tag group or global entry added anything.
            return new ChemicalProteoform(term.Sequence)
            {
                NTerminalModification = nTerminalModification,
                CTerminalModification = cTerminalModification,
                Modifications = modifications
            };
        }

        /// <summary>
        /// Resolves one descriptor in a fixed order: the lookup when it claims the descriptor, then
        /// Accession keys, then Mass, then Formula; info is stored only on custom mass and formula
        /// modifications.
        /// </summary>
        public static IModification GetModification(this IProFormaDescriptor descriptor, ICoreInformationProvider infoProvider, IProteoformModificationLookup modificationLookup, string info = null)
        {
            IModification modification;

            // When the lookup claims the descriptor, its answer is final: the accession and mass
            // paths below are never tried.
            if (modificationLookup != null && modificationLookup.CanHandleDescriptor(descriptor))
            {
                var mod = modificationLookup.GetModification(descriptor);

                // Only a Unimod ontology delta is accepted from the lookup; its number is read
                // after the last colon, so Id "UNIMOD:35" yields 35, and the modification is then
                // resolved through the provider.
                if (mod is IProteoformOntologyDelta ontDelta && 
                    ontDelta.EvidenceType == ProFormaEvidenceType.Unimod &&
                    int.TryParse(ontDelta.Id.Split(':').Last(), out var unimodId))
                {
                return infoProvider.GetModification(new ModificationIdentifier("Unimod", unimodId));
                }
                else
                {
                    // Any other lookup result, or a Unimod id that does not parse as an integer,
                    // throws.
                    throw new ProFormaProteoformConversionException($"Error parsing ProForma mod: {descriptor.Value}");
                }
            }

            // Short keys are not handled here, so a Short descriptor that GetTagDescriptors
            // returns reaches the final throw unless the lookup claimed it.
            if (descriptor.Key == ProFormaKey.Accession)
            {
                // The RESID number is the last four characters, so "AA0037" gives 37;
                // short-circuit evaluation keeps the Substring call away from non-RESID values.
                if (descriptor.EvidenceType == ProFormaEvidenceType.Resid &&
                    int.TryParse(descriptor.Value.Substring(descriptor.Value.Length - 4, 4), out int id))
                {
                    modification = infoProvider.GetModification(new ModificationIdentifier("RESID", id));
                }
                else
                {
                    // A RESID accession whose last four characters do not parse also arrives here
                    // and throws NotSupportedException, as does any evidence type other than
                    // Unimod or PSI-MOD.
                    var modificationSetId = descriptor.EvidenceType switch
                    {
                        ProFormaEvidenceType.Unimod => "Unimod",
                        ProFormaEvidenceType.PsiMod => "PSI-MOD",
                        _ => throw new NotSupportedException($"Modification set {descriptor.EvidenceType} not supported."),
                    };

                    // The number after the last colon is used; a value with no colon is parsed
                    // whole, so "35" and "UNIMOD:35" both give 35.
                    if (int.TryParse(descriptor.Value.Split(':').Last(), out var unimodId))
                    {
                        var modId = new ModificationIdentifier(modificationSetId, unimodId);
                        modification = infoProvider.GetModification(modId);
                    }
                    else
                    {
                        throw new ProFormaProteoformConversionException($"Error parsing ProForma mod: {descriptor.Value}");
                    }
                }
            }
            // Only supporting "decimal" masses for now?
            else if (descriptor.Key == ProFormaKey.Mass && double.TryParse(descriptor.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double customModMass))
            {
                // The mass is parsed with the invariant culture and float style, so "+15.9949"
                // parses; a Mass value that does not parse is not handled by the Formula branch
                // and reaches the final throw.
                modification = new CustomMassModification(customModMass, info);
            }
            else if (descriptor.Key == ProFormaKey.Formula)
            {
                // The formula text is parsed against the provider's elements, and the info text
                // travels with the custom modification.
                modification = new CustomFormulaModification(ChemicalFormula.ParseString(descriptor.Value, infoProvider), info);
            }
            else
            {
                // Reached for any key not handled above or for an unparsable mass.
                throw new ProFormaProteoformConversionException($"Error parsing ProForma mod: {descriptor.Value}");
            }

            return modification;
        }

        public static IList<IIndexedModification> GetIndexedModifications(this ProFormaTag tag, ICoreInformationProvider infoProvider, IProteoformModificationLookup modificationLookup = null)
        {
            // At most one modification is ever added, so the capacity is only a size hint.
            List<IIndexedModification> modifications = new List<IIndexedModification>(tag.Descriptors.Count);

            // Check for info.
            (var info, var descriptor) = GetTagDescriptors(tag.Descriptors);

            // A tag with no accession, short, formula or mass descriptor, such as one holding only
            // Info, yields an empty list instead of throwing.
            if (descriptor != null)
            {
                IModification modification = GetModification(descriptor, infoProvider, modificationLookup, info);

                // The range check runs after resolution, so an unresolvable modification on a
                // range tag reports the resolution error first.
                if (tag.ZeroBasedEndIndex != tag.ZeroBasedStartIndex)
                {
                    throw new ProFormaProteoformConversionException("Modifications with range indices are not supported.");
                }
                // Only single-position tags reach this point; the start index is the residue
                // index.
                modifications.Add(new IndexedModification(modification, tag.ZeroBasedStartIndex));
            }

            // Info descriptors are attached to the chosen modification as text rather than
            // becoming modifications of their own.
            return modifications;
        }

        private static (string, ProFormaDescriptor) GetTagDescriptors(IList<ProFormaDescriptor> descriptors)
        {
            // Info comes from the first Info descriptor whatever descriptor is chosen below; it is
            // null when there is none.
            var info = descriptors.FirstOrDefault(x => x.Key == ProFormaKey.Info)?.Value;

            // Accession and Short descriptors take priority, so a tag holding both "+16" as Mass
            // and "UNIMOD:35" as Accession resolves through the accession.
            var accessionDescriptor = descriptors.FirstOrDefault(x => x.Key == ProFormaKey.Accession || x.Key == ProFormaKey.Short);

            if (accessionDescriptor != null)
            {
                return (info, accessionDescriptor);
            }

            // Formula is the next choice, ahead of mass; within each key the first matching
            // descriptor in list order wins.
            var residueDescriptor = descriptors.FirstOrDefault(x => x.Key == ProFormaKey.Formula);

            if (residueDescriptor != null)
            {
                return (info, residueDescriptor);
            }


            // Mass is the last choice, used only when no accession, short or formula descriptor
            // exists.
            var massDescriptor = descriptors.FirstOrDefault(x => x.Key == ProFormaKey.Mass);

            if (massDescriptor != null)
            {
                return (info, massDescriptor);
            }

            // A null descriptor tells the caller that the tag carries nothing to resolve.
            return (info, null);
        }

        private static IList<IIndexedModification> GetIndexedModifications(this ProFormaTagGroup tagGroup, ICoreInformationProvider infoProvider, IProteoformModificationLookup modificationLookup = null)
        {
            // One entry is produced per member, so the capacity matches the final count.
            List<IIndexedModification> modifications = new List<IIndexedModification>(tagGroup.Members.Count);

            // The group itself is passed as the descriptor, so the modification is resolved once,
            // with no info text, and the same instance is placed at every member index.
            IModification modification = GetModification(tagGroup, infoProvider, modificationLookup);
            foreach (var member in tagGroup.Members)
            {
                // Every member must cover a single residue; one range member makes the whole group
                // throw.
                if (member.ZeroBasedEndIndex != member.ZeroBasedStartIndex)
                {
                    throw new ProFormaProteoformConversionException("Modifications with range indices are not supported.");
                }

                modifications.Add(new IndexedModification(modification, member.ZeroBasedStartIndex));
            }

            return modifications;
        }

        #endregion

        #region TDPP Hacking

        /// <summary>
        /// Get an array of residues with modifications.
        /// TDPP code is apparently too convoluted.
        /// </summary>
        /// <param name="chemicalProteoform"></param>
        /// <param name="infoProvider"></param>
        /// <returns></returns>
        public static IResidue[] GetResidues(this IChemicalProteoform chemicalProteoform, ICoreInformationProvider infoProvider)
        {
            // Builds one residue per sequence character; terminal modifications are not applied to
            // the array.
            IResidue[] residues = new IResidue[chemicalProteoform.Sequence.Length];

            for (int i = 0; i < chemicalProteoform.Sequence.Length; i++)
            {
                // Residue lookup goes through the provider, as in the mass and formula methods.
                IResidue residue = infoProvider.GetResidue(chemicalProteoform.Sequence[i]);
                residues[i] = residue;
            }

            // Null entries, and entries whose TryGetModification fails, leave the plain residue in
            // place. Two modifications at one index nest, the second wrapping the already wrapped
            // residue. An index outside the sequence throws.
            if (chemicalProteoform.Modifications != null)
            {
                foreach (IIndexedModificationIdentifier indexedMod in chemicalProteoform.Modifications)
                {
                    if (indexedMod != null && ((IModificationIdentifier)indexedMod).TryGetModification(out IModification mod) == true)
                    {
                        // This gets the modification from the original IIndexedModification object -- the actual mod, not the mod ID.
                        residues[indexedMod.Index] = new ModifiedResidue(residues[indexedMod.Index], mod);
                    }
                }
            }

            // The array has exactly the sequence length, so its indices match the modification
            // indices.
            return residues;
        }

        public static double GetAverageMass(this IIsotopicDistribution distribution)
        {
            // Sums mass times intensity with no division, so the result is a weighted mean only
            // when the intensities add up to 1; an empty distribution gives 0.
            double average = 0.0;
            // The loop assumes Masses and Intensities each hold at least Length entries in
            // matching order.
            for (int i = 0; i < distribution.Length; i++)
            {
                // Masses 100 and 101 with intensities 0.6 and 0.4 give 60 + 40.4 = 100.4.
                average += distribution.Masses[i] * distribution.Intensities[i];
            }

            return average;
        }

        #endregion

        #region Private

        private static ProFormaEvidenceType GetEvidenceType(IModificationIdentifier mod)
        {
            // Matches set ids case-sensitively; "DeltaM" is grouped with the custom sets, and any
            // other id throws, which GetProFormaDescriptor passes on to its caller.
            var evidenceType = mod.ModificationSetId switch
            {
                "PSI-MOD" => ProFormaEvidenceType.PsiMod,
                "Unimod" => ProFormaEvidenceType.Unimod,
                "CustomFormula" or "CustomMass" or "DeltaM" => ProFormaEvidenceType.None,
                "RESID" => ProFormaEvidenceType.Resid,
                _ => throw new NotSupportedException("Modification set not supported."),
            };

            return evidenceType;
        }

        /// <summary>
        /// Returns the index of each N that begins an N-X-S or N-X-T pattern whose middle residue
        /// is not P.
        /// </summary>
        public static ICollection<int> GetNGlycanMotifIndices(string sequence)
        {
            // The list is created on the first match, so a sequence with no motif, including an
            // empty one, returns null, not an empty list.
            List<int> glycoAttachmentIndices = null;
            for (int i = 0; i < sequence.Length; i++)
            {
                // Overlapping motifs are all found: "NNST" yields 0 and 1.
                if (sequence[i] == 'N')
                {
                    // j is the third motif position; an N in the last two positions can never
                    // match.
                    var j = i + 2;

                    // Checking j first keeps both i + 1 and j in range. For "ANGSNPT", index 1
                    // matches (G, then S) and index 4 fails because its next residue is P, giving
                    // [1].
                    if (j < sequence.Length && sequence[i + 1] != 'P' && (sequence[j] == 'S' || sequence[j] == 'T'))
                    {
                        if (glycoAttachmentIndices == null) { glycoAttachmentIndices = new List<int>(); }
                        glycoAttachmentIndices.Add(i);
                    }
                }
            }

            // Callers must handle null as well as a list of zero-based N indices.
            return glycoAttachmentIndices;
        }

        #endregion
    }
}
