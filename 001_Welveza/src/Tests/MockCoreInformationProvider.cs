/*
 * Test double for the core information provider that serves a small fixed set of biochemical data:
 * one trypsin cleavage rule, six fragmentation methods, six ion types, a few modifications from
 * three sets and constant masses. Element and residue lookups go to mock element and amino acid
 * providers, and the residue provider is built on the same element provider. Most lookups build
 * new objects on each call instead of caching them. Unknown ion types, method ids in the ion type
 * lookup and unknown modifications throw.
 */
using System;
using System.Collections.Generic;
using Welveza.Biochemistry;
using Welveza.Digestion;
using Welveza.MassSpectrometry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace Welveza.Tests
{
    public class MockCoreInformationProvider : 
        ICoreInformationProvider
    {
        private IResidueProvider _residueProvider;
        /// <summary>
        /// Field initializers run before the constructor body, so this provider is ready when the
        /// residue provider is built from it.
        /// </summary>
        private IElementProvider _elementProvider = new MockElementProvider();

        public MockCoreInformationProvider()
        {
            _residueProvider = new MockAminoAcidProvider(_elementProvider);
        }

        /// <summary>
        /// Builds a new trypsin rule on each call: cut residues R and K, each with 1, and one
        /// inhibitor P tied to the C terminus.
        /// </summary>
        public IEnumerable<ICleavageRule> GetCleavageRules()
        {
            CleavageRule trypsin = new CleavageRule("trypsin", "Trypsin", "Trypsin",
                new[]
                {
                    new EnzymeCut("R", 1),
                    new EnzymeCut("K", 1)
                },
                new[]
                {
                    new CleavageInhibitor("P", Terminus.C)
                });
            return new[] { trypsin };
        }

        public IElement GetElement(int atomicNumber)
        {
            return _elementProvider.GetElement(atomicNumber);
        }

        /// <summary>
        /// Turns the string into a span and uses the span-based lookup.
        /// </summary>
        public IElement GetElement(string symbol)
        {
            return _elementProvider.GetElement(symbol.AsSpan());
        }

        /// <summary>
        /// A call with only an atomic number binds to the one-argument overload above, since C#
        /// prefers the candidate that needs no default; this one runs when an isotope number is
        /// passed.
        /// </summary>
        public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
        {
            return _elementProvider.GetElement(atomicNumber, fixedIsotopeNumber);
        }

        public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
        {
            return _elementProvider.GetElement(symbol, fixedIsotopeNumber);
        }

        public IEnumerable<IElement> GetElements()
        {
            return _elementProvider.GetElements();
        }

        /// <summary>
        /// Accepts any id and returns a new method holding that id and two empty strings; unlike
        /// the ion type lookup by method id, it never throws for an unknown id.
        /// </summary>
        public IFragmentationMethod GetFragmentationMethod(string id)
        {
            // Mock implementation for fragmentation method
            return new FragmentationMethod(id, "", "");
        }

        /// <summary>
        /// Six methods in a fixed order, each a new instance, so results of separate calls are
        /// never the same objects.
        /// </summary>
        public IEnumerable<IFragmentationMethod> GetFragmentationMethods()
        {
            // Mock implementation returning a predefined list of fragmentation methods
            return new List<IFragmentationMethod>
            {
                GetFragmentationMethod("ETD"),
                GetFragmentationMethod("ECD"), 
                GetFragmentationMethod("HCD"),
                GetFragmentationMethod("CID"),
                GetFragmentationMethod("IRMPD"),
                GetFragmentationMethod("UVPD")
            };
        }

        /// <summary>
        /// Each of the three pairs has an N-terminal and a C-terminal ion type; any other pair or
        /// terminus value leaves the switch and reaches the exception. Each call builds a new
        /// IonType.
        /// </summary>
        public IIonType GetIonType(IonPair pair, Terminus terminus)
        {
            // Mock implementation for ion type
            switch (pair)
            {
                case IonPair.a_x:
                    if (terminus == Terminus.N)
                        return new IonType("A", "A", pair, terminus, -27.994915, -28.0101, null, "CO");
                    if (terminus == Terminus.C)
                        return new IonType("X", "X", pair, terminus, 43.989830, 44.0095, "CO2");
                    break;
                case IonPair.b_y:
                    if (terminus == Terminus.N)
                        return new IonType("B", "B", pair, terminus, 0, 0);
                    if (terminus == Terminus.C)
                        return new IonType("Y", "Y", pair, terminus, 18.010565, 18.01528, "H2O");
                    break;
                case IonPair.c_zdot:
                    if (terminus == Terminus.N)
                        return new IonType("C", "C", pair, terminus, 17.0263, 17.03052, "NH3");
                    if (terminus == Terminus.C)
                        return new IonType("Zdot", "Z", pair, terminus, 1.9918, 1.9927, "O", "N", null, null);
                    break;
            }

            throw new TopDownException("Cannot find ion type.");
        }

        /// <summary>
        /// Lazy iterator yielding N then C for a_x, b_y and c_zdot in turn; the GetIonType calls
        /// run only as the sequence is enumerated, and again on each enumeration.
        /// </summary>
        public IEnumerable<IIonType> GetIonTypes()
        {
            yield return GetIonType(IonPair.a_x, Terminus.N);
            yield return GetIonType(IonPair.a_x, Terminus.C);
            yield return GetIonType(IonPair.b_y, Terminus.N);
            yield return GetIonType(IonPair.b_y, Terminus.C);
            yield return GetIonType(IonPair.c_zdot, Terminus.N);
            yield return GetIonType(IonPair.c_zdot, Terminus.C);
        }

        /// <summary>
        /// CID, IRMPD and HCD give the b_y pair, ECD and ETD the c_zdot pair, and UVPD all six;
        /// matching is exact and case-sensitive, so an id such as hcd throws.
        /// </summary>
        public IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
        {
            // Mock implementation for retrieving ion types by fragmentation method ID
            List<IIonType> ionTypes = new List<IIonType>();
            switch (fragmentationMethodId)
            {
                case "CID":
                    ionTypes.Add(GetIonType(IonPair.b_y, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.b_y, Terminus.C));
                    break;
                case "ECD":
                    ionTypes.Add(GetIonType(IonPair.c_zdot, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.c_zdot, Terminus.C));
                    break;
                case "IRMPD":
                    ionTypes.Add(GetIonType(IonPair.b_y, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.b_y, Terminus.C));
                    break;
                case "HCD":
                    ionTypes.Add(GetIonType(IonPair.b_y, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.b_y, Terminus.C));
                    break;
                case "ETD":
                    ionTypes.Add(GetIonType(IonPair.c_zdot, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.c_zdot, Terminus.C));
                    break;
                case "UVPD":
                    ionTypes.Add(GetIonType(IonPair.a_x, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.a_x, Terminus.C));
                    ionTypes.Add(GetIonType(IonPair.b_y, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.b_y, Terminus.C));
                    ionTypes.Add(GetIonType(IonPair.c_zdot, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.c_zdot, Terminus.C));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fragmentationMethodId));
            }
            return ionTypes;
        }

        public IModification GetModification(IModificationIdentifier modification)
        {
            return GetModification(modification.ModificationSetId, modification.ModificationId);
        }

        /// <summary>
        /// Set names are matched exactly as RESID, PSI-MOD or Unimod, each with its own fixed id
        /// list, such as RESID 55 or PSI-MOD 1643; any other set or id leaves mod null and throws.
        /// A new Modification is built on each call.
        /// </summary>
        public IModification GetModification(string modificationSetId, int id)
        {
            // Every modification built below shares this one type object, which is created anew on
            // each call.
            ModificationType aceType = new ModificationType(2, "Acetylation",
                "f00");
            Modification mod = null;
            if (modificationSetId == "RESID")
            {
                switch (id)
                {
                    case 51:
                        mod = new(modificationSetId, id, "N-acetyl-L-serine", "C2H2O",
                            42.010565, 42.04, new[] { 'S' }, ModificationTerminalSpecificity.NTerminalPeptide, aceType);
                        break;
                    case 55:
                        mod = new(modificationSetId, id, "N6-acetyl-L-lysine",
                            "C2H2O",
                            42.010565, 42.04, new[] { 'K' }, ModificationTerminalSpecificity.Anywhere, aceType);
                        break;
                    case 75:
                        mod = new(modificationSetId, id, "N6,N6-dimethyl-L-lysine", "C2H4",
                            28.0313, 28.05, new[] { 'K' },
                            ModificationTerminalSpecificity.Anywhere, aceType);
                        break;
                }
            }
            else if (modificationSetId == "PSI-MOD")
            {
                switch (id)
                {
                    case 60:
                        mod = new(modificationSetId, id, "N-acetyl-L-serine",
                            "C2H2O",
                            42.010565, 42.04, new[] { 'S' }, ModificationTerminalSpecificity.NTerminalPeptide, aceType);
                        break;
                    case 64:
                        mod = new(modificationSetId, id, "N6-acetyl-L-lysine",
                            "C2H2O",
                            42.010565, 42.04, new[] { 'K' }, ModificationTerminalSpecificity.Anywhere, aceType);
                        break;
                    case 1458:
                        mod = new(modificationSetId, id, "alpha-amino acetylated residue",
                            "C2H2O",
                            42.010565, 42.04, null, ModificationTerminalSpecificity.NTerminalPeptide, aceType);
                        break;
                    case 1643:
                        mod = new(modificationSetId, id, "L-methionine removal",
                            "C-5H-9N-1O-1S-1",
                            -131.040485, -131.19, new[] { 'M' }, ModificationTerminalSpecificity.Anywhere, aceType);
                        break;
                }
            }
            else if (modificationSetId == "Unimod")
            {
                if (id == 1) mod = new(modificationSetId, id, "Acetyl",
                    "H2C2O", 42.010565, 42.0367, new[] { 'K', 'C', 'S', 'T', 'Y', 'H', 'R' },
                    ModificationTerminalSpecificity.NterminalProtein, aceType);
            }

            if (mod == null) throw new TopDownException("This mock provider only has RESID:51 for a modification.");
            // The formula is set through this provider before the modification is returned.
            mod.SetChemicalFormula(this);
            return mod;
        }

        /// <summary>
        /// Lists one modification per set, RESID 51, PSI-MOD 60 and Unimod 1, not every id
        /// GetModification accepts.
        /// </summary>
        public IEnumerable<IModification> GetModifications()
        {
            return new[] { GetModification("RESID", 51), GetModification("PSI-MOD", 60), GetModification("Unimod", 1) };
        }

        /// <summary>
        /// No groups exist, and GetModificationsByGroup below returns an empty list for any group.
        /// </summary>
        public IEnumerable<IModificationGroup> GetModificationGroups()
        {
            return new List<IModificationGroup>();
        }

        public IEnumerable<IModification> GetModificationsByGroup(IModificationGroup group)
        {
            return new List<IModification>();
        }

        /// <summary>
        /// Returns two sets, PSI-MOD and RESID, built anew on each call.
        /// </summary>
        public IEnumerable<IModificationSet> GetModificationSets()
        {
            return new[]
            {
                new ModificationSet("PSI-MOD", "PSI-MOD", "http://psimod.com", "http://psimod.com/{0}"),
                new ModificationSet("RESID", "RESID", "http://resid.com", "http://resid.com/{0}")
            };
        }

        public IResidue GetResidue(char symbol)
        {
            return _residueProvider.GetResidue(symbol);
        }

        public IEnumerable<IResidue> GetResidues()
        {
            return _residueProvider.GetResidues();
        }

        /// <summary>
        /// Returns the monoisotopic or the average water mass; any other MassType value throws.
        /// </summary>
        public double GetWaterMass(MassType massType)
        {
            if (massType == MassType.Monoisotopic)
            {
                return 18.01056469;
            }
            if (massType == MassType.Average)
            {
                return 18.01528;
            }

            throw new TopDownException("Unknown mass type.");
        }

        /// <summary>
        /// Unlike GetWaterMass, any value other than Monoisotopic gets the average mass instead of
        /// throwing.
        /// </summary>
        public double GetHydrogenMass(MassType massType)
        {
            return massType == MassType.Monoisotopic ? 1.00782503 : 1.00794;
        }

        /// <summary>
        /// Constant proton mass; the electron, neutron and isotope difference masses below are also
        /// fixed constants, returned unchanged on each call.
        /// </summary>
        public double GetProtonMass()
        {
            return 1.00727646688;
        }

        public double GetElectronMass()
        {
            return 0.00054857990945;
        }

        public double GetNeutronMass()
        {
            return 1.00866491560;
        }

        public double GetIsotopeDifferenceMass()
        {
            return 1.00335483800;
        }
    }
}
