/*
 * Wraps one ParametersBase for display: the constructor copies its name/value pairs into a list of
 * OsoParameter items that a view can edit, and IsChecked marks whether this set is its group's
 * choice. The copies are not linked back; edits reach the ParametersBase only when
 * OptionsViewModel writes them in through SetParameter. OsoParameter raises no change
 * notifications, so edits to an item's Name or Value are not seen by listeners of this view model.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Welveza.Oso.ViewModels
{
    public class ParametersBaseViewModel : ObservableObject
    {
        public const string GroupPropertyName = "Group";
        private ParameterGroup _group;

        public const string ParametersBasePropertyName = "ParametersBase";
        private ParametersBase _parametersBase;

        public const string ParametersPropertyName = "Parameters";
        private ObservableCollection<OsoParameter> _parameters;

        public const string IsCheckedPropertyName = "IsChecked";
        private bool _isChecked;

        public ParametersBaseViewModel(ParameterGroup group, ParametersBase parametersBase)
        {
            Group = group;
            ParametersBase = parametersBase;
            // The snapshot is taken once, here, so later changes made directly on parametersBase
            // do not show up in Parameters; a null parametersBase throws at this call.
            Parameters = new ObservableCollection<OsoParameter>(parametersBase.GetAllParameters().Select(x => new OsoParameter { Name = x.Key, Value = x.Value }));
        }

        public ParameterGroup Group
        {
            get
            {
                return _group;
            }
            set
            {
                if (_group == value)
                {
                    return;
                }

                _group = value;
                OnPropertyChanged(GroupPropertyName);
            }
        }

        public ParametersBase ParametersBase
        {
            get
            {
                return _parametersBase;
            }
            set
            {
                if (_parametersBase == value)
                {
                    return;
                }

                _parametersBase = value;
                OnPropertyChanged(ParametersBasePropertyName);
            }
        }

        public ObservableCollection<OsoParameter> Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                if (_parameters == value)
                {
                    return;
                }

                _parameters = value;
                OnPropertyChanged(ParametersPropertyName);
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Skipping equal values keeps the IsChecked notification, and with it the group's
                // selection handler, from firing on repeated assignments.
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged(IsCheckedPropertyName);
            }
        }
    }

    public class OsoParameter
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
