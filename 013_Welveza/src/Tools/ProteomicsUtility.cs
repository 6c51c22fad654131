/*
 * Gathers static proteomics helpers for converting between m/z and mass, estimating charge,
 * measuring mass error, mapping between sequence and cleavage indices, sorting and combining
 * masses, counting proteoforms and naming fragment ions. CreateHashFromModifications and
 * CreateModificationsFromHash share one text layout: entries of the form "setId:value@index"
 * joined by '|'. The parser depends on exactly that layout. Reading a CustomFormula entry uses an
 * element provider that is built once, lazily, and shared by every call. The other methods hold no
 * state.
 */
using System.Runtime.CompilerServices;
using System.Text;
using TopDownProteomics;
using Welveza.Proteomics;
using Welveza.SpectralProcessing;
using Welveza.Biochemistry;
using Welveza.MassSpectrometry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using Welveza.Search;

namespace Welveza.Tools
{
    /// <summary>
    /// Proteomics utilities.
    /// </summary>
    public static class ProteomicsUtility
    {
        // The elements that a CustomFormula key's formula text is read back with.
        private static readonly Lazy<IElementProvider> EmbeddedElements = new(InMemoryCoreInformationProvider.CreateFromEmbedded);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ConvertMzToMass(double mz, int charge, double chargeCarrier = 1.007276466)
            => TopDownProteomics.Utility.ConvertMzToMass(mz, charge, chargeCarrier);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ConvertMassToMz(double mass, int charge, double chargeCarrier = 1.007276466)
            => TopDownProteomics.Utility.ConvertMassToMz(mass, charge, chargeCarrier);

        /// <summary>
        /// Solves mz = mass / z + carrier for z, giving mass / (mz - carrier), or mz + carrier for
        /// negative ions. The result is not rounded: mass 1000 with mz 501.007276466 gives 2.0. An
        /// mz equal to the carrier divides by zero.
        /// </summary>
        public static double FindCharge(double mass, double mz, bool isPositiveCharge = true)
        {
            return isPositiveCharge
                ? mass / (mz - 1.007276466)
                : mass / (mz + 1.007276466);
        }

        public static MassDifference GetMassDifference(double theoreticalMass, double observedMass)
        {
            // The first value is observed minus theoretical in mass units, and the second is the
            // same difference in parts per million of the theoretical mass. Theoretical 1000 with
            // observed 1000.01 gives 0.01 and 10 ppm. A theoretical mass of zero gives an infinite
            // or NaN ppm value.
            return new MassDifference(observedMass - theoreticalMass,
                (observedMass - theoreticalMass) * 1_000_000 / theoreticalMass);
        }

        public static string CreateHashFromModifications(IEnumerable<IIndexedModificationIdentifier>? modifications)
        {
            // Both null and empty input give an empty string, because an empty array never enters
            // the loop.
            if (modifications is not null)
            {
                IIndexedModificationIdentifier[] indexedModifications = modifications.ToArray();

                // Sorting by the elements' default comparison makes the string independent of
                // input order, so the same set of modifications always yields the same text.
                Array.Sort(indexedModifications);

                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < indexedModifications.Length; i++)
                {
                    IIndexedModificationIdentifier item = indexedModifications[i];

                    if (item.TryGetModification(out IModification? mod) &&
                        mod is CustomMassModification massMod)
                    {
                        // Custom mass modifications store their monoisotopic delta mass, which the
                        // parser reads back as a double.
                        builder.Append($"{item.ModificationSetId}:{massMod.GetDeltaMass(MassType.Monoisotopic)}@{item.Index}");
                    }
                    else if (item.TryGetModification(out IModification? mod2) && 
                        mod2 is CustomFormulaModification formulaMod)
                    {
                        // The formula text is written here so the parser can rebuild it with
                        // ChemicalFormula.ParseString.
                        builder.Append($"{item.ModificationSetId}:{ChemistryUtility.GetChemicalFormulaString(formulaMod.CustomFormula)}@{item.Index}");
                    }
                    else
                    {
                        // For any other set the parser reads this text as a number and truncates
                        // it to an int id.
                        builder.Append($"{item.ModificationSetId}:{item.ModificationId}@{item.Index}");
                    }

                    // The separator goes only between entries, so Split('|') in the parser yields
                    // exactly one item per modification.
                    if (i != indexedModifications.Length - 1)
                    {
                        builder.Append("|");
                    }
                }

                return builder.ToString();
            }

            return string.Empty;
        }

