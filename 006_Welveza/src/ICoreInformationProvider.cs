using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using Welveza.Biochemistry;
using Welveza.Digestion;
using Welveza.MassSpectrometry;

namespace Welveza
{
    /// <summary>
    /// The core information a search needs: elements, residues, modifications, ion types,
    /// fragmentation methods, cleavage rules and the common masses.
    /// </summary>
    public interface ICoreInformationProvider : IElementProvider, IResidueProvider, IModificationProvider
    {
        IEnumerable<IModificationGroup> GetModificationGroups();
        IEnumerable<IModification> GetModificationsByGroup(IModificationGroup group);
        IEnumerable<IModificationSet> GetModificationSets();

        /// <summary>
        /// The plain ion type (no custom formulas) of a pair on one terminus.
        /// </summary>
        IIonType GetIonType(IonPair pair, Terminus terminus);
        IEnumerable<IIonType> GetIonTypes();
        IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId);
        IFragmentationMethod GetFragmentationMethod(string id);
        IEnumerable<IFragmentationMethod> GetFragmentationMethods();

        IEnumerable<ICleavageRule> GetCleavageRules();

        double GetWaterMass(MassType massType);
        double GetHydrogenMass(MassType massType);
        double GetProtonMass();
        double GetElectronMass();
        double GetNeutronMass();
        double GetIsotopeDifferenceMass();
    }
}
