/*
 * Serves as one shared helper for the application. It sets up document folders and lists the
 * parameter templates, calibration files and filter templates found there. It then turns the
 * chosen parameters into charge-data, charge-assigner and transient-processor objects. Parameter
 * sets come from JSON template files or database rows, are wrapped in ParameterGroup and
 * OptionsViewModel objects for editing, and are read back by GetSelectedParameters or
 * FindSelectedFromTypes to build processing objects. Creating the Service instance fills the
 * folder paths in Settings that the listing methods read. Static min and max charge bounds are
 * shared by all callers until ResetGlobalCharges clears them.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Welveza.I2MS;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Database;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.IO;
using Welveza.I2MS.Transients;
using Welveza.Json;
using Welveza.Oso.ViewModels;
using Welveza.SpectralViewing;
using Welveza.SpectralViewing.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Welveza.Tools;
using Welveza.Oso.Properties;

namespace Welveza.Oso;

public sealed class UtilityService
{
    /// <summary>
    /// Names shown for built-in entries. GetSelectedTemplateParameters and GetChargeData compare an
    /// incoming name against these to take the built-in path instead of reading a file.
    /// </summary>
    public static string DefaultParameterTemplateName = "Default";
    public static string DefaultCalibrationFileName = "Default";
    public static string DefaultFilterTemplateName = "None";
    /// <summary>
    /// Name of the calibration entry that makes GetChargeData bootstrap a coefficient from the
    /// current ions instead of reading a file.
    /// </summary>
    public const string DefaultAutoCalibrationFileName = "(Auto Calibration)";

    /// <summary>
    /// Group names for transient-processing rows. IsFlatBufferParameter accepts any of these three,
    /// so rows stored under older group names still map to the STORI processor.
    /// </summary>
    public static string FlatBufferProcessing = "FlatBufferProcessing";
    public static string TransientProcessor = "Transient Processor";
    public static string STORIProcessor = "STORI Processor";

    /// <summary>
    /// Charge-assignment group names. Type lookup matches them by substring, so overlaps matter:
    /// "Voting" is contained in both "Voting v3" and "Quick Voting", which is why those are tested
    /// first or excluded.
    /// </summary>
    public static string ChargeAssigner = "ChargeAssigner";
    public static string OriginalVoting = "Voting";
    public static string VotingV3 = "Voting v3";
    public static string QuickVoting = "Quick Voting";
    public static string CentralLimit = "Central Limit";
    public static string NoChargeAssigner = "Raw Charge Assigner";
    public static string KDE = "KDE";
    /// <summary>
    /// Two spellings are kept. Charge_Assignment holds the spaced text used as the UI group name
    /// and ChargeAssignment the unspaced one; both count as generic charge-assignment groups in
    /// lookups.
    /// </summary>
    public static string Charge_Assignment = "Charge Assignment";
    public static string ChargeAssignment = "ChargeAssignment";

    public static string Original = "Original";
    public static string Comparison = "Comparison";

    public static string ScanRange = "Scan Range";
    public static string ScanIonCount = "Scan Ion Count";
    public static string MZ = "m/z";

    public static string OriginalChargeAssignment = "Central";

    public static string BatchChargeAssignment = "Batch Charge Assignment";

    /// <summary>
    /// Read from the feature flag on every access, so a change to the flag is seen without
    /// rebuilding the service.
    /// </summary>
    public bool DisplayKilodaltons => FeatureManager.Instance["DisplayKilodaltons"].IsEnabled;

    /// <summary>
    /// Created on the first read of Service and kept for the rest of the process.
    /// </summary>
    private static UtilityService _service = null;
    /// <summary>
    /// Static charge bounds shared by every caller; null means no bound yet. SetStartCharge keeps
    /// the largest minimum and SetEndCharge keeps the smallest maximum.
    /// </summary>
    private static int? _minChargeState;
    private static int? _maxChargeState;

    /// <summary>
    /// Evaluated once, when the singleton is constructed. GenerateDefaultCalibrationFileSummary and
    /// GetChargeData call App.GetMaximumPossibleCharge again instead of using this field.
    /// </summary>
    public int MaxPossibleCharge = App.GetMaximumPossibleCharge();

    private UtilityService()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Each folder is created and seeded on first use, and its path is stored in Settings. The
        // listing methods and GetOutputFile read those paths.
        Settings.Default.ParameterTemplateDirectory = SetupKnownFolder("Templates");
        Settings.Default.CalibrationFileDirectory = SetupKnownFolder("CalibrationFiles");
        Settings.Default.FilterTemplateFileDirectory = SetupKnownFolder("FilterTemplates");
    }

    public static UtilityService Service
    {
        get
        {
            // Construction runs Initialize, so the first access also creates the document folders.
            _service ??= new UtilityService();
            return _service;
        }
    }

    public static string GetLogFilePath()
    {
        return Path.Combine(GetApplicationFolderPath(), "log.txt");
    }

    private static string GetFolderPath(string name)
    {
        return Path.Combine(GetApplicationFolderPath(), name);
    }
    public static string GetApplicationFolderPath()
    {
        // Built by string concatenation rather than Path.Combine, so the result always uses
        // backslash separators under the user's documents folder.
        return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\Welveza\STORIboard";
    }

    private static string SetupKnownFolder(string name)
    {
        string directory = GetFolderPath(name);

        // Seeding happens only when the folder is missing. An existing folder, even an empty one,
        // is returned untouched, so files already in it are never overwritten.
        if (!Directory.Exists(directory))
        {
            // Copy example templates to the directory only if the directory was just created.
            Directory.CreateDirectory(directory);

            // If templates folder doesn't exist in My Documents, copy it from Common Documents.
            string commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\Welveza\STORIboard\" + name;
            string commonDirectory = Path.Combine(commonPath);
            if (Directory.Exists(commonDirectory))
            {
                // Only the top level of the shared folder is copied; its subfolders are not. Copy
                // overwrites any file of the same name in the new folder.
                string[] files = Directory.GetFiles(commonDirectory);
                foreach (string file in files)
                {
                    File.Copy(file, Path.Combine(directory, Path.GetFileName(file)), true);
                }
            }
        }
        
        return directory;
    }

    /// <summary>
    /// Returns the built-in default first, then every JSON file under the template folder and its
    /// subfolders. Each file is named by its path relative to that folder, without the extension.
    /// </summary>
    public IEnumerable<ParameterTemplate> GetTemplateFiles()
    {
        // Default template.
        var parameterTemplates = new List<ParameterTemplate>()
        {
            GetDefaultParameterTemplate()
        };

        var files = GetExtensionFileInfos(Settings.Default.ParameterTemplateDirectory, "*.json");

        var addedFiles = new HashSet<string>();

        foreach (var fileInfo in files)
        {
            var prettyName = GetPrettyName(fileInfo, Settings.Default.ParameterTemplateDirectory);

            if (addedFiles.Contains(fileInfo.FullName))
                continue;
         
            parameterTemplates.Add(new ParameterTemplate(fileInfo.FullName, prettyName, fileInfo.LastWriteTime));
        }

        return parameterTemplates;
    }

    /// <summary>
    /// Built in memory from the small-species groups rather than read from a file, and passed true
    /// as the final ParameterTemplate argument.
    /// </summary>
    public ParameterTemplate GetDefaultParameterTemplate()
    {
        var parameterGroups = GetDefaultSmallSpeciesParameterGroups();
        
        var lastModified = new DateTime(2022, 2, 22);
        var template = new ParameterTemplate(DefaultParameterTemplateName, DefaultParameterTemplateName, lastModified, parameterGroups, true);
        return template;
    }

    public OptionsViewModel GetSelectedTemplateParameters(string selectedTemplate, Action<IList<ParametersBase>> overrideParameters = null)
    {
        var optionsViewModel = new OptionsViewModel();

        // A name equal to the default name and a path that no longer exists both fall back to a
        // fresh default set, so a deleted template file does not fail here.
        if (selectedTemplate == DefaultParameterTemplateName || !Path.Exists(selectedTemplate))
        {
            var parameterGroups = new List<ParameterGroup>();

            var transientProcessorParameters = new ParametersBase[]
            {
                new I2MS.Transients.StoriTransientProcessor.Parameters(){Name=STORIProcessor }
            };

            var chargeAssignmentParameters = new ParametersBase[]
            {
                new I2MS.ChargeAssignment.PingsVotingChargeAssignerV3.Parameters(){Name = VotingV3 }
            };

            // The callback sees each array before it is wrapped in groups, so any changes it makes
            // land in the displayed view models.
            if (overrideParameters != null)
            {
                overrideParameters(transientProcessorParameters);
                overrideParameters(chargeAssignmentParameters);
            }

            AddTransientProcessorParameters(parameterGroups, transientProcessorParameters);
            AddChargeAssignmentParameters(parameterGroups, chargeAssignmentParameters);

            optionsViewModel.ParameterGroups.AddRange(parameterGroups);

            return optionsViewModel;
        }

        var templateParametersFile = Path.Combine(selectedTemplate);

        IList<ParametersBase> parameters = null;
        try
        {
            // A null result returns null, and a JSON read error shows a message and also returns
            // null. Exceptions of any other type are not caught here.
            parameters = templateParametersFile.Deserialize();

            if (parameters == null)
                return null;
        }
        catch (JsonReaderException e)
        {
            MessageBox.Show("Error parsing: " + templateParametersFile + ". " + e.Message);
            return null;
        }

        // On the file path the callback receives the whole loaded list at once. On the default
        // path it is called once for each array.
        overrideParameters?.Invoke(parameters);

        // Migrates older files. An entry named as a transient processor but not of the STORI
        // parameter type is cloned into that type and appended, so the lookup below finds it.
        // SingleOrDefault throws if two such entries exist.
        var oldStoriProcessor = parameters.SingleOrDefault(x => !(x is StoriTransientProcessor.Parameters) && (x.Name == TransientProcessor || x.Name == STORIProcessor));
        if (oldStoriProcessor != null)
        {
            parameters.Add(oldStoriProcessor.CloneAsType<StoriTransientProcessor.Parameters>());
        }

        var bytesReaderParameters = parameters.GetParametersOfType<StoriBytesReader.Parameters>();
        var transientParameters = parameters.GetParametersOfType<StoriTransientProcessor.Parameters>();
        var pingParameters = parameters.GetParametersOfType<PingsVotingChargeAssigner.Parameters>();
        var originalChargeAssigningParameters = parameters.GetParametersOfType<OriginalChargeAssigner.Parameters>();
        var pingV3Parameters = parameters.GetParametersOfType<PingsVotingChargeAssignerV3.Parameters>();
        var batchParameters = parameters.GetParametersOfType<BatchChargeAssigner.Parameters>();
        var quickVoteParameters = parameters.GetParametersOfType<QuickVoteChargeAssigner.Parameters>();
        var noChargeAssignerParameters = parameters.GetParametersOfType<SingleIonChargeAssigner.Parameters>();

        if (bytesReaderParameters != null)
        {
            // The bytes-reader and transient groups are added only when the file holds them;
            // unlike charge assignment, no default is supplied for a missing one.
            optionsViewModel.AddGroup("Stori Bytes Reader", [bytesReaderParameters]);
        }

        if (transientParameters != null)
        {
            optionsViewModel.AddGroup(STORIProcessor, [transientParameters]);
        }


        // Loaded assigners are added first, in a fixed order, then a fresh default for each kind
        // the file lacked. Each of the five kinds adds exactly one entry, so the group always
        // lists five choices.
        var chargeAssignerParameters = new List<ParametersBase>();
        if (pingParameters != null)
        {
            chargeAssignerParameters.Add(pingParameters);
        }

        if (originalChargeAssigningParameters != null)
        {
            chargeAssignerParameters.Add(originalChargeAssigningParameters);
        }

        if (pingV3Parameters != null)
        {
            chargeAssignerParameters.Add(pingV3Parameters);
        }

        if (quickVoteParameters != null)
        {
            chargeAssignerParameters.Add(quickVoteParameters);
        }

        if (noChargeAssignerParameters != null)
        {
            chargeAssignerParameters.Add(noChargeAssignerParameters);
        }

        if (pingParameters == null)
        {
            chargeAssignerParameters.Add(new PingsVotingChargeAssigner.Parameters() { Name = OriginalVoting });
        }

        if (originalChargeAssigningParameters == null)
        {
            chargeAssignerParameters.Add(new OriginalChargeAssigner.Parameters() { Name = CentralLimit });
        }

        if (pingV3Parameters == null)
        {
            chargeAssignerParameters.Add(new PingsVotingChargeAssignerV3.Parameters() { Name = VotingV3 });
        }

        if (quickVoteParameters == null)
        {
            chargeAssignerParameters.Add(new QuickVoteChargeAssigner.Parameters() { Name = QuickVoting });
        }

        if (noChargeAssignerParameters == null)
        {
            chargeAssignerParameters.Add(new SingleIonChargeAssigner.Parameters() { Name = NoChargeAssigner });
        }

        if (chargeAssignerParameters.Count > 0)
        {
            optionsViewModel.AddGroup(Charge_Assignment, chargeAssignerParameters, true);

        }

        // Batch settings get their own group and appear only when the file holds them; no default
        // is created.
        if (batchParameters != null)
        {
            optionsViewModel.AddGroup(BatchChargeAssignment, [batchParameters]);
        }

        return optionsViewModel;
    }

    /// <summary>
    /// Same shape as the default groups, but the raw single-ion assigner is the only
    /// charge-assignment choice.
    /// </summary>
    public IList<ParameterGroup> GetNoChargeAssignerParameterGroups()
    {
        var parameterGroups = new List<ParameterGroup>();

        var transientProcessorParameters = new ParametersBase[]
        {
            new I2MS.Transients.StoriTransientProcessor.Parameters(){Name = STORIProcessor}
        };
        var chargeAssignmentParameters = new ParametersBase[]
        {
            new I2MS.ChargeAssignment.SingleIonChargeAssigner.Parameters(){Name = NoChargeAssigner},
        };

        AddTransientProcessorParameters(parameterGroups, transientProcessorParameters);
        AddChargeAssignmentParameters(parameterGroups, chargeAssignmentParameters);

        return parameterGroups;
    }

    public IList<ParameterGroup> GetDefaultSmallSpeciesParameterGroups()
    {
        var parameterGroups = new List<ParameterGroup>();

        var transientProcessorParameters = new ParametersBase[]
        {
            new I2MS.Transients.StoriTransientProcessor.Parameters(){Name = STORIProcessor}
        };
        var chargeAssignmentParameters = new ParametersBase[]
        {
            new I2MS.ChargeAssignment.PingsVotingChargeAssignerV3.Parameters() {Name = VotingV3 }
        };

        AddTransientProcessorParameters(parameterGroups, transientProcessorParameters);
        AddChargeAssignmentParameters(parameterGroups, chargeAssignmentParameters);

        return parameterGroups;
    }

    /// <summary>
    /// Differs from the small-species set in two ways: it turns on FcCorrection, and it uses the
    /// central-limit assigner with its averaged-ion count and m/z tolerance both set to 50.
    /// </summary>
    public IList<ParameterGroup> GetDefaultLargeSpeciesParameterGroups()
    {
        var parameterGroups = new List<ParameterGroup>();

        var parametersBase = new I2MS.Transients.StoriTransientProcessor.Parameters() { Name = STORIProcessor };
        parametersBase.SetParameter(I2MS.Transients.StoriTransientProcessor.Parameters.FcCorrection, true, true);

        AddTransientProcessorParameters(parameterGroups, new ParametersBase[] { parametersBase });

        var oldChargeAssigner = new OriginalChargeAssigner.Parameters() { Name = CentralLimit };
        oldChargeAssigner.SetParameter(OriginalChargeAssigner.Parameters.NumberOfAveragedIons, 50d, true);
        oldChargeAssigner.SetParameter(OriginalChargeAssigner.Parameters.MzTolerance, 50d, true);

        AddChargeAssignmentParameters(parameterGroups, new ParametersBase[] { oldChargeAssigner });

        return parameterGroups;
    }

    /// <summary>
    /// For every checked entry, the values edited in its view model are written back into the
    /// wrapped ParametersBase, which is then returned. The objects are changed in place, not
    /// copied, and keep group order, then collection order.
    /// </summary>
    public List<ParametersBase> GetSelectedParameters(ICollection<ParameterGroup> parameterGroups)
    {
        var parameters = new List<ParametersBase>();

        foreach (var parameterGroup in parameterGroups)
        {
            foreach (var parametersBase in parameterGroup.ParameterCollection)
            {
                if (parametersBase.IsChecked)
                {
                    UpdateProcessorParameters(parametersBase.ParametersBase, parametersBase.Parameters);
                    parameters.Add(parametersBase.ParametersBase);
                }
            }
        }

        return parameters;
    }

    /// <summary>
    /// This function updates any ParametersBase options that need to be updated from a ViewModel
    /// </summary>
    private void UpdateProcessorParameters(ParametersBase originalPamameters, IEnumerable<OsoParameter> osoParameters)
    {
        foreach (var param in osoParameters)
        {
            // Values are applied by name in the order of the view model's list, so a later entry
            // with the same name overrides an earlier one.
            originalPamameters.SetParameter(param.Name, param.Value, true);
        }
    }

    public void AddTransientProcessorParameters(List<ParameterGroup> parameterGroups, ParametersBase[] parametersBases)
    {
        AddParameterGroups(STORIProcessor, parameterGroups, parametersBases, false);
    }

    public void AddChargeAssignmentParameters(List<ParameterGroup> parameterGroups, ParametersBase[] parametersBases)
    {
        AddParameterGroups(Charge_Assignment, parameterGroups, parametersBases, true);
    }

    /// <summary>
    /// Builds one group, wraps each parameter set in a view model, links its selection back to the
    /// group, then appends the group to the caller's list.
    /// </summary>
    private void AddParameterGroups(string name, List<ParameterGroup> parameterGroups, ParametersBase[] parametersBases, bool isChargeAssignment)
    {
        var container = new ObservableCollection<ParametersBaseViewModel>();
        var group = new ParameterGroup()
        {
            Name = name,
            ParameterCollection = container,
            IsChargeAssignment = isChargeAssignment,
        };

        foreach (var parametersBase in parametersBases)
        {
            var baseViewModel = new ParametersBaseViewModel(group, parametersBase);

            // Keeps group.SelectedParameters pointing at whichever entry was checked last;
            // unchecking an entry does not clear it.
            baseViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsChecked" && (s as ParametersBaseViewModel).IsChecked)
                {
                    group.SelectedParameters = s as ParametersBaseViewModel;
                }
            };

            container.Add(baseViewModel);
        }

        // The first entry is checked only after every handler is attached, so its change
        // notification reaches the handler that records the group's selection. An empty array
        // leaves nothing checked but still adds the group.
        if (container.Count > 0)
        {
            container.First().IsChecked = true;
        }

        parameterGroups.Add(group);
    }

    /// <summary>
    /// Lists the built-in default, then the auto-calibration entry when requested, then every CSV
    /// file under the calibration folder and its subfolders.
    /// </summary>
    public IEnumerable<CalibrationFileSummary> GetCalibrationFiles(bool includeAutoCalibration = true)
    {
        var calibrationFiles = new List<CalibrationFileSummary>() { GenerateDefaultCalibrationFileSummary() };
        if (includeAutoCalibration)
        {
            calibrationFiles.Add(GenerateAutoCalOnTheFlySummary());
        }
        
        var files = GetExtensionFileInfos(Settings.Default.CalibrationFileDirectory, "*.csv");
        var addedFiles = new HashSet<string>();

        foreach (var fileInfo in files)
        {
            var prettyName = GetPrettyName(fileInfo, Settings.Default.CalibrationFileDirectory);

            if (addedFiles.Contains(fileInfo.FullName))
                continue;
            calibrationFiles.Add(new CalibrationFileSummary(fileInfo.FullName, prettyName, fileInfo.LastWriteTime));
        }

        return calibrationFiles;
    }

    public CalibrationFileSummary GenerateDefaultCalibrationFileSummary()
    {
        var coefficient = GetDefaultCoefficient();
        var calibrationIons = new List<CalibrationChargeState>();
        // Builds one calibration point per charge, from 1 up to the maximum charge. With the
        // coefficient 50000, charge 3 gets 150000 and 150000 / 25 = 6000.
        for (var i = 1; i <= App.GetMaximumPossibleCharge(); i++)
        {
            calibrationIons.Add(new CalibrationChargeState(i, i * coefficient, (i * coefficient) / 25.0, null));
        }

        // Slope is the coefficient itself and RSquared is 1, since every point lies exactly on the
        // line through zero.
        var calibrationFile = new CalibrationFileSummary(DefaultCalibrationFileName, DefaultCalibrationFileName, new DateTime(2022, 2, 22),
            GenerateCalibrationTabViewModel(calibrationIons))
        {
            Slope = coefficient,
            RSquared = 1
        };

        // The default is marked selected when no calibration file is saved in settings, or when
        // the saved name is the default name.
        if (string.IsNullOrWhiteSpace(Settings.Default.CalibrationFile) ||
            Settings.Default.CalibrationFile == DefaultCalibrationFileName)
        {
            calibrationFile.IsSelectedCalibrationFile = true;
        }

        return calibrationFile;
    }

    private CalibrationFileSummary GenerateAutoCalOnTheFlySummary()
    {
        // FullPath is empty; GetChargeData recognizes this entry by its name alone.
        var calibrationFile = new CalibrationFileSummary(fullPath: "", name: DefaultAutoCalibrationFileName , lastUpdate: DateTime.Now);
        return calibrationFile;
    }

    public static double GetDefaultCoefficient()
    {
        return 50000;
    }

    /// <summary>
    /// Empty chart collections and viewport managers are assigned before CreateCalibrationPlot is
    /// called with the ions.
    /// </summary>
    public CalibrationTabViewModel GenerateCalibrationTabViewModel(ICollection<CalibrationChargeState> calibrationIons)
    {
        var calibrationTabViewModel = new CalibrationTabViewModel()
        {
            CalibrationRenderableSeries = new ObservableCollection<SciChart.Charting.Model.ChartSeries.IRenderableSeriesViewModel>(),
            CalibrationViewportManager = new SciChart.Charting.ViewportManagers.DefaultViewportManager(),
            AutocalibrationViewportManager = new SciChart.Charting.ViewportManagers.DefaultViewportManager(),
            AutocalibrationRenderableSeries = new ObservableCollection<SciChart.Charting.Model.ChartSeries.IRenderableSeriesViewModel>(),
            AutocalibrationAnnotations = new ObservableCollection<SciChart.Charting.Model.ChartSeries.IAnnotationViewModel>()
        };
        
        calibrationTabViewModel.CreateCalibrationPlot(calibrationIons);

        return calibrationTabViewModel;
    }


    /// <summary>
    /// The "None" entry always comes first and is passed true. JSON files under the filter folder
    /// and its subfolders follow it.
    /// </summary>
    public IEnumerable<FilterTemplateSummary> GetFilterTemplates()
    {
        var filterTemplates = new List<FilterTemplateSummary>()
        {
            new FilterTemplateSummary("None", "None", DateTime.Now,true),
        };

        var files = GetExtensionFileInfos(Settings.Default.FilterTemplateFileDirectory, "*.json");

        var addedFiles = new HashSet<string>();

        foreach (var fileInfo in files)
        {
            var prettyName = GetPrettyName(fileInfo, Settings.Default.FilterTemplateFileDirectory);

            if (addedFiles.Contains(fileInfo.FullName))
                continue;
            filterTemplates.Add(new FilterTemplateSummary(fileInfo.FullName, prettyName, fileInfo.LastWriteTime,false));
        }

        return filterTemplates;
    }

    /// <summary>
    /// Returns fresh parameters that carry the canonical group name for the given type. Any other
    /// type, batch parameters included, throws.
    /// </summary>
    public ParametersBase GetChargeAssignerParameters(Type type)
    {
        if (type == typeof(PingsVotingChargeAssigner.Parameters))
        {
            return new PingsVotingChargeAssigner.Parameters(){Name = OriginalVoting};
        }

        if (type == typeof(OriginalChargeAssigner.Parameters))
        {
            return new OriginalChargeAssigner.Parameters(){Name = CentralLimit};
        }

        if (type == typeof(PingsVotingChargeAssignerV3.Parameters))
        {
            return new PingsVotingChargeAssignerV3.Parameters() { Name = VotingV3 };
        }

        if (type == typeof(QuickVoteChargeAssigner.Parameters))
        {
            return new QuickVoteChargeAssigner.Parameters(){ Name = QuickVoting };
        }

        if (type == typeof(SingleIonChargeAssigner.Parameters))
        {
            return new SingleIonChargeAssigner.Parameters(){ Name = NoChargeAssigner };
        }


        throw new Exception("Couldn't find parameters for charge assignment.");
    }

    /// <summary>
    /// Each key and value of the parameter set becomes one row under groupName.
    /// </summary>
    public void LoadParameters(SQLiteI2msLoader loader, string groupName, ParametersBase parameters)
    {
        loader.LoadParameters(parameters.GetAllParameters().Select(x => new I2msParameter(groupName, x.Key, x.Value)));
    }

    /// <summary>
    /// Picks one of three sources by the summary's name: the fixed default coefficient, a
    /// coefficient bootstrapped from the supplied ions, or a parsed calibration file. When a loader
    /// is given, every branch records the resulting calibration summary in it.
    /// </summary>
    public IChargeData GetChargeData(CalibrationFileSummary calibrationFileSummary, ISingleIon[] singleIons, SQLiteI2msLoader sQLiteI2msLoader = null, Action<string> log = null)
    {
        IChargeData chargeData;
        var maxCharge = App.GetMaximumPossibleCharge();
        // An empty name is treated as the default, so a summary without a name never reaches the
        // file parser.
        if (string.IsNullOrEmpty(calibrationFileSummary.Name) || calibrationFileSummary.Name == DefaultCalibrationFileName)
        {
            log?.Invoke("Info: Creating charge data using default coefficient");
            chargeData = AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(GetDefaultCoefficient(), maxCharge);
            sQLiteI2msLoader?.LoadCalibrationSummary(chargeData);
        }
        else if (calibrationFileSummary.Name == DefaultAutoCalibrationFileName)
        {
            log?.Invoke("Info: Creating charge data using auto calibration on the fly");

            // Only this branch needs the ions; the other two accept null.
            if (singleIons == null)
            {
                throw new Exception("Can't run autocalibration without ions.");
            }

            var autocalibration = new Autocalibration(GetDefaultCoefficient());

            // The bootstrap result is reduced to one coefficient, which then feeds the same
            // fixed-ratio builder that the default branch uses.
            var result = autocalibration.BootStrap(singleIons, 0.75, 1.33,  2.5e-3);
            var coefficient = Autocalibration.FindCoefficient(result);
            chargeData = AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(coefficient, maxCharge);
            
            sQLiteI2msLoader?.LoadCalibrationSummary(chargeData);
        }
        else
        {
            log?.Invoke($"Info: Creating charge data with {calibrationFileSummary.Name}");
            var calibrationFileParser = new CalibrationFileParser();
            // The file is read from FullPath, not Name. Charges absent from the file are filled by
            // Gaussian interpolation up to the maximum possible charge.
            var empData = calibrationFileParser.Parse(calibrationFileSummary.FullPath);
            chargeData = EmpiricalChargeData.CreateFromChargeStates(empData.CalibrationChargeStates);
            chargeData = GaussianInterpolatedChargeData.InterpolateMissingCharges(chargeData, maxCharge);
            sQLiteI2msLoader?.LoadCalibrationSummary(chargeData);
        }

        return chargeData;
    }

    /// <summary>
    /// Finds the selected entry among the five single-assigner types, plus any selected batch
    /// settings, then defers to the overload below.
    /// </summary>
    public IChargeAssigner GetChargeAssigner(OptionsViewModel optionsViewModel, IChargeData chargeData, ThresholdAggregator agg, ParallelOptions po, SQLiteI2msLoader loader = null)
    {
        var chargeAssignerParameters = optionsViewModel.FindSelectedFromTypes(typeof(I2MS.ChargeAssignment.PingsVotingChargeAssigner.Parameters), typeof(I2MS.ChargeAssignment.OriginalChargeAssigner.Parameters), typeof(I2MS.ChargeAssignment.PingsVotingChargeAssignerV3.Parameters), typeof(I2MS.ChargeAssignment.QuickVoteChargeAssigner.Parameters), typeof(I2MS.ChargeAssignment.SingleIonChargeAssigner.Parameters));
        var batchAssignerParameters = optionsViewModel.FindSelectedFromType<I2MS.ChargeAssignment.BatchChargeAssigner.Parameters>();

        return GetChargeAssigner(chargeAssignerParameters, batchAssignerParameters, chargeData, agg, po, loader);
    }

    /// <summary>
    /// chargeAssignerParameters must not be null. When a loader is given, the parameters are
    /// recorded first, under their own name or under "ChargeAssigner" when the name is empty.
    /// </summary>
    public IChargeAssigner GetChargeAssigner(ParametersBase chargeAssignerParameters, BatchChargeAssigner.Parameters batchAssignerParameters, IChargeData chargeData, ThresholdAggregator agg, ParallelOptions po, SQLiteI2msLoader loader = null)
    {
        if (loader != null)
        {
            if (!string.IsNullOrEmpty(chargeAssignerParameters.Name))
            {
                LoadParameters(loader, chargeAssignerParameters.Name, chargeAssignerParameters);
            }
            else
            {
                LoadParameters(loader, ChargeAssigner, chargeAssignerParameters);
            }
        }

        IChargeAssigner chargeAssigner;
        // Parameter types are tested in a fixed order with as-casts. The first match decides the
        // assigner, and a type that matches none of them throws.
        var votingParameters = (chargeAssignerParameters as I2MS.ChargeAssignment.PingsVotingChargeAssigner.Parameters);
        if (votingParameters != null)
        {
            chargeAssigner = new PingsVotingChargeAssigner(chargeData, votingParameters, po, agg);
        }
        else
        {
            var originalParameters =
                    chargeAssignerParameters as OriginalChargeAssigner.Parameters;
            if (originalParameters != null)
            {
                var multiSampleChargeFinder = new MultiSampleChargeFinder(chargeData);
                chargeAssigner = new OriginalChargeAssigner(originalParameters, multiSampleChargeFinder, agg);
            }
            else
            {
                var votingV3Parameters = (chargeAssignerParameters as PingsVotingChargeAssignerV3.Parameters);
                if (votingV3Parameters != null)
                {
                    chargeAssigner = new PingsVotingChargeAssignerV3(chargeData, votingV3Parameters, po, agg);
                }
                else
                {
                    var quickVoteParameters = (chargeAssignerParameters as QuickVoteChargeAssigner.Parameters);
                    if (quickVoteParameters != null)
                    {
                        chargeAssigner = new QuickVoteChargeAssigner(chargeData, quickVoteParameters, po, agg);
                    }
                    else if (chargeAssignerParameters is SingleIonChargeAssigner.Parameters singleIonParameters)
                    {
                        // The single-ion assigner is built only from a Bayesian charge finder over
                        // the charge data; the values in its parameter set are not passed to it.
                        chargeAssigner = new SingleIonChargeAssigner(new BayesianChargeFinder(chargeData));
                    }
                    else
                    {
                        throw new Exception("Couldn't find parameters for charge assignment.");
                    }
                }
            }
        }

        // Batch settings wrap whichever assigner was built above, so the batch assigner delegates
        // to it.
        if (batchAssignerParameters != null)
        {
            chargeAssigner = new BatchChargeAssigner(batchAssignerParameters, chargeAssigner);
        }

        return chargeAssigner;
    }

    /// <summary>
    /// Records the selected STORI parameters the same way GetChargeAssigner does, falling back to
    /// the "FlatBufferProcessing" group name when the name is empty.
    /// </summary>
    public async Task<StoriTransientProcessor> GetTransientProcessor(OptionsViewModel optionsViewModel, ThresholdAggregator agg, SQLiteI2msLoader loader = null)
    {
        var transientParameters = optionsViewModel.FindSelectedFromTypes(typeof(I2MS.Transients.StoriTransientProcessor.Parameters));

        if (loader != null)
        {
            if (!string.IsNullOrEmpty(transientParameters.Name))
            {
                LoadParameters(loader, transientParameters.Name, transientParameters);
            }
            else
            {
                LoadParameters(loader, FlatBufferProcessing, transientParameters);
            }
        }

        if (transientParameters is I2MS.Transients.StoriTransientProcessor.Parameters storiParameters)
        {

            // The matrix is built on the thread pool, so the calling thread stays free while it is
            // computed. The processor is created only after it completes.
            var matrix = await Task.Run(() => I2MS.Transients.StoriTransientProcessor.BuildMatrix(storiParameters));
            return new I2MS.Transients.StoriTransientProcessor(storiParameters, matrix, agg);
        }

        throw new Exception("Couldn't find parameters for stori processing.");
    }

    /// <summary>
    /// Directories, ".storx" archives and ".raw" files each get their own provider, and any other
    /// extension throws. The extension is lower-cased first, so ".RAW" also works.
    /// File.GetAttributes throws for a path that does not exist.
    /// </summary>
    public IStoriBytesProvider GetStoriBytesProvider(string filePath)
    {
        if ((File.GetAttributes(filePath) & FileAttributes.Directory) == FileAttributes.Directory)
        {
            return FlatBufferProvider.CreateFromDirectory(new DirectoryInfo(filePath));
        }

        var extension = Path.GetExtension(filePath)?.ToLower();

        switch (extension)
        {
            case ".storx":
                {
                    return FlatBufferProvider.CreateFromArchive(new FileInfo(filePath));
                }
            case ".raw":
                {
                    return FlatBufferProvider.CreateFromRawFile(new FileInfo(filePath));
                }
            default:
                throw new Exception("Unknown file extension: '" + extension + "'");
        }
    }

    /// <summary>
    /// Strips the base folder plus one separator, then the extension. For base "D:\Data" and file
    /// "D:\Data\sub\a.json", removing 8 characters gives "sub\a.json" and removing 5 more gives
    /// "sub\a". The file must lie under the base path, and the base must have no trailing
    /// separator.
    /// </summary>
    public string GetPrettyName(FileInfo fileInfo, string baseDirectoryPath)
    {
        var extension = Path.GetExtension(fileInfo.FullName);
        var extensionLength = extension.Length;
        var prettyName = fileInfo.FullName.Remove(0, baseDirectoryPath.Length + 1);
        var prettyNameWithoutExtension = prettyName.Remove(prettyName.Length - extensionLength, extensionLength);
        return prettyNameWithoutExtension;
    }


    /// <summary>
    /// Searches all subfolders, and the pattern ignores case, so "*.json" also matches ".JSON"
    /// files.
    /// </summary>
    public FileInfo[] GetExtensionFileInfos(string directoryPath, string extension)
    {
        var directoryInfo = new DirectoryInfo(directoryPath);

        var options = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            MatchCasing = MatchCasing.CaseInsensitive,
        };

        return directoryInfo.GetFiles(extension, options);
    }

    public FileInfo GetParametersOutputFile(string inputPath)
    {
        return GetOutputFile(inputPath, Settings.Default.ParameterTemplateDirectory, ".json");
    }

    public FileInfo GetCalibrationOutputFile(string inputPath)
    {
        return GetOutputFile(inputPath, Settings.Default.CalibrationFileDirectory, ".csv");
    }


    /// <summary>
    /// These filters are deferred LINQ queries, so the group-name test runs only when the result is
    /// enumerated.
    /// </summary>
    public IEnumerable<I2MS.Database.II2msParameter> GetTransientParameters(
        IEnumerable<I2MS.Database.II2msParameter> i2msParameters)
    {
        return from x in i2msParameters
               where IsFlatBufferParameter(x.GroupName)
               select x;
    }

    public IEnumerable<I2MS.Database.II2msParameter> GetPingChargeAssignmentParameters(IEnumerable<I2MS.Database.II2msParameter> i2msParameters)
    {
        return from x in i2msParameters
               where IsOldPingParameter(x.GroupName)
               select x;
    }

    public IEnumerable<I2MS.Database.II2msParameter> GetPingV3ChargeAssignmentParameters(
        IEnumerable<I2MS.Database.II2msParameter> i2msParameters)
    {
        return from x in i2msParameters
               where IsV3Parameter(x.GroupName)
               select x;
    }

    public IEnumerable<I2MS.Database.II2msParameter> GetOriginalChargeAssignmentParameters(IEnumerable<I2MS.Database.II2msParameter> i2msParameters)
    {
        return from x in i2msParameters
               where IsOriginalChargeAssignmentParameter(x.GroupName)
               select x;
    }

    public IEnumerable<I2MS.Database.II2msParameter> GetAllChargeAssignmentParameters(IEnumerable<I2MS.Database.II2msParameter> i2msParameters)
    {
        return from x in i2msParameters
               where IsChargeAssignmentParameter(x.GroupName)
               select x;
    }

    public bool IsFlatBufferParameter(string groupName)
    {
        return groupName == FlatBufferProcessing || groupName == TransientProcessor ||
               groupName == STORIProcessor;
    }

    /// <summary>
    /// Any group containing "Ping" counts, plus an exact "Voting"; "Voting v3" and "Quick Voting"
    /// do not match here.
    /// </summary>
    public bool IsOldPingParameter(string groupName)
    {
        return groupName.Contains("Ping") ||
               groupName == OriginalVoting;
    }

    public bool IsV3Parameter(string groupName)
    {
        return groupName == VotingV3;
    }

    public bool IsOriginalChargeAssignmentParameter(string groupName)
    {
        return groupName == CentralLimit;
    }

    /// <summary>
    /// Matches any generic group name, any specific assigner name, or any group containing "Ping".
    /// </summary>
    public bool IsChargeAssignmentParameter(string groupName)
    {
        return groupName.Contains("Ping") || groupName == Charge_Assignment ||
               groupName == ChargeAssignment || groupName == ChargeAssigner ||
               groupName == OriginalVoting || groupName == VotingV3 ||
               groupName == CentralLimit || groupName == QuickVoting || groupName == NoChargeAssigner;
    }

    /// <summary>
    /// A type resolved as SingleIonChargeAssigner.Parameters is built with the stored values
    /// applied.
    /// </summary>
    public ParametersBase GetChargeAssignmentParameters(string groupName, IEnumerable<I2MS.Database.II2msParameter> chargeAssignerParameters)
    {
        // The V3, central-limit and quick-vote builders take their Name from the first row, so an
        // empty row sequence throws from First().
        Type type = GetChargeAssignerType(groupName, chargeAssignerParameters);

        if (type == typeof(PingsVotingChargeAssignerV3.Parameters))
        {
            return GetPingV3Parameters(chargeAssignerParameters);
        }
        if (type == typeof(PingsVotingChargeAssigner.Parameters))
        {
            return GetPingParameters(chargeAssignerParameters);
        }
        if (type == typeof(OriginalChargeAssigner.Parameters))
        {
            return GetOriginalParameters(chargeAssignerParameters);
        }
        if (type == typeof(QuickVoteChargeAssigner.Parameters))
        {
            return GetQuickVoteParameters(chargeAssignerParameters);
        }
        if (type == typeof(SingleIonChargeAssigner.Parameters))
        {
            var singleIonParameters = GetChargeAssignerParameters(type);
            foreach (var param in chargeAssignerParameters)
            {
                singleIonParameters.SetParameter(param.Name, param.Value, true);
            }
            return singleIonParameters;
        }
        
        throw new Exception("Couldn't find type for charge assignment.");
    }

    public OriginalChargeAssigner.Parameters GetOriginalParameters(
        IEnumerable<I2MS.Database.II2msParameter> readerOriginalChargeAssignmentParameters)
    {
        var oldChargeAssignerParams = new OriginalChargeAssigner.Parameters()
        {
            Name = readerOriginalChargeAssignmentParameters.First().GroupName
        };

        foreach (var param in readerOriginalChargeAssignmentParameters)
        {
            oldChargeAssignerParams.SetParameter(param.Name, param.Value, true);
        }

        return oldChargeAssignerParams;
    }

    /// <summary>
    /// Unlike the other builders, this one always uses the name "Voting", whatever the rows' group
    /// name. An empty sequence yields default values.
    /// </summary>
    public PingsVotingChargeAssigner.Parameters GetPingParameters(IEnumerable<I2MS.Database.II2msParameter> pingChargeAssignmentParameters)
    {
        var chargeAssigner = new PingsVotingChargeAssigner.Parameters()
        {
            Name = OriginalVoting
        };

        foreach (var param in pingChargeAssignmentParameters)
        {
            chargeAssigner.SetParameter(param.Name, param.Value, true);
        }

        return chargeAssigner;
    }

    public PingsVotingChargeAssignerV3.Parameters GetPingV3Parameters(
        IEnumerable<I2MS.Database.II2msParameter> readerPingV3ChargeAssignmentParameters)
    {
        var pingV3Parameters = new PingsVotingChargeAssignerV3.Parameters()
        {
            Name = readerPingV3ChargeAssignmentParameters.First().GroupName
        };

        foreach (var param in readerPingV3ChargeAssignmentParameters)
        {
            pingV3Parameters.SetParameter(param.Name, param.Value, true);
        }

        return pingV3Parameters;
    }

    public QuickVoteChargeAssigner.Parameters GetQuickVoteParameters(IEnumerable<I2MS.Database.II2msParameter> readerQuickVoteChargeAssignmentParameters)
    {
        var quickVoteParameters = new QuickVoteChargeAssigner.Parameters() { Name = readerQuickVoteChargeAssignmentParameters.First().GroupName };

        foreach (var param in readerQuickVoteChargeAssignmentParameters)
        {
            quickVoteParameters.SetParameter(param.Name, param.Value, true);
        }

        return quickVoteParameters;
    }

    /// <summary>
    /// Returns to the caller at the first await, so the caller can neither wait for the export nor
    /// catch its errors. The surface is only checked for null; the chart view model performs the
    /// export.
    /// </summary>
    public async void ExportPng(ChartViewModel chart, SciChart.Charting.Visuals.SciChartSurface surface, bool includeBackground)
    {
        if (surface == null) return;
        await chart.ExportChart(false, !includeBackground, includeBackground);
    }

    public async void ExportPng(SciChart.Charting.Visuals.SciChartSurface surface, bool includeBackground)
    {
        if (surface == null) return;
        await SpectralViewingUtility.ExportSciChartSurface(surface, includeBackground, null, null);
    }

    /// <summary>
    /// Appends "_copy" until the name is free. For input "run.raw", with "run.json" and
    /// "run_copy.json" already present, the result is "run_copy_copy.json".
    /// </summary>
    private FileInfo GetOutputFile(string inputPath, string defaultDirectory, string extension)
    {
        var outputFile = new FileInfo(Path.Combine(defaultDirectory, Path.GetFileNameWithoutExtension(inputPath) + extension));

        while (File.Exists(outputFile.FullName))
        {
            outputFile = new FileInfo(Path.Combine(defaultDirectory, Path.GetFileNameWithoutExtension(outputFile.FullName) + "_copy" + extension));
        }

        return outputFile;
    }

    /// <summary>
    /// Sets the key on the selected STORI processor parameters in place and returns that same
    /// object.
    /// </summary>
    internal ParametersBase UpdateOptionsViewModel(OptionsViewModel optionsViewModel, string key, double value)
    {
        var i2msParameterRow = optionsViewModel.FindSelectedFromTypes(typeof(I2MS.Transients.StoriTransientProcessor.Parameters));
        i2msParameterRow.SetParameter(key, value, true);

        return i2msParameterRow;
    }

    /// <summary>
    /// Only entries whose exact runtime type equals type are changed; subclasses are skipped. The
    /// whole list is written back even when nothing matched.
    /// </summary>
    internal void AddParameter(string parametersFile, Type type, string key, object value)
    {
        var parameters = parametersFile.Deserialize();
        foreach (var parameter in parameters)
        {
            if (parameter.GetType() == type)
            {
                parameter.SetParameter(key, value, true);
            }
        }

        WriteParametersFile(parametersFile, parameters);
    }

    /// <summary>
    /// The file is written first and then rewritten twice on disk, so both the "TopDown.I2MS" and
    /// "Welveza.I2MS" namespaces end up as "TopDown.Cadmium". The order matters only for the
    /// final text. A failure between the writes leaves a partly renamed file.
    /// </summary>
    internal static void WriteParametersFile(string parametersFile, IList<ParametersBase> parameters)
    {
        parametersFile.Serialize(parameters);

        RenameNamespace(parametersFile, "TopDown.I2MS", "TopDown.Cadmium");
        RenameNamespace(parametersFile, "Welveza.I2MS", "TopDown.Cadmium");
    }

    /// <summary>
    /// Reads the whole file into memory and replaces every case-sensitive occurrence before writing
    /// the text back.
    /// </summary>
    internal static void RenameNamespace(string parametersFile, string original, string updated)
    {
        var text = File.ReadAllText(parametersFile);
        text = text.Replace(original, updated);
        File.WriteAllText(parametersFile, text);
    }

    /// <summary>
    /// Returns false at the first repeated charge; an empty list returns true.
    /// </summary>
    internal bool OnlySingleCalibrationIonPerChargeState(List<CalibrationChargeState> calibrationIons)
    {
        var seenCharges = new HashSet<int>();
        foreach (var ion in calibrationIons)
        {
            if (seenCharges.Contains(ion.Charge))
                return false;

            seenCharges.Add(ion.Charge);
        }

        return true;
    }

    /// <summary>
    /// A group name containing a specific assigner name is resolved from the name alone. For
    /// generic names the stored parameter names decide, tested in this order: "NChargeRounds" means
    /// V3, then "ZWidth" means the older voting assigner, then "NumberOfAveragedIons" means central
    /// limit.
    /// </summary>
    internal Type GetChargeAssignerType(string groupName, IEnumerable<I2MS.Database.II2msParameter> chargeAssignerParameters)
    {
        if (groupName.Contains(VotingV3) || groupName.Contains(OriginalVoting) || groupName.Contains(CentralLimit) || groupName.Contains(QuickVoting) || groupName.Contains(NoChargeAssigner))
        {
            return GetChargeAssignerType(groupName);
        }
        if (groupName.Contains(ChargeAssigner) || groupName.Contains(ChargeAssignment) || groupName.Contains(Charge_Assignment))
        {
            if (chargeAssignerParameters.Where(x => x.Name == "NChargeRounds").Any(x => true))
            {
                return typeof(PingsVotingChargeAssignerV3.Parameters);
            }
            if (chargeAssignerParameters.Where(x => x.Name == "ZWidth").Any(x => true))
            {
                return typeof(PingsVotingChargeAssigner.Parameters);
            }
            if (chargeAssignerParameters.Where(x => x.Name == "NumberOfAveragedIons").Any(x => true))
            {
                return typeof(OriginalChargeAssigner.Parameters);
            }
            throw new Exception("Couldn't find type for charge assignment.");
        }
        throw new Exception("Couldn't find type for charge assignment.");
    }

    /// <summary>
    /// Order matters because the names overlap. "Voting v3" is tested before "Voting", and "Voting"
    /// is skipped when "Quick Voting" is present, so "Quick Voting" falls through to its own check.
    /// </summary>
    internal Type GetChargeAssignerType(string groupName)
    {
        if (groupName.Contains(VotingV3))
        {
            return typeof(PingsVotingChargeAssignerV3.Parameters);
        }
        if (groupName.Contains(OriginalVoting) && !groupName.Contains(QuickVoting))
        {
            return typeof(PingsVotingChargeAssigner.Parameters);
        }
        if (groupName.Contains(CentralLimit))
        {
            return typeof(OriginalChargeAssigner.Parameters);
        }
        if (groupName.Contains(QuickVoting))
        {
            return typeof(QuickVoteChargeAssigner.Parameters);
        }
        if (groupName.Contains(NoChargeAssigner))
        {
            return typeof(SingleIonChargeAssigner.Parameters);
        }
        throw new Exception("Couldn't find type for charge assignment.");
    }

    /// <summary>
    /// Fits y = a·x by least squares, where x is the charge and y the mean slope. For charges 1 and
    /// 2 with slopes 50 and 100, a = (1·50 + 2·100) / (1 + 4) = 50.
    /// </summary>
    internal static double? GetCalibrationCoefficient(ICollection<CalibrationChargeState> calibrationIons)
    {
        if (calibrationIons.Count == 0)
            return null;

        var x = new List<double>();
        var y = new List<double>();

        foreach (var ion in calibrationIons.OrderBy(x => x.Charge))
        {
            x.Add(ion.Charge);
            y.Add(ion.MeanSlope);
        }

        // The single basis function x => x forces the line through zero, and element 0 of the
        // result is its only coefficient.
        var coefficient = MathNet.Numerics.Fit.LinearCombination(x.ToArray(), y.ToArray(),
            x => x)[0];

        return coefficient;
    }

    /// <summary>
    /// Sets the static bound outright, unlike SetStartCharge, which keeps only a larger minimum.
    /// </summary>
    internal void UpdateGlobalMinCharge(int minCharge)
    {
        _minChargeState = minCharge;
    }

    internal void UpdateGlobalMaxCharge(int maxCharge)
    {
        _maxChargeState = maxCharge;
    }

    /// <summary>
    /// Keeps the largest minimum seen so far. Starting empty, calls with 3, 5 and 2 return 3, 5 and
    /// 5. A stored int.MinValue or int.MaxValue counts as unset and is replaced.
    /// </summary>
    internal int SetStartCharge(int minCharge)
    {
        if (_minChargeState == null || minCharge > _minChargeState || _minChargeState == int.MinValue || _minChargeState == int.MaxValue)
        {
            _minChargeState = minCharge;
        }
        return (int)_minChargeState;
    }

    /// <summary>
    /// Mirrors SetStartCharge but keeps the smallest maximum. Starting empty, calls with 40, 30 and
    /// 50 return 40, 30 and 30.
    /// </summary>
    internal int SetEndCharge(int maxCharge)
    {
        if (_maxChargeState is null || maxCharge < _maxChargeState || _maxChargeState == int.MinValue || _maxChargeState == int.MaxValue)
        {
            _maxChargeState = maxCharge;
        }
        return (int)_maxChargeState;
    }

    /// <summary>
    /// Highlights when the global minimum is above this item's minimum. When no bound is set, the
    /// lifted comparison is false and the plain colors are used.
    /// </summary>
    internal SolidColorBrush GetStartChargeForeground(int minCharge)
    {
        return _minChargeState > minCharge
            ? new SolidColorBrush(Colors.White)
            : new SolidColorBrush(Colors.Black);
    }

    internal SolidColorBrush GetStartChargeBackground(int minCharge)
    {
        return _minChargeState > minCharge
            ? new SolidColorBrush(App.GetColor("DefaultColorScheme75"))
            : new SolidColorBrush(Colors.White);
    }

    /// <summary>
    /// Highlights when the global maximum is below this item's maximum; a null bound again gives
    /// the plain colors.
    /// </summary>
    internal SolidColorBrush GetEndChargeForeground(int maxCharge)
    {
        return _maxChargeState < maxCharge
            ? new SolidColorBrush(Colors.White)
            : new SolidColorBrush(Colors.Black);
    }

    internal SolidColorBrush GetEndChargeBackground(int maxCharge)
    {
        return _maxChargeState < maxCharge
            ? new SolidColorBrush(App.GetColor("DefaultColorScheme75"))
            : new SolidColorBrush(Colors.White);
    }

    internal FilterTemplate DeserializeFilterTemplate(string filename)
    {
        // The file is opened outside the try block, so a missing or locked file throws to the
        // caller. Only reading and deserializing failures show a message and return null.
        using var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
        // The custom binder decides which type each type name in the JSON may become. Auto writes
        // and reads type names only where the runtime type differs from the declared one.
        var settings = new JsonSerializerSettings()
        {
            SerializationBinder = new UnknownFilterTemplateNamespaceBinder(),
            Formatting = Formatting.Indented,
            TypeNameHandling = TypeNameHandling.Auto,
        };
        using var r = new StreamReader(fileStream);

        try
        {
            return JsonConvert.DeserializeObject<FilterTemplate>(r.ReadToEnd(), settings);
        }
        catch (Exception e)
        {
            MessageBox.Show("Error deserializing filter template: " + filename + ". " + e.Message);
            return null;
        }
    }

    internal static void SerializeFilterTemplate(string filterTemplatePath, FilterTemplate filter)
    {
        var settings = new JsonSerializerSettings {Formatting = Formatting.Indented, TypeNameHandling = TypeNameHandling.Auto};
        {
            // FileMode.Create replaces any existing content.
            using var fileStream = new FileStream(filterTemplatePath, FileMode.Create, FileAccess.ReadWrite);
            using var w = new StreamWriter(fileStream);
            var json = JsonConvert.SerializeObject(filter, settings);
            w.Write(json);
            // Closing the writer flushes the JSON and releases the file before RenameNamespace
            // reopens it. Without this, the rewrite would see unflushed content or be refused
            // access while the writer still holds the file.
            w.Close();
            RenameNamespace(filterTemplatePath, "TopDown.I2MS", "TopDown.Cadmium");
            RenameNamespace(filterTemplatePath, "Welveza.I2MS", "TopDown.Cadmium");
        }
    }

    internal void ResetGlobalCharges()
    {
        _minChargeState = null;
        _maxChargeState = null;
    }

    /// <summary>
    /// The data shape saved in filter template files. The public parameterless constructor lets
    /// Json.NET create the object before filling its properties.
    /// </summary>
    public class FilterTemplate
    {
        public List<IStoriGroupFilter> StoriGroupFilters { get; set; }
        public ScanFilter ScanFilter { get; set; }
        public MzFilter MzFilter { get; set; }
        public List<IFilterViewModel> FilterViewModels { get; set; }

	    public FilterTemplate() {}
    }

    /// <summary>
    /// Placeholder target for any type name the binder rejects.
    /// </summary>
    private class UnknownFilterTemplateNamespace {}

    private sealed class UnknownFilterTemplateNamespaceBinder : ISerializationBinder
    {
        private static readonly HashSet<Assembly> FilterTemplateAssemblies = new HashSet<Assembly>
        {
            typeof(FilterTemplate).Assembly,
            typeof(IStoriGroupFilter).Assembly,
            typeof(ScanFilter).Assembly,
            typeof(MzFilter).Assembly,
            typeof(IFilterViewModel).Assembly,
        };

        /// <summary>
        /// Arrays are judged by their element type. A generic type passes only when its own
        /// assembly and all of its type arguments pass, so a core-library List&lt;T&gt; fails the
        /// assembly test whatever its argument.
        /// </summary>
        private static bool IsFilterTemplateType(Type type)
        {
            if (type.IsArray)
                return IsFilterTemplateType(type.GetElementType());

            return FilterTemplateAssemblies.Contains(type.Assembly)
                && (!type.IsGenericType || type.GetGenericArguments().All(IsFilterTemplateType));
        }

        /// <summary>
        /// Writes full assembly and type names; SerializeFilterTemplate later rewrites them on disk
        /// along with the rest of the text.
        /// </summary>
        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = serializedType.Assembly.FullName;
            typeName = serializedType.FullName;
        }

        /// <summary>
        /// Maps a type name read from a filter template to a runtime type. Names under
        /// "TopDown.Cadmium" are redirected to "Welveza.I2MS", because templates are written
        /// with that namespace swapped in. Any name that does not resolve, or that resolves outside
        /// the listed assemblies, binds to UnknownFilterTemplateNamespace, so TypeNameHandling.Auto
        /// can only create types from those assemblies.
        /// </summary>
        public Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName == "TopDown.Cadmium")
            {
                assemblyName = "Welveza.I2MS";
                typeName = typeName.Replace("TopDown.Cadmium", "Welveza.I2MS");
            }
            
            // Type.GetType returns null for a name it cannot resolve, and that case also lands on
            // the placeholder.
            var resultType = Type.GetType($"{typeName}, {assemblyName}");
            if (resultType == null || !IsFilterTemplateType(resultType))
                return typeof(UnknownFilterTemplateNamespace);
            return resultType;
        }
    }

    /// <summary>
    /// Brushes come from the shared service instance and sizes from the heatmap view model.
    /// </summary>
    public void GetStrokeFillSize(HeatmapTabViewModel viewModel, out SolidColorBrush stroke, out SolidColorBrush fill, out float xSize, out float ySize)
    {
        Service.GetStrokeFill(out stroke, out fill);
        xSize = viewModel.GetHeatmapXSize();
        ySize = viewModel.GetHeatmapYSize();
    }

    public void GetStrokeFill(out SolidColorBrush stroke, out SolidColorBrush fill)
    {
        // The stroke is the opaque main color; the fill is the light variant at 20 percent
        // opacity.
        stroke = new SolidColorBrush(App.GetColor("MainColor")) { Opacity = 1 };
        fill = new SolidColorBrush(App.GetColor("MainColorLight")) { Opacity = 0.2 };
    }

    /// <summary>
    /// Only creates the polygon with the given brushes and a one-unit stroke; nothing is added to a
    /// chart here.
    /// </summary>
    public SciChart.Charting.DrawingTools.TradingAnnotations.PolygonAnnotation GenerateNewPolygonAnnotation(SolidColorBrush stroke, SolidColorBrush fill)
    {
        return new SciChart.Charting.DrawingTools.TradingAnnotations.PolygonAnnotation
        {
            BasePointsCount = 100,
            Stroke = stroke,
            StrokeThickness = 1,
            Fill = fill
        };
    }

    /// <summary>
    /// Gathers the initial base points of every polygon, converted to float, and adds one box per
    /// point in order of X. Points from different polygons are mixed together in that ordering.
    /// </summary>
    public void AddBoxAnnotations(SciChart.Charting.Visuals.Annotations.AnnotationCollection annotations, SolidColorBrush stroke, float xSize, float ySize, List<SciChart.Charting.DrawingTools.TradingAnnotations.PolygonAnnotation> polygonAnnotations)
    {
        var pointList = new List<System.Drawing.PointF>();
        foreach (var polygon in polygonAnnotations)
        {
            foreach (var basePoint in polygon.InitialBasePoints)
            {
                pointList.Add(new System.Drawing.PointF(Convert.ToSingle(basePoint.X), Convert.ToSingle(basePoint.Y)));
            }
        }

        foreach (var point in pointList.OrderBy(p => p.X))
        {
            annotations.Add(GenerateBoxAnnotation(stroke, xSize, ySize, new SciChart.Charting.DrawingTools.TradingAnnotations.Models.ComparablePoint(Convert.ToSingle(point.X), Convert.ToSingle(point.Y))));
        }
    }

    /// <summary>
    /// The box spans the base point plus and minus the sizes. Base (10, 20) with xSize 1 and ySize
    /// 2 gives X from 9 to 11 and Y from 18 to 22. The stroke brush fills the box background.
    /// </summary>
    private SciChart.Charting.Visuals.Annotations.BoxAnnotation GenerateBoxAnnotation(SolidColorBrush stroke, float xSize, float ySize, SciChart.Charting.DrawingTools.TradingAnnotations.Models.ComparablePoint basePoint)
    {
        var annotation = new SciChart.Charting.Visuals.Annotations.BoxAnnotation();
        annotation.Background = stroke;
        var point1 = new SciChart.Charting.DrawingTools.TradingAnnotations.Models.ComparablePoint(Convert.ToSingle(basePoint.X) - xSize, Convert.ToSingle(basePoint.Y) - ySize);
        var point2 = new SciChart.Charting.DrawingTools.TradingAnnotations.Models.ComparablePoint(Convert.ToSingle(basePoint.X) + xSize, Convert.ToSingle(basePoint.Y) + ySize);
        annotation.X1 = point1.X;
        annotation.X2 = point2.X;
        annotation.Y1 = point1.Y;
        annotation.Y2 = point2.Y;
        annotation.CornerRadius = new CornerRadius(50);
        return annotation;
    }
}