        public static IEnumerable<IIndexedModificationIdentifier> CreateModificationsFromHash(string hashCode)
        {
            // Null or empty input gives an empty sequence, the same as the writer's output for no
            // modifications.
            if (hashCode is null || string.IsNullOrEmpty(hashCode))
            {
                return [];
            }

            var modifications = new List<IIndexedModificationIdentifier>();

            string[] items = hashCode.Split('|');

            for (int i = 0; i < items.Length; i++)
            {
                // Only the first ':' and the first '@' are used. For "CustomMass:14.01@3", idIndex
                // is 10 and atIndex is 16, giving the set "CustomMass", the text "14.01" and the
                // index 3.
                int idIndex = items[i].IndexOf(":", StringComparison.Ordinal);
                int atIndex = items[i].IndexOf("@", StringComparison.Ordinal);

                int index = Convert.ToInt32(items[i].Substring(atIndex + 1));
                string modSetId = items[i].Substring(0, idIndex);
                string text = items[i].Substring(idIndex + 1, atIndex - idIndex - 1);
                // The text between ':' and '@' is a formula for the CustomFormula set. Otherwise it
                // is read as a double. It becomes a mass for CustomMass and DeltaM sets and is
                // truncated to an integer id for any other set.
                double massToInt = modSetId == "CustomFormula" ? 0 : Convert.ToDouble(text);

                IModificationIdentifier modificationIdentifier = modSetId switch
                {
                    "CustomMass" => new CustomMassModification(massToInt),
                    "DeltaM" => new DeltaMModification(massToInt),
                    "CustomFormula" => new CustomFormulaModification(ChemicalFormula.ParseString(text, EmbeddedElements.Value)),
                    _ => new ModificationIdentifier(modSetId, (int)massToInt)
                };

                // Each rebuilt entry receives 1.0 as its third constructor argument, whatever the
                // original entry held.
                modifications.Add(new IndexedModificationIdentifier(modificationIdentifier, index, 1.0));
            }

            return modifications;
        }

        /// <summary>
        /// Carries out sequence index conversion to a corresponding ion-number.
        /// </summary>
        /// <param name="sequenceIndex"></param>
        /// <param name="sequenceLength"></param>
        /// <param name="terminus"></param>
        /// <returns></returns>
        public static int ConvertSequenceIndexToIonNumber(int sequenceIndex, int sequenceLength, Terminus terminus)
        {
            // N-terminal ions count up from the start and C-terminal ions count back from the end.
            // For a length of 10 and index 3, the N ion number is 4 and the C ion number is 7.
            if (terminus == Terminus.N)
                return sequenceIndex + 1;
            else
                return sequenceLength - sequenceIndex;
        }

        /// <summary>
        /// Converts zero-based sequence index to corresponding cleavage-table index.
        /// </summary>
        /// <param name="sequenceIndex"></param>
        /// <param name="terminus"></param>
        /// <returns></returns>
        public static int ConvertSequenceIndexToCleavageIndex(int sequenceIndex, Terminus terminus)
        {
            // Every terminus except C shifts the index up by one.
            // ConvertCleavageIndexToSequenceIndex undoes this exactly, so a round trip returns the
            // starting index.
            return terminus != Terminus.C
                ? sequenceIndex + 1
                : sequenceIndex;
        }

        /// <summary>
        /// Converts one-based cleavage-table index to zero-based sequence index.
        /// </summary>
        /// <param name="cleavageIndex"></param>
        /// <param name="terminus"></param>
        /// <returns></returns>
        public static int ConvertCleavageIndexToSequenceIndex(int cleavageIndex, Terminus terminus)
        {
            return terminus != Terminus.C ? cleavageIndex - 1 : cleavageIndex;
        }

        public static void SortByMass(this List<IInferredNeutralMass> neutralMasses)
        {
            // Sorts in place in ascending mass order. List.Sort is not stable, so entries with
            // equal masses may change their relative order.
            neutralMasses.Sort((IInferredNeutralMass x, IInferredNeutralMass y) => x.Mass.CompareTo(y.Mass));
        }

        public static void Sort(this List<IResidue> aminoAcids, MassType massType)
        {
            // Each comparison reads both masses again for the chosen mass type, so residues are
            // ordered by that type only.
            aminoAcids.Sort((x, y) => x.GetMass(massType).CompareTo(y.GetMass(massType)));
        }

        public static void Sort(this List<IDualMass> dualMasses, MassType massType)
        {
            dualMasses.Sort((x, y) => x.GetMass(massType).CompareTo(y.GetMass(massType)));
        }

