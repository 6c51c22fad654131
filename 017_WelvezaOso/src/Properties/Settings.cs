/*
 * Exposes user-scoped settings through one shared Default instance. Each property reads and writes
 * the base indexer under its own name. The attribute defaults apply whenever no value has been
 * stored for that name.
 */
using System.Configuration;

namespace Welveza.Oso.Properties;

/// <summary>
/// The program's user settings, kept by the one LocalFileSettingsProvider (FeatureManager adds its
/// flags to it at run time); defaults match app.config.
/// </summary>
[SettingsProvider(typeof(LocalFileSettingsProvider))]
public sealed class Settings : ApplicationSettingsBase
{
    /// <summary>
    /// Synchronized marks this same instance as synchronized and returns it, which is why the cast
    /// back to Settings succeeds.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    /// <summary>
    /// The text "Default" is a real value, not an empty setting, so code comparing against it must
    /// match that exact text; FilterTemplate likewise defaults to "None".
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("Default")]
    public string CalibrationFile { get => (string)this[nameof(CalibrationFile)]; set => this[nameof(CalibrationFile)] = value; }

    /// <summary>
    /// Directory settings default to the empty string, not null.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("")]
    public string CalibrationFileDirectory { get => (string)this[nameof(CalibrationFileDirectory)]; set => this[nameof(CalibrationFileDirectory)] = value; }

    /// <summary>
    /// The text default "1" is converted to double before the getter's unboxing cast sees it.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("1")]
    public double DefaultResolutionAdjust { get => (double)this[nameof(DefaultResolutionAdjust)]; set => this[nameof(DefaultResolutionAdjust)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string DefaultWorkingDirectory { get => (string)this[nameof(DefaultWorkingDirectory)]; set => this[nameof(DefaultWorkingDirectory)] = value; }

    /// <summary>
    /// Boolean defaults are written as "False" and parsed to bool.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("False")]
    public bool DisplayRawChargeSpectrum { get => (bool)this[nameof(DisplayRawChargeSpectrum)]; set => this[nameof(DisplayRawChargeSpectrum)] = value; }

    [UserScopedSetting, DefaultSettingValue("None")]
    public string FilterTemplate { get => (string)this[nameof(FilterTemplate)]; set => this[nameof(FilterTemplate)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string FilterTemplateFileDirectory { get => (string)this[nameof(FilterTemplateFileDirectory)]; set => this[nameof(FilterTemplateFileDirectory)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool MergeOutput { get => (bool)this[nameof(MergeOutput)]; set => this[nameof(MergeOutput)] = value; }

    [UserScopedSetting, DefaultSettingValue("Default")]
    public string ParameterTemplate { get => (string)this[nameof(ParameterTemplate)]; set => this[nameof(ParameterTemplate)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string ParameterTemplateDirectory { get => (string)this[nameof(ParameterTemplateDirectory)]; set => this[nameof(ParameterTemplateDirectory)] = value; }

    /// <summary>
    /// Kept as one string, so a list of paths has to be packed into it and split out again wherever
    /// it is read.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("")]
    public string RecentFilePaths { get => (string)this[nameof(RecentFilePaths)]; set => this[nameof(RecentFilePaths)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool IsMainMenuCollapsed { get => (bool)this[nameof(IsMainMenuCollapsed)]; set => this[nameof(IsMainMenuCollapsed)] = value; }
}
