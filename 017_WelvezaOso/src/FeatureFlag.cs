/*
 * Holds one feature's name, description and enabled state, each raising PropertyChanged only when
 * the value actually changes. A real change to IsEnabled also sends a FeatureFlagChangedMessage
 * through WeakReferenceMessenger, which FeatureCollectionListener uses to add or remove items. It
 * then writes the new state to FeatureManager's settings under the flag's name.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.ComponentModel;

namespace Welveza.Oso;

/// <summary>
/// Data object turning a feature on and off
/// </summary>
public class FeatureFlag : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private string _name;

    public const string DescriptionPropertyName = "Description";
    private string _Description;

    public const string IsEnabledPropertyName = "IsEnabled";
    private bool _isEnabled;

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            // The equality guard suppresses notifications when the same name is assigned again.
            if (_name == value)
            {
                return;
            }

            _name = value;
            OnPropertyChanged("Name");
        }
    }

    public string Description
    {
        get
        {
            return _Description;
        }
        set
        {
            if (_Description == value)
            {
                return;
            }

            _Description = value;
            OnPropertyChanged(DescriptionPropertyName);
        }
    }

    public bool IsEnabled
    {
        get
        {
            return _isEnabled;
        }
        set
        {
            if (_isEnabled == value)
            {
                return;
            }

            _isEnabled = value;
            OnPropertyChanged(IsEnabledPropertyName);
            // The message and the settings key both use Name, so Name has to be assigned before
            // IsEnabled. AddFeature's initializer does this, and the initial true value there also
            // triggers the message.
            WeakReferenceMessenger.Default.Send(new FeatureFlagChangedMessage(this.Name, _isEnabled));

            // Settings is only non-null after Register was given a settings object. The key exists
            // because GetSetting creates a missing setting when the flag is added.
            if (FeatureManager.Instance.Settings != null)
            {
                FeatureManager.Instance.Settings[this.Name] = _isEnabled;
            }
        }
    }

    private void OnPropertyChanged(string namePropertyName)
    {
        // Listeners receive the name passed in here, so callers use the property-name constants.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(namePropertyName));
    }

}
