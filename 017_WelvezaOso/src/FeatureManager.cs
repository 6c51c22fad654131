using System;
using System.Configuration;
using System.Linq;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;

namespace Welveza.Oso;

/// <summary>
/// Process-wide holder of feature flags. Instance is created by the static constructor and is the
/// only instance.
/// </summary>
public class FeatureManager : ObservableObject
{
    /// <summary>
    /// Singleton instance
    /// </summary>
    public static FeatureManager Instance { get; }

    public static FeatureManager GetInstance()
    {
        return Instance;
    }

    static FeatureManager()
    {
        Instance = new FeatureManager();
    }

    private FeatureManager()
    {
        Features = [];
    }

    private ObservableCollection<FeatureFlag> _features;

    public ApplicationSettingsBase Settings { get; private set; }

    public ObservableCollection<FeatureFlag> Features
    {
        get
        {
            return _features;
        }
        private set
        {
            if (_features == value)
            {
                return;
            }

            _features = value;
            OnPropertyChanged(nameof(Features));
        }
    }

    public bool HasFeatures
    {
        get
        {
            return Features?.Count > 0;
        }
    }

    /// <summary>
    /// Gets a FeatureFlag if it exists. As you add features, be cognizant that deleting
    /// a FeatureFlag both here and in the Settings file is a breaking change for
    /// existing users.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public FeatureFlag this[string name] => Features.SingleOrDefault(x => x.Name == name);

    /// <summary>
    /// Registers the application to be feature flagged. Must be called before adding features.
    /// </summary>
    /// <param name="app"></param>
    /// <param name="settingsToSync"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public static void Register(Application app, ApplicationSettingsBase settingsToSync = null)
    {
        if (app == null)
        {
            throw new ArgumentNullException(nameof(app));
        }

        // Resources.Add throws if the "featureManager" key already exists, so Register can succeed
        // only once per application.
        app.Resources.Add("featureManager", Instance);
        // A null settings object means flags use their defaults and are not persisted.
        Instance.Settings = settingsToSync;
    }

    /// <summary>
    /// Names are not checked for duplicates. A second flag with the same name makes the indexer's
    /// SingleOrDefault throw.
    /// </summary>
    public static void AddFeature(string name, string description, bool defaultValue = false)
    {
        // In the initializer, Name is set before IsEnabled, because the IsEnabled setter uses Name
        // for the message and the settings key.
        Instance.Features.Add(new FeatureFlag() { Name = name, Description = description, IsEnabled = GetSetting(name, defaultValue) });
        // HasFeatures is computed, so its change is raised here by hand.
        Instance.OnPropertyChanged(nameof(HasFeatures));
    }

    internal static bool IsEnabled(string name)
    {
        // Unknown names read as disabled.
        return Instance[name]?.IsEnabled ?? false;
    }

    /// <summary>
    /// Gets a setting from Settings.settings if it has been registered. If not,
    /// fallbackValue is returned.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <param name="fallbackValue"></param>
    /// <returns></returns>
    private static bool GetSetting(string propertyName, bool fallbackValue)
    {
        if (Instance.Settings != null)
        {
            var setting = Instance.Settings.Properties[propertyName];

            // The property is missing the first time a flag name is used, so it is added at
            // runtime as a user-scoped bool.
            if (setting == null)
            {
                // Create a setting.
                var attributes = new SettingsAttributeDictionary
                {
                    { typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute() }
                };

                // Single() throws unless the settings class has exactly one provider. The default
                // is stored as text, for example "True".
                setting = new SettingsProperty(
                    propertyName, typeof(bool), Instance.Settings.Providers.Cast<SettingsProvider>().Single(),
                    false, fallbackValue.ToString(), SettingsSerializeAs.String, attributes, true, true);

                Instance.Settings.Properties.Add(setting);
            }

            // Returns the stored user value if there is one, otherwise the default given above.
            return (bool)Instance.Settings[propertyName];
        }

        return fallbackValue;
    }
}
