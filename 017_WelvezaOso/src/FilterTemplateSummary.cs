/*
 * Describes one filter template in a bindable list: its path, name and last update time, plus
 * three flags that raise change notifications through ObservableObject. Setting
 * IsSelectedFilterTemplate to true also writes FullPath into the application's FilterTemplate
 * setting, so the chosen template is remembered. Clearing that flag leaves the setting as it was.
 * Each setter returns early on an unchanged value, so a redundant assignment raises no
 * notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Welveza.Oso
{
    public class FilterTemplateSummary : ObservableObject
    {
        /// <summary>
        /// IsNoneFilterTemplate is set through its property, so passing true raises a change
        /// notification during construction; false does not, because the field already starts
        /// false.
        /// </summary>
        public FilterTemplateSummary(string fullPath, string name, DateTime lastUpdate, bool isNoneFilterTemplate)
        {
            FullPath = fullPath;
            Name = name;
            LastUpdate = lastUpdate;
            IsNoneFilterTemplate = isNoneFilterTemplate;
        }

        public string FullPath { get; private set; }


        public string Name { get; private set; }


        public DateTime LastUpdate { get; private set; }

        /// <summary>
        /// Passed to OnPropertyChanged; each constant must stay equal to its property's name or
        /// bindings will not refresh.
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

        public const string IsSelectedFilterTemplatePropertyName = "IsSelectedFilterTemplate";
        private bool _isSelectedFilterTemplate = false;
        public bool IsSelectedFilterTemplate
        {
            get
            {
                return _isSelectedFilterTemplate;
            }
            set
            {
                if (_isSelectedFilterTemplate == value)
                {
                    return;
                }

                _isSelectedFilterTemplate = value;

                if (_isSelectedFilterTemplate)
                {
                    // Changes only the in-memory setting; it reaches disk when
                    // Settings.Default.Save runs, as MainWindow does on closing.
                    Properties.Settings.Default.FilterTemplate = FullPath;
                }

                OnPropertyChanged(IsSelectedFilterTemplatePropertyName);
            }
        }

        public const string IsNoneFilterTemplatePropertyName = "IsNoneFilterTemplate";
        private bool _isNoneFilterTemplate = false;
        public bool IsNoneFilterTemplate
        {
            get
            {
                return _isNoneFilterTemplate;
            }
            set
            {
                if (_isNoneFilterTemplate == value)
                {
                    return;
                }

                _isNoneFilterTemplate = value;
                OnPropertyChanged(IsNoneFilterTemplatePropertyName);
            }
        }
    }
}
