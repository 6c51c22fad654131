/*
 * Maintains the list of calibration file summaries shown to the user and the one marked as
 * selected. InitializeAsync sets up the utility service and the collection, then fills it with a
 * built-in default summary followed by one summary for each parsable *.csv file in the configured
 * calibration directory. The entry whose path equals the settings' CalibrationFile gets the
 * selected mark. Commands rebuild the list, create a new calibration file from raw/storx or
 * i2ms/dmt input, move the selected mark to SelectedCalibrationFileSummary, and open the directory
 * in Explorer. The commands read _utilityService and CalibrationFileSummaries, so InitializeAsync
 * has to have run before any of them is used.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Welveza.I2MS;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.IO;
using Welveza.Tools;
using Welveza.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Welveza.Oso.ViewModels
{
    public class CalibrationFileManagerViewModel : ViewModelInitializeBase
    {
        /// <summary>
        /// Set in InitializeAsync. Every method that builds summaries or writes files depends on
        /// it.
        /// </summary>
        private UtilityService _utilityService;

        public CalibrationFileManagerViewModel()
        {
            // Initialize comes from the base class, and the commands are created after it returns.
            Initialize();

            InitializeCommands();
        }

        /// <summary>
        /// Creates the collection before populating it, because PopulateCalibrationFileSummaries
        /// adds to it directly and would throw on a null collection.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            _utilityService = App.GetUtilityService();
            IsInternal = App.GetIsInternal();

            CalibrationFileSummaries = new ObservableCollection<CalibrationFileSummary>();
            await PopulateCalibrationFileSummaries();
        }

        private void InitializeCommands()
        {
            RefreshCommand = new RelayCommand(RefreshCommandAux);
            CreateCalibrationFileCommand = new RelayCommand(CreateCalibrationFileCommandAux);
            OpenFolderCommand = new RelayCommand(OpenFolderCommandAux);
            SelectCalibrationFileCommand = new RelayCommand(SelectCalibrationFileCommandAux);
        }

        public RelayCommand RefreshCommand { get; set; }
        private void RefreshCommandAux()
        {
            RefreshCalibrationFileList();
        }
        /// <summary>
        /// async void, so callers cannot await the rebuild or catch its errors.
        /// SelectedCalibrationFileSummary is not cleared, so after a refresh the selection-picking
        /// branches in PopulateCalibrationFileSummaries are skipped whenever something was already
        /// selected.
        /// </summary>
        private async void RefreshCalibrationFileList()
        {
            CalibrationFileSummaries.Clear();
            await PopulateCalibrationFileSummaries();
        }

        /// <summary>
        /// Builds the list in a fixed order: the default summary first, then one entry per CSV that
        /// yields at least one charge state. Afterwards it sets the selection only if none is set
        /// yet.
        /// </summary>
        private async Task PopulateCalibrationFileSummaries()
        {

            // Added before any file, so the default entry is always first in the list.
            CalibrationFileSummary defaultCalibrationSummary = _utilityService.GenerateDefaultCalibrationFileSummary();
            CalibrationFileSummaries.Add(defaultCalibrationSummary);

            var foundSettingsDefaultCalibrationFile = false;
            foreach (var fileInfo in _utilityService.GetExtensionFileInfos(Welveza.Oso.Properties.Settings.Default.CalibrationFileDirectory, "*.csv"))
            {
                // Parses one file at a time on a worker thread. Awaiting it brings the code back
                // to the calling context before the collection is changed.
                var calibrationFiles = await Task.Run(() => ParseCalibrationFiles(new List<string> { fileInfo.FullName }));

                // A file whose parse failed or produced no charge states is left out of the list
                // entirely.
                if (calibrationFiles.Count > 0)
                {
                    var calibrationFileSummary = GenerateCalibrationFileSummary(fileInfo, calibrationFiles);

                    // Exact, case-sensitive string comparison. A settings path that differs only
                    // in letter case finds no match, and the default entry keeps the selection.
                    if (fileInfo.FullName == Welveza.Oso.Properties.Settings.Default.CalibrationFile)
                    {
                        foundSettingsDefaultCalibrationFile = true;
                        calibrationFileSummary.IsSelectedCalibrationFile = true;
                        defaultCalibrationSummary.IsSelectedCalibrationFile = false;
                    }

                    CalibrationFileSummaries.Add(calibrationFileSummary);
                }
            }

            // If the settings file was found, that entry becomes the selection. Otherwise the
            // default entry is marked and selected.
            if (SelectedCalibrationFileSummary == null && foundSettingsDefaultCalibrationFile)
            {
                SelectedCalibrationFileSummary = CalibrationFileSummaries.FirstOrDefault(x => x.FullPath == Welveza.Oso.Properties.Settings.Default.CalibrationFile);
            }
            else if (SelectedCalibrationFileSummary == null)
            {
                defaultCalibrationSummary.IsSelectedCalibrationFile = true;
                // Finds the default by comparing FullPath with
                // UtilityService.DefaultCalibrationFileName. FirstOrDefault leaves the selection
                // null if nothing matches.
                SelectedCalibrationFileSummary = CalibrationFileSummaries.FirstOrDefault(x => x.FullPath == UtilityService.DefaultCalibrationFileName);
            }
        }

        public RelayCommand CreateCalibrationFileCommand { get; set; }

        /// <summary>
        /// The first selected file's extension decides the path. A .raw or .storx file goes through
        /// the generation dialog. Any other extension is read as an i2ms database, even if later
        /// files in a mixed selection have a different type.
        /// </summary>
        private async void CreateCalibrationFileCommandAux()
        {
            var openFileDialog = new OpenFileDialog
            {
                Multiselect = true,
                InitialDirectory = Welveza.Oso.Properties.Settings.Default.DefaultWorkingDirectory,
                DefaultExt = ".raw",
                Filter = "All Files|*.raw;*.dmt;*.i2ms"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                if (Path.GetExtension(openFileDialog.FileNames.First()).ToLower() == ".raw" || Path.GetExtension(openFileDialog.FileNames.First()).ToLower() == ".storx")
                {
                    var vm = new GenerateCalibrationFileViewModel();
                    // InputFileNames receives bare file names for display, while InputFiles gets
                    // the full paths from the dialog.
                    vm.InputFileNames = new ObservableCollection<string>();

                    if (openFileDialog.FileNames != null && openFileDialog.FileNames.Length > 0)
                    {
                        vm.InputFileNames.AddRange(Array.ConvertAll(openFileDialog.FileNames, Path.GetFileName).Where(x => !vm.InputFileNames.Contains(x)));
                        vm.InputFiles = openFileDialog.FileNames;
                    }

                    var dlg = new Dialogs.GenerateCalibrationFileDialog { Owner = Application.Current.MainWindow, DataContext = vm };
                    var result = dlg.ShowDialog();

                    if (result == true)
                    {
                        // The dialog's view model supplies the path of the file it saved, and that
                        // file is parsed back to build its summary.
                        var fileInfo = new FileInfo(vm.SaveFilePath);

                        try
                        {
                            var chargeStates = await Task.Run(() => ParseCalibrationFiles(new List<string> { fileInfo.FullName }));

                            var calibrationFileSummary = GenerateCalibrationFileSummary(fileInfo, chargeStates);
                            CalibrationFileSummaries.Add(calibrationFileSummary);
                            // The new summary is selected and then the list is rebuilt. Because
                            // the selection is no longer null, the rebuild does not change it.
                            SelectedCalibrationFileSummary = calibrationFileSummary;

                            RefreshCommandAux();
                        }
                        catch (Exception ex)
                        {
                            // ParseCalibrationFiles reports its own parse errors, so this handler
                            // sees failures from building the summary.
                            MessageBox.Show("Error creating calibration file from: " + fileInfo.Name + ". " + ex.Message);
                         }
                    }
                }
                else
                {
                    // The output file is named from the first selected file's path.
                    var fileInfo = new FileInfo(openFileDialog.FileName);

                    var calibrationIons = new List<CalibrationChargeState>();

                    // Every file is still tried and each failure shows its own message, but a
                    // single failure stops generation for the whole selection.
                    var ionReadSuccess = true;

                    foreach (var fileName in openFileDialog.FileNames)
                    {
                        try
                        {
                            var dbAdmin = new SQLiteI2msDatabaseAdmin(fileName);
                            dbAdmin.UpdateIfNeeded();

                            var i2msReader = new SQLiteI2msReader(fileName);
                            // Ions from all selected files are pooled into one list before the
                            // per-charge check in GenerateCalibrationFile.
                            calibrationIons.AddRange(i2msReader.CreateCalibrationIons().ToArray());
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error creating calibration file from: " + fileName + ". " + ex.Message);
                            ionReadSuccess = false;
                        }
                    }

                    if(ionReadSuccess)
                    { GenerateCalibrationFile(openFileDialog.SafeFileNames, fileInfo, calibrationIons); }
                }
            }
        }

        private void GenerateCalibrationFile(string[] inputFileNames, FileInfo fileInfo, List<CalibrationChargeState> calibrationIons)
        {
            // Writes a file only when the utility reports a single ion per charge state. Otherwise
            // nothing is written and the input names are listed in an error box.
            if (_utilityService.OnlySingleCalibrationIonPerChargeState(calibrationIons))
            {
                var fileOutputInfo = _utilityService.GetCalibrationOutputFile(fileInfo.FullName);

                using (StreamWriter sw = new StreamWriter(fileOutputInfo.FullName))
                {
                    // Values are formatted with InvariantCulture, so a slope of 1.5 is written as
                    // 1.5 even under a culture that uses a decimal comma. This keeps the comma
                    // free as the column separator. Each row has a space before its first comma,
                    // for example "2 ,0.0123,0.0004".
                    sw.WriteLine("Charge,Slope,StandardDeviation");
                    foreach (var charge in calibrationIons)
                    {
                        sw.WriteLine($"{string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", charge.Charge)} ,{string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", charge.MeanSlope)},{string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", charge.StandardDeviation)}");
                    }
                }

                // The summary points at the written output file, not at the input database.
                var calibrationFileSummary = GenerateCalibrationFileSummary(fileOutputInfo, calibrationIons, fileOutputInfo.FullName);
                CalibrationFileSummaries.Add(calibrationFileSummary);
                SelectedCalibrationFileSummary = calibrationFileSummary;
            }
            else
            {
                MessageBox.Show($"The selected input file(s): {Environment.NewLine}{string.Join(",", inputFileNames)} contain multiple entries with the same charge. {Environment.NewLine}Please check your input file(s) to ensure there is only a single entry per charge.", "Multiple entries with same charge", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private CalibrationFileSummary GenerateCalibrationFileSummary(FileInfo fileInfo, ICollection<CalibrationChargeState> chargeStates)
        {
            // Uses the file's own full path as the summary path.
            return GenerateCalibrationFileSummary(fileInfo, chargeStates, fileInfo.FullName);
        }

        /// <summary>
        /// The display name comes from GetPrettyName relative to the calibration directory. The
        /// date is the file's last write time, read when this runs.
        /// </summary>
        private CalibrationFileSummary GenerateCalibrationFileSummary(FileInfo fileInfo, ICollection<CalibrationChargeState> calibrationIons, string newCalibrationFilePath)
        {
            var calibrationTabViewModel = _utilityService.GenerateCalibrationTabViewModel(calibrationIons);
            var name = _utilityService.GetPrettyName(fileInfo, Welveza.Oso.Properties.Settings.Default.CalibrationFileDirectory);

            return new CalibrationFileSummary(newCalibrationFilePath, name, fileInfo.LastWriteTime, calibrationTabViewModel);
        }

        /// <summary>
        /// Each file's failure is shown in a message box and skipped, so the result holds whatever
        /// parsed. It is empty if every file failed.
        /// </summary>
        private ICollection<CalibrationChargeState> ParseCalibrationFiles(ICollection<string> files)
        {
            ICollection<CalibrationChargeState> calibrationChargeStates = new List<CalibrationChargeState>();
            foreach (var file in files)
            {
                try
                {
                    var calibrationFile = new CalibrationFileParser().Parse(file, 25d);

                    foreach (var calibrationChargeState in calibrationFile.CalibrationChargeStates)
                    {
                        // Copies charge, mean slope and standard deviation into new objects,
                        // passing null as the fourth argument.
                        calibrationChargeStates.Add(new CalibrationChargeState(calibrationChargeState.Charge, calibrationChargeState.MeanSlope, calibrationChargeState.StandardDeviation, null));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error processing " + file + ". Please confirm that it is correctly formatted. " + ex.Message);
                }
            }

            return calibrationChargeStates;
        }

        public RelayCommand SelectCalibrationFileCommand { get; set; }

        /// <summary>
        /// Clears the mark on every summary, then sets it on the selection. A null
        /// SelectedCalibrationFileSummary throws NullReferenceException here.
        /// </summary>
        private void SelectCalibrationFileCommandAux()
        {
            foreach (var csum in CalibrationFileSummaries)
            {
                csum.IsSelectedCalibrationFile = false;
            }

            SelectedCalibrationFileSummary.IsSelectedCalibrationFile = true;
        }

        public RelayCommand OpenFolderCommand { get; set; }

        private void OpenFolderCommandAux()
        {
            // Starts Explorer on the configured calibration directory.
            Process.Start("explorer.exe", Welveza.Oso.Properties.Settings.Default.CalibrationFileDirectory);
        }

        #region Public Properties

        public const string CalibrationFileSummariesPropertyName = "CalibrationFileSummaries";
        private ObservableCollection<CalibrationFileSummary> _calibrationFileSummaries;

        /// <summary>
        /// InitializeAsync assigns a new collection here once. Refreshes reuse that same collection
        /// through Clear and Add, so bindings stay attached.
        /// </summary>
        public ObservableCollection<CalibrationFileSummary> CalibrationFileSummaries
        {
            get
            {
                return _calibrationFileSummaries;
            }
            set
            {
                if (_calibrationFileSummaries == value)
                {
                    return;
                }

                _calibrationFileSummaries = value;
                OnPropertyChanged(CalibrationFileSummariesPropertyName);
            }
        }

        public const string SelectedCalibrationFileSummaryPropertyName = "SelectedCalibrationFileSummary";
        private CalibrationFileSummary _selectedCalibrationFileSummary;

        public CalibrationFileSummary SelectedCalibrationFileSummary
        {
            get
            {
                return _selectedCalibrationFileSummary;
            }
            set
            {
                if (_selectedCalibrationFileSummary == value)
                {
                    return;
                }

                _selectedCalibrationFileSummary = value;
                OnPropertyChanged(SelectedCalibrationFileSummaryPropertyName);
            }
        }

        public const string IsInternalPropertyName = "IsInternal";
        private bool _isInternal;

        /// <summary>
        /// Set from App.GetIsInternal during InitializeAsync.
        /// </summary>
        public bool IsInternal
        {
            get
            {
                return _isInternal;
            }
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

        #endregion
    }
}
