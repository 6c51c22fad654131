/*
 * Names fragmentation methods by string id and sorts an id into groups through static predicates,
 * while each instance carries an id, a description and a PSI vocabulary term. Most predicates
 * compare the id to the constants with ordinal, case-sensitive string equality, so an id must
 * match a constant exactly. The UVPD checks instead look for "uvpd" anywhere in the id, ignoring
 * case. One method can fall into several groups; EThcD, for example, is both electron based and
 * collision based.
 */
using System.Text.Json.Serialization;

namespace Welveza.MassSpectrometry;

[Serializable]
public class FragmentationMethod : IFragmentationMethod
{
    public const string ECD = "ECD";
    public const string ETD = "ETD";
    public const string ETD_Expanded = "ETD Expanded";
    public const string HCD = "HCD";
    public const string CID = "CID";
    public const string IRMPD = "IRMPD";
    public const string UVPD = "UVPD";
    public const string UVPD4 = "UVPD 4";
    public const string UVPD6 = "UVPD 6";
    public const string UVPD9 = "UVPD 9";
    public const string SID = "SID";
    public const string BYCZ = "BY and CZ*";
    public const string EThcD = "EThcD";
    public const string ETciD = "ETciD";
    public const string IR_ETD = "IR-ETD";
    public const string IR_EThcD = "IR-EThcD";
    public const string IR_ETciD = "IR-ETciD";
    public const string PTR = "PTR";
    public const string Custom = "Custom";

    /// <summary>
    /// ETD Expanded and the IR variants count here as well, so IR-ETD is both electron based and
    /// laser power based.
    /// </summary>
    public static bool IsElectronBasedFragmentation(string id) => id == ECD || id == ETD || id == EThcD || id == ETciD ||
                                                   id == ETD_Expanded ||
                                                   id == IR_ETD || id == IR_EThcD || id == IR_ETciD;

    /// <summary>
    /// Example: "UVPD 6" fails the electron check but contains "uvpd" when case is ignored, so this
    /// returns true, as it does for "UVPD", "UVPD 4" and "UVPD 9".
    /// </summary>
    public static bool IsReactionBasedFragmentation(string id) => IsElectronBasedFragmentation(id) || id == IRMPD ||
                                                  id.Contains("uvpd", StringComparison.CurrentCultureIgnoreCase);

    public static bool IsCollisionBasedFragmentation(string id) => id == HCD || id == CID || id == EThcD || id == ETciD ||
                                                   id == IR_EThcD || id == IR_ETciD;

    public static bool IsLaserPowerBasedFragmentation(string id) =>
        id == IRMPD || id == IR_ETciD || id == IR_ETD || id == IR_EThcD;

    /// <summary>
    /// This group is narrower than the electron group: ETD Expanded and the hybrid ETD ids return
    /// false here, while any UVPD id and PTR return true.
    /// </summary>
    public static bool SetReactionTime(string id) => id == ECD || id == ETD ||
                                                     id.Contains("uvpd", StringComparison.CurrentCultureIgnoreCase) ||
                                                     IsProtonTransferReaction(id);

    public static bool SetCollisionEnergy(string id) => id == HCD || id == CID;

    public static bool SetLaserPower(string id) => id == IRMPD;

    public static bool IsProtonTransferReaction(string id) => id == PTR;

    /// <summary>
    /// System.Text.Json uses this constructor and matches its parameter names to the properties.
    /// The copy constructor below takes the same three values from any IFragmentationMethod.
    /// </summary>
    [JsonConstructor]
    public FragmentationMethod(string id, string description, string psiControlledVocabulary)
    {
        Id = id;
        Description = description;
        PsiControlledVocabulary = psiControlledVocabulary;
    }

    public FragmentationMethod(IFragmentationMethod fragmentationMethod)
    {
        Id = fragmentationMethod.Id;
        Description = fragmentationMethod.Description;
        PsiControlledVocabulary = fragmentationMethod.PsiControlledVocabulary;
    }

    public string Id { get; }
    public string Description { get; }
    public string PsiControlledVocabulary { get; }
}