        /// <summary>
        /// Strips the isoform accession of isoform marker.
        /// </summary>
        /// <param name="isoformAccession"></param>
        /// <returns></returns>
        public static string GetUniProtEntryAccession(string isoformAccession)
        {
            // Keeps only the text before the first '-', so "P12345-2" becomes "P12345". Input
            // without '-' is returned unchanged.
            if (isoformAccession is null)
            {
                throw new ArgumentNullException(nameof(isoformAccession));
            }

            if (!isoformAccession.Contains("-"))
            {
                return isoformAccession;
            }

            return isoformAccession.Substring(0, isoformAccession.IndexOf("-", StringComparison.Ordinal));
        }

        #region IDualMass manipulation

        /// <summary>
        /// Adds first dual mass to second dual mass.
        /// </summary>
        /// <param name="dualMass1"></param>
        /// <param name="dualMass2"></param>
        /// <returns>A new mass pair.</returns>
        public static IDualMass Add(this IDualMass dualMass1, IDualMass dualMass2)
        {
            // Each mass type is summed separately into a new MassPair, and neither input is
            // changed.
            double monoisotopicMass = dualMass1.GetMass(MassType.Monoisotopic) + dualMass2.GetMass(MassType.Monoisotopic);
            double averageMass = dualMass1.GetMass(MassType.Average) + dualMass2.GetMass(MassType.Average);

            return new MassPair(monoisotopicMass, averageMass);
        }

        /// <summary>
        /// Subtracts second dual mass from first dual mass.
        /// </summary>
        /// <param name="dualMass1"></param>
        /// <param name="dualMass2"></param>
        /// <returns>A new mass pair.</returns>
        public static IDualMass Subtract(this IDualMass dualMass1, IDualMass dualMass2)
        {
            double monoisotopicMass = dualMass1.GetMass(MassType.Monoisotopic) - dualMass2.GetMass(MassType.Monoisotopic);
            double averageMass = dualMass1.GetMass(MassType.Average) - dualMass2.GetMass(MassType.Average);

            return new MassPair(monoisotopicMass, averageMass);
        }

        /// <summary>
        /// Subtracts second mass from first dual mass.
        /// </summary>
        /// <param name="mass1"></param>
        /// <param name="mass2"></param>
        /// <returns>A new mass pair.</returns>
        public static IDualMass Subtract(this IDualMass mass1, IHasMass mass2)
        {
            // The mass2 argument only needs to supply a mass for each type, and the result is a
            // new pair.
            double monoisotopicMass = mass1.GetMass(MassType.Monoisotopic) - mass2.GetMass(MassType.Monoisotopic);
            double averageMass = mass1.GetMass(MassType.Average) - mass2.GetMass(MassType.Average);

            return new MassPair(monoisotopicMass, averageMass);
        }

        #endregion

        public static int GetProteoformCount(this ICandidateIsoformSequence sequence, int nTerminalModificationCount = 0, int cTerminalModificationCount = 0)
        {
            // Each site can be left unmodified or carry one of its listed modifications, so the
            // count is the product of (modifications at the site + 1). It is then multiplied by
            // the matching factor for each terminus.
            var possibleModCount = 1;

            // When PossibleModifications is null, only the terminal factors remain.
            if (sequence.PossibleModifications is not null)
            {
                var dict = new Dictionary<int, int>();

                // Possible modifications are grouped by index. If site 5 has two and site 9 has
                // one, the product is 3 × 2 = 6, and one N-terminal option doubles it to 12.
                foreach (IProteinFeature item in sequence.PossibleModifications)
                {
                    if (dict.ContainsKey(item.Index))
                    {
                        dict[item.Index]++;
                    }
                    else
                    {
                        dict[item.Index] = 1;
                    }
                }

                foreach (KeyValuePair<int, int> item in dict)
                {
                    possibleModCount *= item.Value + 1;
                }
            }

            return possibleModCount * (nTerminalModificationCount + 1) * (cTerminalModificationCount + 1);
        }

        public static double GetAveragineScaledIntensity(double maxIntensity, double scalingFactor, double yScale)
        {
            // The product of scalingFactor and yScale is divided by maxIntensity. A zero
            // maxIntensity gives an infinite or NaN result.
            return (scalingFactor * yScale) / maxIntensity;
        }

        public static string GetFragmentIonName(IIonType ionType, int fragmentLength)
        {
            // Puts the fragment length after the first character of the short name and appends any
            // remaining characters. With a short name "c" and length 5 this gives "c5". A null
            // value interpolates as an empty string.
            return $"{ionType.ShortName[0]}{fragmentLength}{(ionType.ShortName.Length > 1 ? ionType.ShortName.Substring(1) : null)}";
        }
    }
}
