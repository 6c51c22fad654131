/*
 * Backs a window that lists parameter templates stored as .json files in the configured template
 * directory, lets the user mark one as the active template, and creates or edits templates through
 * OptionsDialog. Each create path builds parameter groups from built-in defaults, from a chosen
 * .dmt database, or from an existing file, shows them in the dialog where needed, and writes the
 * chosen values with UtilityService.WriteParametersFile. UpdateTemplateSummaries is the shared
 * last step: it rebuilds TemplateSummaries from disk and resets the selection flags and
 * SelectedParameterTemplate. The active choice is kept in Settings.Default.ParameterTemplate,
 * which selecting or renaming a template updates.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using log4net;
using Microsoft.Win32;
using Welveza.I2MS;
using Welveza.I2MS.Database;
using Welveza.I2MS.Database.I2MS;
using Welveza.Oso.Dialogs;
using Welveza.Oso.Properties;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Welveza.Oso.ViewModels;

public class ProcessingTemplateManagerViewModel : ObservableObject
{
    /// <summary>
    /// Set from App in Initialize before any list building; every command and
    /// UpdateTemplateSummaries call through it.
    /// </summary>
    private UtilityService _utilityService;

    public ProcessingTemplateManagerViewModel()
    {
        Initialize();
        InitializeCommands();
    }

    private void Initialize()
    {
        _utilityService = App.GetUtilityService();
        // The collection has to exist before UpdateTemplateSummaries runs, because that method
        // clears and refills it rather than assigning a new one.
        TemplateSummaries = new ObservableCollection<ParameterTemplate>();

        // Prefers the saved active template path; a blank or whitespace setting falls back to the
        // default template's name.
        if (!string.IsNullOrWhiteSpace(Settings.Default.ParameterTemplate))
            UpdateTemplateSummaries(Settings.Default.ParameterTemplate);
        else
            UpdateTemplateSummaries(UtilityService.DefaultParameterTemplateName);
    }

    private void InitializeCommands()
    {
        RefreshCommand = new RelayCommand(RefreshCommandAux);
        OpenCreateTemplateFromI2MSCommand = new RelayCommand(OpenCreateTemplateFromI2MSCommandAux);
        OpenCreateNewHighMassTemplateCommand = new RelayCommand(OpenCreateNewHighMassTemplateCommandAux);
        OpenCreateNewLowMassTemplateCommand = new RelayCommand(OpenCreateNewLowMassTemplateCommandAux);
        OpenCreateNewNoChargeAssignerTemplateCommand = new RelayCommand(OpenCreateNewNoChargeAssignerTemplateCommandAux);
        OpenFolderCommand = new RelayCommand(OpenFolderCommandAux);
        SelectTemplateCommand = new RelayCommand(SelectTemplateCommandAux);
        EditTemplateCommand = new RelayCommand(EditTemplateCommandAux);
    }

    #region Commands

    public RelayCommand OpenFolderCommand { get; set; }

    private void OpenFolderCommandAux()
    {
        // Files added or removed in that folder show up in the list only after it is rebuilt, for
        // example through RefreshCommand.
        Process.Start("explorer.exe", Settings.Default.ParameterTemplateDirectory);
    }

    public RelayCommand OpenCreateTemplateFromI2MSCommand { get; set; }

    private void OpenCreateTemplateFromI2MSCommandAux()
    {
        // Multiselect is enabled, but only FileName, the first chosen file, is read below.
        OpenFileDialog openFileDialog = new()
        {
            Multiselect = true,
            InitialDirectory = Settings.Default.DefaultWorkingDirectory,
            DefaultExt = ".dmt",
            Filter = @"Direct Mass Technology file|*.dmt|I2MS file|*.dmt"
        };
        var result = openFileDialog.ShowDialog();
        // ShowDialog returns a nullable bool; cancel or closing gives false or null, so nothing is
        // written.
        if (result != true) return;
        // The same FullName is later handed to UpdateTemplateSummaries so the new entry can become
        // the highlighted row.
        var outputFile = _utilityService.GetParametersOutputFile(openFileDialog.FileName);
        var parameterGroups = GenerateI2msParameterGroups(openFileDialog.FileName);
        // No dialog is shown on this path, so the written file holds the values as read from the
        // database.
        var selectedParametersByGroup = _utilityService.GetSelectedParameters(parameterGroups);
        UtilityService.WriteParametersFile(outputFile.FullName, selectedParametersByGroup);
        UpdateTemplateSummaries(outputFile.FullName);
    }

    /// <summary>
    /// Turns the parameters stored in an I2MS database file into parameter groups: one
    /// transient-processor group, then at most one charge-assignment entry chosen by which kinds of
    /// charge parameters the file holds.
    /// </summary>
    private IList<ParameterGroup> GenerateI2msParameterGroups(string filepath)
    {
        var parameterGroups = new List<ParameterGroup>();

        // UpdateIfNeeded runs on the file before a reader is opened over the same path.
        var admin = new SQLiteI2msDatabaseAdmin(filepath);
        admin.UpdateIfNeeded();
        var reader = new SQLiteI2msReader(filepath);
        var i2msParameters = reader.CreateI2msParameters();

        // The flat list is split into four subsets by kind; only whether each is empty decides the
        // branch below.
        var readerTransientParameters = _utilityService.GetTransientParameters(i2msParameters);
        var readerCharge1PingParameters = _utilityService.GetPingChargeAssignmentParameters(i2msParameters);
        var readerCharge1PingV3Parameters = _utilityService.GetPingV3ChargeAssignmentParameters(i2msParameters);
        var readerCharge1ChargeAssignmentOriginalParameters = _utilityService.GetOriginalChargeAssignmentParameters(i2msParameters);

        // Transient parameters are always added; GetTransientProcessorParameters calls First on
        // them, so a file with no transient parameters throws InvalidOperationException here.
        _utilityService.AddTransientProcessorParameters(parameterGroups, [GetTransientProcessorParameters(readerTransientParameters)]);

        // Branches run from the most kinds present to the fewest. For example, a file with ping
        // and original parameters but no V3 ones falls into the second branch. The ping subset is
        // only tested with Any and is never converted itself. When none of the three subsets has
        // entries, no charge-assignment entry is added.
        if (readerCharge1PingParameters.Any() &&
            readerCharge1ChargeAssignmentOriginalParameters.Any() &&
            readerCharge1PingV3Parameters.Any())
        {
            var originalParameters = _utilityService.GetOriginalParameters(readerCharge1ChargeAssignmentOriginalParameters);
            var pingV3Parameters = _utilityService.GetPingV3Parameters(readerCharge1PingV3Parameters);
            _utilityService.AddChargeAssignmentParameters(parameterGroups, [originalParameters, pingV3Parameters]);
        }
        else if (readerCharge1PingParameters.Any() &&
                 readerCharge1ChargeAssignmentOriginalParameters.Any())
        {
            var originalParameters = _utilityService.GetOriginalParameters(readerCharge1ChargeAssignmentOriginalParameters);
            // With no stored V3 parameters, a V3 set is created with only its Name set, so its
            // other values are that type's defaults; here it is passed before the original set.
            var pingV3Parameters = new Welveza.I2MS.ChargeAssignment.PingsVotingChargeAssignerV3.Parameters() { Name = UtilityService.VotingV3 };
            _utilityService.AddChargeAssignmentParameters(parameterGroups, [pingV3Parameters, originalParameters]);
        }
        else if (readerCharge1PingParameters.Any() &&
                 readerCharge1PingV3Parameters.Any())
        {
            // Ping and V3 without original parameters give only the stored V3 set.
            var pingV3Parameters = _utilityService.GetPingV3Parameters(readerCharge1PingV3Parameters);
            _utilityService.AddChargeAssignmentParameters(parameterGroups, [pingV3Parameters]);
        }
        else if (readerCharge1ChargeAssignmentOriginalParameters.Any() &&
                 readerCharge1PingV3Parameters.Any())
        {
            // Same result as the first branch; it is reached when no ping parameters are present.
            var originalParameters = _utilityService.GetOriginalParameters(readerCharge1ChargeAssignmentOriginalParameters);
            var pingV3Parameters = _utilityService.GetPingV3Parameters(readerCharge1PingV3Parameters);
            _utilityService.AddChargeAssignmentParameters(parameterGroups, [originalParameters, pingV3Parameters]);
        }
        else if (readerCharge1PingParameters.Any())
        {
            // Ping parameters alone yield a V3 set carrying only its Name, as in the second branch
            // but with no original set.
            var pingV3Parameters = new Welveza.I2MS.ChargeAssignment.PingsVotingChargeAssignerV3.Parameters() { Name = UtilityService.VotingV3 };
            _utilityService.AddChargeAssignmentParameters(parameterGroups, [pingV3Parameters]);
        }
        else if (readerCharge1ChargeAssignmentOriginalParameters.Any())
        {
            var originalParameters = _utilityService.GetOriginalParameters(readerCharge1ChargeAssignmentOriginalParameters);
            _utilityService.AddChargeAssignmentParameters(parameterGroups, [originalParameters]);
        }
        else if (readerCharge1PingV3Parameters.Any())
        {
            var pingV3Parameters = _utilityService.GetPingV3Parameters(readerCharge1PingV3Parameters);
            _utilityService.AddChargeAssignmentParameters(parameterGroups, [pingV3Parameters]);
        }


        return parameterGroups;
    }

    /// <summary>
    /// Names the new set after the first entry's GroupName and then copies every name/value pair
    /// onto it in sequence order, so for a repeated name the later value is applied last.
    /// </summary>
    private static Welveza.I2MS.Transients.StoriTransientProcessor.Parameters GetTransientProcessorParameters(IEnumerable<II2msParameter> readerTransientParameters)
    {
        var processingParameters = new Welveza.I2MS.Transients.StoriTransientProcessor.Parameters() { Name = readerTransientParameters.First().GroupName };
        foreach (var dto in readerTransientParameters)
            processingParameters.SetParameter(dto.Name, dto.Value, true);
        return processingParameters;
    }

    public RelayCommand OpenCreateNewNoChargeAssignerTemplateCommand { get; set; }
    /// <summary>
    /// Loads the no-charge-assigner default groups into a dialog whose file name can be edited,
    /// then saves the choices.
    /// </summary>
    private void OpenCreateNewNoChargeAssignerTemplateCommandAux()
    {
        OptionsViewModel vm = new OptionsViewModel() { CanEditFileName = true };
        vm.ParameterGroups.AddRange(_utilityService.GetNoChargeAssignerParameterGroups());
        OptionsDialog w = new()
        {
            DataContext = vm,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize,
        };
        // A cancelled dialog leaves the template directory untouched.
        if (w.ShowDialog() != true) return;

        // The typed name plus .json becomes the file name; for example, Filename "peptides" gives
        // peptides.json inside ParameterTemplateDirectory.
        var paramFilepath = Path.Combine(Settings.Default.ParameterTemplateDirectory, $"{vm.Filename}.json");
        var selectedParametersByGroup = _utilityService.GetSelectedParameters(vm.ParameterGroups);

        UtilityService.WriteParametersFile(paramFilepath, selectedParametersByGroup);
        UpdateTemplateSummaries(paramFilepath);
    }

    public RelayCommand OpenCreateNewLowMassTemplateCommand { get; set; }
    private void OpenCreateNewLowMassTemplateCommandAux()
    {
        OpenCreateNewTemplate(true);
    }

    public RelayCommand OpenCreateNewHighMassTemplateCommand { get; set; }
    private void OpenCreateNewHighMassTemplateCommandAux()
    {
        OpenCreateNewTemplate(false);
    }

    /// <summary>
    /// Shared by the low- and high-mass commands: true loads the small-species defaults and false
    /// the large-species ones. The dialog, save and refresh steps match the no-charge-assigner
    /// flow.
    /// </summary>
    private void OpenCreateNewTemplate(bool IsSmallSpecies)
    {
        OptionsViewModel vm = new OptionsViewModel() { CanEditFileName = true };
        if (IsSmallSpecies)
            vm.ParameterGroups.AddRange(_utilityService.GetDefaultSmallSpeciesParameterGroups());
        else
            vm.ParameterGroups.AddRange(_utilityService.GetDefaultLargeSpeciesParameterGroups());
        OptionsDialog w = new()
        {
            DataContext = vm,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize,
        };
        if (w.ShowDialog() != true) return;

        var paramFilepath = Path.Combine(Settings.Default.ParameterTemplateDirectory, $"{vm.Filename}.json");
        var selectedParametersByGroup = _utilityService.GetSelectedParameters(vm.ParameterGroups);

        UtilityService.WriteParametersFile(paramFilepath, selectedParametersByGroup);
        UpdateTemplateSummaries(paramFilepath);
    }

    public RelayCommand RefreshCommand { get; set; }
    private void RefreshCommandAux()
    {
        RefreshTemplateFileList();
    }


    /// <summary>
    /// Passes the default template's name as the path to highlight, so after a refresh
    /// SelectedParameterTemplate is the entry whose FullPath equals that name, or null if none
    /// does; the IsSelectedTemplate flags still follow the saved setting.
    /// </summary>
    private async void RefreshTemplateFileList()
    {
        UpdateTemplateSummaries(UtilityService.DefaultParameterTemplateName);
    }

    public RelayCommand SelectTemplateCommand { get; set; }
    private void SelectTemplateCommandAux()
    {
        // Needs a highlighted row; with none, SelectedParameterTemplate is null and nothing changes.
        if (SelectedParameterTemplate is null) return;
        // Clears every flag first so only one entry is marked. The setting written below is what
        // UpdateTemplateSummaries compares with each file's FullName on the next rebuild.
        foreach (var parameterTemplate in TemplateSummaries)
            parameterTemplate.IsSelectedTemplate = false;
        SelectedParameterTemplate.IsSelectedTemplate = true;
        Settings.Default.ParameterTemplate = SelectedParameterTemplate.FullPath;
    }

    public RelayCommand EditTemplateCommand { get; set; }
    private void EditTemplateCommandAux()
    {
        // Path.Combine with a single argument returns it unchanged, so filepath is simply the
        // selected template's FullPath.
        var filepath = Path.Combine(SelectedParameterTemplate.FullPath);
        // Guards against the list being older than the directory, since files can be removed
        // outside the program after the last rebuild.
        if (!File.Exists(filepath))
        {
            MessageBox.Show($"{filepath} does not exist. Please refresh table, or check templates directory");
            return;
        }

        // A null result stops the edit without any message.
        var vm = _utilityService.GetSelectedTemplateParameters(SelectedParameterTemplate.FullPath);
        if (vm is null) return;
        vm.CanEditFileName = false;
        // A usable template needs at least two groups, transient processing and charge assignment;
        // UpdateTemplateSummaries leaves such files out of the list for the same reason.
        if (vm.ParameterGroups.Count < 2)
        {
            MessageBox.Show($"Error {SelectedParameterTemplate.FullPath} does not contain transient processing and charge assignment parameters.");
            return;
        }
        // Seeding Filename with the shown Name is what lets the comparison after the dialog detect
        // a rename.
        vm.Filename = SelectedParameterTemplate.Name;
        OptionsDialog w = new()
        {
            DataContext = vm,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize,
        };
        if (w.ShowDialog() == true)
        {
            var parameters = _utilityService.GetSelectedParameters(vm.ParameterGroups);
            // The old file is deleted after the new one is written, so a rename does not leave
            // the old copy behind.
            var oldFilepath = filepath;
            // A renamed template is written to the old file's directory. If it was the active one,
            // the setting moves to the new path so the next rebuild still marks it active.
            if (vm.Filename != SelectedParameterTemplate.Name)
            {
                filepath = Path.Combine(Path.GetDirectoryName(SelectedParameterTemplate.FullPath), $"{vm.Filename}.json");
                if (SelectedParameterTemplate.FullPath == Settings.Default.ParameterTemplate)
                    Settings.Default.ParameterTemplate = filepath;
            }
            UtilityService.WriteParametersFile(filepath, parameters);
            // The case-insensitive check treats a case-only rename, such as a.json to A.json, as
            // the same path; otherwise deleting the old path would remove the file just written.
            if (!string.Equals(oldFilepath, filepath, StringComparison.OrdinalIgnoreCase))
                File.Delete(oldFilepath);
            UpdateTemplateSummaries(filepath);
        }
    }

    /// <summary>
    /// Rebuilds the list from disk: the built-in default always comes first, then each .json file
    /// in the template directory that loads and has at least two groups. IsSelectedTemplate marks
    /// the file whose FullName equals the saved setting, or the default when none matches.
    /// </summary>
    private void UpdateTemplateSummaries(string selectedTemplatePath)
    {
        TemplateSummaries.Clear();
        var defaultParameterTemplate = _utilityService.GetDefaultParameterTemplate();
        TemplateSummaries.Add(defaultParameterTemplate);
        ParameterTemplate selectedTemplate = null;
        var hasSelectedTemplate = false;
        // The default entry is added before the directory is read, so the list is never empty even
        // with no valid files.
        var filenames = _utilityService.GetExtensionFileInfos(Settings.Default.ParameterTemplateDirectory, "*.json");

        foreach (var filename in filenames)
        {
            var vm = _utilityService.GetSelectedTemplateParameters(filename.FullName);
            if (vm == null) continue;

            // Each invalid file raises its own message box on every rebuild; for example, two bad
            // files give two boxes each refresh.
            if (vm.ParameterGroups.Count < 2)
            {
                MessageBox.Show($"Error {filename.FullName} does not contain transient processing and charge assignment parameters.");
                continue;
            }

            // The display name is worked out relative to the template directory.
            var prettyName = _utilityService.GetPrettyName(filename, Settings.Default.ParameterTemplateDirectory);
            selectedTemplate = new ParameterTemplate(filename.FullName, prettyName, filename.LastWriteTime, vm.ParameterGroups);
            // This is an exact, case-sensitive string match against the saved setting, so a path
            // that differs only in case leaves the default marked.
            if (filename.FullName == Settings.Default.ParameterTemplate)
            {
                hasSelectedTemplate = true;
                selectedTemplate.IsSelectedTemplate = true;
                defaultParameterTemplate.IsSelectedTemplate = false;
            }

            TemplateSummaries.Add(selectedTemplate);
        }
        // The passed path decides only which row becomes SelectedParameterTemplate; the active
        // mark comes from the setting. For example, after a new file is created while another file
        // template is active, the new file is highlighted and the other file stays marked. If the
        // default is active, the highlight goes to the default instead.
        if (hasSelectedTemplate)
            SelectedParameterTemplate = TemplateSummaries.FirstOrDefault(x => x.FullPath == selectedTemplatePath);
        else
        {
            defaultParameterTemplate.IsSelectedTemplate = true;
            SelectedParameterTemplate = TemplateSummaries.FirstOrDefault(x => x.FullPath == UtilityService.DefaultParameterTemplateName);
        }

    }

    #endregion

    /// <summary>
    /// The setter raises PropertyChanged only when a different instance is assigned; the class
    /// itself only changes this collection's contents, which raise CollectionChanged.
    /// </summary>
    public const string TemplateSummariesPropertyName = nameof(TemplateSummaries);
    private ObservableCollection<ParameterTemplate> _templateSummaries;
    public ObservableCollection<ParameterTemplate> TemplateSummaries
    {
        get => _templateSummaries;
        set
        {
            if (_templateSummaries == value)
                return;
            _templateSummaries = value;
            OnPropertyChanged(TemplateSummariesPropertyName);
        }
    }

    public const string SelectedParameterTemplatePropertyName = nameof(SelectedParameterTemplate);
    private ParameterTemplate _selectedParameterTemplate;
    /// <summary>
    /// Holds the highlighted row; SelectTemplateCommand and EditTemplateCommand both act on it, and
    /// UpdateTemplateSummaries resets it on each rebuild.
    /// </summary>
    public ParameterTemplate SelectedParameterTemplate
    {
        get => _selectedParameterTemplate;
        set
        {
            if (_selectedParameterTemplate == value)
                return;
            _selectedParameterTemplate = value;
            OnPropertyChanged(SelectedParameterTemplatePropertyName);
        }
    }

    public const string SelectedParametersPropertyName = nameof(SelectedParameters);
    private ParametersBaseViewModel _selectedParameters;
    public ParametersBaseViewModel SelectedParameters
    {
        get => _selectedParameters;
        set
        {
            if (_selectedParameters == value)
                return;
            _selectedParameters = value;
            OnPropertyChanged(SelectedParametersPropertyName);
        }
    }
}
