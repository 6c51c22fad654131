/*
 * Lists the JSON filter templates in the configured template folder and lets the user create,
 * preview or edit them against a chosen raw data file. Population puts a synthetic "None" entry
 * first, adds each file that deserializes as a template, and marks whichever entry matches the
 * saved template setting. Create and preview both open a data file, validate it, show the filter
 * dialog, write the confirmed filters to a JSON template and then rebuild the list.
 * GetPreprocessingFilters turns the dialog's filter view models into the template object that gets
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.Transients;
using Welveza.Oso.Dialogs;
using Welveza.Oso.Properties;
using Welveza.Tools;
using Welveza.Windows;

namespace Welveza.Oso.ViewModels
{
    /// <summary>
    /// View model behind the template manager; it must be constructed on the UI thread, since
    /// population and the commands open WPF dialogs and message boxes.
    /// </summary>
    public class FilterTemplateManagerViewModel : ViewModelInitializeBase
    {

        private UtilityService _utilityService;

        public FilterTemplateManagerViewModel()
        {
            // Initialize runs first so the collection exists and is already filled before any
            // command can be bound and invoked.
            Initialize();
            InitializeCommands();
        }

        private void Initialize()
        {
            _utilityService = App.GetUtilityService();
            FilterTemplateSummaries = new ObservableCollection<FilterTemplateSummary>();

            PopulateFilterTemplateSummaries();
        }

        private void InitializeCommands()
        {
            RefreshCommand = new RelayCommand(RefreshCommandAux);
            CreateFilterTemplateCommand = new RelayCommand(CreateFilterTemplateCommandAux);
            OpenFolderCommand = new RelayCommand(OpenFolderCommandAux);
            SelectFilterTemplateCommand = new RelayCommand(SelectFilterTemplateCommandAux);
            PreviewFilterTemplateCommand = new RelayCommand(PreviewFilterTemplateCommandAux);
        }

        #region Refresh command
        public RelayCommand RefreshCommand { get; set; }

        private void RefreshCommandAux()
        {
            RefreshFilterTemplateList();
        }

        /// <summary>
        /// Clearing also drops the old "None" entry, and population recreates it, so the list never
        /// holds two of them.
        /// </summary>
        private void RefreshFilterTemplateList()
        {
            FilterTemplateSummaries.Clear();
            PopulateFilterTemplateSummaries();
        }

        private void PopulateFilterTemplateSummaries()
        {
            // The "None" entry starts marked as selected and loses that mark only if a file on
            // disk matches the saved template path; its FullPath is the literal "None", not a
            // file.
            var noneFilterTemplateSummary = new FilterTemplateSummary("None", "None", DateTime.Now, true);

            FilterTemplateSummaries.Add(noneFilterTemplateSummary);

            var anySelectedFilterTemplates = false;

            foreach (var fileInfo in _utilityService.GetExtensionFileInfos(Settings.Default.FilterTemplateFileDirectory, "*.json"))
            {
                // Files that fail to deserialize as a template are left out entirely, so a
                // malformed JSON file in the folder never appears in the list.
                if (_utilityService.DeserializeFilterTemplate(fileInfo.FullName) == null)
                {
                    continue;
                }

                var filterTemplateSummary = GenerateFilterTemplateSummary(fileInfo);

                // Plain string equality, so the saved setting must match the full path exactly,
                // including letter case.
                if (fileInfo.FullName == Settings.Default.FilterTemplate)
                {
                    anySelectedFilterTemplates = true;
                    filterTemplateSummary.IsSelectedFilterTemplate = true;
                    
                    // "None" is always before this in list
                    noneFilterTemplateSummary.IsSelectedFilterTemplate = false;
                }

                FilterTemplateSummaries.Add(filterTemplateSummary);
            }
            
            // The selection is only filled when it is null; after a refresh the earlier selected
            // object is kept as is and is not re-pointed at the newly built entries.
            if (SelectedFilterTemplateSummary == null && anySelectedFilterTemplates)
            {
                SelectedFilterTemplateSummary = FilterTemplateSummaries.FirstOrDefault(x => x.FullPath == Settings.Default.FilterTemplate);
            }
            else if (SelectedFilterTemplateSummary == null)
            {
                noneFilterTemplateSummary.IsSelectedFilterTemplate = true;
                // FirstOrDefault yields null when no entry's FullPath equals the default template
                // name, leaving nothing selected.
                SelectedFilterTemplateSummary = FilterTemplateSummaries.FirstOrDefault(x => x.FullPath == UtilityService.DefaultFilterTemplateName);
            }
        }
        #endregion

        #region CreateFilterTemplateCommand command
        public RelayCommand CreateFilterTemplateCommand { get; set; }

        /// <summary>
        /// Creating a template passes no existing template, so on confirm the filter dialog path
        /// asks for a new file name rather than overwriting the selected one.
        /// </summary>
        private async void CreateFilterTemplateCommandAux()
        {
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = Settings.Default.DefaultWorkingDirectory,
                DefaultExt = ".raw",
                Filter = "Raw file|*.raw",
                Multiselect = false
            };

            if (openFileDialog.ShowDialog() == true)
            {
                await OpenFilterParametersDialogCommandAux(openFileDialog.FileName, true, null);
                // The list is rebuilt even when the user cancels the filter or save dialog, which
                // is harmless because it only rereads the folder.
                RefreshFilterTemplateList();
            }
        }
        #endregion

        #region Exposed properties
        /// <summary>
        /// Property-name constants keep the strings passed to OnPropertyChanged in step with the
        /// bindings.
        /// </summary>
        public const string FilterTemplateSummariesPropertyName = "FilterTemplateSummaries";

        private ObservableCollection<FilterTemplateSummary> _filterTemplateSummaries;

        public ObservableCollection<FilterTemplateSummary> FilterTemplateSummaries
        {
            get => _filterTemplateSummaries;
            set
            {
                // Reference comparison: assigning the same collection instance raises no change
                // notification.
                if (_filterTemplateSummaries == value)
                {
                    return;
                }

                _filterTemplateSummaries = value;
                OnPropertyChanged(FilterTemplateSummariesPropertyName);
            }
        }

        /// <summary>
        /// Uses the file's own full path as the entry's FullPath, which is what selection matching
        /// and preview rely on.
        /// </summary>
        private FilterTemplateSummary GenerateFilterTemplateSummary(FileInfo fileInfo)
        {
            return GenerateFilterTemplateSummary(fileInfo, fileInfo.FullName);
        }

        /// <summary>
        /// The second argument becomes FullPath, while the display name comes from the utility
        /// service relative to the template folder and the date from the file's last write time.
        /// </summary>
        private FilterTemplateSummary GenerateFilterTemplateSummary(FileInfo fileInfo, string newCalibrationFilePath)
        {
            var prettyName = _utilityService.GetPrettyName(fileInfo, Settings.Default.FilterTemplateFileDirectory);
            return new FilterTemplateSummary(newCalibrationFilePath, prettyName, fileInfo.LastWriteTime, false);
        }

        public const string SelectedFilterTemplateSummaryPropertyName = "SelectedFilterTemplateSummary";

        private FilterTemplateSummary _selectedFilterTemplateSummary;

        public FilterTemplateSummary SelectedFilterTemplateSummary
        {
            get => _selectedFilterTemplateSummary;
            set
            {
                if (_selectedFilterTemplateSummary == value)
                {
                    return;
                }

                _selectedFilterTemplateSummary = value;
                OnPropertyChanged(SelectedFilterTemplateSummaryPropertyName);
            }
        }

        #endregion

        #region SelectFilterTemplateCommand command
        public RelayCommand SelectFilterTemplateCommand { get; set; }

        /// <summary>
        /// Only the in-memory flags change: every entry is cleared and the current selection is
        /// flagged, so exactly one entry ends up marked; the saved setting is not touched here.
        /// </summary>
        private void SelectFilterTemplateCommandAux()
        {
            foreach (var filterTemplateSummary in FilterTemplateSummaries)
            {
                filterTemplateSummary.IsSelectedFilterTemplate = false;
            }

            SelectedFilterTemplateSummary.IsSelectedFilterTemplate = true;
        }
        #endregion

        #region OpenFolderCommand command
        public RelayCommand OpenFolderCommand { get; set; }

        private void OpenFolderCommandAux()
        {
            // Opens Windows Explorer on the template folder so users can add or remove JSON files,
            // after which Refresh picks them up.
            Process.Start("explorer.exe", Settings.Default.FilterTemplateFileDirectory);
        }
        #endregion

        #region PreviewFilterTemplateCommand command
        public RelayCommand PreviewFilterTemplateCommand { get; set; }

        private async void PreviewFilterTemplateCommandAux()
        {
            var path = Path.Combine(SelectedFilterTemplateSummary.FullPath);
            // The template file is checked before asking for a data file, so a template removed
            // since the last refresh is reported right away.
            if (!File.Exists(path))
            {
                MessageBox.Show(path + " does not exist. Please refresh table, or check filter templates directory");
                return;
            }
            
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = Settings.Default.DefaultWorkingDirectory,
                DefaultExt = ".raw",
                Filter = "Raw file|*.raw",
                Multiselect = false
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // If the file no longer deserializes, nothing further happens and no message is
                // shown.
                var filterTemplate = _utilityService.DeserializeFilterTemplate(SelectedFilterTemplateSummary.FullPath);
                if (filterTemplate != null)
                {
                    await OpenFilterParametersDialogCommandAux(openFileDialog.FileName, true, filterTemplate);
                    RefreshFilterTemplateList();
                }
            }
        }

        /// <summary>
        /// Builds an input view model for the data file, validates it, runs the preview filter
        /// dialog and, on confirmation, writes a template; filterTemplate null means a new
        /// template, otherwise its filters are preloaded into the dialog.
        /// </summary>
        private async Task OpenFilterParametersDialogCommandAux(string filename, bool isCreatingTemplate, UtilityService.FilterTemplate filterTemplate)
        {
            IProcessingWorkflowWizardInputViewModel processingWorkflowWizardInputFileViewModel;
            // The suffix test has no dot and ignores case, so "run.I2MS" or "x.dmt" take the I2MS
            // path while anything else, such as "scan.raw", uses the simple input model.
            if (filename.EndsWith("i2ms", StringComparison.InvariantCultureIgnoreCase) || filename.EndsWith("dmt", StringComparison.InvariantCultureIgnoreCase))
            {
                processingWorkflowWizardInputFileViewModel = new I2MSInputFileViewModel(filename, new ProcessingWorkflowWizardViewModel());
            }
            else
            {
                processingWorkflowWizardInputFileViewModel = new SimpleProcessingWorkflowWizardInputViewModel(filename, new ProcessingWorkflowWizardViewModel());
            }

            try
            {
                // The provider only exists to confirm the file holds usable data and is disposed
                // as soon as this block ends.
                using var storiBytesProvider = processingWorkflowWizardInputFileViewModel.GetStoriBytesProvider();
                storiBytesProvider.ConfirmValidData();
            }
            catch (StoriBytesProviderException e)
            {
                // On invalid data the user is warned and the method returns before any dialog is
                // shown or file written.
                MessageBox.Show(filename + ": " + e.Message, "Could not find CDMS ions", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var preTransientProcessingFilterViewModel = new PreTransientProcessingFilterViewModel
            {
                SelectedProcessingWorkflowWizardInputViewModel = processingWorkflowWizardInputFileViewModel
            };

            var containsPreprocessedChartData = processingWorkflowWizardInputFileViewModel.PreprocessedChartData != null;
            var containsPreprocessedChartDataTrend = processingWorkflowWizardInputFileViewModel.PreprocessedChartDataTrend != null;
            var containsPreprocessedSpectralData = processingWorkflowWizardInputFileViewModel.SpectralData != null;

            // Preprocessed data is copied into the dialog's model only when all three parts are
            // present; a partial set is ignored entirely.
            if (containsPreprocessedChartData && containsPreprocessedChartDataTrend && containsPreprocessedSpectralData)
            {
                // Fill in data
                preTransientProcessingFilterViewModel.PreprocessedChartData = processingWorkflowWizardInputFileViewModel.PreprocessedChartData;
                preTransientProcessingFilterViewModel.PreprocessedChartDataTrend = processingWorkflowWizardInputFileViewModel.PreprocessedChartDataTrend;
                preTransientProcessingFilterViewModel.SpectralData = processingWorkflowWizardInputFileViewModel.SpectralData;
            }

            preTransientProcessingFilterViewModel.IsCreatingFilterTemplate = isCreatingTemplate;
            var preTransientProcessingFilterDialog = new PreTransientProcessingFilterDialog
            {
                DataContext = preTransientProcessingFilterViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize,
                Title = "Custom Preview Filtering: " + processingWorkflowWizardInputFileViewModel.Name
            };

            // Preview runs before the template's filters are loaded, and both happen before the
            // dialog is shown modally.
            preTransientProcessingFilterViewModel.Preview();

            if (filterTemplate != null)
            {
                preTransientProcessingFilterViewModel.LoadPreviewFilters(filterTemplate);
            }

            var dialogResult = preTransientProcessingFilterDialog.ShowDialog();

            if (dialogResult == true)
            {
                // On confirm, the file at the currently selected summary's path is deleted and
                // rewritten with the edited filters, so the selection decides which template gets
                // overwritten. When creating a new template, the user picks the file to write.
                var filterTemplatePath = SelectedFilterTemplateSummary.FullPath;
                if (filterTemplate == null)
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        InitialDirectory = Settings.Default.FilterTemplateFileDirectory,
                        DefaultExt = ".json",
                        Filter = "Filter template|*.json"
                    };

                    // Cancelling the save dialog abandons the result: no file is written and
                    // nothing is copied back to the input model.
                    if (saveFileDialog.ShowDialog() != true)
                    {
                        return;
                    }

                    filterTemplatePath = saveFileDialog.FileName;
                }

                // File.Delete does nothing when the path does not exist, so a brand-new file name
                // from the save dialog passes straight through to serialization.
                File.Delete(filterTemplatePath);
                UtilityService.SerializeFilterTemplate(filterTemplatePath, GetPreprocessingFilters(preTransientProcessingFilterViewModel.PreviewFilters));

                // The dialog's preprocessed data and filters are copied back onto the input view
                // model so both hold the confirmed state.
                processingWorkflowWizardInputFileViewModel.PreprocessedChartData = preTransientProcessingFilterViewModel.PreprocessedChartData;
                processingWorkflowWizardInputFileViewModel.PreprocessedChartDataTrend = preTransientProcessingFilterViewModel.PreprocessedChartDataTrend;
                processingWorkflowWizardInputFileViewModel.SpectralData = preTransientProcessingFilterViewModel.SpectralData;
                processingWorkflowWizardInputFileViewModel.PreviewFilters.Clear();
                processingWorkflowWizardInputFileViewModel.PreviewFilters.AddRange(preTransientProcessingFilterViewModel.PreviewFilters);
            }
        }

        /// <summary>
        /// Each preview filter becomes a group filter and is also merged into one scan or one m/z
        /// filter. Example: an include ScanRange filter with ranges [10..20] then an exclude
        /// ScanIonCount filter with null ranges, start 1, end 5, gives one ScanFilter with ranges
        /// [10..20, 1..5] and IsIncludeFilter false.
        /// </summary>
        private UtilityService.FilterTemplate GetPreprocessingFilters(ICollection<IFilterViewModel> previewFilters)
        {
            ScanFilter scanFilter = null;
            
            MzFilter mzFilter = null;

            var storiGroupFilters = new List<I2MS.Database.IStoriGroupFilter>();

            foreach (var previewFilter in previewFilters)
            {
                // Annotations on the passed view models are cleared in place, so the caller's
                // filter objects are changed as a side effect.
                previewFilter.Annotations.Clear();

                if (previewFilter.Ranges == null)
                {
                    // A filter with no explicit ranges gets one range built from its Start and
                    // End, so every filter adds at least one range.
                    previewFilter.Ranges = [new Range(previewFilter.Start, previewFilter.End)];
                }

                // -1 is passed as the first argument for every group filter built here.
                storiGroupFilters.Add(new StoriGroupFilter(-1, previewFilter.Type, previewFilter.IsIncludeFilter, previewFilter.Start, previewFilter.End));

                // Scan range and scan ion count filters share the single ScanFilter; every other
                // type goes into the single MzFilter.
                if (previewFilter.Type == UtilityService.ScanRange || previewFilter.Type == UtilityService.ScanIonCount)
                {
                    // Add it if it isn't instantiated yet
                    scanFilter ??= new ScanFilter
                    {
                        Ranges = []
                    };

                    // Both branches append the ranges and differ only in the flag, so the last
                    // filter of a kind decides whether the whole merged filter includes or
                    // excludes.
                    if (previewFilter.IsIncludeFilter)
                    {
                        scanFilter.IsIncludeFilter = true;
                        scanFilter.Ranges.AddRange(previewFilter.Ranges);
                    }
                    else
                    {
                        scanFilter.IsIncludeFilter = false;
                        scanFilter.Ranges.AddRange(previewFilter.Ranges);
                    }
                }
                else
                {
                    // Add it if it isn't instantiated yet
                    mzFilter ??= new MzFilter
                    {
                        Ranges = []
                    };

                    if (previewFilter.IsIncludeFilter)
                    {
                        mzFilter.IsIncludeFilter = true;
                        mzFilter.Ranges.AddRange(previewFilter.Ranges);
                    }
                    else
                    {
                        mzFilter.IsIncludeFilter = false;
                        mzFilter.Ranges.AddRange(previewFilter.Ranges);
                    }
                }
            }

            // A new list holding the same view model objects, so later changes to the passed
            // collection do not change the template's list.
            var filterViewModels = new List<IFilterViewModel>();

            foreach (var filterViewModel in previewFilters)
            {
                filterViewModels.Add(filterViewModel);
            }
            
            // ScanFilter or MzFilter stays null when no filter of that kind was supplied; an empty
            // input yields only empty lists.
            return new UtilityService.FilterTemplate
            {
                StoriGroupFilters = storiGroupFilters,
                ScanFilter = scanFilter,
                MzFilter = mzFilter,
                FilterViewModels = filterViewModels
            };
        }
        #endregion
    }
}
