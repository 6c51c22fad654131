/*
 * Builds and holds a list of parameter groups, each offering several parameter sets of which one
 * is selected, plus a file name and a flag for whether it can be edited. AddGroup wraps each set
 * in a ParametersBaseViewModel, ties its IsChecked change to the group's SelectedParameters and
 * then checks the first one, so every non-empty group starts with a selection. Later,
 * FindSelectedFromTypes or FindSelectedFromType finds the selected set of a matching group, copies
 * the name/value pairs edited in its view model back into the underlying ParametersBase and
 * returns that object.
 */
using Welveza.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welveza.Oso.ValidationAttributes;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace Welveza.Oso.ViewModels
{
    public class OptionsViewModel : ValidatableViewModel
    {
        public const string ParameterGroupsPropertyName = "ParameterGroups";
        private ObservableCollection<ParameterGroup> _parameterGroups;

        public const string FilenamePropertyName = "Filename";
        private string _filename;

        public const string CanEditFileNamePropertyName = "CanEditFileName";
        private bool _canEditFileName;

        /// <summary>
        /// ParameterGroups starts as an empty collection, not null, so AddGroup and both find
        /// methods can iterate it right away.
        /// </summary>
        public OptionsViewModel()
        {
            ParameterGroups = new ObservableCollection<ParameterGroup>();
        }

        /// <summary>
        /// Returns the new group after appending it to ParameterGroups; isChargeAssignment is only
        /// stored on the group.
        /// </summary>
        public ParameterGroup AddGroup(string name, IEnumerable<ParametersBase> parametersArray, bool isChargeAssignment = false)
        {
            var parameterCollection = new ObservableCollection<ParametersBaseViewModel>();
            var group = new ParameterGroup
            {
                Name = name,
                ParameterCollection = parameterCollection,
                IsChargeAssignment = isChargeAssignment
            };

            foreach (var parameters in parametersArray)
            {
                var vm = new ParametersBaseViewModel(group, parameters);
                // Only a change to true moves the selection; unchecking a set leaves
                // SelectedParameters pointing at it, so the group's selection is whichever set was
                // checked last.
                vm.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                    {
                        if ((s as ParametersBaseViewModel).IsChecked)
                        {
                            group.SelectedParameters = s as ParametersBaseViewModel;
                        }
                    }
                };
                parameterCollection.Add(vm);
            }

            // Checking the first set after its handler is attached makes that handler run and fill
            // SelectedParameters; with an empty parametersArray the group keeps a null selection
            // and the find methods skip it.
            if (parameterCollection.Count > 0)
            {
                parameterCollection.First().IsChecked = true;
            }

            ParameterGroups.Add(group);
            return group;
        }

        /// <summary>
        /// Returns the selected set of the first group, in group order, whose selection is an
        /// instance of any given type, after copying the edited values back into it. A group with
        /// no selection is skipped.
        /// </summary>
        public ParametersBase FindSelectedFromTypes(params System.Type[] types)
        {
            // Groups are searched in the order they were added, and types in argument order within
            // each group, so with group A selecting an X and group B selecting a Y, a call with
            // (Y, X) returns A's set. An empty types array or no match at all ends in the
            // exception below.
            foreach (var group in ParameterGroups)
            {
                if (group.SelectedParameters == null)
                {
                    continue;
                }

                foreach (var t in types)
                {
                    if (t.IsInstanceOfType(group.SelectedParameters.ParametersBase))
                    {
                        // Update the underlying parameters with the current values
                        UpdateProcessorParameters(group.SelectedParameters.ParametersBase, group.SelectedParameters.Parameters);

                        return group.SelectedParameters.ParametersBase;
                    }
                }
            }

            throw new System.Exception("Couldn't find any of the specified types.");
        }

        /// <summary>
        /// Like FindSelectedFromTypes for one type, but returns null when no group's selection is a
        /// T.
        /// </summary>
        public T FindSelectedFromType<T>() where T : ParametersBase
        {
            // The null-conditional makes a group with no selection evaluate to false instead of
            // throwing.
            var group = ParameterGroups.FirstOrDefault(x => x.SelectedParameters?.ParametersBase is T);
            if (group == null)
            {
                return null;
            }

            UpdateProcessorParameters(group.SelectedParameters.ParametersBase, group.SelectedParameters.Parameters);
            return (T)group.SelectedParameters.ParametersBase;
        }

        /// <summary>
        /// Writes each edited name/value pair into the wrapped set through SetParameter, in
        /// collection order; the view model's Parameters list itself is left as it is.
        /// </summary>
        private void UpdateProcessorParameters(ParametersBase originalPamameters, IEnumerable<OsoParameter> osoParameters)
        {
            foreach(var parameter in osoParameters)
            {
                originalPamameters.SetParameter(parameter.Name, parameter.Value, true);
            }
        }

        public ObservableCollection<ParameterGroup> ParameterGroups
        {
            get
            {
                return _parameterGroups;
            }
            set
            {
                // Reference comparison: assigning the same collection instance raises no change
                // notification.
                if (_parameterGroups == value)
                {
                    return;
                }

                _parameterGroups = value;
                OnPropertyChanged(ParameterGroupsPropertyName);
            }
        }

        /// <summary>
        /// Both validation attributes apply to Filename only; the setter itself stores any value,
        /// null included.
        /// </summary>
        [Required]
        [InvalidFileNameChars]
        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                if (_filename == value)
                {
                    return;
                }

                _filename = value;
                OnPropertyChanged(FilenamePropertyName);
            }
        }

        public bool CanEditFileName
        {
            get
            {
                return _canEditFileName;
            }
            set
            {
                if (_canEditFileName == value)
                {
                    return;
                }

                _canEditFileName = value;
                OnPropertyChanged(CanEditFileNamePropertyName);
            }
        }
    }
}
