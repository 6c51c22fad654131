using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Welveza.Oso;

/// <summary>
/// Quality of life methods to automatically enable/disable items from a collection based
/// on a feature flag.
/// Example: When looking at a feature-flagged tab item, we expect that the corresponding
/// control will be added to the UI when the FF is turned on. If MethodValidationControl
/// has been added to the MethodsTabModel's MethodValidationControl collection with
/// `.AddFeatureToggle("DetailedAssignments", new MethodValidationControl())`, the Control
/// will be automatically added/removed from the MethodsTabModel whenever the FF is turned
/// on/off respectively.
/// </summary>
public static class FeatureFlagUtility
{
    /// <summary>
    /// WeakReferenceMessenger holds recipients weakly, so this bag is what keeps listeners alive.
    /// Nothing removes them, so each list and item stays referenced for the life of the process.
    /// </summary>
    private static ConcurrentBag<object> _listeners;

    /// <summary>
    /// Adds a control to an ObservableCollection, and listens for a FeatureFlagChanged.
    /// WeakReference is used to avoid memory leaks
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="featureName"></param>
    /// <param name="item"></param>
    public static void AddFeatureToggle<T>(this ObservableCollection<T> list, string featureName, T item)
    {
        if (_listeners == null) _listeners = [];

        // The listener is registered before the initial add, so later flag changes are tracked
        // from here on.
        _listeners.Add(new FeatureCollectionListener<T>(featureName, list, item));
        // The current flag state is applied once here; later toggles arrive as messages.
        if (FeatureManager.IsEnabled(featureName))
        {
            list.Add(item);
        }
    }

    /// <inheritdoc cref="AddFeatureToggle{T}(ObservableCollection{T}, string, T)"/>
    /// <param name="list"></param>
    /// <param name="featureName"></param>
    /// <param name="index"></param>
    /// <param name="item"></param>
    public static void InsertFeatureToggle<T>(this ObservableCollection<T> list, string featureName, int index, T item)
    {
        if (_listeners == null) _listeners = [];

        _listeners.Add(new FeatureCollectionListener<T>(featureName, list, item, index));
        if (FeatureManager.IsEnabled(featureName))
        {
            // The index must be between 0 and Count, or Insert throws.
            list.Insert(index, item);
        }
    }

    /// <summary>
    /// Utility class to add/remove items from a collection on a FeatureFlagChanged
    /// </summary>
    /// <typeparam name="T"></typeparam>
    private class FeatureCollectionListener<T>
    {
        string _featureName;
        ObservableCollection<T> _collection;
        int? _index;
        T _item;

        public FeatureCollectionListener(string featureName, ObservableCollection<T> collection, T item, int? index = null)
        {
            _featureName = featureName;
            _collection = collection;
            _item = item;
            _index = index;

            WeakReferenceMessenger.Default.Register<FeatureCollectionListener<T>, FeatureFlagChangedMessage>(this, (r, m) => r.HandleMessage(m));
        }


        private void HandleMessage(FeatureFlagChangedMessage message)
        {
            // Every listener receives every flag change, so changes for other features are
            // ignored.
            if (message.Name != _featureName) return;

            if (message.Value)
            {
                if (_index != null)
                {
                    // The original index is reused. If the collection has shrunk below it, Insert
                    // throws; if it has changed, the item may land in another position.
                    _collection.Insert((int)_index, _item);
                }
                else
                {
                    // Re-enabling appends to the end, which may differ from the item's first
                    // position.
                    _collection.Add(_item);
                }
            }
            else
            {
                // Removes the first equal item; this does nothing if the item is absent.
                _collection.Remove(_item);
            }
        }
    }
}
