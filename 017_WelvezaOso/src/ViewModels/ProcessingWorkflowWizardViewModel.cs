/*
 * Collects input files, folders and batch CSV rows into ProcessingWorkflowWizardInputs, skipping
 * paths already listed, and keeps the chosen parameter template, calibration file and filter
 * template in step with the application settings. GenerateSpectrum drives a run over the list.
 * Stored .dmt or .i2ms ions are replayed through ProcessI2MSInputFile, and other inputs are turned
 * from transients into SingleIons through ProcessStoriInput. Without merging, each input's ions
 * get their charges assigned and written at once. With MergeOutput, all ions gather in one bag and
 * get a single charge assignment at the end. One CancellationTokenSource per run is checked
 * between stages, and output .dmt paths are derived from the first input's name and folder, kept
 * within 240 characters.
 */
using CommunityToolkit.Mvvm.Input;
using Welveza.Oso.Dialogs;
using Microsoft.Win32;
using Notification.Wpf;
using Welveza.I2MS;
using Welveza.I2MS.IO;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.Transients;
using Welveza.Json;
using Welveza.SpectralProcessing;
using Welveza.Brimerel;
using Welveza.Tools;
using Welveza.Windows;
using Newtonsoft.Json;
using Serilog;
using Serilog.Sinks.File;
using SQLite;
using SQLitePCL;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Environment = System.Environment;
using Welveza.I2MS.Database;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;

namespace Welveza.Oso.ViewModels
{
    /// <summary>
    /// View model of the user-centered approach to perform the Processing Workflow to determine SingleIons
    ///     Employs the use of TransientProcessor and Assigner
    /// </summary>
    public class ProcessingWorkflowWizardViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Times one named stage of a run. The constructor starts a stopwatch and adds the message
        /// to the owning view model's LogOutput, and Dispose adds the elapsed time, so it belongs
        /// in a using block around the stage. Its Progress writes percentages to the console rather
        /// than to the view model.
        /// </summary>
        class SectionTimer : IDisposable
        {
            public SectionTimer(string message, ProcessingWorkflowWizardViewModel viewModel)
            {
                _sw = Stopwatch.StartNew();
                Progress = new Progress<double>(UpdateProgress);
                _viewModel = viewModel;
                WriteLine(message);
            }

            Stopwatch _sw;
            /// <summary>
            /// Static, so every SectionTimer shares one lock and percentage writes from concurrent
            /// stages are serialized instead of interleaving on the console.
            /// </summary>
            static readonly object _padlock = new();
            public IProgress<double> Progress { get; }

            void UpdateProgress(double progress)
            {
                lock (_padlock)
                {
                    // Dividing by 1.0 leaves the value unchanged. The "p0" format scales a
                    // fraction to a whole percentage, so a report of 0.456 is written as 46
                    // followed by the culture's percent sign.
                    Console.Write((progress/1.0).ToString("p0"));
                }
            }
            public void Dispose()
            {
                _sw.Stop();
                WriteLine($"Finished in {_sw.Elapsed}.");
            }

            ProcessingWorkflowWizardViewModel _viewModel;
            void WriteLine(string message)
            {
                // Writes into whatever collection LogOutput holds at that moment. GenerateSpectrum
                // assigns a new collection at the start of each run, so timer lines belong to the
                // current run.
                _viewModel.LogOutput.Add(new LogLine(DateTime.Now, message));
            }
        }
        /// <summary>
        /// Paths already accepted by AddInputFileOrDirectory, used to skip a path given a second
        /// time. For a CSV batch file, the CSV's own path is what gets recorded, not the paths in
        /// its rows.
        /// </summary>
        private HashSet<string> _inputFiles;
        private UtilityService _utilityService;
        /// <summary>
        /// A new source is created by each GenerateSpectrum call. It is null until the first run,
        /// which is why CancelRunningProcess uses a null-conditional call.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public ProcessingWorkflowWizardViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// Order matters here. _utilityService must be set before the Initialize* calls, which read
        /// lists from it. The SelectedFilterTemplate setter, reached from InitializeFilterTemplate,
        /// copes with ProcessingWorkflowWizardInputs still being null because the collection is
        /// only created further down.
        /// </summary>
        private void Initialize()
        {
            _utilityService = App.GetUtilityService();
            IsInternal = App.GetIsInternal();

            InitializeTemplates();
            InitializeCalibrationFiles();
            InitializeFilterTemplate();
            InitializeCommands();

            IsRunning = false;
            ShowMergeOutput = false;
            IsRunningTransientProcessor = false;
            ShowStartFilePicker = true;

            // Loads options for the template path saved in settings. An empty setting falls back
            // to the first template in Templates.
            SetOptionsViewModelParameters(Welveza.Oso.Properties.Settings.Default.ParameterTemplate);
            ProcessingWorkflowWizardInputs = new ObservableCollection<IProcessingWorkflowWizardInputViewModel>();
            // Must come after the collection is created: the MergeOutput setter calls
            // ShowDatabaseName, which reads ProcessingWorkflowWizardInputs.Count. With no inputs
            // yet, that call hides and clears the output name and path.
            MergeOutput = Properties.Settings.Default.MergeOutput;
            PrechargeAssignmentFiltering = false;
            _inputFiles = new HashSet<string>();
        }
        /// <summary>
        /// Asks the utility service for the options of the given template path, or of the first
        /// template when the path is null or empty. A null result leaves the current
        /// OptionsViewModel in place. Templates.First throws if no templates were found.
        /// </summary>
        private void SetOptionsViewModelParameters(string currentlySelectedParameterTemplate)
        {
            OptionsViewModel optionsViewModel = null;
            if (!String.IsNullOrEmpty(currentlySelectedParameterTemplate))
            {
                optionsViewModel = _utilityService.GetSelectedTemplateParameters(currentlySelectedParameterTemplate);
            }
            else
            {
                optionsViewModel = _utilityService.GetSelectedTemplateParameters(Templates.First().FullPath);
            }
            if (optionsViewModel != null)
            {
                OptionsViewModel = optionsViewModel;
            }
        }
        /// <summary>
        /// Rebuilds the template list from the utility service and selects the entry whose FullPath
        /// equals the saved setting, else the first entry. An empty list makes First throw.
        /// Selecting a template also loads its options through the SelectedTemplate setter.
        /// </summary>
        private void InitializeTemplates()
        {
            Templates = new ObservableCollection<ParameterTemplate>();
            Templates.AddRange(_utilityService.GetTemplateFiles());
            var currentTemplate = Templates.Where(x => x.FullPath == Welveza.Oso.Properties.Settings.Default.ParameterTemplate).FirstOrDefault();
            if (currentTemplate != null)
            {
                SelectedTemplate = currentTemplate;
            }
            else
            {
                SelectedTemplate = Templates.First();
            }

        }

        /// <summary>
        /// Same pattern as InitializeTemplates for calibration files: rebuild the list, reselect by
        /// the saved path, and fall back to the first entry, which throws when the list is empty.
        /// </summary>
        private void InitializeCalibrationFiles()
        {
            CalibrationFiles = new ObservableCollection<CalibrationFileSummary>();
            CalibrationFiles.AddRange(_utilityService.GetCalibrationFiles(true));
            var currentCalibrationFile = CalibrationFiles.Where(x => x.FullPath == Welveza.Oso.Properties.Settings.Default.CalibrationFile).FirstOrDefault();
            if (currentCalibrationFile != null)
            {
                SelectedCalibrationFile = currentCalibrationFile;
            }
            else
            {
                SelectedCalibrationFile = CalibrationFiles.First();
            }
        }
        /// <summary>
        /// Rebuilds the filter template list and reselects by the saved path, else the first entry.
        /// Selecting an entry named "None" switches on per-input filtering through the
        /// SelectedFilterTemplate setter.
        /// </summary>
        private void InitializeFilterTemplate()
        {
            FilterTemplates = new ObservableCollection<FilterTemplateSummary>();
            FilterTemplates.AddRange(_utilityService.GetFilterTemplates());
            var currentTemplate = FilterTemplates.Where(x => x.FullPath == Welveza.Oso.Properties.Settings.Default.FilterTemplate).FirstOrDefault();

            if(currentTemplate != null)
            {
                SelectedFilterTemplate = currentTemplate; 
            }
            else
            {
                SelectedFilterTemplate = FilterTemplates.First();
            }
        }

