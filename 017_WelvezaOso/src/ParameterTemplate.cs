/*
 * Represents a saved parameter template for display and selection, and every property raises
 * change notifications through ObservableObject. The short constructor records only the path, name
 * and update time, leaving the parameter groups, both parameter collections, both
 * ParametersBaseViewModel wrappers and the ChargeAssigner label null. The full constructor keeps
 * the given groups and picks out two of them: the one whose selected parameters are
 * StoriTransientProcessor.Parameters and the one flagged IsChargeAssignment. It exposes each
 * group's selected parameter collection, wraps each group in a ParametersBaseViewModel and derives
 * the ChargeAssigner label from the charge assignment parameters' name. Setters return early on an
 * unchanged value, and reference-typed properties compare by reference.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Welveza.I2MS;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Transients;
using Welveza.Oso.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welveza.Oso
{
    public class ParameterTemplate : ObservableObject
    {
        /// <summary>
        /// Objects built here have null parameter data, so anything that reads ParameterGroups or
        /// the collections must handle null.
        /// </summary>
        public ParameterTemplate(string fullPath, string name, DateTime lastUpdate)
        {
            FullPath = fullPath;
            Name = name;
            LastUpdate = lastUpdate;
        }

        /// <summary>
        /// The groups must hold exactly one transient processing group and one charge assignment
        /// group. If a group is missing, the Exception below is thrown; if there are two or more,
        /// SingleOrDefault throws InvalidOperationException.
        /// </summary>
        public ParameterTemplate(string fullPath, string name, DateTime lastUpdate, IList<ParameterGroup> parameterGroups, bool isDefault = false)
        {
            FullPath = fullPath;
            Name = name;
            LastUpdate = lastUpdate;
            // Stores the caller's list reference, so later changes to that list show through
            // ParameterGroups without a property change notification.
            ParameterGroups = parameterGroups;
            // Setting this through the property raises a notification only when isDefault is true,
            // because the field starts false.
            IsDefaultTemplate = isDefault;
            var transientProcessorParameterGroup = parameterGroups.SingleOrDefault(x => x.SelectedParameters.ParametersBase is StoriTransientProcessor.Parameters) ?? throw new Exception("Could not find transient processing parameters");
            TransientProcessorParameterCollection = transientProcessorParameterGroup.SelectedParameters.Parameters;
            TransientProcessorSelectedParameters = new ParametersBaseViewModel(transientProcessorParameterGroup, transientProcessorParameterGroup.SelectedParameters.ParametersBase);

            var chargeAssignorParameterGroup = parameterGroups.SingleOrDefault(x => x.IsChargeAssignment) ?? throw new Exception("Could not find charge assignment parameters");

            ChargeAssignmentParameterCollection = chargeAssignorParameterGroup.SelectedParameters.Parameters;
            ChargeAssignorSelectedParameters = new ParametersBaseViewModel(chargeAssignorParameterGroup, chargeAssignorParameterGroup.SelectedParameters.ParametersBase);
            // A Name containing "Ping" (an ordinal, case-sensitive match) gets the voting label; a
            // null Name counts as no match through ?? false.
            if (chargeAssignorParameterGroup.SelectedParameters.ParametersBase.Name?.Contains("Ping") ?? false)
            {
                ChargeAssigner = "Charge Assigner: Voting";
                // Returning here keeps the assignment below from replacing the voting label.
                return;
            }
            // Any other name follows the prefix as it is; a null Name yields just "Charge
            // Assigner: ", because concatenating null adds nothing.
            ChargeAssigner = "Charge Assigner: " + chargeAssignorParameterGroup.SelectedParameters.ParametersBase.Name;
        }

        public string FullPath { get; private set; }


        public string Name { get; private set; }


        public DateTime LastUpdate { get; private set; }

        /// <summary>
        /// Names passed to OnPropertyChanged; each must stay equal to its property's name for
        /// bindings to refresh.
        /// </summary>
        public const string ChargeAssignerPropertyName = "ChargeAssigner";
        private string _chargeAssigner;
        public string ChargeAssigner
        {
            get
            {
                return _chargeAssigner;
            }
            set
            {
                // String == compares by value, so assigning an equal string built elsewhere raises
                // no notification.
                if (_chargeAssigner == value)
                {
                    return;
                }

                _chargeAssigner = value;
                OnPropertyChanged(ChargeAssignerPropertyName);
            }
        }

        public const string ParameterGroupsPropertyName = "ParameterGroups";
        private IList<ParameterGroup> _parameterGroups;
        public IList<ParameterGroup> ParameterGroups
        {
            get
            {
                return _parameterGroups;
            }
            set
            {
                // Compares list references, so a different list with the same contents still
                // raises a notification.
                if (_parameterGroups == value)
                {
                    return;
                }

                _parameterGroups = value;
                OnPropertyChanged(ParameterGroupsPropertyName);
            }
        }

        public const string TransientProcessorParameterCollectionPropertyName = "TransientProcessorParameterCollection";
        private ObservableCollection<OsoParameter> _transientProcessorParameterCollection = null;
        public ObservableCollection<OsoParameter> TransientProcessorParameterCollection
        {
            get
            {
                return _transientProcessorParameterCollection;
            }
            set
            {
                if (_transientProcessorParameterCollection == value)
                {
                    return;
                }

                _transientProcessorParameterCollection = value;
                OnPropertyChanged(TransientProcessorParameterCollectionPropertyName);
            }
        }

        public const string ChargeAssignmentParameterCollectionPropertyName = "ChargeAssignmentParameterCollection";
        private ObservableCollection<OsoParameter> _chargeAssignmentParameterCollection = null;
        public ObservableCollection<OsoParameter> ChargeAssignmentParameterCollection
        {
            get
            {
                return _chargeAssignmentParameterCollection;
            }
            set
            {
                if (_chargeAssignmentParameterCollection == value)
                {
                    return;
                }

                _chargeAssignmentParameterCollection = value;
                OnPropertyChanged(ChargeAssignmentParameterCollectionPropertyName);
            }
        }

        /// <summary>
        /// IsSelectedRow and IsSelectedTemplate are independent flags; unlike the filter template
        /// summary, selecting a template here writes no setting.
        /// </summary>
        public const string IsSelectedRowPropertyName = "IsSelectedRow";
        private bool _isSelectedRow = false;
        public bool IsSelectedRow
        {
            get
            {
                return _isSelectedRow;
            }
            set
            {
                if (_isSelectedRow == value)
                {
                    return;
                }

                _isSelectedRow = value;
                OnPropertyChanged(IsSelectedRowPropertyName);
            }
        }

        public const string IsSelectedTemplatePropertyName = "IsSelectedTemplate";
        private bool _isSelectedTemplate = false;
        public bool IsSelectedTemplate
        {
            get
            {
                return _isSelectedTemplate;
            }
            set
            {
                if (_isSelectedTemplate == value)
                {

                    return;
                }
                _isSelectedTemplate = value;
                OnPropertyChanged(IsSelectedTemplatePropertyName);
            }
        }

        public const string IsDefaultTemplatePropertyName = "IsDefaultTemplate";
        private bool _isDefaultTemplate = false;
        /// <summary>
        /// Set from the full constructor's isDefault argument; the short constructor leaves it
        /// false.
        /// </summary>
        public bool IsDefaultTemplate
        {
            get
            {
                return _isDefaultTemplate;
            }
            set
            {
                if (_isDefaultTemplate == value)
                {
                    return;
                }

                _isDefaultTemplate = value;
                OnPropertyChanged(IsDefaultTemplatePropertyName);
            }
        }

        public const string TransientProcessorSelectedParametersPropertyName = "TransientProcessorSelectedParameters";
        private ParametersBaseViewModel _transientProcessorSelectedParameters = null;
        /// <summary>
        /// Built by the full constructor around the transient processing group's selected
        /// parameters.
        /// </summary>
        public ParametersBaseViewModel TransientProcessorSelectedParameters
        {
            get
            {
                return _transientProcessorSelectedParameters;
            }
            set
            {
                if (_transientProcessorSelectedParameters == value)
                {
                    return;
                }

                _transientProcessorSelectedParameters = value;
                OnPropertyChanged(TransientProcessorSelectedParametersPropertyName);
            }
        }

        public const string ChargeAssignorSelectedParametersPropertyName = "ChargeAssignorSelectedParameters";
        private ParametersBaseViewModel _chargeAssignorSelectedParameters = null;
        /// <summary>
        /// Built by the full constructor around the charge assignment group's selected parameters.
        /// ChargeAssigner is derived from the same ParametersBase but is not updated when this
        /// property is replaced.
        /// </summary>
        public ParametersBaseViewModel ChargeAssignorSelectedParameters
        {
            get
            {
                return _chargeAssignorSelectedParameters;
            }
            set
            {
                if (_chargeAssignorSelectedParameters == value)
                {
                    return;
                }

                _chargeAssignorSelectedParameters = value;
                OnPropertyChanged(ChargeAssignorSelectedParametersPropertyName);
            }
        }
    }
}
