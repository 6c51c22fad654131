namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Describes the weight, generally, of a font.
/// </summary>
/// <remarks>
/// Fairly obviously, this directly mirrors certain values of
/// <see cref="System.Windows.FontWeights"/>.
/// </remarks>
public enum PlotFontWeights
{
    /// <summary>
    /// A thin font.
    /// </summary>
    Thin,

    /// <summary>
    /// A font that is more than thin but less extra light.
    /// </summary>
    ExtraLight,

    /// <summary>
    /// A font that is lighter than semi-bold but not as light as ExtraLight
    /// </summary>
    UltraLight,

    /// <summary>
    /// A light font.
    /// </summary>
    Light,

    /// <summary>
    /// A normally weighted font.
    /// </summary>
    Normal,

    /// <summary>
    /// Similar to normal
    /// </summary>
    Regular,

    /// <summary>
    /// More weight than Regular but less than Demi-bold
    /// </summary>
    Medium,

    /// <summary>
    /// More weight than Medium/Regular but less than Semi-bold
    /// </summary>
    DemiBold, // Yes, really, it's different then Semi-Bold

    /// <summary>
    /// More weight than Medium but less than Bold
    /// </summary>
    SemiBold, // Yes, really, it's different then Demi-Bold

    /// <summary>
    /// A bold weight.
    /// </summary>
    Bold,

    /// <summary>
    /// More weight than bold but not as heavy as Black or Heavy
    /// </summary>
    ExtraBold,

    /// <summary>
    /// More weight than ExtraBold.
    /// </summary>
    UltraBold,

    /// <summary>
    /// Nearly as much weight as a heavy font.
    /// </summary>
    Black,

    /// <summary>
    /// A very heavy font
    /// </summary>
    Heavy,

    /// <summary>
    /// More weight than heavy but not as much weight as ultra black
    /// </summary>
    ExtraBlack,

    /// <summary>
    /// A very heavy font
    /// </summary>
    UltraBlack
}