        /// <summary>
        /// The generic commands receive the row they were invoked on as the command parameter. The
        /// others act on the view model as a whole.
        /// </summary>
        private void InitializeCommands()
        {
            OpenResultFolderCommand = new RelayCommand(OpenResultFolderCommand_Aux);
            UpdateOptionsCommand = new RelayCommand(UpdateOptionsCommand_Aux);
            PickInputDirectoryCommand = new RelayCommand(PickInputDirectoryCommand_Aux);
            ViewCurrentCalibrationFileCommand = new RelayCommand(ViewCurrentCalibrationFileCommand_Aux);
            PickProcessingWizardInputFileCommand = new RelayCommand(PickProcessingWizardInputFileCommand_Aux);
            PickProcessingWizardInputDirectoryCommand = new RelayCommand(PickProcessingWizardInputDirectoryCommand_Aux);
            OpenAdvancedParametersDialogCommand = new RelayCommand(OpenAdvancedParametersDialogCommand_Aux);
            OpenFilterParametersDialogCommand = new RelayCommand<IProcessingWorkflowWizardInputViewModel>(OpenFilterParametersDialogCommand_Aux);
            ResetFiltersCommand = new RelayCommand<IProcessingWorkflowWizardInputViewModel>(ResetFiltersCommand_Aux);
            RemoveInputCommand = new RelayCommand<IProcessingWorkflowWizardInputViewModel>(RemoveInputCommand_Aux);
            OpenProcessingTemplateManagerCommand = new RelayCommand(OpenProcessingTemplateManagerCommand_Aux);
            OpenCalibrationFileManagerCommand = new RelayCommand(OpenCalibrationFileManagerCommand_Aux);

            BatchPickProcessingWizardInputFileCommand = new RelayCommand(BatchPickProcessingWizardInputFileCommand_Aux);
            GenerateBlankBatchTemplateCommand = new RelayCommand(GenerateBlankBatchTemplateCommand_Aux);
            BatchUpdateListFromFileCommand = new RelayCommand(BatchUpdateListFromFileCommand_Aux);
            OpenFilterTemplateManagerCommand = new RelayCommand(OpenFilterTemplateManagerCommand_Aux);
        }
        public RelayCommand<IProcessingWorkflowWizardInputViewModel> RemoveInputCommand { get; set; }
        /// <summary>
        /// Takes the row out of both the duplicate set and the list, then recomputes the flags. If
        /// rows remain, the output path and shown name are derived again from whichever row is now
        /// first.
        /// </summary>
        private void RemoveInputCommand_Aux(IProcessingWorkflowWizardInputViewModel input)
        {
            if (_inputFiles.Contains(input.FilePath))
                _inputFiles.Remove(input.FilePath);
            ProcessingWorkflowWizardInputs.Remove(input);
            // Merging is only offered when more than one input is listed; with one input it makes
            // no difference to the output.
            ShowMergeOutput = ProcessingWorkflowWizardInputs.Count > 1;
            IsProcessingButtonsEnabled = ProcessingWorkflowWizardInputs.Count > 0;

            if (ProcessingWorkflowWizardInputs.Count > 0)
            {
                SetOutputDatabasePath(ProcessingWorkflowWizardInputs.First().FilePath, Directory.GetParent(ProcessingWorkflowWizardInputs.First().FilePath));
                ShowDatabaseName();
            }
        }
        public RelayCommand OpenAdvancedParametersDialogCommand { get; set; }
        /// <summary>
        /// The modal dialog is bound directly to the live OptionsViewModel, so edits made in it are
        /// the options the next run reads. There is no separate copy to roll back.
        /// </summary>
        private void OpenAdvancedParametersDialogCommand_Aux()
        {
            OptionsDialog optionsDialog = new OptionsDialog
            {
                DataContext = OptionsViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize                                  
            };
            optionsDialog.ShowDialog();
        }
        public RelayCommand<IProcessingWorkflowWizardInputViewModel> OpenFilterParametersDialogCommand { get; set; }
        /// <summary>
        /// Builds a preview filter view model for one row. Cached chart and spectral data are
        /// handed over only when all three pieces are present; otherwise the preview view model
        /// starts without them. Accepting the dialog writes the data back so the next opening can
        /// reuse it, and replaces the row's PreviewFilters. Cancelling discards everything.
        /// </summary>
        private async void OpenFilterParametersDialogCommand_Aux(IProcessingWorkflowWizardInputViewModel input)
        {
            var viewModel = new PreTransientProcessingFilterViewModel()
            {
                InputDirectory = InputDirectory,
                SelectedProcessingWorkflowWizardInputViewModel = input,
            };

            var haveChartData = input.PreprocessedChartData != null;
            var haveChartDataTrend = input.PreprocessedChartDataTrend != null;
            var haveSpectralData = input.SpectralData != null;

            if (haveChartData && haveChartDataTrend && haveSpectralData)
            {
                viewModel.PreprocessedChartData = input.PreprocessedChartData;
                viewModel.PreprocessedChartDataTrend = input.PreprocessedChartDataTrend;
                viewModel.SpectralData = input.SpectralData;
            }

            viewModel.LoadPreviewFilters(input);

            var window = new PreTransientProcessingFilterDialog
            {
                DataContext = viewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize,
                Title = "Custom Preview Filtering: " + input.Name
            };
            // Runs the preview before ShowDialog, because ShowDialog blocks until the window
            // closes.
            viewModel.Preview();

            if (window.ShowDialog() == true)
            {
                input.PreprocessedChartData = viewModel.PreprocessedChartData;
                input.PreprocessedChartDataTrend = viewModel.PreprocessedChartDataTrend;
                input.SpectralData = viewModel.SpectralData;

                // Clear followed by AddRange replaces the contents of the row's existing list in
                // place, so any holder of that list reference sees the new filters.
                input.PreviewFilters.Clear();
                input.PreviewFilters.AddRange(viewModel.PreviewFilters);
            }
        }
        public RelayCommand<IProcessingWorkflowWizardInputViewModel> ResetFiltersCommand { get; set; }
        /// <summary>
        /// With the "None" filter template selected, an emptied list means GetPreprocessingFilters
        /// builds no scan, m/z or group filters for this row.
        /// </summary>
        private void ResetFiltersCommand_Aux(IProcessingWorkflowWizardInputViewModel input)
        {
            input.PreviewFilters.Clear();            
        }
        public RelayCommand OpenResultFolderCommand { get; set; }
        private void OpenResultFolderCommand_Aux()
        {
            var startInfo = new ProcessStartInfo { FileName = "explorer.exe" };
            Process.Start(startInfo);             
        }
        public RelayCommand UpdateOptionsCommand { get; set; }
        private void UpdateOptionsCommand_Aux()
        {
            var optionsDialog = new OptionsDialog
            {
                DataContext = OptionsViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize
            };
            optionsDialog.ShowDialog();
        }

