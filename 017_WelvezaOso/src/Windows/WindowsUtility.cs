using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using Microsoft.Win32;

namespace Welveza.Windows;

/// <summary>
/// Keeps a copy of the user settings in the Windows registry (HKCU), so they outlive the
/// per-version user.config, and opens links in the default browser.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public static class WindowsUtility
{
    private const string SettingsKeyPath = @"Software\Welveza\Oso\Settings";

    /// <summary>
    /// Sets every setting that has a stored value; settings with none, or one that no longer
    /// converts to the setting's type, keep their current value.
    /// </summary>
    public static void LoadSettingsFromWindowsStorage(ApplicationSettingsBase settings)
    {
        using var key = Registry.CurrentUser.OpenSubKey(SettingsKeyPath);
        if (key == null)
        {
            return;
        }

        foreach (SettingsProperty property in settings.Properties)
        {
            if (key.GetValue(property.Name) is not string stored)
            {
                continue;
            }

            try
            {
                settings[property.Name] = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(stored);
            }
            catch (Exception)
            {
                // A value that no longer fits the setting's type is skipped.
            }
        }
    }

    /// <summary>
    /// Writes every setting as its invariant string form.
    /// </summary>
    public static void SaveSettingsToWindowsStorage(ApplicationSettingsBase settings)
    {
        using var key = Registry.CurrentUser.CreateSubKey(SettingsKeyPath);
        foreach (SettingsProperty property in settings.Properties)
        {
            var value = settings[property.Name];
            if (value != null)
            {
                key.SetValue(property.Name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value));
            }
        }
    }

    public static void LaunchWebBrowser(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
