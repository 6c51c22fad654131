/*
 * Holds chemistry reference data in memory and answers the element, residue, modification,
 * fragmentation, cleavage and common-mass lookups from it. The data arrives in one of two ways: it
 * is copied out of another ICoreInformationProvider, or it is deserialized from JSON, which comes
 * from an embedded resource or a file. The copying constructor fills the tables in a fixed order,
 * because modification groups are resolved through the modification tables built just before them.
 * The JSON path rebuilds the per-set modification tables from AllModifications, and the factory
 * methods then call FixReferences to relink objects. Most lookups are direct array indexing: a
 * residue by its letter offset, an element by atomic number, and a RESID, PSI-MOD or Unimod
 * modification by its number; other sets go through a dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using Welveza.Biochemistry;
using Welveza.Digestion;
using Welveza.MassSpectrometry;
using Welveza.Tests;
using Welveza.Tools;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace Welveza{
    /// <summary>
    /// Class retrieving information from an ICoreInformationProvider.
    /// </summary>
    [System.Serializable]
    public class InMemoryCoreInformationProvider : ICoreInformationProvider, Welveza.Biochemistry.IModificationProvider, IResidueProvider, IElementProvider
    {
        #region Properties

        /// <summary>
        /// Indexed by the residue letter minus 'A', so 'C' sits at index 2; letters with no residue
        /// stay null.
        /// </summary>
        public Residue[] AminoAcids { get; }
        /// <summary>
        /// Indexed by atomic number, so slots with no element are null.
        /// </summary>
        public ElementForJson[] Elements { get; }

        /// <summary>
        /// The one modification list that is serialized; the per-set tables below are rebuilt from
        /// it after deserialization.
        /// </summary>
        public Welveza.Biochemistry.Modification[] AllModifications { get; }

        /// <summary>
        /// Sparse table indexed by RESID modification number.
        /// </summary>
        [JsonIgnore]
        public Welveza.Biochemistry.Modification[] ResidModifications { get; }
        /// <summary>
        /// Sparse table indexed by PSI-MOD modification number.
        /// </summary>
        [JsonIgnore]
        public Welveza.Biochemistry.Modification[] PsiModModifications { get; }
        /// <summary>
        /// Sparse table indexed by Unimod modification number.
        /// </summary>
        [JsonIgnore]
        public Welveza.Biochemistry.Modification[] UnimodModifications { get; }
        /// <summary>
        /// Modifications from any set other than the three above, keyed by set id and modification
        /// number.
        /// </summary>
        [JsonIgnore]
        public Dictionary<(string, int), Welveza.Biochemistry.Modification> OtherModifications { get; }
        public ModificationGroup[] ModificationGroups { get; }
        /// <summary>
        /// Indexed by group Id; each entry holds the modifications that belong to that group.
        /// </summary>
        public Welveza.Biochemistry.Modification[][] ModificationsByGroup { get; }
        public ModificationSet[] ModificationSets { get; }

        public IonType[] IonTypes { get; }
        public Dictionary<string, FragmentationMethod> FragmentationMethods { get; }
        /// <summary>
        /// Keyed by fragmentation method id; the lists hold the same IonType instances as IonTypes.
        /// </summary>
        public Dictionary<string, List<IonType>> IonTypesMap { get; }

        public CleavageRule[] CleavageRules { get; }
        
        public double ElectronMass { get; }
        public double IsotopeDifferenceMass { get; }
        public double NeutronMass { get; }
        public double ProtonMass { get; }
        /// <summary>
        /// Monoisotopic and average masses together.
        /// </summary>
        public MassPair HydrogenMass { get; }
        public MassPair WaterMass { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Copies every kind of data out of the source provider, converting each item into this
        /// assembly's own types. InitializeModificationGroups must run after
        /// InitializeModifications, because it resolves group members through GetModification, and
        /// that reads the per-set tables.
        /// </summary>
        public InMemoryCoreInformationProvider(ICoreInformationProvider informationProvider)
        {
            if (informationProvider == null){
                throw new ArgumentNullException(nameof(informationProvider));
            }

            this.AminoAcids = InitializeResidues(informationProvider);
            this.Elements = InitializeElements(informationProvider);
            (this.AllModifications, this.ResidModifications, this.PsiModModifications, this.UnimodModifications, this.OtherModifications) =
                InitializeModifications(informationProvider);

            (this.ModificationGroups, this.ModificationsByGroup) = InitializeModificationGroups(informationProvider);

            ModificationSets = informationProvider.GetModificationSets()
                .Select(x => new ModificationSet(x))
                .ToArray();

            (this.FragmentationMethods, this.IonTypesMap, var ionTypes) = InitializeIonTypes(informationProvider);
            this.IonTypes = ionTypes;
            this.CleavageRules = informationProvider.GetCleavageRules().Select(x => new CleavageRule(x)).ToArray();
            (this.WaterMass, this.HydrogenMass, this.ProtonMass, this.ElectronMass, this.NeutronMass, this.IsotopeDifferenceMass)
                    = InitializeCommonMasses(informationProvider);
        }

        /// <summary>
        /// Used by System.Text.Json when deserializing. Reference arrays are rejected if they are
        /// null, and the collections that are checked are also rejected if they hold a null item.
        /// The scalar masses are rejected if they are zero. Group membership is not relinked here;
        /// FixReferences does that after deserialization.
        /// </summary>
        [JsonConstructor]
        public InMemoryCoreInformationProvider(Residue[] aminoAcids, ElementForJson[] elements, Welveza.Biochemistry.Modification[] allModifications,
            Welveza.Biochemistry.ModificationGroup[] modificationGroups, Welveza.Biochemistry.Modification[][] modificationsByGroup,
            ModificationSet[] modificationSets, IonType[] ionTypes, Dictionary<string, FragmentationMethod> fragmentationMethods,
            Dictionary<string, List<IonType>> ionTypesMap, CleavageRule[] cleavageRules, double electronMass, double isotopeDifferenceMass,
            double neutronMass, double protonMass, MassPair hydrogenMass, MassPair waterMass)
        {
            this.AminoAcids = aminoAcids ?? throw new ArgumentNullException(nameof(aminoAcids));
            this.Elements = elements ?? throw new ArgumentNullException(nameof(elements));
            this.AllModifications = allModifications ?? throw new ArgumentNullException(nameof(allModifications));
            (_, this.ResidModifications, this.PsiModModifications, this.UnimodModifications, this.OtherModifications) =
                InitializeModifications(allModifications);
            this.ModificationGroups = modificationGroups ?? throw new ArgumentNullException(nameof(modificationGroups));
            CheckForNulls(this.ModificationGroups, nameof(modificationGroups));
            this.ModificationsByGroup = modificationsByGroup ?? throw new ArgumentNullException(nameof(modificationsByGroup));
            this.ModificationSets = modificationSets ?? throw new ArgumentNullException(nameof(modificationSets));
            CheckForNulls(this.ModificationSets, nameof(modificationSets));
            this.IonTypes = ionTypes ?? throw new ArgumentNullException(nameof(ionTypes));
            CheckForNulls(this.IonTypes, nameof(ionTypes));
            this.FragmentationMethods = fragmentationMethods ?? throw new ArgumentNullException(nameof(fragmentationMethods));
            CheckForNulls(this.FragmentationMethods, nameof(fragmentationMethods));
            this.IonTypesMap = ionTypesMap ?? throw new ArgumentNullException(nameof(ionTypesMap));
            CheckForNulls(this.IonTypesMap, nameof(ionTypesMap));
            this.CleavageRules = cleavageRules ?? throw new ArgumentNullException(nameof(cleavageRules));
            CheckForNulls(this.CleavageRules, nameof(cleavageRules));
            if (electronMass == 0){
                throw new ArgumentException(nameof(electronMass));
            }

            this.ElectronMass = electronMass;
            if (isotopeDifferenceMass == 0){
                throw new ArgumentException(nameof(isotopeDifferenceMass));
            }

            this.IsotopeDifferenceMass = isotopeDifferenceMass;
            if (neutronMass == 0){
                throw new ArgumentException(nameof(neutronMass));
            }

            this.NeutronMass = neutronMass;
            if (protonMass == 0){
                throw new ArgumentException(nameof(protonMass));
            }

            this.ProtonMass = protonMass;
            this.HydrogenMass = hydrogenMass ?? throw new ArgumentException(nameof(hydrogenMass));
            this.WaterMass = waterMass ?? throw new ArgumentNullException(nameof(waterMass));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Positional records such as this one can be deconstructed straight into tuples of
        /// properties in the constructors.
        /// </summary>
        private record InfoProviderModifications(Welveza.Biochemistry.Modification[] AllModifications,
            Welveza.Biochemistry.Modification[] ResidModifications, Welveza.Biochemistry.Modification[] PsiModModifications,
            Welveza.Biochemistry.Modification[] UnimodModifications,
            Dictionary<(string modificationSetId, int modificationId), Welveza.Biochemistry.Modification> OtherModifications);
        
        private record InfoProviderModificationGroups(
            Welveza.Biochemistry.ModificationGroup[] ModificationGroups,
            Welveza.Biochemistry.Modification[][] ModificationsByGroup);

        private record InfoProviderFragmentationInfo(Dictionary<string, FragmentationMethod> FragmentationMethods,
            Dictionary<string, List<IonType>> IonTypesMap, IonType[] IonTypes);

        private record InfoProviderCommonMasses(MassPair Water, MassPair Hydrogen, double Proton, double Electron, double Neutron, double IsotopeDifference);

        /// <summary>
        /// Yields items lazily and skips the null slots left in the sparse lookup arrays.
        /// </summary>
        private IEnumerable<T> GetNotNullItems<T>(IEnumerable<T> items)
        {
            foreach (var item in items){
                if (item != null){
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException, naming the constructor argument, at the first null item
        /// found.
        /// </summary>
        private void CheckForNulls<T>(IEnumerable<T> nonNullableItems, string argumentName)
        {
            foreach (var item in nonNullableItems){
                if (item == null){
                    throw new ArgumentNullException(argumentName);
                }
            }
        }

        /// <summary>
        /// Places each residue at its letter offset from 'A', for example 'W' at 22. A symbol
        /// outside 'A' to 'Z' falls outside the 26 slots and throws. If two residues share a
        /// symbol, the later one wins.
        /// </summary>
        private static Residue[] InitializeResidues(ICoreInformationProvider provider)
        {
            var residues = provider.GetResidues().Select(x => new Residue(x)).ToList();
            var output = new Residue[26];
            foreach (var residue in residues){
                output[residue.Symbol - 'A'] = residue;
            }

            return output;
        }

        /// <summary>
        /// The array is sized by the largest atomic number, so a largest number of 92 gives 93
        /// slots. An empty element list makes Max throw. If two elements share an atomic number,
        /// the later one overwrites the earlier.
        /// </summary>
        private static Welveza.ElementForJson[] InitializeElements(ICoreInformationProvider provider)
        {
            var elements = provider.GetElements().Select(x => new ElementForJson(x)).ToList();
            var maxAtomicNumber = elements.Max(y => y.AtomicNumber);
            var output = new Welveza.ElementForJson[maxAtomicNumber + 1];
            foreach (var element in elements){
                output[element.AtomicNumber] = element;
            }

            return output;
        }

        private static InfoProviderModifications InitializeModifications(ICoreInformationProvider provider)
        {
            return InitializeModifications(provider.GetModifications().Select(x => new Welveza.Biochemistry.Modification(x)).ToArray());
        }
        
        /// <summary>
        /// Each of the three named tables is sized by the largest id in its set plus one; Unimod
        /// ids 1, 4 and 35 give a length of 36, with the gaps left null. Max throws if any of the
        /// three sets has no modifications. Within those arrays a repeated id overwrites, while a
        /// repeated (set, id) pair among the other sets makes Dictionary.Add throw.
        /// </summary>
        private static InfoProviderModifications InitializeModifications(Welveza.Biochemistry.Modification[] allModifications)
        {
            var resid = new Welveza.Biochemistry.Modification[allModifications
                .Where(x => x.ModificationSetId == "RESID").Max(x => x.ModificationId) + 1];
            var psiMods = new Welveza.Biochemistry.Modification[allModifications
                .Where(x => x.ModificationSetId == "PSI-MOD").Max(x => x.ModificationId) + 1];
            var unimods =
                new Welveza.Biochemistry.Modification[allModifications
                    .Where(x => x.ModificationSetId == "Unimod").Max(x => x.ModificationId) + 1];
            var other = new Dictionary<(string modificationSetId, int modificationId), Welveza.Biochemistry.Modification>();
            foreach (var mod in allModifications){
                if (mod.ModificationSetId == "RESID"){
                    resid[mod.ModificationId] = mod;
                } else
                if (mod.ModificationSetId == "PSI-MOD"){
                    psiMods[mod.ModificationId] = mod;
                } else
                if (mod.ModificationSetId == "Unimod"){
                    unimods[mod.ModificationId] = mod;
                }
                else{
                    other.Add((mod.ModificationSetId, mod.ModificationId), mod);
                }
            }
            return new InfoProviderModifications(allModifications, resid, psiMods, unimods, other);
        }

        /// <summary>
        /// The array length is the largest group Id plus one, or zero when there are no groups.
        /// Each member reported by the source is resolved through this instance's GetModification,
        /// so group entries are the same objects as those in the per-set tables. A result that is
        /// not a Welveza modification raises InvalidCastException.
        /// </summary>
        private InfoProviderModificationGroups InitializeModificationGroups(ICoreInformationProvider provider)
        {
            var groups = provider.GetModificationGroups()
                .Select(x => new ModificationGroup(x))
                .ToArray();
            var modsByGroup = new Welveza.Biochemistry.Modification[groups.Length > 0 ? groups.Max(x => x.Id) + 1 : 0][];
            foreach (var group in groups){
                var modsForGroup = provider.GetModificationsByGroup(group);
                modsByGroup[group.Id] = modsForGroup.Select(x => GetModification(x) as Welveza.Biochemistry.Modification ??
                                                                 throw new InvalidCastException(
                                                                     $"Error converting mod {x.Name} to {typeof(Welveza.Biochemistry.Modification)}")).ToArray();
            }
            return new InfoProviderModificationGroups(groups, modsByGroup);
        }

        /// <summary>
        /// Methods and ion types are keyed by Id, so a repeated Id makes ToDictionary throw. Each
        /// method's ion types are looked up in the local dictionary, so the map and IonTypes share
        /// instances; an id the dictionary lacks throws KeyNotFoundException. IonTypes takes the
        /// dictionary's value order.
        /// </summary>
        private static InfoProviderFragmentationInfo InitializeIonTypes(ICoreInformationProvider provider)
        {
            var fragmentationMethods =
                provider.GetFragmentationMethods().Select(x => new FragmentationMethod(x)).ToDictionary(x => x.Id, x => x);
            var ionTypes = provider.GetIonTypes().Select(x => new IonType(x)).ToDictionary(x => x.Id, x => x);
            var ionTypesMap = new Dictionary<string, List<IonType>>();
            foreach (var fragmentationMethodId in fragmentationMethods.Keys){
                var ionTypesForMethod = new List<IonType>(provider.GetIonTypesByFragmentationMethodId(fragmentationMethodId).Select(x => ionTypes[x.Id]));
                ionTypesMap.Add(fragmentationMethodId, ionTypesForMethod);
            }

            return new InfoProviderFragmentationInfo(fragmentationMethods, ionTypesMap, ionTypes.Values.ToArray());
        }

        /// <summary>
        /// Water and hydrogen are read twice, once for each MassType, to fill a MassPair.
        /// </summary>
        private InfoProviderCommonMasses InitializeCommonMasses(ICoreInformationProvider provider)
        {
            var water = new MassPair(provider.GetWaterMass(MassType.Monoisotopic), provider.GetWaterMass(MassType.Average));
            var hydrogen = new MassPair(provider.GetHydrogenMass(MassType.Monoisotopic), provider.GetHydrogenMass(MassType.Average));
            var proton = provider.GetProtonMass();
            var electron = provider.GetElectronMass();
            var neutron = provider.GetNeutronMass();
            var isotopeDifference = provider.GetIsotopeDifferenceMass();
            return new InfoProviderCommonMasses(water, hydrogen, proton, electron, neutron, isotopeDifference);
        }

        #endregion

        /// <summary>
        /// Reads the whole embedded JSON into a string and deserializes it with the generated
        /// serializer context. A null result is turned into an exception. FixReferences has to run
        /// before the instance is returned.
        /// </summary>
        public static ICoreInformationProvider CreateFromEmbedded()
        {
            var info = JsonSerializer.Deserialize<InMemoryCoreInformationProvider>(new StreamReader(GetEmbeddedStream()).ReadToEnd(),
                InMemoryCoreInformationProviderJsonContext.Default.InMemoryCoreInformationProvider);
            if (info == null){
                throw new InvalidCastException("Error deserializing InMemoryCoreInformationProvider");
            }

            info.FixReferences();
            return info;
        }

        /// <summary>
        /// Same as CreateFromEmbedded, but deserializes straight from the resource stream without
        /// reading it into a string first.
        /// </summary>
        public static async Task<ICoreInformationProvider> CreateFromEmbeddedAsync()
        {
            var info = await JsonSerializer.DeserializeAsync<InMemoryCoreInformationProvider>(GetEmbeddedStream(),
                InMemoryCoreInformationProviderJsonContext.Default.InMemoryCoreInformationProvider);
            if (info == null){
                throw new InvalidCastException("Error deserializing InMemoryCoreInformationProvider");
            }

            info.FixReferences();
            return info;
        }

        /// <summary>
        /// Same steps as CreateFromEmbedded, with the JSON read from a file path.
        /// </summary>
        public static ICoreInformationProvider CreateFromJson(string filePath)
        {
            var info = JsonSerializer.Deserialize<InMemoryCoreInformationProvider>(new StreamReader(File.OpenRead(filePath)).ReadToEnd(),
                InMemoryCoreInformationProviderJsonContext.Default.InMemoryCoreInformationProvider);
            if (info == null){
                throw new InvalidCastException("Error deserializing InMemoryCoreInformationProvider");
            }

            info.FixReferences();
            return info;
        }

        /// <summary>
        /// Either failure, no executing assembly or no resource by that name, raises
        /// TopDownException rather than returning null.
        /// </summary>
        private static Stream GetEmbeddedStream()
        {
            return (Assembly.GetExecutingAssembly() ?? throw new TopDownException("Error retrieving executing assembly."))
                   .GetManifestResourceStream("Welveza.encodedInMemoryCoreInformationProvider.json") ??
                   throw new TopDownException("Retrieving stream from embedded JSON");
        }

        /// <summary>
        /// Runs once after deserialization. It swaps each group's entries for the instances held in
        /// the per-set tables, looked up by set id and number. It then passes this provider to
        /// SetChemicalFormula on every residue and on every RESID, PSI-MOD and Unimod modification.
        /// The null checks skip the empty slots of the sparse arrays.
        /// </summary>
        private void FixReferences()
        {
            //we have to put all the references in place
            foreach (var modificationGroup in this.ModificationGroups){
                var modsByGroup = this.GetModificationsByGroup(modificationGroup);
                this.ModificationsByGroup[modificationGroup.Id] = modsByGroup.Select(x => GetModification(x.ModificationSetId, x.ModificationId) as Welveza.Biochemistry.Modification ??
                                                                  throw new InvalidCastException(
                                                                      $"Error casting info provider mods to {typeof(Welveza.Biochemistry.Modification)}")).ToArray();
            }

            foreach (var aa in this.AminoAcids){
                aa?.SetChemicalFormula(this);
            }
            
            foreach (var resid in this.ResidModifications){
                resid?.SetChemicalFormula(this);
            }

            foreach (var psi in this.PsiModModifications){
                psi?.SetChemicalFormula(this);
            }

            foreach (var uni in this.UnimodModifications){
                uni?.SetChemicalFormula(this);
            }
        }

        #region IElementProvider

        public IEnumerable<IElement> GetElements()
        {
            return GetNotNullItems(Elements);
        }

        /// <summary>
        /// With a fixed isotope number, the plain element is resolved first and then passed to
        /// MockElementProvider.CreateFixedIsotopeElement. Without one, a null slot raises
        /// TopDownException, and an atomic number beyond the array bounds throws when indexed.
        /// </summary>
        public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = default)
        {
            if (fixedIsotopeNumber != null){
                return MockElementProvider.CreateFixedIsotopeElement(GetElement(atomicNumber), fixedIsotopeNumber.Value);
            }

            return Elements[atomicNumber] ?? throw new TopDownException($"Element {atomicNumber} not found.");
        }

        /// <summary>
        /// Searches Elements linearly by symbol, skipping the null slots.
        /// </summary>
        public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = default)
        {
            var symbolString = symbol.ToString();
            if (fixedIsotopeNumber != null){
                return MockElementProvider.CreateFixedIsotopeElement(GetElement(symbolString.AsSpan()),
                    fixedIsotopeNumber.Value);
            }
            return Elements.First(a => a != null && symbolString == a.Symbol) ?? throw new TopDownException("Element " + symbolString + " not found.");
        }

        #endregion

        #region IResidueProvider

        public IEnumerable<IResidue> GetResidues()
        {
            return GetNotNullItems(AminoAcids);
        }

        /// <summary>
        /// Only uppercase characters are looked up. Any other character, or a letter with no
        /// residue, raises TopDownException.
        /// </summary>
        public IResidue GetResidue(char symbol)
        {
            if (Char.IsUpper(symbol)){
                var answer = this.AminoAcids[symbol - 'A'];
                if(answer != null) return answer;
            }
            throw new TopDownException("Unknown amino acid character: " + symbol);
        }

        #endregion

        #region IModificationProvider

        public IEnumerable<IModification> GetModifications()
        {
            return GetNotNullItems(AllModifications);
        }
        
        /// <summary>
        /// Uses the modification the identifier already carries when TryGetModification supplies a
        /// non-null one. Otherwise it falls back to a lookup by set id and number.
        /// </summary>
        public IModification GetModification(IModificationIdentifier modification)
        {
            if (modification.TryGetModification(out var welvezaMod) && welvezaMod != null){
                return welvezaMod;
            }
            return GetModification(modification.ModificationSetId, modification.ModificationId);
        }
        
        /// <summary>
        /// The three named sets are read by array index. Any other set goes through the dictionary.
        /// An unknown set or pair raises ArgumentException.
        /// </summary>
        private IModification GetModification(string modificationSetId, int id)
        {
            if (modificationSetId == "RESID"){
                return GetModification(ResidModifications, modificationSetId, id);
            }

            if (modificationSetId == "PSI-MOD"){
                return GetModification(PsiModModifications, modificationSetId, id);
            }

            if (modificationSetId == "Unimod"){
                return GetModification(UnimodModifications, modificationSetId, id);
            }

            var key = (modificationSetId, id);
            if (OtherModifications?.ContainsKey(key) ?? false){
                return OtherModifications[key];
            }

            throw new ArgumentException(nameof(modificationSetId));
        }

        /// <summary>
        /// An empty slot in the sparse table raises ModificationNotFoundException carrying the set
        /// and id.
        /// </summary>
        private Welveza.Biochemistry.Modification GetModification(Welveza.Biochemistry.Modification[] mods, string modificationSetId, int id)
        {
            var mod = mods[id];
            if (mod != null){
                return mod;
            }
            throw new ModificationNotFoundException(modificationSetId, id);
        }

        public IEnumerable<IModificationGroup> GetModificationGroups()
        {
            return this.ModificationGroups;
        }

        /// <summary>
        /// Indexes by the group's Id. A group whose slot was never filled returns an empty list
        /// instead of null.
        /// </summary>
        public IEnumerable<IModification> GetModificationsByGroup(IModificationGroup role)
        {
            IEnumerable<IModification> output = ModificationsByGroup[role.Id];
            return output ?? new List<IModification>();
        }

        public IEnumerable<IModificationSet> GetModificationSets()
        {
            return this.ModificationSets;
        }

        #endregion

        #region IFragmentationProvider

        /// <summary>
        /// Matches only ion types with no custom addition or subtraction formula. No match raises
        /// NotSupportedException, and more than one match makes SingleOrDefault throw.
        /// </summary>
        public IIonType GetIonType(IonPair pair, Terminus terminus)
        {
            var output = IonTypes.SingleOrDefault(x => x.IonPair == pair && x.Terminus == terminus && string.IsNullOrEmpty(x.CustomAdditionFormula) &&
                                                       string.IsNullOrEmpty(x.CustomSubtractFormula));
            if (output == null){
                throw new NotSupportedException("This ion type is not supported.");
            }

            return output;
        }

        public IEnumerable<IIonType> GetIonTypes()
        {
            return IonTypes;
        }

        /// <summary>
        /// An unknown id throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public IFragmentationMethod GetFragmentationMethod(string id)
        {
            return FragmentationMethods[id];
        }

        public IEnumerable<IFragmentationMethod> GetFragmentationMethods()
        {
            return FragmentationMethods.Values;
        }

        /// <summary>
        /// An unknown method id throws KeyNotFoundException. The returned list is the stored one.
        /// </summary>
        public IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
        {
            return IonTypesMap[fragmentationMethodId];
        }

        #endregion

        #region ICleavageProvider

        public IEnumerable<ICleavageRule> GetCleavageRules()
        {
            return this.CleavageRules;
        }

        #endregion

        #region ICommonMassesProvider

        /// <summary>
        /// The choice between monoisotopic and average is made by MassPair.GetMass.
        /// </summary>
        public double GetWaterMass(MassType massType)
        {
            return WaterMass.GetMass(massType);
        }


        public double GetHydrogenMass(MassType massType)
        {
            return HydrogenMass.GetMass(massType);
        }

        public double GetProtonMass()
        {
            return this.ProtonMass;
        }

        public double GetElectronMass()
        {
            return this.ElectronMass;
        }

        public double GetNeutronMass()
        {
            return this.NeutronMass;
        }

        public double GetIsotopeDifferenceMass()
        {
            return this.IsotopeDifferenceMass;
        }

        #endregion
    }
}