        public RelayCommand PickInputDirectoryCommand { get; set; }
        /// <summary>
        /// Folder picker for InputDirectory, which is later passed to the preview filter dialog.
        /// The chosen folder is remembered as the default working directory only when it is under
        /// 240 characters; otherwise the application folder is stored, so later dialogs open on a
        /// path within the limit.
        /// </summary>
        private void PickInputDirectoryCommand_Aux()
        {
            var openFileDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
            {
                Title= "Open Folder",
                IsFolderPicker = true,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true,
                InitialDirectory = Oso.Properties.Settings.Default.DefaultWorkingDirectory
            };

            if (openFileDialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                if (openFileDialog.FileName.Length < 240)
                {
                    Properties.Settings.Default.DefaultWorkingDirectory = openFileDialog.FileName;
                }
                else
                {
                    Properties.Settings.Default.DefaultWorkingDirectory = UtilityService.GetApplicationFolderPath();
                }
                InputDirectory = openFileDialog.FileName;
            }
        }
        public RelayCommand ViewCurrentCalibrationFileCommand { get; set; }
        private void ViewCurrentCalibrationFileCommand_Aux()
        {
            var calibrationFileDialog = new CurrentCalibrationFile
            {
                Owner = Application.Current.MainWindow,
                DataContext = this
            };
            calibrationFileDialog.ShowDialog();
        }
        public RelayCommand PickProcessingWizardInputFileCommand { get; set; }
        /// <summary>
        /// Multi-select file picker. A stored working directory of more than 240 characters is
        /// replaced before the dialog opens. Afterwards the directory of the first selected file is
        /// remembered under the same limit. Each file is added through AddInputFileOrDirectory, and
        /// the flags are refreshed once at the end.
        /// </summary>
        private void PickProcessingWizardInputFileCommand_Aux()
        {
            var dlg = new OpenFileDialog();
            if (Oso.Properties.Settings.Default.DefaultWorkingDirectory.Length > 240)
            {
                Properties.Settings.Default.DefaultWorkingDirectory = UtilityService.GetApplicationFolderPath();
            }
            dlg.InitialDirectory = Oso.Properties.Settings.Default.DefaultWorkingDirectory;
            dlg.DefaultExt = ".raw";
            // The extension chosen here matters later: AddInputFileOrDirectory treats .dmt and
            // .i2ms as stored results and everything else as transient data.
            dlg.Filter = "Raw file|*.raw|Direct Mass Technology file|*.dmt|I2MS file|*.i2ms";
            dlg.Multiselect = true;
            if (dlg.ShowDialog() == true)
            {
                if (Path.GetDirectoryName(dlg.FileName).Length < 240)
                {
                    Properties.Settings.Default.DefaultWorkingDirectory = Path.GetDirectoryName(dlg.FileName);
                }
                else
                {
                    Properties.Settings.Default.DefaultWorkingDirectory = UtilityService.GetApplicationFolderPath();
                }
                foreach (var filePath in dlg.FileNames)
                {
                    AddInputFileOrDirectory(filePath);
                }
                UpdateAfterInputAdd();
            }
        }
        public RelayCommand PickProcessingWizardInputDirectoryCommand { get; set; }
        /// <summary>
        /// Multi-select folder picker. A folder name with no dot has an empty extension, so
        /// AddInputFileOrDirectory gives it a simple input view model and validates it like a raw
        /// file.
        /// </summary>
        private void PickProcessingWizardInputDirectoryCommand_Aux()
        {
            var openDirectoryDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
            {
                Title = "Open Folder",
                IsFolderPicker = true,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = true,
                ShowPlacesList = true,
                InitialDirectory = Oso.Properties.Settings.Default.DefaultWorkingDirectory
            };
            if (openDirectoryDialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                // Only the first selected folder decides the remembered working directory, under
                // the same 240-character rule as the file picker.
                if (openDirectoryDialog.FileNames.First().Length < 240)
                {
                    Properties.Settings.Default.DefaultWorkingDirectory = openDirectoryDialog.FileNames.First();
                }
                else
                {
                    Properties.Settings.Default.DefaultWorkingDirectory = UtilityService.GetApplicationFolderPath();
                }
                foreach (var filePath in openDirectoryDialog.FileNames)
                {
                    AddInputFileOrDirectory(filePath);
                }
                UpdateAfterInputAdd();
            }
        }
        public RelayCommand OpenProcessingTemplateManagerCommand { get; set; }
        /// <summary>
        /// Rebuilds the template list after the manager closes, so templates added or deleted there
        /// appear. The selection is restored from the saved setting.
        /// </summary>
        private void OpenProcessingTemplateManagerCommand_Aux()
        {
            ProcessingTemplateManagerDialog processingTemplateManagerDialog = new ProcessingTemplateManagerDialog
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize
            };
            processingTemplateManagerDialog.ShowDialog();
            InitializeTemplates();
        }
        public RelayCommand OpenCalibrationFileManagerCommand { get; set; }
        /// <summary>
        /// Rebuilds the calibration list after the manager closes; the selection is restored from
        /// the saved setting or falls back to the first entry.
        /// </summary>
        private void OpenCalibrationFileManagerCommand_Aux()
        {
            CalibrationFileManagerDialog calibrationFileManagerDialog = new CalibrationFileManagerDialog
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize
            };
            calibrationFileManagerDialog.ShowDialog();
            InitializeCalibrationFiles();
        }
        public RelayCommand BatchPickProcessingWizardInputFileCommand { get; set; }
        /// <summary>
        /// The chosen CSV goes through AddInputFileOrDirectory like any input. Its .csv extension
        /// routes it to ParseBatchTemplateFile, which expands it into one row per data line.
        /// </summary>
        private void BatchPickProcessingWizardInputFileCommand_Aux()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = Oso.Properties.Settings.Default.DefaultWorkingDirectory;
            dlg.DefaultExt = ".raw";
            dlg.Filter = "CSV files (*.csv)|*.csv"; 

            if (dlg.ShowDialog() == true)
            {
                AddInputFileOrDirectory(dlg.FileName);
                UpdateAfterInputAdd();
            }
        }
        public RelayCommand GenerateBlankBatchTemplateCommand { get; set; }
        /// <summary>
        /// Writes only the header line. ParseBatchTemplateFile skips the first line, so an
        /// untouched template yields no inputs. The column order matches the arguments of
        /// BatchProcessingFileViewModel: file, calibration, template.
        /// </summary>
        private void GenerateBlankBatchTemplateCommand_Aux()
        {
            SaveFileDialog dialog = new SaveFileDialog();

            dialog.Filter = "CSV files (*.csv)|*.csv";
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() == true)
            {
                using (StreamWriter sw = new StreamWriter(dialog.FileName))
                {
                    sw.WriteLine("File Full Path,Calibration Full Path,Processing Template Full Path");
                }
            }
        }
        public RelayCommand BatchUpdateListFromFileCommand { get; set; }
        /// <summary>
        /// Replaces the whole list with the rows of the last parsed CSV. ParseBatchTemplateFile is
        /// an iterator, so its body, including setting MergeOutput to false, only runs when
        /// AddRange enumerates it.
        /// </summary>
        private void BatchUpdateListFromFileCommand_Aux()
        {
            if (BatchProcessingCsvPath != null)
            {
                ProcessingWorkflowWizardInputs.Clear();

                ProcessingWorkflowWizardInputs.AddRange(ParseBatchTemplateFile(BatchProcessingCsvPath));
            }
        }
        public RelayCommand OpenFilterTemplateManagerCommand { get; set; }
        /// <summary>
        /// Rebuilds the filter template list after the manager closes, which may switch
        /// AllowIndividualFiltering through the reselected entry.
        /// </summary>
        private void OpenFilterTemplateManagerCommand_Aux()
        {
            FilterTemplateManagerDialog filterTemplateManagerDialog = new FilterTemplateManagerDialog
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize
            };

            filterTemplateManagerDialog.ShowDialog();
            InitializeFilterTemplate();
        }

        /// <summary>
        /// Adds each path exactly as the pickers do, including the extension routing and duplicate
        /// check, then refreshes the flags once.
        /// </summary>
        public void HandleFiles(string[] droppedFilePaths)
        {
            foreach (string path in droppedFilePaths)
            {
                AddInputFileOrDirectory(path);
            }
            UpdateAfterInputAdd();
        }
        string inputDirectory = string.Empty;
        /// <summary>
        /// The setter raises the change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string InputDirectory
        {
            get
            {
                return inputDirectory;
            }
            set
            {
                inputDirectory = value;
                this.OnPropertyChanged("InputDirectory");
            }
        }
        public const string IsProcessingButtonsEnabledPropertyName = "IsProcessingButtonsEnabled";
        private bool _isProcessingButtonsEnabled;
        /// <summary>
        /// Set from the input count by UpdateAfterInputAdd and RemoveInputCommand_Aux, and forced
        /// to the opposite of IsRunning while a run is active.
        /// </summary>
        public bool IsProcessingButtonsEnabled
        {
            get { return _isProcessingButtonsEnabled; }

            set
            {
                if (_isProcessingButtonsEnabled == value)
                {
                    return;
                }

                _isProcessingButtonsEnabled = value;
                OnPropertyChanged(IsProcessingButtonsEnabledPropertyName);
            }
        }
        public const string IsAddInputButtonEnabledPropertyName = "IsAddInputButtonEnabled";
        private bool _isAddInputButtonEnabled;
        public bool IsAddInputButtonEnabled
        {
            get { return _isAddInputButtonEnabled; }

            set
            {
                if (_isAddInputButtonEnabled == value)
                {
                    return;
                }

                _isAddInputButtonEnabled = value;
                OnPropertyChanged(IsAddInputButtonEnabledPropertyName);
            }
        }
        public const string IsRunningTransientProcessorPropertyName = "IsRunningTransientProcessor";
        bool _isRunningTransientProcessor;
        public bool IsRunningTransientProcessor
        {
            get { return _isRunningTransientProcessor; }

            set
            {
                if (_isRunningTransientProcessor == value)
                {
                    return;
                }

                _isRunningTransientProcessor = value;
                OnPropertyChanged(IsRunningTransientProcessorPropertyName);
            }
        }

        public const string IsRunningAssignerPropertyName = "IsRunningAssigner";
        bool _isRunningAssigner;
        public bool IsRunningAssigner
        {
            get { return _isRunningAssigner; }

            set
            {
                if (_isRunningAssigner == value)
                {
                    return;
                }

                _isRunningAssigner = value;
                OnPropertyChanged(IsRunningAssignerPropertyName);
            }
        }

        public const string TransientProgressPropertyName = "TransientProgress";
        double _transientProgress;
        /// <summary>
        /// Reset to 0 at the start of each run.
        /// </summary>
        public double TransientProgress
        {
            get { return _transientProgress; }

            set
            {
                if (_transientProgress == value)
                {
                    return;
                }

                _transientProgress = value;
                OnPropertyChanged(TransientProgressPropertyName);
            }
        }

        public const string AssignerProgressPropertyName = "AssignerProgress";
        double _assignerProgress;
        /// <summary>
        /// Expressed on a 0–100 scale. ProcessSingleIons multiplies the assigner's 0–1 reports by
        /// 100 and sets it to 100 when assignment ends.
        /// </summary>
        public double AssignerProgress
        {
            get { return _assignerProgress; }

            set
            {
                if (_assignerProgress == value)
                {
                    return;
                }

                _assignerProgress = value;
                OnPropertyChanged(AssignerProgressPropertyName);
            }
        }              
        ObservableCollection<ILogLine> _logOutput;
        /// <summary>
        /// Only GenerateSpectrum assigns this collection, creating a new one per run. SectionTimer
        /// adds its lines here; the Log helpers write to the run's list and Serilog instead.
        /// </summary>
        public ObservableCollection<ILogLine> LogOutput
        {
            get
            {
                return _logOutput;
            }
            set {
                if (_logOutput == value)
                {
                    return;
                }

                _logOutput = value;
                this.OnPropertyChanged("LogOutput");
                       }
        }
        public const string OutputDatabasePathPropertyName = "OutputDatabasePath";
        /// <summary>
        /// The runs read the field _outputDatabasePath, which SetOutputDatabasePath and
        /// ValidateOutputPath write directly without raising a notification. The property setter is
        /// only used in this class to clear the path to empty.
        /// </summary>
        string _outputDatabasePath;
        public string OutputDatabasePath
        {
            get { return _outputDatabasePath; }

            set
            {
                if (_outputDatabasePath == value)
                {
                    return;
                }

                _outputDatabasePath = value;
                OnPropertyChanged(OutputDatabasePathPropertyName);
            }
        }
        public const string OutputDatabaseNamePropertyName = "OutputDatabaseName";
        string _outputDatabaseName;
        /// <summary>
        /// The base name of the output, without ".dmt". Once it is non-empty, SetOutputDatabasePath
        /// keeps it as is, so it is cleared wherever a name must be derived again from an input
        /// path.
        /// </summary>
        public string OutputDatabaseName
        {
            get { return _outputDatabaseName; }

            set
            {
                if (_outputDatabaseName == value)
                {
                    return;
                }

                _outputDatabaseName = value;
                OnPropertyChanged(OutputDatabaseNamePropertyName);
            }
        }
        public const string OptionsViewModelPropertyName = "OptionsViewModel";
        private OptionsViewModel _optionsViewModel = null;
        public OptionsViewModel OptionsViewModel
        {
            get { return _optionsViewModel; }

            set
            {
                if (_optionsViewModel == value)
                {
                    return;
                }

                _optionsViewModel = value;
                OnPropertyChanged(OptionsViewModelPropertyName);
            }
        }
        public const string MergeOutputPropertyName = "MergeOutput";
        bool _mergeOutput;
        /// <summary>
        /// Persisted to settings on change. It also recomputes the shown output name at once,
        /// because merging shows one name regardless of how many inputs are listed.
        /// </summary>
        public bool MergeOutput
        {
            get { return _mergeOutput; }

            set
            {
                if (_mergeOutput == value)
                {
                    return;
                }

                _mergeOutput = value;
                Welveza.Oso.Properties.Settings.Default.MergeOutput = value;
                ShowDatabaseName();
                OnPropertyChanged(MergeOutputPropertyName);
            }
        }

        public const string ShowMergeOutputPropertyName = "ShowMergeOutput";
        private bool _showMergeOutput;
        public bool ShowMergeOutput
        {
            get { return _showMergeOutput; }

            set
            {
                if (_showMergeOutput == value)
                {
                    return;
                }

                _showMergeOutput = value;
                OnPropertyChanged(ShowMergeOutputPropertyName);
            }
        }
        public const string PrechargeAssignmentFilteringPropertyName = "PrechargeAssignmentFiltering";
        private bool _prechargeAssignmentFiltering;
        /// <summary>
        /// Only read by ProcessMergedSingleIons, so it has an effect only when MergeOutput is on.
        /// </summary>
        public bool PrechargeAssignmentFiltering
        {
            get { return _prechargeAssignmentFiltering; }

            set
            {
                if (_prechargeAssignmentFiltering == value)
                {
                    return;
                }

                _prechargeAssignmentFiltering = value;
                OnPropertyChanged(PrechargeAssignmentFilteringPropertyName);
            }
        }
        public const string ProcessingWorkflowWizardInputsPropertyName = "ProcessingWorkflowWizardInputs";
        private ObservableCollection<IProcessingWorkflowWizardInputViewModel> _processingWorkflowWizardInputs;
        public ObservableCollection<IProcessingWorkflowWizardInputViewModel> ProcessingWorkflowWizardInputs
        {
            get { return _processingWorkflowWizardInputs; }

            set
            {
                if (_processingWorkflowWizardInputs == value)
                {
                    return;
                }

                _processingWorkflowWizardInputs = value;
                OnPropertyChanged(ProcessingWorkflowWizardInputsPropertyName);
            }
        }

        /// <summary>
        /// Paths already in _inputFiles are ignored. .dmt and .i2ms files are accepted without
        /// checks. A .csv expands into batch rows. Anything else, including folders, is opened
        /// through its StoriBytesProvider and kept only if ConfirmValidData succeeds. A
        /// StoriBytesProviderException shows a warning and skips that input; other exceptions reach
        /// the caller.
        /// </summary>
        private void AddInputFileOrDirectory(string path)
        {
            if (!_inputFiles.Contains(path))
            {
                IEnumerable<IProcessingWorkflowWizardInputViewModel> inputs;
                // The null-conditional guards a null extension, and lowercasing lets ".DMT" or
                // ".Raw" match the cases below.
                string fileExtension = Path.GetExtension(path)?.ToLower();
                switch (fileExtension)
                {
                    case ".dmt":
                    case ".i2ms":
                        inputs = new[]
                    {
                        new I2MSInputFileViewModel(path, this),
                        };
                        break;
                    case ".csv":
                        inputs = ParseBatchTemplateFile(path);
                        break;
                    default:
                        inputs = new[]
                        {
                            new SimpleProcessingWorkflowWizardInputViewModel(path, this)
                        };
                        break;
                }


                foreach (var input in inputs)
                {
                    if (input is I2MSInputFileViewModel)
                    {
                        ProcessingWorkflowWizardInputs.Add(input);
                        // Records the path that was passed in, not the input's own FilePath. For a
                        // CSV this is the CSV path, so the same CSV is not expanded twice.
                        _inputFiles.Add(path);
                    }
                    else
                    {
                        try
                        {
                            // The provider is opened only to validate the data and is disposed
                            // straight away; processing opens a fresh one later.
                            using (var storiBytesProvider = input.GetStoriBytesProvider())
                            {
                                storiBytesProvider.ConfirmValidData(); //error is thrown when not valid data
                                ProcessingWorkflowWizardInputs.Add(input);
                                _inputFiles.Add(path);
                            }
                        }
                        catch (StoriBytesProviderException e)
                        {
                            MessageBox.Show($"{path}: {e.Message}", "Could not find CDMS ions", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }

            // Runs even when the path was a duplicate. New rows take the current
            // AllowIndividualFiltering, and the output path is derived again from the first row.
            if (ProcessingWorkflowWizardInputs.Count > 0)
            {
                UpdateAllowIndividualFiltering(this.AllowIndividualFiltering);                

                SetOutputDatabasePath(ProcessingWorkflowWizardInputs.First().FilePath, Directory.GetParent(ProcessingWorkflowWizardInputs.First().FilePath));
                ShowDatabaseName();
            }
        }

        /// <summary>
        /// Reads a batch template file and creates one batch input per data row; the header row is skipped.
        /// </summary>
        private IEnumerable<IProcessingWorkflowWizardInputViewModel> ParseBatchTemplateFile(string path)
        {
            // As an iterator body, these assignments only happen on the first enumeration. Turning
            // merging off means GenerateSpectrum gives each batch row its own output database.
            MergeOutput = false;
            BatchProcessingCsvPath = path;
            // FileShare.ReadWrite lets the CSV be read while another process still has it open for
            // writing. The whole file is read into memory before any row is produced.
            var fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var lines = new List<string>();
            using (var streamReader = new StreamReader(fileStream))
            {
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    lines.Add(line);
                }

                // Starts at 1 to skip the header. Lines are split on every comma with no quoting,
                // so a path containing a comma shifts the columns. A line with fewer than three
                // fields, including an empty trailing line, throws IndexOutOfRangeException when
                // that row is enumerated.
                for (int i = 1; i < lines.Count; i++)
                {
                    var columns = lines[i].Split(',');
                    yield return new BatchProcessingFileViewModel(columns[0], columns[1], columns[2]);
                }
            }
        }

        /// <summary>
        /// Derives all four flags from the count. The start picker shows only while the list is
        /// empty, and merging is offered only from two inputs up.
        /// </summary>
        private void UpdateAfterInputAdd()
        {
            ShowStartFilePicker = ProcessingWorkflowWizardInputs.Count <= 0;
            ShowMergeOutput = ProcessingWorkflowWizardInputs.Count > 1;
            IsProcessingButtonsEnabled = ProcessingWorkflowWizardInputs.Count > 0;
            IsAddInputButtonEnabled = ProcessingWorkflowWizardInputs.Count > 0;
        }

        bool _isRunning;
        public const string IsRunningPropertyName = "IsRunning";
        /// <summary>
        /// Disables both processing and add buttons while a run is active and re-enables both when
        /// it ends.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }

            set
            {
                if (_isRunning == value)
                {
                    return;
                }

                _isRunning = value;
                IsProcessingButtonsEnabled = !_isRunning;
                IsAddInputButtonEnabled = !_isRunning;
                OnPropertyChanged(IsRunningPropertyName);
            }
        }
        public const string ShowStartFilePickerPropertyName = "ShowStartFilePicker";
        private bool _showStartFilePicker;

        public bool ShowStartFilePicker
        {
            get { return _showStartFilePicker; }

            set
            {
                if (_showStartFilePicker == value)
                {
                    return;
                }

                _showStartFilePicker = value;
                OnPropertyChanged(ShowStartFilePickerPropertyName);
            }
        }
        string _BatchProcessingCsvPath;
        /// <summary>
        /// Set by ParseBatchTemplateFile to the most recent CSV, and reread by
        /// BatchUpdateListFromFileCommand_Aux.
        /// </summary>
        public string BatchProcessingCsvPath
        {
            get => _BatchProcessingCsvPath;
            set => SetProperty(ref _BatchProcessingCsvPath, value);
        }

        bool _batchSaveSpectralCsvFiles;
        /// <summary>
        /// In batch mode, makes GenerateSpectrum write a centroid spectrum CSV next to each output
        /// database after that input finishes.
        /// </summary>
        public bool BatchSaveSpectralCsvFiles
        {
            get => _batchSaveSpectralCsvFiles;
            set => SetProperty(ref _batchSaveSpectralCsvFiles, value);
        }
        /// <summary>
        /// Process the input files into SingleIons, manages progress bar and cancellation token
        /// </summary>
        public async Task<bool> GenerateSpectrum()
        {
            // True only when every row is a batch row, so a list mixing batch rows and picked
            // files counts as non-batch. An empty list also gives true, but then the run stops
            // with false further down.
            bool isBatchProcessingMode = IsBatchProcessingMode();

            // The frequency correction prompt appears only outside batch mode, when the options
            // hold an OriginalChargeAssigner parameter set and the template text lacks the
            // FcCorrection key. The user's yes or no is passed to AddParameter as the value, and
            // the options are then reloaded from that template.
            if (!isBatchProcessingMode && ParametersFileIncludesCentralLimit() && FcCorrectionIsMissing()) {

                string parameterName = _selectedTemplate.FullPath;
                bool addFcCorrection = MessageBoxResult.Yes == MessageBox.Show("The processing template " + Path.GetFileName(parameterName) + " was created before frequency correction was"
                    + " available. Would you like to add frequency correction to this template before processing?", "Add Frequency Correction", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                
                _utilityService.AddParameter(_selectedTemplate.FullPath, typeof(StoriTransientProcessor.Parameters), StoriTransientProcessor.Parameters.FcCorrection, addFcCorrection);
                
                SetOptionsViewModelParameters(_selectedTemplate.FullPath);
            }

            // A calibration parse failure shows the error and returns false before any run state
            // is set. Batch mode skips this check, since each row carries its own calibration.
            try
            {
                if (SelectedCalibrationFile.IsRealFile && !isBatchProcessingMode)
                {
                var calParams = new CalibrationFileParser().Parse(SelectedCalibrationFile.FullPath, 25);
                }                
            }
            catch(Exception e)
            {
                MessageBox.Show("Error parsing: " + SelectedCalibrationFile.FullPath + ". " + e.Message);
                return false;
            }

            // One list collects every log line of the run. Each output database receives the whole
            // list through LoadLogLines, and the list is never cleared between inputs, so later
            // databases also carry earlier inputs' lines.
            var logLines = new List<ILogLine>();
            try
            {
                if (ProcessingWorkflowWizardInputs.Count == 0)
                {
                    return false;
                }
                IsRunning = true;
                IsRunningTransientProcessor = true;
                TransientProgress = 0;
                AssignerProgress = 0;
                LogOutput = new ObservableCollection<ILogLine>();

                _cancellationTokenSource = new CancellationTokenSource();
                // Leaves one core free for the UI, e.g. 8 processors give 7 workers. Math.Max
                // keeps a single-core machine at 1 rather than 0.
                ParallelOptions po = new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };

                bool allPass = true;
                // Filled only when MergeOutput is on; ProcessMergedSingleIons then assigns charges
                // to all of it at once.
                ConcurrentBag<ISingleIon> ionsAgg = new ConcurrentBag<ISingleIon>();
                var firstPath = ProcessingWorkflowWizardInputs.First().FilePath;
                DirectoryInfo directory = Directory.GetParent(firstPath);

                // The first output database is derived from the first row, and the loader is
                // opened on it before the loop.
                SetOutputDatabasePath(firstPath, directory);
                var sqliteLoader = new SQLiteI2msLoader(_outputDatabasePath);
                // True only during the first iteration. It makes the first row reuse the loader
                // opened above, loading its parameters in the else-if branch, instead of opening a
                // new output.
                var reprocessFirstFileInList = true;
                // Counts threshold events for one output. It is shared by all inputs when merging
                // and replaced whenever a new output database is opened.
                var agg = new ThresholdAggregator(true);
                foreach (var processingViewModel in ProcessingWorkflowWizardInputs)
                {
                    ConcurrentBag<ISingleIon> currentIons = new ConcurrentBag<ISingleIon>();

                    // For every row after the first without merging, a new output is opened when
                    // in batch mode or when the path differs from the first row's. Clearing
                    // OutputDatabaseName makes SetOutputDatabasePath derive the name from this
                    // row. The old loader is disposed before the new one opens, and a fresh
                    // aggregator keeps counts from carrying over. E.g. A.raw and B.raw in one
                    // folder give A.dmt and B.dmt.
                    if (!MergeOutput && !reprocessFirstFileInList)
                    {
                        currentIons.Clear();
                        var path = processingViewModel.FilePath;

                        if (isBatchProcessingMode || path != firstPath)
                        {
                            OutputDatabaseName = string.Empty;
                            OutputDatabasePath = string.Empty;
                            directory = Directory.GetParent(path);

                            SetOutputDatabasePath(path, directory);
                            sqliteLoader.Dispose();
                            agg = new ThresholdAggregator(true);
                            sqliteLoader = new SQLiteI2msLoader(_outputDatabasePath);

                            LoadProcessingParameters(sqliteLoader, processingViewModel);
                        }

                    }
                    else if(!MergeOutput && reprocessFirstFileInList)
                    {
                        LoadProcessingParameters(sqliteLoader, processingViewModel);
                    }

                    // Stored results are replayed from their database; every other input is
                    // processed from its transients.
                    if (processingViewModel is I2MSInputFileViewModel)
                    {
                        await ProcessI2MSInputFile(processingViewModel, logLines, currentIons, ionsAgg, sqliteLoader, allPass, po, agg);
                        
                    }
                    else
                    {
                        // For .raw inputs outside batch mode with a real calibration file, the
                        // InjectionMode entry in the row's calibration metadata is compared with
                        // the raw file's tune injection mode at its first scan. A mismatch shows
                        // an error, cancels the run and leaves the loop, and the cancellation
                        // check below then resets the rows and returns false.
                        if (SelectedCalibrationFile.IsRealFile && !isBatchProcessingMode)
                        {
                            if (Path.GetExtension(processingViewModel.FilePath)?.ToLower() == ".raw")
                            {
                                var calParams = new CalibrationFileParser().Parse(processingViewModel.GetCalibration().FullPath, 25);

                                if (calParams.MetaData != null)
                                {
                                    var calFileInjectionMode = calParams.MetaData["InjectionMode"];

                                    if (calFileInjectionMode != null)
                                    {
                                        using (var rawFile = new RawFileReader(processingViewModel.FilePath))
                                        {
                                            // A default CancellationToken can never be cancelled,
                                            // so this read is not interrupted by
                                            // CancelRunningProcess.
                                            var injectionModeType = await rawFile.GetTuneInjectionMode(rawFile.FirstScanNumber, new System.Threading.CancellationToken());

                                            if (calFileInjectionMode != injectionModeType.ToString())
                                            {
                                                MessageBox.Show("Input file injection mode does not match calibration file injection mode. Please select a differernt calibration file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                                CancelRunningProcess();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        await ProcessInput(processingViewModel, logLines, currentIons, ionsAgg, sqliteLoader, allPass, po, agg);
                        
                    }
                    // Cancellation is honoured only between rows: the current row finishes its
                    // stage, then the loop stops.
                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        break;
                    }

                    reprocessFirstFileInList = false;

                    // Reads back the output database just written, builds a spectrum from its plot
                    // ions and writes it beside the database, e.g. C:\data\run1.dmt becomes
                    // C:\data\run1_centroid.csv.
                    if (isBatchProcessingMode && BatchSaveSpectralCsvFiles)
                    {
                        var reader = new SQLiteI2msReader(_outputDatabasePath);
                        var ions = reader.CreateIonsForPlots().ToArray();

                        SpectrumUtility.ExportSpectrumCSV(SpectrumUtility.CreateSpectrum<PlotIonInfo>(ions, false, 1), AddSuffixToFileName(_outputDatabasePath, "_centroid", ".csv"), true);
                    }
                }

                // On cancellation every row's running flag and progress are reset and the run
                // reports false. The same reset repeats after the merged stage, which can also be
                // cancelled.
                if (_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    foreach (IProcessingWorkflowWizardInputViewModel vm in ProcessingWorkflowWizardInputs)
                    {
                        IsRunning = false;
                        vm.IsRunning = false;
                        vm.ProgressValue = 0;
                    }
                    return false;
                }

                // The merged charge assignment uses the first row's calibration and options for
                // all collected ions.
                if (MergeOutput)
                {
                    if (!_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        await ProcessMergedSingleIons(ProcessingWorkflowWizardInputs.First(), ionsAgg, logLines, sqliteLoader, po, agg);
                    }
                }
                if (_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    foreach (IProcessingWorkflowWizardInputViewModel vm in ProcessingWorkflowWizardInputs)
                    {
                        IsRunning = false;
                        vm.IsRunning = false;
                        vm.ProgressValue = 0;
                    }
                    return false;
                }
                IsRunning = false;
                sqliteLoader.Dispose();
                return allPass;
            }
            catch (Exception e)
            {
                Log(logLines, e);
                throw;
            }
        }

        /// <summary>
        /// Keeps the folder and base name and adds the suffix before the extension, e.g.
        /// ("C:\data\run1.dmt", "_centroid", ".csv") gives C:\data\run1_centroid.csv. A null
        /// newExtension keeps ".dmt".
        /// </summary>
        private string AddSuffixToFileName(string filePath, string suffix, string newExtension = null)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            return Path.Combine(fileInfo.DirectoryName ?? String.Empty, Path.GetFileNameWithoutExtension(filePath) + suffix + (newExtension ?? Path.GetExtension(filePath)));
        }

        /// <summary>
        /// The name comes from the input only when OutputDatabaseName is empty: a folder gives its
        /// own name, and a file gives its name without extension. The directory argument is the
        /// input's parent, so folder C:\data\runA yields C:\data\runA.dmt. If that file exists, a
        /// timestamp "_yyyy-MM-dd-hh-mm-ss" (12-hour clock) is appended to the name itself.
        /// File.GetAttributes throws when the input path does not exist.
        /// </summary>
        private void SetOutputDatabasePath(string filepath, DirectoryInfo directory)
        {
            FileAttributes fileAttributes = File.GetAttributes(filepath);

            if (string.IsNullOrEmpty(OutputDatabaseName))
            {
                if ((fileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    OutputDatabaseName = Path.GetFileName(filepath); //parent directory name
                }
                else
                {
                    OutputDatabaseName = Path.GetFileNameWithoutExtension(filepath); //filename without extension
                }
            }
            if (File.Exists(Path.Combine(directory.FullName, OutputDatabaseName + ".dmt")))
            {
                OutputDatabaseName = $"{OutputDatabaseName}_{DateTime.Now:yyyy-MM-dd-hh-mm-ss}";
            }

            _outputDatabasePath = Path.Combine(directory.FullName, OutputDatabaseName + ".dmt");
            ValidateOutputPath(directory);
        }

        /// <summary>
        /// Only acts above 240 characters. If the folder alone exceeds 240, output moves to the
        /// application folder, keeping the full file name when it fits, else the last (240 −
        /// application folder length) characters of the whole path. Otherwise it keeps the last
        /// (240 − folder length) characters under the same folder. E.g. a 200-character folder and
        /// a 260-character path keep the final 40 characters of the file name, so ".dmt" survives.
        /// OutputDatabaseName is not updated.
        /// </summary>
        private void ValidateOutputPath(DirectoryInfo directory)
        {

            var fullPathLength = _outputDatabasePath.Length;
            var directoryLength = Path.GetDirectoryName(_outputDatabasePath).Length;
            var filenameLength = Path.GetFileName(_outputDatabasePath).Length;


            var applicationFolderPath = UtilityService.GetApplicationFolderPath();
            var applicationFolderPathLength = applicationFolderPath.Length;

            if (fullPathLength > 240)
            {
                if (directoryLength > 240)
                {
                    int charactersToGrab;
                    if ((applicationFolderPathLength + filenameLength) > 240)
                    {
                        charactersToGrab = 240 - applicationFolderPathLength;
                        _outputDatabasePath = Path.Combine(applicationFolderPath, _outputDatabasePath.Substring(_outputDatabasePath.Length - charactersToGrab));
                    }
                    else
                    {
                        _outputDatabasePath = Path.Combine(applicationFolderPath, Path.GetFileName(_outputDatabasePath));
                    }
                    MessageBox.Show("Directory path too long. .dmt will be written to " + applicationFolderPath + ".");
                }
                else
                {
                    int charactersToGrab = 240 - directoryLength;

                    string appendedText = _outputDatabasePath.Substring(fullPathLength - charactersToGrab);
                    _outputDatabasePath = Path.Combine(directory.FullName, appendedText);
                    MessageBox.Show("Output path is too long. .dmt name will be truncated.");
                }
            }
        }

        /// <summary>
        /// One shown name exists only when a single database will be written: exactly one row, or
        /// merging. Otherwise the name and path are hidden and cleared, because each row gets its
        /// own name during the run.
        /// </summary>
        private void ShowDatabaseName()
        {
            if (ProcessingWorkflowWizardInputs.Count > 0)
            {
                if (ProcessingWorkflowWizardInputs.Count == 1 || MergeOutput)
                {
                    SetOutputDatabasePath(ProcessingWorkflowWizardInputs.First().FilePath, Directory.GetParent(ProcessingWorkflowWizardInputs.First().FilePath));
                    ShowOutputDatabaseName = true;
                    return;
                }
            }
            ShowOutputDatabaseName = false;
            OutputDatabaseName = String.Empty;
            OutputDatabasePath = String.Empty;
        }
        /// <summary>
        /// For stored-result rows, parameters come from the row's own database, filtered by the
        /// utility service to transient parameters. For other rows, they are the selected
        /// StoriTransientProcessor parameter set from the row's options.
        /// </summary>
        private void LoadProcessingParameters(SQLiteI2msLoader sqliteLoader, IProcessingWorkflowWizardInputViewModel processingViewModel)
        {
            if (processingViewModel is I2MSInputFileViewModel)
            {
                var i2msParameters = GetI2msFlatBufferParameters(processingViewModel);
                sqliteLoader.LoadParameters(i2msParameters);
            }
            else
            {
                var transientParameters = processingViewModel.GetOptions().FindSelectedFromTypes(typeof(StoriTransientProcessor.Parameters));
                LoadFlatBufferParametersBase(sqliteLoader, transientParameters);
            }
        }

        /// <summary>
        /// Same two sources as the overload above, but RSquaredThreshold and MinimumTimeOfDeath are
        /// replaced by the thresholds accepted in the pre-charge filter dialog. All other
        /// parameters pass through unchanged.
        /// </summary>
        private void LoadProcessingParameters(SQLiteI2msLoader sqliteLoader, IProcessingWorkflowWizardInputViewModel processingViewModel, double rSquaredThreshold, double timeOfDisappearanceThreshold)
        {
            if (processingViewModel is I2MSInputFileViewModel)
            {
                var i2msParameters = GetI2msFlatBufferParameters(processingViewModel);
                var newI2MsParameters = new List<II2msParameter>();

                foreach (var parameter in i2msParameters)
                {
                    if (parameter.Name == "RSquaredThreshold")
                    {
                        newI2MsParameters.Add(new I2msParameter(parameter.GroupName, parameter.Name, rSquaredThreshold.ToString()));
                    }
                    else if(parameter.Name == "MinimumTimeOfDeath")
                    {
                        newI2MsParameters.Add(new I2msParameter(parameter.GroupName, parameter.Name, timeOfDisappearanceThreshold.ToString()));
                    }
                    else
                    {
                        newI2MsParameters.Add(parameter);
                    }
                }

                sqliteLoader.LoadParameters(newI2MsParameters);
            }
            else
            {
                var transientParameters = processingViewModel.GetOptions().FindSelectedFromTypes(typeof(StoriTransientProcessor.Parameters));
                transientParameters.SetParameter("RSquaredThreshold", rSquaredThreshold);
                transientParameters.SetParameter("MinimumTimeOfDeath", timeOfDisappearanceThreshold);
                LoadFlatBufferParametersBase(sqliteLoader, transientParameters);
            }
        }

        /// <summary>
        /// Registers the parameters under their set's Name, or under
        /// UtilityService.FlatBufferProcessing when the name is null or empty.
        /// </summary>
        private void LoadFlatBufferParametersBase(SQLiteI2msLoader sqliteLoader, ParametersBase flatBufferParameters)
        {
            if (!String.IsNullOrEmpty(flatBufferParameters.Name))
            {
                _utilityService.LoadParameters(sqliteLoader, flatBufferParameters.Name, flatBufferParameters);
            }
            else
            {
                _utilityService.LoadParameters(sqliteLoader, UtilityService.FlatBufferProcessing, flatBufferParameters);
            }
        }
        /// <summary>
        /// Runs the admin's UpdateIfNeeded on the input database before reading, the same step
        /// ProcessI2MSInputFile takes, then extracts its stored parameters.
        /// </summary>
        private IEnumerable<II2msParameter> GetI2msFlatBufferParameters(IProcessingWorkflowWizardInputViewModel processingViewModel)
        {
            new SQLiteI2msDatabaseAdmin(processingViewModel.FilePath).UpdateIfNeeded();
            var reader = new SQLiteI2msReader(processingViewModel.FilePath);
            var i2msParameters = reader.CreateI2msParameters();

            return _utilityService.GetTransientParameters(i2msParameters);
        }
        /// <summary>
        /// Sets filters for processing. Without a filter template the preview filters of the input are used,
        /// otherwise the filters of the selected filter template.
        /// </summary>
        /// <param name="previewFilters"> Filter names found in ViewI2MSGroupsWindow or OptionsViewModel</param>
        private Tuple<ScanFilter, MzFilter, List<IStoriGroupFilter>> GetPreprocessingFilters(
            int storiGroupId,
            FilterTemplateSummary filterTemplateSummary,
            List<IFilterViewModel> previewFilters)
        {
            ScanFilter filter = null;
            MzFilter mzFilter = null;
            var storiGroupFilters = new List<IStoriGroupFilter>();

            // A filter template whose FullPath is "None" means the row's own preview filters
            // apply. Scan range and scan ion count filters merge into one ScanFilter, and all
            // other types merge into one MzFilter. Each merged filter takes the IsIncludeFilter of
            // the last option of its kind, e.g. include scans 1–100 then exclude 500–600 gives one
            // ScanFilter with both ranges that excludes. With no preview filters, both come back
            // null.
            if (filterTemplateSummary.FullPath == "None") //for manual filter option
            {
                foreach (var option in previewFilters)
                {
                    if (option.Ranges == null)
                    {
                        // Fills Ranges on the preview filter object itself from Start and End, so
                        // the row keeps the one-range list after this call.
                        option.Ranges = new List<Range>();
                        option.Ranges.Add(new Range(option.Start, option.End));
                    }

                    // The recorded group filter always uses Start and End, whatever Ranges holds.
                    storiGroupFilters.Add(new StoriGroupFilter(storiGroupId, option.Type, option.IsIncludeFilter, option.Start, option.End));

                    if (option.Type == UtilityService.ScanRange || option.Type == UtilityService.ScanIonCount)
                    {
                        if (filter == null)
                        {
                            filter = new ScanFilter { Ranges = new List<Range>() };
                            filter.Ranges = new List<Range>();
                        }
                        filter.IsIncludeFilter = option.IsIncludeFilter;
                        filter.Ranges.AddRange(option.Ranges);
                    }
                    else
                    {
                        if (mzFilter == null)
                        {
                            mzFilter = new MzFilter { Ranges = new List<Range>() };
                            mzFilter.Ranges = new List<Range>();
                        }
                        mzFilter.IsIncludeFilter = option.IsIncludeFilter;
                        mzFilter.Ranges.AddRange(option.Ranges);
                    }
                }
            }
            else
            {
                // With a real filter template, the row's preview filters are ignored. The
                // template's scan and m/z filters are returned exactly as stored, and its group
                // filters are recorded under the given group id.
                var filterTemplate = _utilityService.DeserializeFilterTemplate(filterTemplateSummary.FullPath);
                foreach (var storiGroupFilter in filterTemplate.StoriGroupFilters)
                {
                    storiGroupFilters.Add(new StoriGroupFilter(storiGroupId, storiGroupFilter.Type, storiGroupFilter.IsInclude, storiGroupFilter.Start, storiGroupFilter.End));
                }
                return Tuple.Create(filterTemplate.ScanFilter, filterTemplate.MzFilter, storiGroupFilters);
            }

            return Tuple.Create(filter, mzFilter, storiGroupFilters);
        }

        /// <summary>
        /// Reads the whole stream as one JSON document into a filter template.
        /// TypeNameHandling.Auto honours $type entries for members whose declared type differs from
        /// the stored object. Formatting only affects writing and has no effect here.
        /// </summary>
        public static UtilityService.FilterTemplate Deserialize(Stream parametersStream)
        {
            var ser = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Auto
            };

            using (var stream = new StreamReader(parametersStream))
            {
                return JsonConvert.DeserializeObject<UtilityService.FilterTemplate>(stream.ReadToEnd(), ser);
            }
        }

        /// <summary>
        /// Process an input file or directory into SingleIons
        /// </summary>
        private async Task ProcessInput(
            IProcessingWorkflowWizardInputViewModel processingViewModel,
            List<ILogLine> logLines,
            ConcurrentBag<ISingleIon> currentIons,
            ConcurrentBag<ISingleIon> ionsAgg,
            SQLiteI2msLoader sqliteLoader,
            bool allPass,
            ParallelOptions po,
            ThresholdAggregator agg)
        {
            try
            {
                // Marks the row running with zero progress before transient processing starts, so
                // the list shows which row is active.
                processingViewModel.IsRunning = true;
                processingViewModel.ProgressValue = 0;
                Log(logLines, "Info: Processing Transients from: " + processingViewModel.FilePath);

                // Transient processing fills currentIons. If the run was cancelled meanwhile,
                // charge assignment and writing are skipped for this row.
                await ProcessStoriInput(processingViewModel, currentIons, logLines, sqliteLoader, po, agg);
                if (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    await ProcessCurrentIons(
                        processingViewModel,
                        sqliteLoader,
                        currentIons,
                        ionsAgg,
                        logLines,
                        po,
                        agg);
                }
                else
                {
                    allPass = false;
                }
            }
            catch (Exception e)
            {
                Log(logLines, e);
                throw;
            }
        }

        /// <summary>
        /// Process input file if .dmt
        /// </summary>
        private async Task ProcessI2MSInputFile(
            IProcessingWorkflowWizardInputViewModel processingViewModel,
            List<ILogLine> logLines,
            ConcurrentBag<ISingleIon> currentIons,
            ConcurrentBag<ISingleIon> ionsAgg,
            SQLiteI2msLoader sqliteLoader,
            bool allPass,
            ParallelOptions po,
            ThresholdAggregator agg)
        {
            try
            {
                processingViewModel.IsRunning = true;
                processingViewModel.ProgressValue = 0;
                // Updates and reads the input database in place. The ions and scan counts are
                // replayed into a new group in the output database rather than processed from
                // transients.
                new SQLiteI2msDatabaseAdmin(processingViewModel.FilePath).UpdateIfNeeded();

                using (var reader = new SQLiteI2msReader(processingViewModel.FilePath))
                {
                    // Both queries are grouped by StoriGroupId, and group i of ions is paired with
                    // group i of scan counts by position. GroupBy keeps the order in which each id
                    // first appears, so the pairing relies on both queries listing groups in the
                    // same order.
                    var groupedExistingIons = reader.CreateI2msIons().GroupBy(x => x.StoriGroupId).ToList();
                    var groupedScanCounts = reader.CreateExistingScanIonCounts().GroupBy(x => x.StoriGroupId).ToList();

                    var multipleStoriGroupScanOffset = 0;
                    // A single output group receives all stored groups, sized by the total number
                    // of scan count rows in the input.
                    var storiGroups = sqliteLoader.AddStoriGroupLoader(processingViewModel.FilePath, reader.CreateExistingScanIonCounts().Count());
                    // Only the group filter records are kept. The scan and m/z filters are dropped
                    // because the stored ions are not filtered again here.
                    var (_, _, storiGroupFilter) = GetPreprocessingFilters(storiGroups.Id, SelectedFilterTemplate, processingViewModel.PreviewFilters);

                    sqliteLoader.LoadStoriGroupFilters(storiGroupFilter);

                    if (groupedExistingIons.Count == groupedScanCounts.Count)
                    {
                        // Stored threshold counts are copied into agg, except those flagged
                        // IsChargeAssignment, so only the pre-assignment counts carry over into
                        // this run.
                        foreach (ThresholdAggregateInfo ta in (await Task.Run(() =>
                        {
                            return reader.CreateThresholdAggregates();
                        })).Where(x => !x.IsChargeAssignment))
                        {
                            agg?.Increment(ta.Event, ta.Count);
                        }

                        for (int i = 0; i < groupedExistingIons.Count; i++)
                        {
                            Log(logLines, "Info: Processing SingleIons from: " + processingViewModel.FilePath);
                            currentIons.Clear();
                            await GenerateCurrentIons(storiGroups, groupedScanCounts[i], currentIons, groupedExistingIons[i].ToArray(), multipleStoriGroupScanOffset);

                            if (!_cancellationTokenSource.Token.IsCancellationRequested)
                            {
                                await ProcessCurrentIons(
                                            processingViewModel,
                                            sqliteLoader,
                                            currentIons,
                                            ionsAgg,
                                            logLines,
                                            po,
                                            agg);
                            }


                            // Scan numbers of later groups are shifted past earlier ones, e.g.
                            // groups with 500 and 300 scan rows give the second group an offset of
                            // 500.
                            multipleStoriGroupScanOffset = multipleStoriGroupScanOffset + groupedScanCounts[i].Count();
                        }

                    }
                    else
                    {
                        throw new Exception("StoriGroupId mismatch when reprocessing .dmt file.");
                    }                       
                }
             }
            
            catch (Exception e)
            {
                Log(logLines, e);
                throw;
            }
        }

        private async Task GenerateCurrentIons(StoriGroupLoader storiGroupLoader, IEnumerable<IScanIonCount> scanCounts, ConcurrentBag<ISingleIon> currentIons, IChargeAssignedIon[] existingIons, int multipleStoriGroupScanOffset)
        {
            await Task.Run(() =>
            {
                foreach (var scanCount in scanCounts)
                {
                    // Rebuilds a transient record from stored counts so the output database gets
                    // the same total and filtered peak counts. The peak array holds Preprocessed
                    // default entries.
                    var transientInfo = new TransientInfo
                    {
                        ScanNumber = scanCount.ScanNumber + multipleStoriGroupScanOffset,
                        UnfilteredPeakCount = scanCount.Total,
                        Peaks = new ReadOnlyCollection<FTPeak>(new FTPeak[scanCount.Preprocessed].ToArray())
                    };

                    storiGroupLoader.LoadTotalTransientPeakCount(transientInfo);
                    storiGroupLoader.LoadFilteredTransientPeakCount(transientInfo);
                }

                foreach (var ion in existingIons)
                {
                    // Stored ions with a slope of exactly zero are skipped. The others are rebuilt
                    // as SingleIons under the new group's id.
                    if (ion.Slope != 0)
                    {
                        currentIons.Add(new SingleIon(storiGroupLoader.Id, ion.ScanNumber, ion.IonNumber, ion.Mz, ion.Slope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath));
                    }
                }

            });

            // Runs after the background work finishes, on the awaiting thread. The count is logged
            // to Serilog only, not to the run's log lines.
            storiGroupLoader.LoadSingleIons(currentIons);

            Serilog.Log.Information($"{string.Format(CultureInfo.InvariantCulture, $"Info: {currentIons.Count} SingleIons generated")}");
        }
        /// <summary>
        /// Run StoriBytesReader and StoriTransientProcessor on input to generate SingleIons from StoriBytesProvider file,
        ///     Load IStoriGroup and process
        /// </summary>
        private async Task ProcessStoriInput(IProcessingWorkflowWizardInputViewModel processingViewModel, ConcurrentBag<ISingleIon> currentIons, List<ILogLine> logLines, SQLiteI2msLoader sqliteLoader, ParallelOptions po, ThresholdAggregator agg)
        {
            await Task.Run(() =>
            {
                // The whole stage runs on a thread-pool thread inside the timer's using block, so
                // the elapsed time covers opening the provider through the last ion.
                using (new SectionTimer("Parse/process ions", this))
                {
                    using (var storiBytesProvider = processingViewModel.GetStoriBytesProvider())
                    {
                        IProgress<double> progress = new Progress<double>(x => { processingViewModel.ProgressValue = x; });
                        var optionsViewModel = processingViewModel.GetOptions();
                        var processor = optionsViewModel.FindSelectedFromTypes(typeof(StoriTransientProcessor.Parameters));
                        // Falls back to default reader parameters when the options select none.
                        var storiBytesReaderParameters = optionsViewModel.FindSelectedFromType<StoriBytesReader.Parameters>() ?? new StoriBytesReader.Parameters();

                        // Ions are produced only when the selected transient parameters are
                        // StoriTransientProcessor.Parameters. Otherwise nothing is added, and the
                        // log reports 0 SingleIons.
                        if (processor is StoriTransientProcessor.Parameters storiParameters)
                        {
                            // The group id from the loader ties the filter records and the
                            // produced ions to this input in the output database.
                            var storiGroup = sqliteLoader.AddStoriGroupLoader(processingViewModel.FilePath, storiBytesProvider);
                            var (filter, mzFilter, storiGroupFilter) = GetPreprocessingFilters(storiGroup.Id, SelectedFilterTemplate, processingViewModel.PreviewFilters);

                            sqliteLoader.LoadStoriGroupFilters(storiGroupFilter);

                            var reader = new StoriBytesReader(storiBytesReaderParameters, mzFilter, agg);
                            // The matrix is built once per input from the parameters and handed to
                            // the processor, not rebuilt per transient.
                            var matrix = StoriTransientProcessor.BuildMatrix(storiParameters);
                            var transientProcessor = new StoriTransientProcessor(storiParameters, matrix, agg);
                            var transientDirectoryProcessor = new TransientDirectoryProcessor(agg);

                            // The directory processor runs with the run's parallel options and
                            // token, reports progress into the row, and every ion it returns is
                            // added to the bag.
                            foreach (var ion in transientDirectoryProcessor.ProcessDirectory(storiBytesProvider, reader, transientProcessor, storiGroup, filter, po, _cancellationTokenSource.Token, progress))
                            {
                                currentIons.Add(ion);
                            }
                        }
                    }
                }
            });

            Log(logLines, $"Info: {currentIons.Count} SingleIons generated");
        }
        /// <summary>
        /// Collects the SingleIons of an input: when merging they are added to the aggregate,
        ///     otherwise ProcessNonMergedSingleIons assigns their charges directly.
        /// </summary>
        private async Task ProcessCurrentIons(
            IProcessingWorkflowWizardInputViewModel processingViewModel,
            SQLiteI2msLoader sqliteLoader,
            ConcurrentBag<ISingleIon> currentIons,
            ConcurrentBag<ISingleIon> ionsAgg,
            List<ILogLine> logLines,
            ParallelOptions po,
            ThresholdAggregator agg)
        {
            if (MergeOutput)
            {
                foreach (var item in currentIons)
                {
                    ionsAgg.Add(item);
                }
            }
            else
            {
                await ProcessNonMergedSingleIons(currentIons, processingViewModel, sqliteLoader, logLines, po, agg);
            }

            // Row progress uses a 0–1 scale, so 1 marks the row complete whether its ions were
            // assigned or only collected.
            processingViewModel.ProgressValue = 1;
        }
        /// <summary>
        /// After processing individual SingleIons, assign charges and write the results to the database
        /// </summary>
        private async Task ProcessNonMergedSingleIons(
            ConcurrentBag<ISingleIon> currentIons,
            IProcessingWorkflowWizardInputViewModel vm,
            SQLiteI2msLoader sqliteLoader,            
            List<ILogLine> logLines,
            ParallelOptions po,
            ThresholdAggregator agg)
        {
            // Switches the status from transient processing to charge assignment for this row.
            IsRunningTransientProcessor = false;
            IsRunningAssigner = true;

            await ProcessSingleIons(currentIons.ToArray(), vm, sqliteLoader, logLines, po, agg);

            // When cancelled, nothing is finalized. Otherwise threshold counts, the accumulated
            // log lines and then FinalizeIons are written, in that order.
            if (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                IsRunningAssigner = false;
                sqliteLoader.LoadThresholdAggregates(agg);
                sqliteLoader.LoadLogLines(logLines);
                sqliteLoader.FinalizeIons();
                Log(logLines, "Info: Output file: " + _outputDatabasePath);
            }
        }
        /// <summary>
        /// Repeat the charge assignment for the resulting merged singleIons from all files
        /// </summary>
        private async Task ProcessMergedSingleIons(
            IProcessingWorkflowWizardInputViewModel processingWorkflowWizardInput,
            ConcurrentBag<ISingleIon> ionsAgg,
            List<ILogLine> logLines,
            SQLiteI2msLoader sqliteLoader,
            ParallelOptions po,
            ThresholdAggregator agg)
        {
            var ionsPassedAsEnumerable = ionsAgg.ToArray();
            Log(logLines, $"Info: {ionsPassedAsEnumerable.Length} total SingleIons generated");

            // With pre-charge filtering, the dialog may remove ions and loads parameters itself.
            // Otherwise the first row's parameters are loaded into the merged output.
            if (PrechargeAssignmentFiltering)
            {
                ionsPassedAsEnumerable = await OpenProcessingWorkflowWizardPreChargeFilterDialog(sqliteLoader, processingWorkflowWizardInput, ionsPassedAsEnumerable, agg);
            }
            else
            {
                 LoadProcessingParameters(sqliteLoader, ProcessingWorkflowWizardInputs.First());
            }

            IsRunningTransientProcessor = false;
            IsRunningAssigner = true;

            // The first row's calibration and options drive assignment for all merged ions, and
            // the same finalizing order as the non-merged path follows.
            await ProcessSingleIons(ionsPassedAsEnumerable, processingWorkflowWizardInput, sqliteLoader, logLines, po, agg);
            if (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                IsRunningAssigner = false;
                sqliteLoader.LoadThresholdAggregates(agg);
                sqliteLoader.LoadLogLines(logLines);
                sqliteLoader.FinalizeIons();
                Log(logLines, "Info: Output file: " + _outputDatabasePath);
            }
        }

        private async Task ProcessSingleIons(
            ISingleIon[] singleIons, 
            IProcessingWorkflowWizardInputViewModel vm, 
            SQLiteI2msLoader sqliteLoader, 
            List<ILogLine> logLines, 
            ParallelOptions po, 
            ThresholdAggregator agg)
        {
            await Task.Run(() =>
            {   
                // don't run charge assignment steps after the progress bar has been cancelled
                if(_cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                IChargeData scs;
                try
                {
                    // Charge data is built from the row's calibration and the ions, with progress
                    // messages sent to the run's log.
                    scs = _utilityService.GetChargeData(vm.GetCalibration(),singleIons, sqliteLoader, msg => { Log(logLines, msg); });
                }
                catch (Exception e)
                {
                    Log(logLines, e);
                    throw;
                }

             try
                {                    
                    var chargeAssignedIons = new List<IChargeAssignedIon>();
                    using (new SectionTimer("Assign Charges", this))
                    {
                        // The assigner comes from the row's options. Its 0–1 progress is scaled
                        // for AssignerProgress, e.g. 0.37 shows as 37.
                        IChargeAssigner assigner = _utilityService.GetChargeAssigner(vm.GetOptions(), scs, agg, po, sqliteLoader);
                        var progress = new Progress<double>(x => { AssignerProgress = x * 100; });
                        var ionsAssigned = assigner.Assign(singleIons, progress, _cancellationTokenSource.Token);
                        // A cancellation during Assign returns without writing any charge-assigned
                        // ions.
                        if (_cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            return;
                        }
                        // A null result is treated as no ions, so 0 is logged and an empty list is
                        // written.
                        if (ionsAssigned != null)
                        {
                            chargeAssignedIons = ionsAssigned.ToList();
                        }

                        AssignerProgress = 100;
                    }

                    if(!_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        Log(logLines, $"Info: {chargeAssignedIons.Count} charge assigned ions generated");
                        sqliteLoader.LoadChargeAssignedIons(chargeAssignedIons);
                    }
                }
                catch (Exception e)
                {
                    Log(logLines, e);
                    throw;
                }
            });
        }
        /// <summary>
        /// If Precharge assignment filtering is selected, a Dialog window is opened in which precharge filtering is performed.
        ///     The dialog shows the RSquared and TimeOfDisappearance histograms of the SingleIons and the charge assigner
        ///     selected in the options. If no such charge assigner is selected, SingleIonChargeAssigner.Parameters are used
        ///     with a warning message. When the dialog is accepted, SingleIons below the chosen thresholds are filtered out
        ///     and the thresholds are written to the database; otherwise the SingleIons are returned unchanged.
        /// </summary>
        private async Task<ISingleIon[]> OpenProcessingWorkflowWizardPreChargeFilterDialog(
            SQLiteI2msLoader sqliteLoader,
            IProcessingWorkflowWizardInputViewModel processingWorkflowWizardInput,
            ISingleIon[] singleIons, 
            ThresholdAggregator agg)
        {
            var preChargeAssignmentFilterViewModel = new PreChargeAssignmentFilterViewModel
            {
                InputCalibrationFile = processingWorkflowWizardInput.GetCalibration().FullPath,

                SingleIons = singleIons
            };

            // Takes the first checked parameter set in a charge-assignment group that is
            // OriginalChargeAssigner or SingleIonChargeAssigner parameters. It searches the
            // wizard's OptionsViewModel, not the row's options.
            var chargeAssigner = OptionsViewModel.ParameterGroups.Where(group => group.IsChargeAssignment).SelectMany(group => group.ParameterCollection).Where(parameterSet => parameterSet.IsChecked).Select(parameterSet => parameterSet.ParametersBase)
                .FirstOrDefault(parameters => parameters is OriginalChargeAssigner.Parameters
                                           || parameters is SingleIonChargeAssigner.Parameters);

            if (chargeAssigner == null)
            {
                preChargeAssignmentFilterViewModel.ChargeAssignerParameters = new SingleIonChargeAssigner.Parameters() { Name = UtilityService.NoChargeAssigner };
                MessageBox.Show("Fast charge assigner not detected. Raw Charge Assigner will be used.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                preChargeAssignmentFilterViewModel.ChargeAssignerParameters = chargeAssigner;
            }

            var wizard = new PreChargeAssignmentFilterDialog
            {
                DataContext = preChargeAssignmentFilterViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize,
                Title = "Pre-Charge Assignment Filtering"
            };
            // Charts are generated before the dialog opens, because ShowDialog blocks until the
            // user closes it.
            await preChargeAssignmentFilterViewModel.GenerateCharts();


            if (wizard.ShowDialog() == true)
            {
                // Both thresholds are rounded to 4 decimals, e.g. 0.876543 becomes 0.8765. The
                // same rounded values are stored as parameters and used for filtering, so the
                // database matches the applied cut.
                var rSquaredThreshold = Math.Round(preChargeAssignmentFilterViewModel.RSquaredHistgramThreshold, 4);
                var timeOfDisappearanceThreshold = Math.Round(preChargeAssignmentFilterViewModel.TimeOfDisappearanceThreshold, 4);
                LoadProcessingParameters(sqliteLoader, processingWorkflowWizardInput, rSquaredThreshold, timeOfDisappearanceThreshold);
                return FilterSingleIons(preChargeAssignmentFilterViewModel.SingleIons, rSquaredThreshold, timeOfDisappearanceThreshold, agg);
            }
            else
            {
                LoadProcessingParameters(sqliteLoader, processingWorkflowWizardInput);
                return singleIons;
            }
        }
        /// <summary>
        /// Both thresholds are inclusive, and R² is checked first, so an ion failing both is
        /// counted only under the R² event. E.g. with 0.9 and 0.5, an ion at (0.95, 0.4) counts
        /// under MinimumTimeOfDeath, and one at (0.8, 0.1) under RSquaredThreshold.
        /// </summary>
        private ISingleIon[] FilterSingleIons(ISingleIon[] singleIons, double rSquaredHistgramThreshold, double TimeOfDisappearanceThreshold, ThresholdAggregator agg)
        {
            var filteredIons = new List<ISingleIon>();

            foreach (var ion in singleIons)
            {
                var rSquaredThresholdPassed = ion.RSquared >= rSquaredHistgramThreshold;
                var timeOfDisappearanceThresholdPassed = ion.TimeOfDeath >= TimeOfDisappearanceThreshold;

                if (rSquaredThresholdPassed)
                {
                    if (timeOfDisappearanceThresholdPassed)
                        filteredIons.Add(ion);
                    else
                        agg.Increment(ThresholdEvent.PreCA_MinimumTimeOfDeath);
                }
                else
                    agg.Increment(ThresholdEvent.PreCA_RSquaredThreshold);
            }
            return filteredIons.ToArray();
        }

        private bool IsBatchProcessingMode()
        {
            return ProcessingWorkflowWizardInputs.All(x => x is BatchProcessingFileViewModel);
        }

        /// <summary>
        /// True when any parameter set in any group, checked or not, is OriginalChargeAssigner
        /// parameters.
        /// </summary>
        private bool ParametersFileIncludesCentralLimit()
        {
            var parameterGroups = OptionsViewModel.ParameterGroups;
            {
                foreach (var parameterGroup in parameterGroups)
                {
                    var optionsForParameterGroup = parameterGroup.ParameterCollection;
                    foreach (var parameterSet in optionsForParameterGroup)
                    {
                        if(parameterSet.ParametersBase is OriginalChargeAssigner.Parameters)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool FcCorrectionIsMissing()
        {
            // A plain text search of the whole template file for the FcCorrection key; reading
            // throws if the file is missing.
            string contents = File.ReadAllText(_selectedTemplate.FullPath);
            return !contents.Contains(StoriTransientProcessor.Parameters.FcCorrection);
        }

        public void CancelRunningProcess()
        {
            // Only signals the token. The loops observe it at their checkpoints, and it is passed
            // into ProcessDirectory and Assign.
            _cancellationTokenSource?.Cancel();
        }

        private void Log(List<ILogLine> logLines, string message)
        {
            // Each line goes both to the run's list, which ends up in the output database, and to
            // Serilog.
            logLines.Add(new LogLine(DateTime.Now, message));
            Serilog.Log.Information(message);
        }
        private void Log(List<ILogLine> logLines, Exception ex)
        {
            // Only the message reaches the run's list; the full exception, with stack trace, goes
            // to Serilog.
            logLines.Add(new LogLine(DateTime.Now, "Error: " + ex.Message));
            Serilog.Log.Error(ex, "Error");
        }

        public const string TemplatesPropertyName = "Templates";
        ObservableCollection<ParameterTemplate> _templates;
        public ObservableCollection<ParameterTemplate> Templates
        {
            get { return _templates; }
            set
            {
                if (_templates == value)
                {
                    return;
                }

                _templates = value;
                OnPropertyChanged(TemplatesPropertyName);
            }
        }

        public const string SelectedTemplatePropertyName = "SelectedTemplate";
        private ParameterTemplate _selectedTemplate = null;
        public ParameterTemplate SelectedTemplate
        {
            get { return _selectedTemplate; }

            set
            {
                if (_selectedTemplate == value)
                {
                    return;
                }

                // Selecting a template immediately loads its options. A null result keeps the
                // previous OptionsViewModel.
                _selectedTemplate = value;
                var parameters = _utilityService.GetSelectedTemplateParameters(_selectedTemplate.FullPath);
                if (parameters != null)
                {
                    OptionsViewModel = parameters;
                }
                OnPropertyChanged(SelectedTemplatePropertyName);
            }
        }


        public const string CalibrationFilesPropertyName = "CalibrationFiles";
        ObservableCollection<CalibrationFileSummary> _calibrationFiles;
        public ObservableCollection<CalibrationFileSummary> CalibrationFiles
        {
            get { return _calibrationFiles; }
            set
            {
                if (_calibrationFiles == value)
                {
                    return;
                }

                _calibrationFiles = value;
                this.OnPropertyChanged(CalibrationFilesPropertyName);
            }
        }

        public const string SelectedCalibrationFilePropertyName = "SelectedCalibrationFile";
        private CalibrationFileSummary _selectedCalibrationFile = null;
        public CalibrationFileSummary SelectedCalibrationFile
        {
            get { return _selectedCalibrationFile; }
            set
            {
                if (_selectedCalibrationFile == value)
                {
                    return;
                }
                _selectedCalibrationFile = value;
                this.OnPropertyChanged(SelectedCalibrationFilePropertyName);
            }
        }

        public const string FilterTemplatesPropertyName = "FilterTemplates";
        ObservableCollection<FilterTemplateSummary> _filterTemplates;
        public ObservableCollection<FilterTemplateSummary> FilterTemplates
        {
            get { return _filterTemplates; }
            set
            {
                if (_filterTemplates == value)
                {
                    return;
                }

                _filterTemplates = value;
                this.OnPropertyChanged(FilterTemplatesPropertyName);
            }
        }

        public const string SelectedFilterTemplatePropertyName = "SelectedFilterTemplate";
        private FilterTemplateSummary _selectedFilterTemplate = null;
        public FilterTemplateSummary SelectedFilterTemplate
        {
            get { return _selectedFilterTemplate; }
            set
            {
                if (_selectedFilterTemplate == value)
                {
                    return;
                }
                // Keyed by Name "None", whereas GetPreprocessingFilters tests FullPath for "None".
                // The null check covers the call during Initialize, before the input collection
                // exists.
                _selectedFilterTemplate = value;
                if(ProcessingWorkflowWizardInputs != null)
                {
                    UpdateAllowIndividualFiltering(_selectedFilterTemplate.Name == "None");
                }
                if(_selectedFilterTemplate.Name == "None")
                {
                    AllowIndividualFiltering = true;
                }
                else
                {
                    AllowIndividualFiltering = false;
                }

                this.OnPropertyChanged(SelectedFilterTemplatePropertyName);
            }
        }

        /// <summary>
        /// Only simple inputs receive the flag; stored-result and batch rows keep their own
        /// setting.
        /// </summary>
        private void UpdateAllowIndividualFiltering(bool allowIndividualFiltering)
        {
            foreach (var vm in ProcessingWorkflowWizardInputs)
            {
                if (vm is SimpleProcessingWorkflowWizardInputViewModel simpleVm)
                {                    
                    simpleVm.AllowIndividualFiltering = allowIndividualFiltering;
                }
            }
        }
        public const string IsInternalPropertyName = "IsInternal";
        private bool _isInternal;
        /// <summary>
        /// Read once from the application during Initialize.
        /// </summary>
        public bool IsInternal
        {
            get { return _isInternal; }

            set
            {
                if (_isInternal == value)
                {
                    return;
                }

                _isInternal = value;
                OnPropertyChanged(IsInternalPropertyName);
            }
        }
        public const string ShowOutputDatabaseNamePropertyName = "ShowOutputDatabaseName";
        private bool _showOutputDatabaseName;
        /// <summary>
        /// Set only by ShowDatabaseName: true when one output name applies, false otherwise.
        /// </summary>
        public bool ShowOutputDatabaseName
        {
            get { return _showOutputDatabaseName; }

            set
            {
                if (_showOutputDatabaseName == value)
                {
                    return;
                }

                _showOutputDatabaseName = value;
                OnPropertyChanged(ShowOutputDatabaseNamePropertyName);
            }
        }

        public const string AllowIndividualFilteringPropertyName = "AllowIndividualFiltering";
        private bool _allowIndividualFiltering;
        /// <summary>
        /// Follows the selected filter template: true only for "None". AddInputFileOrDirectory
        /// passes it on to newly added simple inputs.
        /// </summary>
        public bool AllowIndividualFiltering
        {
            get { return _allowIndividualFiltering; }

            set
            {
                if (_allowIndividualFiltering == value)
                {
                    return;
                }

                _allowIndividualFiltering = value;
                OnPropertyChanged(AllowIndividualFilteringPropertyName);
            }
        }
    }
}
