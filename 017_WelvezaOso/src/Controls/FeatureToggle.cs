/*
 * Shows or collapses its content depending on whether a named feature flag is enabled. Setting
 * FeatureName looks the flag up in the shared FeatureManager instance. It moves the
 * PropertyChanged subscription from the old flag to the new one and applies the flag's current
 * state at once. After that, each IsEnabled change on the flag updates Visibility.
 */
using System.Diagnostics.Tracing;
using System.Windows;
using System.Windows.Controls;

namespace Welveza.Oso.Controls;

public class FeatureToggle : ContentControl
{
    public static readonly DependencyProperty FeatureNameProperty =
        DependencyProperty.Register(
            nameof(FeatureName),
            typeof(string),
            typeof(FeatureToggle),
            new PropertyMetadata(null, FeatureNameChanged));

    public string FeatureName
    {
        get => (string)GetValue(FeatureNameProperty);
        set => SetValue(FeatureNameProperty, value);
    }

    // Subscribe once when the property changes
    private static void FeatureNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FeatureToggle control)
            control.HandleFeatureNameChanged(e.OldValue as string, e.NewValue as string);
    }

    /// <summary>
    /// The old flag is unsubscribed before the new one is subscribed, so a renamed control stops
    /// reacting to changes on the flag it used to show.
    /// </summary>
    private void HandleFeatureNameChanged(string oldName, string newName)
    {

        var fm = FeatureManager.Instance;

        if (!string.IsNullOrEmpty(oldName))
        {
            var oldFeature = fm[oldName];
            if (oldFeature != null)
                oldFeature.PropertyChanged -= Feature_PropertyChanged;
        }

        if (!string.IsNullOrEmpty(newName))
        {
            var feature = fm[newName];
            if (feature != null)
                feature.PropertyChanged += Feature_PropertyChanged;

            // Trigger initial update
            Feature_PropertyChanged(feature, new System.ComponentModel.PropertyChangedEventArgs(nameof(FeatureFlag.IsEnabled)));
        }
    }

    private void Feature_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FeatureFlag.IsEnabled))
        {
            var feature = sender as FeatureFlag;
            // A null sender counts as disabled, which collapses the content; for example, a name
            // that matches no flag gives a null sender on the initial update.
            if (feature?.IsEnabled ?? false)
            {
                Visibility = Visibility.Visible;
           
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }
    }
   
}
