/*
 * Builds protein entries and their isoforms from parsed UniProt XML or FASTA records. For UniProt,
 * GetFeatureList first converts raw features to zero-based protein features, mapping PTM
 * descriptions to modifications and recording unmappable ones as error strings.
 * CleanAndValidateProteinEntry then rejects bad sequences and prunes features. Each isoform is
 * derived from the canonical sequence by applying the features its FeatureIds name, while the
 * other features are moved or dropped to match. EnsureInitialMethionine optionally prepends a
 * methionine and shifts features along, and FASTA records yield a single canonical isoform with no
 * features attached by this code.
 */
using Welveza.Biochemistry;
using Welveza.IO.UniProt;
using Welveza.Proteomics;
using Welveza.Search;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;

namespace Welveza.IO
{
    /// <summary>
    /// Factory for creating <see cref="ProteinEntry"/> objects.
    /// </summary>
    public static class ProteinEntryFactory
    {
        public static IProteinEntryInfo Create(UniProtEntry entry, ICoreInformationProvider informationProvider, IUniprotModificationMapper mapper, bool ensureInitialMethionine = false)
        {
            ICollection<string> errorCollection = null;
            // errorCollection stays null until GetFeatureList records a problem, which keeps
            // feature errors non-fatal for the entry.
            var allFeatures = GetFeatureList(entry, mapper, informationProvider, ref errorCollection);
            var sequence = entry.Sequence;

            if (sequence == null || entry.Id == null)
                throw new TopDownException("UniProt entry must have Id and Sequence.");

            // The cleanup changes allFeatures in place (it is a List), removing near-full-length
            // cleavage features and single-position disulfide bonds before any isoform uses them.
            CleanAndValidateProteinEntry(ref sequence, entry.Accession, allFeatures);

            // Where is lazy, so this is evaluated at each isoform's copy below and sees
            // allFeatures as it is after the cleanup above.
            var allButIsoFeatures = allFeatures.Where(x => x.Type != ProteinFeatureType.UniprotIsoformSequenceDifference);
            var primaryAccession = entry.Accession;

            // Gives an entry with no listed isoforms one canonical isoform under the primary
            // accession; this changes the entry object that was passed in.
            if (entry.Isoforms.Count == 0)
                entry.Isoforms.Add(new UniProtIsoform() { Id = primaryAccession, Name = string.Empty, IsDisplaySequence = true });

            // Gene names are joined with ';', so genes "ABC" and "DEF" give "ABC;DEF", and no
            // genes give an empty string.
            var gene = string.Join(";", entry.Genes.Select(x => x.PrimaryName));
            var name = entry.RecommendedName.Full ?? entry.SubmittedName.Full;

            if (name == null)
                throw new TopDownException("UniProt entry must have a description.");

            var proteinEntry = new ProteinEntry(primaryAccession, gene, name, entry.Organism.TaxonId);
            // The error list is attached only when it is non-empty; otherwise the info carries
            // null.
            var info = new ProteinEntryInfo(proteinEntry, errorCollection != null && errorCollection.Any() ? errorCollection : null);

            // Add GO and dbSNP cross references
            foreach (var xref in entry.DatabaseReferences)
            {
                if (xref.Id == null) continue;

                if (xref.Type == "GO" || xref.Type == "dbSNP")
                    proteinEntry.AddCrossReference(xref.Type, xref.Id);
            }

            // Add isoforms
            foreach (var isoform in entry.Isoforms)
            {
                // A non-canonical isoform with no feature ids has nothing that sets it apart from
                // the canonical sequence, so it is skipped.
                if (!isoform.IsDisplaySequence && isoform.FeatureIds.Count == 0) continue;

                bool add = true;

                var isoformFeatureIds = isoform.FeatureIds;
                // These are the features the isoform names, applied to the sequence below; all
                // remaining features come from allButIsoFeatures.
                var isoformFeatures = new List<IProteinFeature>(allFeatures.Where(x => isoformFeatureIds.Contains(x.FeatureId)));

                // Create a copy to manipulate. This is very important.
                var isoSequence = sequence;
                var isoFeatures = new List<IProteinFeature>(allButIsoFeatures);
                // Features restricted to another isoform are dropped; unrestricted ones and those
                // restricted to this isoform stay.
                isoFeatures.RemoveAll(x => !string.IsNullOrEmpty(x.IsoformAccessionFilter) && x.IsoformAccessionFilter != isoform.Id);

                var shift = 0;
                var shiftedList = new List<IProteinFeature>();

                // Replacements are applied in start order to a sequence that shrinks or grows, so
                // each feature is shifted by the net length change of all earlier ones. Example:
                // replacing indexes 10–14 with "AB" adds 5 − 2 = 3 to shift, so a later feature at
                // index 30 is passed ShiftLeft(3).
                foreach (var nextFeature in isoformFeatures.OrderBy(x => x.StartIndex))
                {
                    shiftedList.Add(nextFeature.ShiftLeft(shift));
                    shift += (nextFeature.EndIndex - nextFeature.StartIndex + 1 - nextFeature.ReplacementSequence.Length);
                }

                try
                {
                    foreach (var feature in shiftedList)
                    {
                        // A change at index 0 alters the N-terminus; clearing add keeps the
                        // methionine step below from running for this isoform.
                        if (feature.StartIndex == 0)
                            add = false;

                        // Remove followed by Insert replaces the span with ReplacementSequence; an
                        // empty replacement is a plain deletion.
                        isoSequence = isoSequence.Remove(feature.StartIndex, feature.EndIndex - feature.StartIndex + 1);
                        isoSequence = isoSequence.Insert(feature.StartIndex, feature.ReplacementSequence);
                        // This is the net number of residues lost at this step, and it is negative
                        // when the replacement is longer than the span.
                        var localShift = feature.EndIndex - feature.StartIndex + 1 - feature.ReplacementSequence.Length;

                        // Unrestricted features that collide with the replaced span no longer
                        // describe valid residues, so they are removed.
                        isoFeatures.RemoveAll(x => string.IsNullOrEmpty(x.IsoformAccessionFilter) && x.CollidesWith(feature));

                        for (int i = 0; i < isoFeatures.Count; i++)
                        {
                            var testFeature = isoFeatures[i];
                            if (string.IsNullOrEmpty(testFeature.IsoformAccessionFilter))
                            {
                                // Features wholly after the replaced span move left by localShift.
                                // Features that end after it but do not start after it only have
                                // their end moved. Features restricted to an isoform keep their
                                // given positions.
                                if (testFeature.StartIndex > feature.EndIndex)
                                    isoFeatures[i] = testFeature.ShiftLeft(localShift);
                                else if (testFeature.EndIndex > feature.EndIndex)
                                    isoFeatures[i] = testFeature.ShiftEndLeft(localShift);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while applying replacements, such as a span outside the
                    // sequence, skips only this isoform after writing a message to the console.
                    Console.WriteLine("Can't process isoform: {0}", e.Message);
                    continue;
                }

                if (isoform.Id == null || isoform.Name == null)
                    throw new TopDownException("UniProt isoform must have an Id and Name.");

                var isoformSequence = isoSequence;
                // The character checks and feature pruning run again for the isoform. An
                // InvalidSequenceException here escapes Create, and ProteinDatabaseParser then
                // drops the whole entry.
                CleanAndValidateProteinEntry(ref isoformSequence, isoform.Id, isoFeatures);

                // The net effect is that a leading M is added, with isoFeatures shifted right by
                // one, only when ensureInitialMethionine is set, no change touched index 0, and
                // the sequence does not already begin with M.
                if ((!add && isoformSequence.StartsWith("M")) || (ensureInitialMethionine & add))
                    EnsureInitialMethionine(ref isoFeatures, ref isoformSequence);

                var proteinIsoform = new ProteinIsoform(isoform.Id, proteinEntry, isoform.Name, isoformSequence)
                {
                    Features = isoFeatures,
                    IsCanonical = isoform.IsDisplaySequence
                };

                if (!isoform.IsDisplaySequence)
                {
                    proteinIsoform.IsAlternateIsoform = true;
                    // Uses isoSequence, the isoform's sequence before the methionine step, and
                    // tests whether it occurs within the canonical sequence.
                    proteinIsoform.IsSubsequence = sequence.Contains(isoSequence);
                }

                proteinEntry.Isoforms.Add(proteinIsoform);
            }

            return info;
        }

        /// <summary>
        /// FASTA records supply no features and no gene. The id falls back to the description when
        /// the accession is missing, and the single isoform shares that id.
        /// </summary>
        public static IProteinEntryInfo Create(FastaSequenceEntry entry, bool ensureInitialMethionine = false)
        {
            var sequence = entry.Sequence;
            // With null features, only the character checks and uppercasing run.
            CleanAndValidateProteinEntry(ref sequence, entry.AccessionNumber, null);

            var id = entry.AccessionNumber ?? entry.Description;

            var proteinEntry = new ProteinEntry(id, string.Empty, entry.Description, null);

            if (ensureInitialMethionine)
            {
                var features = new List<IProteinFeature>();
                // The local list is empty, so only the sequence gains a leading M, and the list is
                // then discarded.
                EnsureInitialMethionine(ref features, ref sequence);
            }

            var proteinIsoform = new ProteinIsoform(id, proteinEntry, entry.Description, sequence)
            {
                IsCanonical = true
            };

            proteinEntry.Isoforms.Add(proteinIsoform);

            return new ProteinEntryInfo(proteinEntry, null);
        }

        private static void CleanAndValidateProteinEntry(
            ref string sequence,
            string accession,
            ICollection<IProteinFeature> allFeatures)
        {
            // Order matters here: non-letters fail first, then lowercase is uppercased, so a
            // lowercase 'x' is still rejected by the X/B/Z test below.
            if (!sequence.All(char.IsLetter))
                throw new InvalidSequenceException(accession + " or one of its isoforms contains a sequence that contains a non-letter.");

            if (!sequence.All(char.IsUpper))
                sequence = sequence.ToUpper();

            var match = System.Text.RegularExpressions.Regex.Match(sequence, "[XBZ]");
            if (match.Success)
                throw new InvalidSequenceException($"{accession} contains an invalid character (X, B, or Z) at position {match.Index + 1}.");

            if (allFeatures == null || !allFeatures.Any())
                return;

            // Replacement sequences are checked too, because they are spliced into isoform
            // sequences.
            if (allFeatures.Where(x => x.ReplacementSequence != null && System.Text.RegularExpressions.Regex.IsMatch(x.ReplacementSequence, "[XBZ]")).Any())
                throw new InvalidSequenceException("Features of entry " + accession + " contain invalid characters (X, B, or Z).");

            var toRemove = new List<IProteinFeature>();
            var length = sequence.Length;
            foreach (var feature in allFeatures)
            {
                var featureLength = feature.EndIndex - feature.StartIndex + 1;

                // Removes cleavage-type features that cover nearly the whole sequence, and
                // disulfide bonds from a residue to itself. Example: for length 100, indexes 0–98
                // give featureLength 99 ≥ 99, so the feature is removed. Removal waits until after
                // the loop because a collection cannot be changed while it is being enumerated.
                if ((ProteinFeature.IsEndogenousCleavage(feature.Type) && featureLength >= length - 1)
                    || (feature.Type == ProteinFeatureType.DisulfideBond && feature.StartIndex == feature.EndIndex))
                    toRemove.Add(feature);
            }
            
            foreach (var feature in toRemove)
                allFeatures.Remove(feature);
        }

        /// <summary>
        /// Works by ref: the caller's sequence and list variables are replaced, not modified. Null
        /// or empty feature lists are left as they are.
        /// </summary>
        private static void EnsureInitialMethionine(ref List<IProteinFeature> features, ref string sequence)
        {
            if (!sequence.StartsWith("M"))
            {
                sequence = "M" + sequence;
                if (features?.Count > 0)
                    features = new List<IProteinFeature>(features.Select(x => x.ShiftRight(1)));
            }
        }

        private static List<IProteinFeature> GetFeatureList(
            UniProtEntry entry,
            IUniprotModificationMapper mapper,
            ICoreInformationProvider informationProvider,
            ref ICollection<string> errorCollection)
        {
            List<IProteinFeature> features = new List<IProteinFeature>();
            HashSet<string> duplicateFeatures = new HashSet<string>();

            foreach (var feature in entry.Features)
            {
                // Features that lack either position, or have a negative one, are skipped without
                // recording an error.
                if (!feature.StartPosition.HasValue || feature.StartPosition < 0 || !feature.EndPosition.HasValue || feature.EndPosition < 0)
                    continue;

                // UniProt begins with 1.
                int start = feature.StartPosition.Value - 1;
                // Example: UniProt positions 5–7 become indexes 4–6.
                int end = feature.EndPosition.Value - 1;

                if (feature.Type == UniprotFeatureType.InitialMethionine)
                {
                    // Initial methionine features are not used.
                }
                else if (feature.Type == UniprotFeatureType.ModifiedResidue || feature.Type == UniprotFeatureType.Lipid || feature.Type == UniprotFeatureType.ModifiedResidueAccession)
                {
                    // Attempt to map the PTM to an MS modification
                    if (string.IsNullOrEmpty(feature.Description))
                    {
                        // The list is created only on the first error, so entries without problems
                        // keep a null collection.
                        if (errorCollection == null)
                            errorCollection = new List<string>();

                        errorCollection.Add("Invalid feature on entry " + entry.Accession + ". Feature does not contain description.");
                        continue;
                    }

                    IModificationIdentifier identifier = null;
                    // Accession-typed features parse their Accession, while others look up the
                    // description through the mapper. A null Accession leaves identifier null,
                    // which is reported below.
                    if (feature.Type == UniprotFeatureType.ModifiedResidueAccession)
                    {
                        if (feature.Accession != null)
                            identifier = ProteomicsUtilityExtended.CreateModificationIdentifierFromProformaAccession(feature.Accession);
                    }
                    else
                    {
                        identifier = mapper.GetModificationByIdentifier(feature.Description);
                    }

                    if (identifier == null)
                    {
                        if (errorCollection == null)
                            errorCollection = new List<string>();

                        errorCollection.Add("Invalid feature on entry " + entry.Accession + ". Feature cannot be mapped or parsed.");
                        continue;
                    }

                    IModification modification = null;
                    try
                    {
                        // Only ModificationNotFoundException becomes a recorded error; any other
                        // exception from the provider propagates.
                        modification = informationProvider.GetModification(identifier);
                    }
                    catch (ModificationNotFoundException)
                    {
                        if (errorCollection == null)
                            errorCollection = new List<string>();

                        errorCollection.Add($"Invalid feature on entry {entry.Accession}. Could not find modification for {identifier}.");
                        continue;
                    }

                    var modFormula = modification.GetChemicalFormula();

                    // An acetylation (C2H2O) on one of the first two residues is skipped.
                    if (start <= 1)
                        if (end <= 1)
                            if (object.Equals(modFormula, ChemicalFormula.ParseString("C2H2O".AsSpan(), informationProvider)))
                                continue;

                    // Each PTM spans one residue at start. Identifiers from any other modification
                    // set are dropped without recording an error.
                    IProteinFeature f;

                    if (identifier.ModificationSetId == "RESID")
                        f = ProteinFeature.CreatePtm(start, "RESID", identifier.ModificationId, 1, feature.IsoformAccessionFilter, feature.IsAlwaysPresent);
                    else if (identifier.ModificationSetId == "PSI-MOD")
                        f = ProteinFeature.CreatePtm(start, "PSI-MOD", identifier.ModificationId, 1, feature.IsoformAccessionFilter, feature.IsAlwaysPresent);
                    else if (identifier.ModificationSetId == "Unimod")
                        f = ProteinFeature.CreatePtm(start, "Unimod", identifier.ModificationId, 1, feature.IsoformAccessionFilter, feature.IsAlwaysPresent);
                    else
                        continue;

                    // A key such as "Unimod:21@4" keeps only the first of several identical
                    // modifications at the same index.
                    var dupKey = $"{f.ModificationSetId}:{f.ModificationId}@{f.StartIndex}";

                    if (!duplicateFeatures.Contains(dupKey))
                    {
                        duplicateFeatures.Add(dupKey);
                        features.Add(f);
                    }
                }
                else if (feature.Type == UniprotFeatureType.SpliceVariant) // Variant isoform
                {
                    // An empty Variation becomes an empty replacement, which the isoform step
                    // treats as deleting the span. The feature Id is kept so that isoform
                    // FeatureIds can select this feature.
                    if (!string.IsNullOrEmpty(feature.Variation))
                        features.Add(ProteinFeature.CreateVariant(feature.Id, start, end, feature.Variation, feature.IsoformAccessionFilter));
                    else
                        features.Add(ProteinFeature.CreateVariant(feature.Id, start, end, string.Empty, feature.IsoformAccessionFilter));
                }
                else if (feature.Type == UniprotFeatureType.SequenceVariant)
                {
                    // Sequence variants become SNP features and follow the same empty-replacement
                    // rule.
                    if (!string.IsNullOrEmpty(feature.Variation))
                        features.Add(ProteinFeature.CreateSnp(start, end, feature.Variation, feature.IsoformAccessionFilter));
                    else
                        features.Add(ProteinFeature.CreateSnp(start, end, string.Empty, feature.IsoformAccessionFilter));
                }
                else if (feature.Type == UniprotFeatureType.Signal)
                {
                    // Each range feature maps to the ProteinFeatureType of the same name and keeps
                    // its UniProt type name and description.
                    features.Add(ProteinFeature.CreateRangeProteinFeature(start, end, ProteinFeatureType.Signal, feature.Type.ToString(), feature.Description, feature.IsoformAccessionFilter));
                }
                else if (feature.Type == UniprotFeatureType.Propep)
                {
                    features.Add(ProteinFeature.CreateRangeProteinFeature(start, end, ProteinFeatureType.Propep, feature.Type.ToString(), feature.Description, feature.IsoformAccessionFilter));
                }
                else if (feature.Type == UniprotFeatureType.Transit)
                {
                    features.Add(ProteinFeature.CreateRangeProteinFeature(start, end, ProteinFeatureType.Transit, feature.Type.ToString(), feature.Description, feature.IsoformAccessionFilter));
                }
                else if (feature.Type == UniprotFeatureType.Chain)
                {
                    features.Add(ProteinFeature.CreateRangeProteinFeature(start, end, ProteinFeatureType.Chain, feature.Type.ToString(), feature.Description, feature.IsoformAccessionFilter));
                }
                else if (feature.Type == UniprotFeatureType.Peptide)
                {
                    features.Add(ProteinFeature.CreateRangeProteinFeature(start, end, ProteinFeatureType.Peptide, feature.Type.ToString(), feature.Description, feature.IsoformAccessionFilter));
                }
                else if (feature.Type == UniprotFeatureType.DisulfideBond)
                {
                    features.Add(ProteinFeature.CreateRangeProteinFeature(start, end, ProteinFeatureType.DisulfideBond, feature.Type.ToString(), feature.Description, feature.IsoformAccessionFilter));
                }
                else if (feature.Type == UniprotFeatureType.ModifiedResidueCustomMass)
                {
                    // Custom mass and formula features pass their description and Id to the
                    // ProteinFeature factories unchanged.
                    features.Add(ProteinFeature.CreateCustomModificationMass(start, end, feature.Description, feature.IsoformAccessionFilter, feature.IsAlwaysPresent, feature.Id));
                }
                else if (feature.Type == UniprotFeatureType.ModifiedResidueCustomFormula)
                {
                    features.Add(ProteinFeature.CreateCustomModificationChemicalFormula(start, end, feature.Description, informationProvider, feature.IsoformAccessionFilter, feature.IsAlwaysPresent, feature.Id));
                }
            }

            // Feature types not handled above, including initial methionine, are left out of the
            // list.
            return features;
        }
    }
}
