/*
 * Describes one feature on a protein sequence, such as a variant, SNP, indel, PTM, disulfide bond,
 * range feature or custom mass or formula modification, spanning an inclusive 0-based StartIndex
 * to EndIndex. Static factories set the type and the fields that type uses, leaving the rest at
 * defaults. Type, indices and ModificationId have private setters, so outside code sets them only
 * through the factories or CloneWithDifferentIndexes. CompareTo orders features by position and
 * then modification id, and TryGetModification turns custom mass or formula features into
 * modification objects.
 */
using System;
using System.Globalization;
using Welveza.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Proteomics
{
    public class ProteinFeature : IProteinFeature
    {
        private int Id { get; set; }
        public string FeatureId { get; set; }
        public ProteinFeatureType Type { get; private set; }
        /// <summary>
        /// Alias of StartIndex, the position CompareTo sorts on.
        /// </summary>
        public int Index => StartIndex; // 0-indexed
        /// <summary>
        /// Both ends are inclusive: StartIndex 3 and EndIndex 5 give Length 3, and a single-residue
        /// feature gives 1.
        /// </summary>
        public int Length => EndIndex - StartIndex + 1;
        public int StartIndex { get; private set; } // 0-indexed
        public int EndIndex { get; private set; } // 0-indexed

        public string IsoformAccessionFilter { get; private set; }

        /// <summary>
        /// Besides replacement residues, custom mass and custom formula features keep their mass or
        /// formula text here, which TryGetModification parses.
        /// </summary>
        public string ReplacementSequence { get; set; }
        public string OriginalType { get; private set; }
        public string Description { get; set; }

        public string ModificationSetId { get; set; }
        public int ModificationId { get; private set; }
        public double PriorWeight { get; set; }

        public bool IsAlwaysPresent { get; set; }

        /// <summary>
        /// Set only by the custom formula factory; TryGetModification needs it to parse the formula
        /// text.
        /// </summary>
        private ICoreInformationProvider InformationProvider { get; set; }


        /// <summary>
        /// Same as the next overload but leaves FeatureId null.
        /// </summary>
        public static ProteinFeature CreateVariant(int startIndex, int endIndex,
            string replacementSequence, string isoformAccessionFilter = null)
        {
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.Variant,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        public static ProteinFeature CreateVariant(string id, int startIndex, int endIndex,
            string replacementSequence, string isoformAccessionFilter = null)
        {
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.Variant,
                FeatureId = id,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        /// <summary>
        /// Single-residue SNP: start and end are the same index, and the isoform filter stays null.
        /// </summary>
        public static ProteinFeature CreateSnp(int index, string replacementAminoAcid)
        {
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.Snp,
                StartIndex = index,
                EndIndex = index,
                ReplacementSequence = replacementAminoAcid
            };
        }

        public static ProteinFeature CreateSnp(int startIndex, int endIndex, string replacementAminoAcid, 
            string isoformAccessionFilter = null)
        {
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.Snp,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementAminoAcid,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        /// <summary>
        /// Unlike the variant and SNP factories this takes no isoform filter, so it stays null.
        /// </summary>
        public static ProteinFeature CreateInDel(int startIndex, int endIndex, string replacementSequence)
        {
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.InDel,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence
            };
        }

        /// <summary>
        /// Shortcut for a PTM in the RESID set with prior weight 1.0, no isoform filter and
        /// IsAlwaysPresent false.
        /// </summary>
        public static ProteinFeature CreateResidPtm(int index, int resid)
        {
            return CreatePtm(index, "RESID", resid);
        }

        /// <summary>
        /// A two-argument call binds here rather than to the next overload, since C# prefers the
        /// candidate that needs no default arguments; both give the same feature.
        /// </summary>
        public static ProteinFeature CreatePtm(int index, IModificationIdentifier modification)
        {
            return CreatePtm(index, modification.ModificationSetId, modification.ModificationId);
        }

        public static ProteinFeature CreatePtm(int index, IModificationIdentifier modification,
            double priorWeight = 1.0, string isoformAccessionFilter = null, bool isAlwaysPresent = false)
        {
            return CreatePtm(index, modification.ModificationSetId, modification.ModificationId, priorWeight, isoformAccessionFilter, isAlwaysPresent);
        }

        /// <summary>
        /// Every PTM factory ends here: a single-position feature (start equals end) carrying the
        /// set id and numeric id that CompareTo and modification lookups use.
        /// </summary>
        public static ProteinFeature CreatePtm(int index, string modificationSetId, int modificationId,
            double priorWeight = 1.0, string isoformAccessionFilter = null, bool isAlwaysPresent = false)
        {
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.Ptm,
                StartIndex = index,
                EndIndex = index,
                ModificationSetId = modificationSetId,
                ModificationId = modificationId,
                PriorWeight = priorWeight,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent
            };
        }

        /// <summary>
        /// Generic factory for any feature type; no modification, replacement or prior weight
        /// values are set, so PriorWeight stays 0.
        /// </summary>
        public static ProteinFeature CreateRangeProteinFeature(int startIndex, int endIndex, ProteinFeatureType proteinFeatureType,
            string originalType = null, string description = null, string isoformAccessionFilter = null)
        {
            return new ProteinFeature()
            {
                Type = proteinFeatureType,
                StartIndex = startIndex,
                EndIndex = endIndex,
                OriginalType = originalType,
                Description = description,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        /// <summary>
        /// Spans startIndex to endIndex with no isoform filter and no modification fields.
        /// </summary>
        public static ProteinFeature CreateDisulfideBond(int startIndex, int endIndex, string originalType = null, string description = null)
        {
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.DisulfideBond,
                StartIndex = startIndex,
                EndIndex = endIndex,
                OriginalType = originalType,
                Description = description
            };
        }

        /// <param name="name">This is useful for storing some information about the modification.</param>
        public static ProteinFeature CreateCustomModificationMass(int startIndex, int endIndex,
            string customMass, string isoformAccessionFilter=null, bool isAlwaysPresent=false, string name=null)
        {
            // The mass stays text in ReplacementSequence and is parsed only in TryGetModification,
            // so text that is not a number is not caught here; ModificationSetId is fixed to
            // CustomMass and the name goes to Description.
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.CustomModificationMass,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = customMass,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent,
                ModificationSetId = "CustomMass",
                Description = name
            };
        }

        /// <param name="name">This is useful for storing some information about the modification.</param>
        public static ProteinFeature CreateCustomModificationChemicalFormula(int startIndex, int endIndex,
            string customFormula, ICoreInformationProvider informationProvider,
            string isoformAccessionFilter = null, bool isAlwaysPresent = false, string name = null)
        {
            // Stores the formula text with the provider needed to parse it later; with a null
            // provider TryGetModification returns false for this feature.
            return new ProteinFeature()
            {
                Type = ProteinFeatureType.CustomModificationChemicalFormula,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = customFormula,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent,
                ModificationSetId = "CustomFormula",
                InformationProvider = informationProvider,
                Description = name
            };
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, so the clone shares reference members such as
        /// InformationProvider and keeps type, modification and filter values; only the two indices
        /// differ.
        /// </summary>
        public IProteinFeature CloneWithDifferentIndexes(int start, int end)
        {
            ProteinFeature feature = (ProteinFeature)MemberwiseClone();
            feature.StartIndex = start;
            feature.EndIndex = end;

            return feature;
        }

        public override string ToString()
        {
            // Example: a PTM at index 4 prints as Ptm 4-4.
            return string.Format("{0} {1}-{2}", Type, StartIndex, EndIndex);
        }

        /// <summary>
        /// The cast means a null argument, or one that is not an IIndexedModificationIdentifier,
        /// throws instead of comparing.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((IIndexedModificationIdentifier)obj);

        /// <summary>
        /// Sorts by position, then breaks ties by ModificationId: index 2 with id 51 comes before
        /// index 2 with id 55, and both before index 3. Features from the non-PTM factories have
        /// ModificationId 0.
        /// </summary>
        public int CompareTo(IIndexedModificationIdentifier other)
        {
            if (this.Index < other.Index)
            {
                return -1;
            }

            if (this.Index > other.Index)
            {
                return 1;
            }

            return this.ModificationId.CompareTo(other.ModificationId);
        }

        public bool IsEndogenousCleavage()
        {
            return IsEndogenousCleavage(Type);
        }

        /// <summary>
        /// True only for the six types listed; every other type, PTMs and variants included, gives
        /// false.
        /// </summary>
        public static bool IsEndogenousCleavage(ProteinFeatureType proteinFeatureType)
        {
            switch (proteinFeatureType)
            {
                case ProteinFeatureType.MatureChain:
                case ProteinFeatureType.Chain:
                case ProteinFeatureType.InitiatorMethionine:
                case ProteinFeatureType.Peptide:
                case ProteinFeatureType.SignalPeptide:
                case ProteinFeatureType.TransitPeptide:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only custom mass features and custom formula features that have a provider yield a
        /// modification, a new object each call; every other case sets the out value to null and
        /// returns false.
        /// </summary>
        public bool TryGetModification(out IModification modification)
        {
            if (Type == ProteinFeatureType.CustomModificationMass)
            {
                // double.Parse uses the invariant culture and throws on text that does not parse, so
                // this method can throw instead of returning false.
                modification = new CustomMassModification(double.Parse(ReplacementSequence, CultureInfo.InvariantCulture), Description);
                
                return true;
            }

            // A formula feature built without a provider falls through to the false result below.
            if (Type == ProteinFeatureType.CustomModificationChemicalFormula && InformationProvider != null)
            {
                modification = new CustomFormulaModification(
                    ChemicalFormula.ParseString(ReplacementSequence.AsSpan(), InformationProvider), Description);
                    
                return true;
            }

            modification = null;
            return false;
        }
    }
}
