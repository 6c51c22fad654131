/*
 * Holds one named group of parameter-set view models and the one currently selected, raising
 * change notifications so bound views update. SelectedParameters is set from outside, by the
 * IsChecked handler that OptionsViewModel.AddGroup attaches to each member. Each setter raises its
 * notification only when the new value differs; IsChargeAssignment gets the same behavior from
 * SetProperty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Welveza.Oso.ViewModels
{
    public class ParameterGroup : ObservableObject
    {
        public const string NamePropertyName = "Name";
        private string _name;

        public const string ParameterCollectionPropertyName = "ParameterCollection";
        private ObservableCollection<ParametersBaseViewModel> _parameterCollection;

        public const string SelectedParametersPropertyName = "SelectedParameters";
        private ParametersBaseViewModel _selectedParameters;

        private bool _isChargeAssignment;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // String == compares text, so an equal name raises nothing; the collection and
                // selection setters compare references instead.
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(NamePropertyName);
            }
        }

        public ObservableCollection<ParametersBaseViewModel> ParameterCollection
        {
            get
            {
                return _parameterCollection;
            }
            set
            {
                if (_parameterCollection == value)
                {
                    return;
                }

                _parameterCollection = value;
                OnPropertyChanged(ParameterCollectionPropertyName);
            }
        }

        public ParametersBaseViewModel SelectedParameters
        {
            get
            {
                return _selectedParameters;
            }
            set
            {
                // Reassigning the already selected view model does nothing, so a set that is
                // checked again does not notify a second time.
                if (_selectedParameters == value)
                {
                    return;
                }

                _selectedParameters = value;
                OnPropertyChanged(SelectedParametersPropertyName);
            }
        }

        public bool IsChargeAssignment
        {
            get { return _isChargeAssignment; }
            set { SetProperty(ref _isChargeAssignment, value); }
        }
    }
}
