/*
 * Describes a modification set by ID, description and two URL strings, all fixed at construction.
 * The constants name set IDs; CustomMass and CustomFormula equal the ModificationSetId values
 * returned by the custom mass and formula modifications.
 */
using System.Text.Json.Serialization;

namespace Welveza.Biochemistry;

[Serializable()]
public class ModificationSet : IModificationSet
{
    public const string Resid = "RESID";
    public const string PsiMod = "PSI-MOD";
    public const string Unimod = "Unimod";
    public const string UniCarb = "UniCarbKB";
    public const string CustomMass = "CustomMass";
    public const string CustomFormula = "CustomFormula";
    public const string DeltaM = "DeltaM";

    [JsonConstructor]
    public ModificationSet(string id, string description, string homeUrl, string modificationUrl)
    {
        Id = id;
        Description = description;
        HomeUrl = homeUrl;
        ModificationUrl = modificationUrl;
    }

    /// <summary>
    /// Copies the four values from any IModificationSet into this concrete, serializable class.
    /// </summary>
    public ModificationSet(IModificationSet modificationSet)
    {
        Id = modificationSet.Id;
        Description = modificationSet.Description;
        HomeUrl = modificationSet.HomeUrl;
        ModificationUrl = modificationSet.ModificationUrl;
    }

    public string Id { get; }
    public string Description { get; }
    public string HomeUrl { get; }
    public string ModificationUrl { get; }
}
