/*
 * Main window view model: it opens .dmt and .i2ms result files, launches the processing, batch,
 * real-time and on-the-fly dialogs, and holds the charge-range filter that every result tab
 * follows. Opening a file goes through ProcessDatabaseFile, which closes any loaded file, builds a
 * database reader on a worker thread and passes it to WholeFileProvider. Ion sets arrive as an
 * IonsResetMessage, which IonsResetHandler caches and scans for minimum and maximum charge. Edits
 * to StartCharge or EndCharge come back through the class's own PropertyChanged handler into
 * ManualPropertyChanged, which refilters the cached ions and broadcasts new ion and
 * threshold-aggregate messages. The _initialFileLoad and IsRealTimeUpdating flags suppress that
 * path while a load or a real-time run is setting the charges.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Welveza.I2MS;
using Welveza.I2MS.Database.I2MS;
using Welveza.MassSpectrometry;
using Welveza.Oso.Dialogs;
using Welveza.Oso.Messages;
using Welveza.Oso.Providers;
using Welveza.Tools;
using Welveza.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Welveza.Oso.ViewModels;

public partial class MainViewModel : ViewModelInitializeBase
{
    /// <summary>
    /// Colors are read from application resources in the constructor; StandardBandColor and
    /// FilteredBandColor are the two brushes MainBandColor switches between when
    /// GlobalIonsHaveBeenFiltered changes.
    /// </summary>
    public Color MainColor;
    public Color MainColorLight;
    public Color MainColorDark;
    public Color StandardBandColor;
    public Color FilteredBandColor;
    public Color DefaultColorScheme100;
    public Color DefaultColorScheme75;
    public Color DefaultColorScheme50;
    public Color DefaultColorScheme25;
    public Color DefaultColorScheme0;
    public Color FWHMColor;
    public Color SpectrumFitColor;

    public ICoreInformationProvider InformationProvider = InMemoryCoreInformationProvider.CreateFromEmbedded();
    /// <summary>
    /// True only while IonsResetHandler processes an initial-load message;
    /// MainViewModel_PropertyChanged checks it so the charge changes made during that load do not
    /// start a second filtering pass.
    /// </summary>
    bool _initialFileLoad;

    /// <summary>
    /// At most one monitor is kept: RealTimeProcessingCommandAux disposes the previous one before
    /// creating the next, and WaitForRealTime cancels it before a file is closed.
    /// </summary>
    RealTimeFolderMonitor _realTimeFolderMonitor = null;

    #region Startup
    public MainViewModel()
    {
        Initialize();

        // Setup handling of Busy Messages
        WeakReferenceMessenger.Default.Register<MainViewModel, BusyMessage>(this, static (r, m) =>
        {
            // The static lambda receives the recipient as r, so no this is captured and the
            // weak-reference messenger can still let this view model be collected.
            r.SetBusy(m.IsBusy, m.Message);
        });

        // Setup handling of Reset Messages
        WeakReferenceMessenger.Default.Register<MainViewModel, IonsResetMessage>(this, static (r, m) =>
        {
            // Every IonsResetMessage reaches this instance, including the ones
            // ManualPropertyChanged sends after a charge-range edit.
            r.IonsResetHandler(m);
        });

        // Setup handling of Reset Messages
        WeakReferenceMessenger.Default.Register<MainViewModel, ThresholdAggregatesResetMessage>(this, static (r, m) =>
        {
            // Also receives the lists this class sends from
            // SendFilteredThresholdAggregatesResetMessage.
            r.ThresholdAggregatesResetHandler(m);
        });

        // Set initial color scheme.
        this.MainColor = App.GetColor("MainColor");
        this.MainColorLight = App.GetColor("MainColorLight");
        this.MainColorDark = App.GetColor("MainColorDark");
        this.StandardBandColor = App.GetColor("StandardBandColor");
        this.FilteredBandColor = App.GetColor("FilteredBandColor");
        this.DefaultColorScheme100 = App.GetColor("DefaultColorScheme100");
        this.DefaultColorScheme75 = App.GetColor("DefaultColorScheme75");
        this.DefaultColorScheme50 = App.GetColor("DefaultColorScheme50");
        this.DefaultColorScheme25 = App.GetColor("DefaultColorScheme25");
        this.DefaultColorScheme0 = App.GetColor("DefaultColorScheme0");
        this.FWHMColor = App.GetColor("FWHMColor");
        this.SpectrumFitColor = App.GetColor("SpectrumFitColor");

        // The colors must be loaded before this line, since the band brush starts from
        // StandardBandColor.
        this.MainBandColor = new SolidColorBrush(this.StandardBandColor);

        InitializeCommands();
        // RecentFiles is created before ThreadedInit, because a successful startup open inserts
        // the file into that collection.
        InitRecentFiles();

        // Starts opening a startup file without awaiting it; the load carries on asynchronously
        // after the constructor returns.
        ThreadedInit();

        // Listening to its own PropertyChanged is how StartCharge and EndCharge edits made in the
        // view reach ManualPropertyChanged.
        PropertyChanged += MainViewModel_PropertyChanged;

        ShouldShowWelcome = true;
    }

    void ThreadedInit()
    {
        if (this.HasStartupFile())
        {
            // The stored value is turned into text with ToString, so whatever object sits under
            // StartupFilename is used as the path.
            var filePath = Application.Current.Properties["StartupFilename"].ToString();
            OpenFileDirectCommandAux(new FileInfo(filePath));
            ShouldShowWelcome = true;
        }
    }

    /// <summary>
    /// With no running Application this reports true; otherwise it is true only when the
    /// StartupFilename entry holds a non-null value.
    /// </summary>
    public bool HasStartupFile() => Application.Current == null ? true : (Application.Current.Properties["StartupFilename"] != null);

    /// <summary>
    /// Busy messages from any sender land here, so the busy flag and its text always change
    /// together.
    /// </summary>
    void SetBusy(bool isBusy, string message)
    {
        IsBusy = isBusy;
        BusyMessage = message;
    }

    /// <summary>
    /// Caches and counts each incoming ion set. An initial-load message replaces the cache,
    /// measures the charge span, lets UtilityService pick the starting range and sets the badge
    /// colors; every message then goes through the common block at the end, which decides whether
    /// the ions are refiltered by the current range and whether the threshold aggregates are
    /// resent. The filtered and total counts and the filter flags are set last.
    /// </summary>
    async void IonsResetHandler(IonsResetMessage message)
    {
        if (message.IsInitialLoad)
        {
            // Raised before the first await, so every property change made while the charges are
            // computed and the range is set up is ignored by MainViewModel_PropertyChanged.
            _initialFileLoad = true;
            // The field is written directly, so no CachedIons change notification is raised here.
            _cachedIons = message.Ions;
            TotalIonCount = _cachedIons.Length;

            ReadOnlyMemory<PlotIonInfo> filteredIons;
            if (TotalIonCount > 0)
            {
                // Calculate min and max charges in the background
                (int charge1, int charge2) = await Task.Run(() =>
                {
                    // Seeded with the opposite extremes so the first ion sets both bounds; this
                    // branch only runs when there is at least one ion.
                    int localMin = int.MaxValue;
                    int localMax = int.MinValue;

                    foreach (var ion in message.Ions.Span)
                    {
                        localMin = Math.Min(ion.Charge, localMin);
                        localMax = Math.Max(ion.Charge, localMax);
                    }

                    return Tuple.Create(localMin, localMax);
                });

                var minIonCharge = charge1;
                var maxIonCharge = charge2;

                // Assign the calculated values to the class properties
                this.MinCharge = minIonCharge;
                this.MaxCharge = maxIonCharge;
            }
            else
            {
                // An empty ion set gets a range of 0 to 0.
                this.MinCharge = 0;
                this.MaxCharge = 0;
            }

            // UtilityService chooses the starting bounds from the measured span; when it returns
            // something other than MinCharge or MaxCharge, the ions are filtered straight away
            // below.
            this.StartCharge = UtilityService.Service.SetStartCharge(this.MinCharge);
            this.EndCharge = UtilityService.Service.SetEndCharge(this.MaxCharge);

            this.StartChargeBackground = UtilityService.Service.GetStartChargeBackground(this.MinCharge);
            this.StartChargeForeground = UtilityService.Service.GetStartChargeForeground(this.MinCharge);

            this.EndChargeBackground = UtilityService.Service.GetEndChargeBackground(this.MaxCharge);
            this.EndChargeForeground = UtilityService.Service.GetEndChargeForeground(this.MaxCharge);

            // Example: with charges 1 to 50 and a start charge set to 10, the range differs from
            // the span, so only ions of charge 10 to 50 are kept and the aggregates list gains the
            // user-filtered entry.
            if (this.StartCharge != MinCharge || this.EndCharge != MaxCharge)
            {
                // Filter ions by charge and update collections
                filteredIons = FilterIonsByCharge();
                SendFilteredThresholdAggregatesResetMessage(true, filteredIons);
            }
            else
            {
                filteredIons = _cachedIons;
                SendFilteredThresholdAggregatesResetMessage(false, filteredIons);
            }

            // TotalIonCount was already set above, so the percentage computed in the
            // FilteredIonCount setter divides by the new total.
            FilteredIonCount = filteredIons.Length;
            TotalIonCount = _cachedIons.Length;
            if (FilteredIonCount == TotalIonCount)
            {
                GlobalIonsHaveBeenFiltered = false;
                HasBeenChargeRangeFiltered = false;
            }
            else
            {
                GlobalIonsHaveBeenFiltered = true;
            }

            // Cleared only after the charges and counts are set, so the flag covers every
            // notification raised in this block.
            _initialFileLoad = false;
        }

        // Initial loads fall through to here as well, so the range check runs again against the
        // charges just set; later messages are checked against whatever range is current.
        ReadOnlyMemory<PlotIonInfo> ions;
        if (this.StartCharge != MinCharge || this.EndCharge != MaxCharge)
        {
            ions = FilterIonsByCharge();
            SendFilteredThresholdAggregatesResetMessage(true, ions);
        }
        else if(_cachedIons.Length != message.Ions.Length)
        {
            // Reached when the range is the full span but the message carries a different number
            // of ions than the cache; those ions are counted as given and no aggregates message is
            // sent.
            ions = message.Ions;
        }
        else
        {
            ions = _cachedIons;
            SendFilteredThresholdAggregatesResetMessage(false, ions);
        }

        FilteredIonCount = ions.Length;
        TotalIonCount = _cachedIons.Length;
        // Equal counts clear both filter flags; an unequal count marks the global set as filtered
        // but leaves HasBeenChargeRangeFiltered as it was.
        if (FilteredIonCount == TotalIonCount)
        {
            GlobalIonsHaveBeenFiltered = false;
            HasBeenChargeRangeFiltered = false;
        }
        else
        {
            GlobalIonsHaveBeenFiltered = true;
        }
    }

    async void ThresholdAggregatesResetHandler(ThresholdAggregatesResetMessage message)
    {
        // Only unfiltered or initial-load lists replace the stored aggregates, so
        // ThresholdAggregates stays the base list that SendFilteredThresholdAggregatesResetMessage
        // copies and extends with the user-filtered entry.
        if (!message.IsFiltered || message.IsInitialLoad)
        {
            // The collection expression copies the message's items into a new collection, so later
            // changes to the sender's list do not reach ThresholdAggregates.
            ThresholdAggregates = [.. message.ThresholdAggregates];
        }
    }

    protected override void InitializeSync()
    {
        base.InitializeSync();
        // The first tab is the one OpenDatabaseFile selects on every load, and OpenDatabaseFile
        // and OpenHeatmapTabAux find tabs by these TabName strings, so reordering or renaming them
        // changes those lookups.
        ChildViewers = [new SpectrumTabViewModel(this, "Spectrum", "thisthat.png"),
                        new HeatmapTabViewModel(this, "Heatmap", "stat.png"),
                        new AavTabViewModel(this, "AAV", "virus.png"),
                        new CalibrationTabViewModel(this, "Calibration", "scales-filled.png"),
                        new SummaryTabViewModel(this, "Summary", "Document3.png")];

        // The Decon tab is not in the fixed list; it is inserted through FeatureFlagUtility under
        // the Deconvolution flag, with the argument 1.
        FeatureFlagUtility.InsertFeatureToggle(ChildViewers, "Deconvolution", 1, new DeconTabViewModel(this, "Decon", "search_white.png"));
        InitializeFrontPageActions();
        InitializeDisplayKilodaltons();
    }

    protected override async Task InitializeAsync()
    {
    }

    /// <summary>
    /// The welcome page's tiles: open a result file, the processing wizards and the template and
    /// calibration managers. On-the-fly processing shows only while its feature flag is on.
    /// </summary>
    void InitializeFrontPageActions()
    {
        // Each image is loaded from a relative URI under the application's Images folder.
        static ImageSource Image(string name) => new BitmapImage(new Uri("/Images/" + name, UriKind.Relative));

        FrontPageActions =
        [
            new FrontPageAction("Open File", "Open a .dmt or .i2ms result file.", Image("folder.png"), OpenFileCommandAux),
            new FrontPageAction("Process File", "Process a .raw or .storx file, or a transient folder, into a .dmt file.", Image("raw2.png"), ProcessingWorkflowCommandAux),
            new FrontPageAction("Batch Processing", "Process a list of files, each with its own template and calibration.", Image("raw2.png"), BatchProcessingWorkflowCommandAux),
            new FrontPageAction("Real-Time Processing", "Watch an acquisition folder and build the spectrum while the instrument runs.", Image("stork-icon-256.png"), RealTimeProcessingCommandAux),
            new FrontPageAction("Processing Templates", "Create, edit and select processing templates.", Image("Document3.png"), OpenProcessingTemplateManagerCommandAux),
            new FrontPageAction("Calibration Files", "Create and select calibration files.", Image("scales-filled.png"), OpenCalibrationFileManagerCommandAux),
            new FrontPageAction("Filter Templates", "Create, preview and select filter templates.", Image("stat.png"), OpenFilterTemplateManagerCommandAux),
        ];

        // The On the Fly tile is appended only through the OnTheFly feature toggle rather than
        // sitting in the fixed list.
        FrontPageActions.AddFeatureToggle<IFrontPageAction>("OnTheFly",
            new FrontPageAction("On the Fly", "Watch a folder of .stori files and build the spectrum as they arrive.", Image("search_white.png"), ProcessOnTheFlyCommandAux));
    }

    async static Task CheckForUpdate()
    { 
        try
        {
            string versionUrl = "https://updates.example/current-version.txt";

            using HttpClient client = new();
            string versionText = await client.GetStringAsync(versionUrl);
            var latestVersion = new System.Version(versionText.Trim());

            // 🔹 Compare with current assembly version
            Assembly? entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                AssemblyName name = entryAssembly.GetName();

                if (latestVersion > name.Version)
                {
                    await Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        (Application.Current as App)?.ShowUpdateNotification(versionText);
                    });
                }
            }
        }
        catch (HttpRequestException)
        {
            // Don’t alert (no internet, etc.)
        }
    }

    void InitializeDisplayKilodaltons()
    {
        // Registers before applying the current value, so a flag change arriving right after
        // startup still updates the axis title.
        WeakReferenceMessenger.Default.Register<MainViewModel, FeatureFlagChangedMessage>(this, static (r, m) =>
        {
            if (m.Name == App.DisplayKilodaltonsKey)
            {
                r.UpdateMassAxisTitle(m.Value);
            }
        });

        // Sets the title once from the flag's current state; later changes come through the
        // message registered above.
        UpdateMassAxisTitle(FeatureManager.Instance["DisplayKilodaltons"].IsEnabled);
    }

    void UpdateMassAxisTitle(bool displayKilodaltons)
    {
        // The title is kept in application resources, so every view reading the axisTitleMass
        // resource sees the same unit.
        Application.Current.Resources["axisTitleMass"] = displayKilodaltons ? "Mass (kDa)" : "Mass (Da)";
    }
    #endregion

    #region Commands
    /// <summary>
    /// Commands are built once in the constructor; the front page tiles call the same Aux methods
    /// directly instead of going through these commands.
    /// </summary>
    void InitializeCommands()
    {
        OpenAboutWindowCommand = new RelayCommand(OpenAboutWindowAux);
        OpenFileCommand = new RelayCommand(OpenFileCommandAux);
        NewProcessingWorkflowCommand = new RelayCommand(ProcessingWorkflowCommandAux);
        RealTimeProcessingCommand = new RelayCommand(RealTimeProcessingCommandAux);
        CloseFileCommand = new RelayCommand(CloseFileCommandAux);
        HelpHyperLinkCommand = new RelayCommand<string>(HelpHyperLinkCommandAux);
        OpenFileDirectCommand = new RelayCommand<FileInfo>(OpenFileDirectCommandAux);
        NewProcessOnTheFlyCommand = new RelayCommand(ProcessOnTheFlyCommandAux);
        OpenLogCommand = new RelayCommand(OpenLogAux);
        OpenHeatmapTab = new RelayCommand(OpenHeatmapTabAux);
        ResetChargeRange = new RelayCommand(ResetChargeRangeAux);
    }

    /// <summary>
    /// Opens the About Window
    /// </summary>
    public RelayCommand OpenAboutWindowCommand { get; set; }

    /// <summary>
    /// Opens a file.
    /// </summary>
    public RelayCommand OpenFileCommand { get; set; }

    /// <summary>
    /// Creates a new processing workflow
    /// </summary>
    public RelayCommand NewProcessingWorkflowCommand { get; set; }

    /// <summary>
    /// Creates a new realtime processing workflow
    /// </summary>
    public RelayCommand RealTimeProcessingCommand { get; set; }

    /// <summary>
    /// Creates a new process on the fly.
    /// </summary>
    public RelayCommand NewProcessOnTheFlyCommand { get; set; }

    /// <summary>
    /// Closes a file
    /// </summary>
    public RelayCommand CloseFileCommand { get; set; }

    /// <summary>
    /// Initiates a frontpage hyperlink
    /// </summary>
    public RelayCommand<string> HelpHyperLinkCommand { get; set; }

    /// <summary>
    /// Opens the database file directly
    /// </summary>
    public RelayCommand<FileInfo> OpenFileDirectCommand { get; set; }

    /// <summary>
    /// Opens the heatmap tab.
    /// </summary>
    public RelayCommand OpenHeatmapTab { get; set; }

    /// <summary>
    /// Restores StartCharge and EndCharge to the full measured span through ResetChargeRangeAux.
    /// </summary>
    public RelayCommand ResetChargeRange { get; set; }

    #region Command Handlers
    /// <summary>
    /// The dialog's view model supplies the output database path, which opens only when the dialog
    /// returns true. The tabs are not reset here first; ProcessDatabaseFile still resets them when
    /// it closes a file that is already loaded.
    /// </summary>
    async void ProcessOnTheFlyCommandAux()
    {
        var dialog = new OnFlyProcessingDialog
        {
            //Dialog positioning, style and owner.
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize
        };

        if (dialog.ShowDialog() == true)
        {
            // The DataContext is cast directly, so the dialog is expected to use an
            // OnFlyProcessingViewModel.
            var viewModel = (OnFlyProcessingViewModel)dialog.DataContext;
            await this.ProcessDatabaseFile(viewModel.OutputDatabasePath);
        }
    }
    /// <summary>
    /// Opens the processing template manager.
    /// </summary>
    void OpenProcessingTemplateManagerCommandAux()
    {
        var dialog = new ProcessingTemplateManagerDialog
        {
            //Dialog positioning, style and owner.
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize
        };

        // The manager dialogs are modal and their result is not used; they only edit stored
        // templates and calibration files.
        dialog.ShowDialog();
    }

    void OpenCalibrationFileManagerCommandAux()
    {
        var dialog = new CalibrationFileManagerDialog
        {
            //Dialog positioning, style and owner.
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize
        };

        dialog.ShowDialog();
    }

    void OpenFilterTemplateManagerCommandAux()
    {
        var dialog = new FilterTemplateManagerDialog
        {
            //Dialog positioning, style and owner.
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize
        };

        dialog.ShowDialog();
    }

    /// <summary>
    /// Initializes the file processing wizard.
    /// </summary>
    async void ProcessingWorkflowCommandAux()
    {
        var wizard = new Welveza.Oso.Wizards.ProcessingWorkflowWizard
        {
            //Dialog positioning, style and owner.
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize
        };

        if (wizard.ShowDialog() == true)
        {
            // The tabs are reset before the new file loads; ProcessDatabaseFile may reset them
            // again when it closes the previous file.
            await this.ResetViewModels();
            var viewModel = (ProcessingWorkflowWizardViewModel)wizard.DataContext;
            await this.ProcessDatabaseFile(viewModel.OutputDatabasePath);
        }
        else
        {
            wizard.Close();
        }
    }

    /// <summary>
    /// Initializes the batch file processing wizard.
    /// </summary>
    async void BatchProcessingWorkflowCommandAux()
    {
        var wizard = new Welveza.Oso.Wizards.BatchProcessingWorkflowWizard
        {
            //Dialog positioning, style and owner.
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Owner = Application.Current.MainWindow,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize
        };

        if (wizard.ShowDialog() == true)
        {
            await this.ResetViewModels();
            // Batch output is not opened here; after the tabs are reset the user only sees a
            // completion notice and stays on the current view.
            MessageBox.Show("Batch processing complete.");
        }
        else
        {
            wizard.Close();
        }
    }


    /// <summary>
    /// Initializes the real realtime file processing wizard.
    /// </summary>
    async void RealTimeProcessingCommandAux()
    {
        // The view model is created here and set as DataContext so its folder, template and
        // calibration choices can still be read after the dialog closes.
        var wizardModel = new RealTimeProcessingWizardViewModel();
        var wizard = new Welveza.Oso.Wizards.RealTimeProcessingWizard
        {
            //Dialog positioning, style and owner.
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Owner = Application.Current.MainWindow,
            DataContext = wizardModel,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize
        };

        // Monitoring starts only when the dialog succeeds and a folder was chosen.
        if (wizard.ShowDialog() == true && wizardModel.FolderPath != null)
        {
            // While IsRealTimeUpdating is true, StartCharge and EndCharge changes are not
            // refiltered by MainViewModel_PropertyChanged; opening a file clears it again.
            ShouldShowWelcome = false;
            IsRealTimeUpdating = true;

            // Any earlier monitor is disposed before being replaced, so only one folder is watched
            // at a time.
            _realTimeFolderMonitor?.Dispose();
            _realTimeFolderMonitor = new RealTimeFolderMonitor(wizardModel.FolderPath, wizardModel.SelectedTemplate, wizardModel.SelectedCalibrationFile);
            _realTimeFolderMonitor.BeginMonitoringFolder();
        }
    }

    /// <summary>
    /// Initializes the file open dialog.
    /// </summary>
    async void OpenFileCommandAux()
    {
        // The dialog offers two filters, .dmt and .i2ms, with .dmt as the default extension.
        var dlg = new OpenFileDialog { DefaultExt = ".dmt", Filter = "Direct Mass Technology file|*.dmt|I2MS file|*.i2ms" };

        if (dlg.ShowDialog() == true)
        {
            // The tabs are reset only when the user confirms a file, so cancelling leaves the
            // loaded data untouched.
            await this.ResetViewModels();
            await this.ProcessDatabaseFile(dlg.FileName);
        }
    }

    /// <summary>
    /// Opens the database file directly
    /// </summary>
    async void OpenFileDirectCommandAux(FileInfo fileInfo)
    {
        // Unlike OpenFileCommandAux, the tabs are not reset first; closing any loaded file inside
        // ProcessDatabaseFile does that.
        await this.ProcessDatabaseFile(fileInfo.FullName);
    }
    #endregion

    /// <summary>
    /// Shared entry point for every way of opening a file: shows the busy state, ends real-time
    /// mode, closes the loaded file if there is one, opens the new one, then records it as recent
    /// and hides the welcome page when the open succeeded.
    /// </summary>
    public async Task ProcessDatabaseFile(string filePath)
    {
        IsBusy = true;

        // Opening a file ends real-time mode, so charge-range edits are refiltered again
        // afterwards.
        IsRealTimeUpdating = false;
        BusyMessage = "Loading input file...";
        
        //If a file is loaded we close it before opening the new one.
        if (!string.IsNullOrEmpty(LoadedProjectFileName))
        {
            // Closing first waits for any real-time monitor and resets every tab, so the new load
            // starts from empty tabs.
            await this.CloseDatabaseFile();
        }

        var success = await this.OpenDatabaseFile(filePath);
        // IsBusy is cleared whether or not the open succeeded; OpenDatabaseFile reports failures
        // to the user itself.
        IsBusy = false;

        // Keep track of recent files
        if (success)
        {
            AddRecentFile(new FileInfo(filePath));
        }

        // A failed open returns to the welcome page; a successful one hides it.
        ShouldShowWelcome = !success;
    }

    async Task<bool> OpenDatabaseFile(string filePath)
    {
        try
        {
            // The names are set before anything is read, so they stay set even when opening
            // throws.
            LoadedProjectFullFileName = filePath;
            LoadedProjectFileName = Path.GetFileName(filePath);

            // The database admin step and reader creation run on the thread pool to keep the
            // window responsive; the callback given to UpdateIfNeeded sets the busy text while
            // that step runs.
            var dbReader = await Task.Run(() =>
            {
                var admin = new SQLiteI2msDatabaseAdmin(filePath);
                admin.UpdateIfNeeded(() =>
                {
                    BusyMessage = "Updating .dmt file...";
                });
                return new SQLiteI2msReader(filePath);
            });

            BusyMessage = "Reading ions...";
            // Ensure the first tab is selected on load.
            SelectedChildViewer = ChildViewers.First();

            // A false result means no ions were loaded. The method still returns true in that
            // case, so ProcessDatabaseFile records the file as recent and hides the welcome page,
            // while the Summary tab is selected instead of the first tab.
            var success = await WholeFileProvider.CreateAndLoad(dbReader);

            // If there are no ions, show some sort of critical error.
            if (!success)
            {
                MessageBox.Show("File contains no ions.");

                // We should still select the summary here.
                var summaryHolder = ChildViewers.FirstOrDefault(x => x.TabName == "Summary");
                if (summaryHolder != null)
                {
                    SelectedChildViewer = summaryHolder;
                }
            }
        }
        catch (Exception exception)
        {
            // Any exception from the admin step, the reader or the load is shown by its message
            // and reported as false.
            MessageBox.Show(exception.Message);

            return false;
        }
        return true;
    }

    async void OpenHeatmapTabAux()
    {
        try
        {
            // Found by TabName, so this depends on the Heatmap name given in InitializeSync; with
            // no match the selection is left unchanged.
            var heatmapTab = this.ChildViewers.FirstOrDefault(x => x.TabName == "Heatmap");
            if (heatmapTab != null)
            {
                this.SelectedChildViewer = heatmapTab;
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
        }
    }

    /// <summary>
    /// Closes the selected file
    /// </summary>
    async void CloseFileCommandAux()
    {
        // Waits for real-time processing to be cancelled, so the welcome page only returns after
        // the monitor has stopped.
        await this.CloseDatabaseFile();

        ShouldShowWelcome = true;
    }

    /// <summary>
    /// Closes the database file
    /// </summary>
    async Task CloseDatabaseFile()
    {
        // Wait for realtime to finish to close db.
        await this.WaitForRealTime();

        // Clearing the name also raises ApplicationTitle, so the window title falls back to the
        // application name, and ProcessDatabaseFile sees no loaded file next time.
        LoadedProjectFileName = null;//Insures that the database is opened on the first tab.
        
        await this.ResetViewModels();

        // The shared charge range is reset last, after every tab has been told the file closed.
        UtilityService.Service.ResetGlobalCharges();
    }

    /// <summary>
    /// Shows a busy state while the monitor is cancelled; with no monitor it returns at once.
    /// </summary>
    public async Task WaitForRealTime()
    {
        if (_realTimeFolderMonitor != null)
        {
            BusyMessage = "Waiting for real-time to finish";                //Let the user know that work is being done.
            IsBusy = true;
            await _realTimeFolderMonitor.Cancel();

            IsBusy = false;
        }
    }

    /// <summary>
    /// Tabs are told in ChildViewers order, each awaited before the next one starts.
    /// </summary>
    async Task ResetViewModels()
    {
        foreach (var tabViewModel in this.ChildViewers)
        {
            await tabViewModel.DataFileClosed();
        }
    }

    /// <summary>
    /// Handles hyperlink opening.
    /// </summary>
    /// <param name="url"></param>
    void HelpHyperLinkCommandAux(string url)
    {
        // UseShellExecute hands the text to the shell, which opens a URL with the system's default
        // handler.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    /// <summary>
    /// Opens the About window
    /// </summary>
    void OpenAboutWindowAux()
    {
        // The dialog gets this view model as its DataContext, with the version, build and
        // dependency properties defined below.
        new AboutDialog
        {
            Owner = Application.Current.MainWindow,
            DataContext = this
        }.ShowDialog();
    }

    public RelayCommand OpenLogCommand { get; set; }
    void OpenLogAux()
    {
        // Nothing happens when the log file does not exist.
        string logFilePath = UtilityService.GetLogFilePath();
        if (File.Exists(logFilePath))
        {
            Process.Start(new ProcessStartInfo(logFilePath) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// Returns the current spectrum, converted back to daltons when the caller forces daltons while
    /// the display is set to kilodaltons; otherwise the same instance is returned. CurrentSpectrum
    /// must be set before calling.
    /// </summary>
    public IMzSpectrum GetCurrentSpectrum(bool forceDaltons)
    {
        if (forceDaltons && UtilityService.Service.DisplayKilodaltons)
        {
            // ToArray copies the m/z values, so scaling them leaves CurrentSpectrum untouched.
            // Example: 150.5 in kilodaltons becomes 150500 daltons.
            var mz = CurrentSpectrum.GetMz().ToArray();
            
            for (var i = 0; i < mz.Length; i++)
            {
                mz[i] = mz[i] * 1000d;
            }

            // Intensities and sampled noise are passed on unchanged; only the mass axis is scaled.
            return new ProfileSpectrum(mz, CurrentSpectrum.GetIntensity(), CurrentSpectrum.SampledNoise);
        }

        return CurrentSpectrum;
    }

    async void MainViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The early check avoids queueing dispatcher work for each property raised during an
        // initial load.
        if (_initialFileLoad)
        {
            // This filtering already happens in IonsResetHandler() no need to repeat.
            return;
        }

        // The work is queued on the dispatcher and runs after the setter that raised the event has
        // returned, which is why both flags are checked again inside.
        await Application.Current.Dispatcher.BeginInvoke(async () =>
        {
            if (!_initialFileLoad && !IsRealTimeUpdating)
            {
                //If the property that was changed was an update we want to make sure that we post the property it was.
                bool manualPropertyChange = false;
                string updatedProperty = "";
                // Only the two charge bounds trigger refiltering; every other property change
                // passes through unhandled.
                if (e.PropertyName == StartChargePropertyName || e.PropertyName == EndChargePropertyName)
                {
                    manualPropertyChange = true;
                    updatedProperty = e.PropertyName;
                }

                if (manualPropertyChange)
                {
                    ManualPropertyChanged(updatedProperty);
                }
            }
        });
    }

    /// <summary>
    /// Refilters the cached ions after the user changes a charge bound. When the new range keeps
    /// every ion, it clears the filter flags, pushes both bounds to the shared range and broadcasts
    /// the full cache; otherwise it marks the set filtered, pushes only the changed bound,
    /// broadcasts the filtered ions, clears heatmap annotations and sends aggregates with the
    /// user-filtered entry.
    /// </summary>
    void ManualPropertyChanged(string updatedProperty)
    {
        // Example: 1000 cached ions with charges 1 to 50 and a start charge of 10 might keep 800,
        // taking the filtered branch below.
        ReadOnlyMemory<PlotIonInfo> filteredIons = FilterIonsByCharge();

        // Equal lengths mean the range covers every cached ion, so no filtering is in effect.
        if (_cachedIons.Length == filteredIons.Length)
        {
            //No need to recalculate normally, so we set the heatmap filtering off.
            HasBeenChargeRangeFiltered = false;
            GlobalIonsHaveBeenFiltered = false;
            FilteredIonCount = filteredIons.Length;
            TotalIonCount = _cachedIons.Length;

            //We need to set the charge here since these are globally shared.
            UtilityService.Service.UpdateGlobalMinCharge(this.StartCharge);
            // In this branch the badge colors follow the new bounds themselves.
            this.StartChargeBackground = UtilityService.Service.GetStartChargeBackground(this.StartCharge);
            this.StartChargeForeground = UtilityService.Service.GetStartChargeForeground(this.StartCharge);

            UtilityService.Service.UpdateGlobalMaxCharge(this.EndCharge);
            this.EndChargeBackground = UtilityService.Service.GetEndChargeBackground(this.EndCharge);
            this.EndChargeForeground = UtilityService.Service.GetEndChargeForeground(this.EndCharge);

            //Update heatmap.
            WeakReferenceMessenger.Default.Send(new IonsResetMessage(_cachedIons, IsInitialLoad: false, IsGlobalReset: true, IsHeatmapFilter: false));
            // Passing false sends the base aggregates without the user-filtered entry.
            SendFilteredThresholdAggregatesResetMessage(false, _cachedIons);
        }
        else
        {
            // HasBeenChargeRangeFiltered is set only here, so it records that the user's range,
            // not a load, removed ions.
            this.HasBeenChargeRangeFiltered = true;//Keep track of the entire heatmap having been recalculate or not.
            this.GlobalIonsHaveBeenFiltered = true;
            FilteredIonCount = filteredIons.Length;
            TotalIonCount = _cachedIons.Length;

            // Only the bound that changed is pushed to the shared range; the other keeps its last
            // global value.
            if (updatedProperty == StartChargePropertyName)
            {
                //We need to chanage this here since it affects all tabs and calcs.
                UtilityService.Service.UpdateGlobalMinCharge(this.StartCharge);
                this.StartChargeBackground = UtilityService.Service.GetStartChargeBackground(this.MinCharge);
                this.StartChargeForeground = UtilityService.Service.GetStartChargeForeground(this.MinCharge);
            }
            else if (updatedProperty == EndChargePropertyName)
            {
                //We need to chanage this here since it affects all tabs and calcs.
                UtilityService.Service.UpdateGlobalMaxCharge(this.EndCharge);
                this.EndChargeBackground = UtilityService.Service.GetEndChargeBackground(this.MaxCharge);
                this.EndChargeForeground = UtilityService.Service.GetEndChargeForeground(this.MaxCharge);
            }
            
            // The filtered ions go out with all three flags false; this instance also receives the
            // message and recounts them in IonsResetHandler.
            WeakReferenceMessenger.Default.Send(new IonsResetMessage(filteredIons, false, false, false));//Update tabs.
            WeakReferenceMessenger.Default.Send(new HeatmapResetAnnotationsMessage());//Annotations may be of no use so we clear them.
            SendFilteredThresholdAggregatesResetMessage(true, filteredIons);
        }
    }

    /// <summary>
    /// Broadcasts the current threshold aggregates, adding an entry that counts the ions removed by
    /// the charge range when the flag is true. The flag is passed on with the list, and
    /// ThresholdAggregatesResetHandler uses it to decide whether to store the list.
    /// </summary>
    public void SendFilteredThresholdAggregatesResetMessage(bool addFilteredThresholdAggregate, ReadOnlyMemory<PlotIonInfo> filteredIons)
    {
        // Starts from a copy of ThresholdAggregates, which must already be set, since AddRange
        // throws on a null collection.
        List<ThresholdAggregateInfo> thresholdAggregates = [];
        thresholdAggregates.AddRange(this.ThresholdAggregates);
        if (addFilteredThresholdAggregate)
        {
            // Count is the number of cached ions the range removed. Example: 1000 cached and 800
            // kept give a count of 200.
            thresholdAggregates.Add(
                new ThresholdAggregateInfo()
                {
                    Name = "Charge Assigned and User Filtered",
                    Description = "Charge Assigned are displayed as Remaining\nUser Filtered are displayed as Filtered.",
                    Id = "UserFiltered",
                    Count = this._cachedIons.Length - filteredIons.Length
                });
        }

        WeakReferenceMessenger.Default.Send(new ThresholdAggregatesResetMessage(thresholdAggregates, addFilteredThresholdAggregate, false));
    }

    /// <summary>
    /// Returns the cached ions whose charge lies within StartCharge and EndCharge, both inclusive,
    /// in their original order.
    /// </summary>
    public ReadOnlyMemory<PlotIonInfo> FilterIonsByCharge()
    {
        // Prepare a filteredIons array with initial capacity
        PlotIonInfo[] filteredIons = new PlotIonInfo[_cachedIons.Length];

        // Loop through all the cached ions and filter them based on charge range
        var span = this._cachedIons.Span;
        int filteredCount = 0;
        for (int i = 0; i < span.Length; i++)
        {
            // Example: a range of 10 to 20 over charges 5, 10, 15, 20 and 25 keeps 10, 15 and 20.
            // A start above the end keeps nothing.
            if (span[i].Charge >= this.StartCharge && span[i].Charge <= this.EndCharge)
            {
                filteredIons[filteredCount++] = span[i];
            }
        }

        // Resize the array to fit the actual number of filtered ions
        Array.Resize(ref filteredIons, filteredCount);
        // Array.Resize has already copied the kept ions into an array of exactly filteredCount
        // elements, which converts to ReadOnlyMemory on return.
        return filteredIons;
    }

    /// <summary>
    /// Each bound that actually changes raises PropertyChanged, and outside an initial load or
    /// real-time mode that runs ManualPropertyChanged once per changed bound before the colors
    /// below are set from the full span.
    /// </summary>
    public void ResetChargeRangeAux()
    {
        this.StartCharge = this.MinCharge;
        this.EndCharge = this.MaxCharge;
        this.StartChargeBackground = UtilityService.Service.GetStartChargeBackground(this.MinCharge);
        this.StartChargeForeground = UtilityService.Service.GetStartChargeForeground(this.MinCharge);
        this.EndChargeBackground = UtilityService.Service.GetEndChargeBackground(this.MaxCharge);
        this.EndChargeForeground = UtilityService.Service.GetEndChargeForeground(this.MaxCharge);
    }
    #endregion

    /// <summary>
    /// The <see cref="ShouldShowWelcome" /> property's name.
    /// </summary>
    public const string ShouldShowWelcomePropertyName = "ShouldShowWelcome";

    private bool _shouldShowWelcome = true;

    /// <summary>
    /// Like the other properties in this class, the setter ignores an equal value, so bindings are
    /// notified only on a real change.
    /// </summary>
    public bool ShouldShowWelcome
    {
        get => _shouldShowWelcome;

        set
        {
            if (_shouldShowWelcome == value)
            {
                return;
            }

            _shouldShowWelcome = value;
            OnPropertyChanged(ShouldShowWelcomePropertyName);
        }
    }

    /// <summary>
    /// The <see cref="FrontPageActions" /> property's name.
    /// </summary>
    public const string FrontPageActionsPropertyName = "FrontPageActions";
    private ObservableCollection<IFrontPageAction> _frontPageActions = null;
    /// <summary>
    /// Filled once by InitializeFrontPageActions, including any feature-toggled tile.
    /// </summary>
    public ObservableCollection<IFrontPageAction> FrontPageActions
    {
        get => _frontPageActions;

        set
        {
            if (_frontPageActions == value)
            {
                return;
            }

            _frontPageActions = value;
            OnPropertyChanged(FrontPageActionsPropertyName);
        }
    }

    #region Information
    private const string ProductKey = "STORIboard";
    private static readonly int? ProductVersion;

    public string ApplicationName => ProductKey;

    public const string ApplicationTitlePropertyName = "ApplicationTitle";

    /// <summary>
    /// Derived from LoadedProjectFileName, whose setter raises this property's change so the window
    /// title follows. Example: a loaded file named run.dmt gives run.dmt, a dash and then the
    /// application name.
    /// </summary>
    public string ApplicationTitle
    {
        get
        {
            var appName = ApplicationName;
            if (string.IsNullOrEmpty(LoadedProjectFileName))
            {
                return appName;
            }

            return $"{LoadedProjectFileName} - {appName}";
        }
    }

    public string MainWindowName => ApplicationName;

    /// <summary>
    /// A fixed list of dependency names, versions and license labels, built anew on every read.
    /// </summary>
    public IEnumerable<ProjectDependency> ReferencedAssemblies => [
        new ProjectDependency("DocumentFormat.OpenXML", new Version(3, 0, 1), "OPEN XML SDK 2.0"),
        new ProjectDependency("Quadruple", new Version(2, 0, 2, 0), "LGPL"),
        new ProjectDependency("Mathnet.Numerics", new Version(5, 0, 0), "MIT"),
        new ProjectDependency("SQLite-NET", new Version(1,8,116), "MIT"),
        new ProjectDependency("SciChart", new Version(8, 2, 0, 27935), "Commercial"),
        new ProjectDependency("SyncFusion WPF", new Version(24, 2, 3), "Commercial")
        ];

    public string VersionText
    {
        get
        {
            var name = Assembly.GetEntryAssembly().GetName();
            return $"{name.Version.Major}.{name.Version.Minor}";
        }
    }

    /// <summary>
    /// Reads the build date packed into the version's build number: the thousands are added to 2000
    /// as the year and the remainder is the day of that year. Example: a build of 3060 gives day 60
    /// of the year 2000 plus 3. A build of 0 returns DateTime.MinValue.
    /// </summary>
    public DateTime BuildDate
    {
        get
        {
            int build = Assembly.GetEntryAssembly().GetName().Version.Build;
            if (build == 0)
            {
                return DateTime.MinValue;
            }
            int year = 2000 + build / 1000;
            int dayOfYear = build % 1000;
            // One day is subtracted because January 1 is day 1; a remainder of 0 lands on December
            // 31 of the previous year.
            return new DateTime(year, 1, 1).AddDays(dayOfYear - 1);
        }
    }

    public string BuildNumber
    {
        get
        {
            // All four version parts, including the revision.
            return Assembly.GetEntryAssembly().GetName().Version.ToString(4);
        }
    }
    #endregion

    #region Properties

    /// <summary>
    /// The <see cref="IsBusy" /> property's name.
    /// </summary>
    public const string IsBusyPropertyName = nameof(IsBusy);

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value)
            {
                return;
            }

            _isBusy = value;
            OnPropertyChanged(IsBusyPropertyName);
        }
    }

    /// <summary>
    /// The <see cref="BusyMessage" /> property's name.
    /// </summary>
    public const string BusyMessagePropertyName = nameof(BusyMessage);

    private string _busyMessage;
    public string BusyMessage
    {
        get => _busyMessage;
        set
        {
            if (_busyMessage == value)
            {
                return;
            }

            _busyMessage = value;
            OnPropertyChanged(BusyMessagePropertyName);
        }
    }

    private bool _isRealTimeUpdating;
    /// <summary>
    /// Set when real-time processing starts and cleared when a file opens; while true, charge edits
    /// are not refiltered.
    /// </summary>
    public bool IsRealTimeUpdating { 
        get => _isRealTimeUpdating;
        set => SetProperty(ref _isRealTimeUpdating, value);
    }

    public const string IsMainMenuCollapsedPropertyName = nameof(IsMainMenuCollapsed);
    public bool IsMainMenuCollapsed
    {
        // The persisted setting is read on every get; the setter writes it only when the value
        // differs and raises the change only then.
        get => Convert.ToBoolean(GetSetting(IsMainMenuCollapsedPropertyName));
        set
        {
            if(this.SetSettingIfNotEqual(IsMainMenuCollapsedPropertyName, value))
            {
                OnPropertyChanged(IsMainMenuCollapsedPropertyName);
            }
        }
    }
    string GetSetting(string propertyName) => Properties.Settings.Default[propertyName].GetSafeString();

    public const string ChildViewersPropertyName = nameof(ChildViewers);
    private ObservableCollection<ChildObservableObject> _childViewers = null;
    /// <summary>
    /// Gets or sets the property value of ChildViewers
    /// </summary>
    public ObservableCollection<ChildObservableObject> ChildViewers
    {
        get { return _childViewers; }
        set
        {
            if (_childViewers == value)
            {
                return;
            }

            _childViewers = value;
            OnPropertyChanged(ChildViewersPropertyName);
        }
    }

    /// <summary>
    /// The <see cref="SelectedChildViewer" /> property's name.
    /// </summary>
    public const string SelectedChildViewerPropertyName = "SelectedChildViewer";
    private ChildObservableObject _selectedChildViewer = null;
    /// <summary>
    /// Gets or sets the property value of SelectedChildViewer
    /// </summary>
    public ChildObservableObject SelectedChildViewer
    {
        get
        {
            return _selectedChildViewer;
        }

        // The old tab is told it is unselected before the new one is told it is selected, and both
        // happen before the field changes; assigning the same tab again calls neither.
        set
        {
            if (_selectedChildViewer == value)
            {
                return;
            }

            _selectedChildViewer?.OnUnselected();
            value?.OnSelected();

            _selectedChildViewer = value;
            OnPropertyChanged(SelectedChildViewerPropertyName);
        }
    }

    /// <summary>
    /// The <see cref="LoadedProjectFileName" /> property's name.
    /// </summary>
    public const string LoadedProjectFileNamePropertyName = "LoadedProjectFileName";

    private string _loadedProjectFileName = null;

    /// <summary>
    /// Sets and gets the LoadedProjectFileName property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public string LoadedProjectFileName
    {
        get
        {
            return _loadedProjectFileName;
        }

        set
        {
            if (_loadedProjectFileName == value)
            {
                return;
            }

            _loadedProjectFileName = value;
            OnPropertyChanged(LoadedProjectFileNamePropertyName);
            // ApplicationTitle is computed from this name, so its change is raised as well.
            OnPropertyChanged(ApplicationTitlePropertyName);
        }
    }

    /// <summary>
    /// The <see cref="LoadedProjectFullFileName" /> property's name.
    /// </summary>
    public const string LoadedProjectFullFileNamePropertyName = "LoadedProjectFullFileName";
    private string _loadedProjectFullFileName = null;
    public string LoadedProjectFullFileName
    {
        get
        {
            return _loadedProjectFullFileName;
        }

        set
        {
            if (_loadedProjectFullFileName == value)
            {
                return;
            }

            _loadedProjectFullFileName = value;
            OnPropertyChanged(LoadedProjectFullFileNamePropertyName);
        }
    }

    /// <summary>
    /// The <see cref="RecentFiles" /> property's name.
    /// </summary>
    public const string RecentFilesPropertyName = "RecentFiles";
    private ObservableCollection<FileInfo> _recentFiles = null;
    public ObservableCollection<FileInfo> RecentFiles
    {
        get
        {
            return _recentFiles;
        }

        set
        {
            if (_recentFiles == value)
            {
                return;
            }

            _recentFiles = value;
            OnPropertyChanged(RecentFilesPropertyName);
        }
    }

    /// <summary>
    /// Puts an opened file at the top of the recent list and prepends its path to the stored
    /// setting, then saves the settings.
    /// </summary>
    public void AddRecentFile(FileInfo fileInfo)
    {
        // Missing files and paths already listed are ignored, so reopening a listed file does not
        // move it to the front.
        if (!fileInfo.Exists || _existingRecentFilePaths.Contains(fileInfo.FullName))
        {
            return;
        }

        // Newest first in both the list and the setting. Example: with a stored setting of a;b,
        // adding c stores c;a;b.
        this.RecentFiles.Insert(0, fileInfo);
        _existingRecentFilePaths.Add(fileInfo.FullName);

        string recentFilesSetting = this.GetStringSetting(RecentFilePathsPropertyName);
        if (!string.IsNullOrEmpty(recentFilesSetting))
        {
            this.SetSetting(RecentFilePathsPropertyName, fileInfo.FullName + ";" + recentFilesSetting);
        }
        else
        {
            this.SetSetting(RecentFilePathsPropertyName, fileInfo.FullName);
        }

        this.SaveSettings();
    }

    /// <summary>
    /// Rebuilds the recent list from the semicolon-joined setting at startup, keeping only
    /// existing, not yet seen paths, up to ten, then writes the pruned list back and saves.
    /// </summary>
    private void InitRecentFiles()
    {
        int count = 0;

        RecentFiles = [];
        string recentFilesSetting = GetStringSetting(RecentFilePathsPropertyName);
        // Empty entries are dropped, so doubled or trailing semicolons are harmless.
        var splitRecentFilesSetting = recentFilesSetting.Split([";"], StringSplitOptions.RemoveEmptyEntries);
        foreach (var recentFile in splitRecentFilesSetting)
        {
            if (File.Exists(recentFile) && !_existingRecentFilePaths.Contains(recentFile))
            {
                RecentFiles.Add(new FileInfo(recentFile));
                _existingRecentFilePaths.Add(recentFile);
                count++;
            }

            // The check runs after each entry, so the loop stops as soon as ten files have been
            // kept.
            if (count >= 10)
            {
                break;
            }
        }

        // The setting is rewritten with only the kept paths, dropping missing files, duplicates
        // and anything past the tenth.
        SetSetting(RecentFilePathsPropertyName, String.Join(";", RecentFiles.Select(x => x.FullName)));

        SaveSettings();
    }


    /// <summary>
    /// The <see cref="RecentFilePaths" /> property's name.
    /// </summary>
    public const string RecentFilePathsPropertyName = "RecentFilePaths";
    /// <summary>
    /// Mirrors the paths in RecentFiles for duplicate checks; AddRecentFile and InitRecentFiles
    /// update both together.
    /// </summary>
    private readonly HashSet<string> _existingRecentFilePaths = [];

    protected T GetSetting<T>(string propertyName) where T : struct
        => Properties.Settings.Default[propertyName].GetSafe(default(T));

    protected string GetStringSetting(string propertyName)
        => Properties.Settings.Default[propertyName].GetSafeString();

    protected void SetSetting<T>(string propertyName, T value)
        => Properties.Settings.Default[propertyName] = value;

    /// <summary>
    /// Returns whether the stored value changed; the comparison uses object.Equals, so a boxed
    /// value equal to the stored one counts as unchanged and nothing is written.
    /// </summary>
    protected bool SetSettingIfNotEqual(string propertyName, object otherValue)
    {
        if (Equals(Properties.Settings.Default[propertyName], otherValue))
        {
            return false;
        }

        Properties.Settings.Default[propertyName] = otherValue;
        return true;
    }
    protected void SaveSettings() => Properties.Settings.Default.Save();

    /// <summary>
    /// The <see cref="CurrentSpectrum" /> property's name.
    /// </summary>
    public const string CurrentSpectrumPropertyName = "CurrentSpectrum";
    private IMzSpectrum _currentSpectrum = null;
    public  IMzSpectrum CurrentSpectrum
    {
        get
        {
            return _currentSpectrum;
        }

        set
        {
            if (_currentSpectrum == value)
            {
                return;
            }

            _currentSpectrum = value;
            OnPropertyChanged(CurrentSpectrumPropertyName);
        }
    }

    /// <summary>
    /// The <see cref="StartCharge" /> property's name.
    /// </summary>
    public const string StartChargePropertyName = "StartCharge";
    private int _startCharge = 0;

    /// <summary>
    /// The low bound of the inclusive charge filter; its change notification is what drives
    /// ManualPropertyChanged.
    /// </summary>
    public int StartCharge
    {
        get
        {
            return _startCharge;
        }

        set
        {
            if (_startCharge == value)
            {
                return;
            }

            _startCharge = value;

            OnPropertyChanged(StartChargePropertyName);
        }
    }

    /// <summary>
    /// The <see cref="EndCharge" /> property's name.
    /// </summary>
    public const string EndChargePropertyName =  "EndCharge";
    private int _endCharge = 0;
    /// <summary>
    /// The high bound of the inclusive charge filter, handled the same way as StartCharge.
    /// </summary>
    public int EndCharge
    {
        get
        {
            return _endCharge;
        }

        set
        {
            if (_endCharge == value)
            {
                return;
            }

            _endCharge = value;
            OnPropertyChanged(EndChargePropertyName);
        }
    }

    public const string MainBandColorPropertyName = "MainBandColor";
    private SolidColorBrush _mainBandColor = null;

    public SolidColorBrush MainBandColor
    {
        get
        {
            return _mainBandColor;
        }

        set
        {
            if (_mainBandColor == value)
            {
                return;
            }

            _mainBandColor = value;
            OnPropertyChanged(MainBandColorPropertyName);
        }
    }

    public const string StartChargeForegroundPropertyName = "StartChargeForeground";
    private SolidColorBrush _startChargeForeground = null;

    public SolidColorBrush StartChargeForeground
    {
        get
        {
            return _startChargeForeground;
        }

        set
        {
            if (_startChargeForeground == value)
            {
                return;
            }

            _startChargeForeground = value;
            OnPropertyChanged(StartChargeForegroundPropertyName);
        }
    }

    public const string StartChargeBackgroundPropertyName = "StartChargeBackground";
    private SolidColorBrush _startChargeBackground = null;

    public SolidColorBrush StartChargeBackground
    {
        get
        {
            return _startChargeBackground;
        }

        set
        {
            if (_startChargeBackground == value)
            {
                return;
            }

            _startChargeBackground = value;
            OnPropertyChanged(StartChargeBackgroundPropertyName);
        }
    }

    public const string EndChargeForegroundPropertyName = "EndChargeForeground";
    private SolidColorBrush _endChargeForeground = null;

    public SolidColorBrush EndChargeForeground
    {
        get
        {
            return _endChargeForeground;
        }

        set
        {
            if (_endChargeForeground == value)
            {
                return;
            }

            _endChargeForeground = value;
            OnPropertyChanged(EndChargeForegroundPropertyName);
        }
    }

    public const string EndChargeBackgroundPropertyName = "EndChargeBackground";
    private SolidColorBrush _endChargeBackground = null;

    public SolidColorBrush EndChargeBackground
    {
        get
        {
            return _endChargeBackground;
        }

        set
        {
            if (_endChargeBackground == value)
            {
                return;
            }

            _endChargeBackground = value;
            OnPropertyChanged(EndChargeBackgroundPropertyName);
        }
    }


    /// <summary>
    /// The <see cref="MinCharge" /> property's name.
    /// </summary>
    public const string MinChargePropertyName = "MinCharge";
    /// <summary>
    /// Starts at 0 and is set from the ions in IonsResetHandler, or to 0 when a file has no ions.
    /// </summary>
    private int _minCharge = 0;

    /// <summary>
    /// Sets and gets the MinCharge property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public int MinCharge
    {
        get
        {
            return _minCharge;
        }

        set
        {
            if (_minCharge == value)
            {
                return;
            }

            _minCharge = value;
            OnPropertyChanged(MinChargePropertyName);
        }
    }

    /// <summary>
    /// The <see cref="MaxCharge" /> property's name.
    /// </summary>
    public const string MaxChargePropertyName = "MaxCharge";
    /// <summary>
    /// Starts at 300 until IonsResetHandler measures a file's ions; a file with no ions sets it to
    /// 0.
    /// </summary>
    private int _maxCharge = 300;

    /// <summary>
    /// Sets and gets the MaxCharge property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public int MaxCharge
    {
        get
        {
            return _maxCharge;
        }

        set
        {
            if (_maxCharge == value)
            {
                return;
            }

            _maxCharge = value;
            OnPropertyChanged(MaxChargePropertyName);
        }
    }

    public const string CachedIonsPropertyName = "CachedIons";
    private ReadOnlyMemory<PlotIonInfo> _cachedIons;
    /// <summary>
    /// ReadOnlyMemory equality compares the underlying buffer, start and length, not the elements,
    /// so only a different slice raises the change.
    /// </summary>
    public ReadOnlyMemory<PlotIonInfo> CachedIons
    {
        get
        {
            return _cachedIons;
        }

        set
        {
            if (_cachedIons.Equals(value))
            {
                return;
            }

            _cachedIons = value;

            OnPropertyChanged(CachedIonsPropertyName);
        }
    }

    public const string HeatmapHasBeenFilteredPropertyName = "HeatmapHasBeenFiltered";
    private bool _heatmapHasBeenFiltered = false;
    public bool HeatmapHasBeenFiltered
    {
        get => _heatmapHasBeenFiltered;
        set
        {
            if (_heatmapHasBeenFiltered == value)
            {
                return;
            }

            _heatmapHasBeenFiltered = value;
            OnPropertyChanged(HeatmapHasBeenFilteredPropertyName);
        }
    }

    public const string HasBeenChargeRangeFilteredPropertyName = "HasBeenChargeRangeFiltered";
    private bool _hasBeenChargeRangeFiltered = false;
    /// <summary>
    /// Cleared whenever the filtered and total counts match, and set only when a user range removes
    /// ions.
    /// </summary>
    public bool HasBeenChargeRangeFiltered
    {
        get => _hasBeenChargeRangeFiltered;
        set
        {
            if (_hasBeenChargeRangeFiltered == value)
            {
                return;
            }

            _hasBeenChargeRangeFiltered = value;
            OnPropertyChanged(HasBeenChargeRangeFilteredPropertyName);
        }
    }

    public const string GlobalIonsHaveBeenFilteredPropertyName = "GlobalIonsHaveBeenFiltered";
    private bool _globalIonsHaveBeenFiltered = false;
    /// <summary>
    /// Each change builds a new band brush, so MainBandColor raises its own change along with this
    /// property.
    /// </summary>
    public bool GlobalIonsHaveBeenFiltered
    {
        get => _globalIonsHaveBeenFiltered;
        set
        {
            if (_globalIonsHaveBeenFiltered == value)
            {
                return;
            }

            _globalIonsHaveBeenFiltered = value;

            if (_globalIonsHaveBeenFiltered)
            {
                this.MainBandColor = new SolidColorBrush(this.FilteredBandColor);
            }
            else
            {
                this.MainBandColor = new SolidColorBrush(this.StandardBandColor);
            }
            OnPropertyChanged(GlobalIonsHaveBeenFilteredPropertyName);
        }
    }

    public const string FilteredIonCountPropertyName = "FilteredIonCount";
    private int _filteredIonCount = 0;
    /// <summary>
    /// Recomputes RemainingIonPercent and RemainingIonMessage from the current TotalIonCount, so
    /// callers set the total first. Example: 800 of 1000 gives 0.8 and a message of 800 followed by
    /// that percentage in parentheses. The derived values refresh only when the count itself
    /// changes.
    /// </summary>
    public int FilteredIonCount 
    {
        get => _filteredIonCount;
        set
        {
            if (_filteredIonCount == value)
            {
                return;
            }

            this._filteredIonCount = value;

            this.RemainingIonPercent = (double)this._filteredIonCount / this.TotalIonCount;

            this.RemainingIonMessage = $"{this._filteredIonCount} ({this.RemainingIonPercent:P})";
            OnPropertyChanged(FilteredIonCountPropertyName);
        }
    }

    public const string TotalIonCountPropertyName = "TotalIonCount";
    private int _totalIonCount = 0;
    public int TotalIonCount
    {
        get => _totalIonCount;
        set
        {
            if (_totalIonCount == value)
            {
                return;
            }

            _totalIonCount = value;
            OnPropertyChanged(TotalIonCountPropertyName);
        }
    }

    public const string RemainingIonPercentPropertyName = "RemainingIonPercent";
    private double _remainingIonPercent = 0.0;
    public double RemainingIonPercent
    {
        get => _remainingIonPercent;
        set
        {
            if (_remainingIonPercent == value)
            {
                return;
            }

            _remainingIonPercent = value;
            OnPropertyChanged(RemainingIonPercentPropertyName);
        }
    }

    public const string RemainingIonMessagePropertyName = "RemainingIonMessage";
    private string _remainingIonMessage = null;
    public string RemainingIonMessage
    {
        get => _remainingIonMessage;
        set
        {
            if (_remainingIonMessage == value)
            {
                return;
            }

            _remainingIonMessage = value;
            OnPropertyChanged(RemainingIonMessagePropertyName);
        }
    }

    public const string ThresholdAggregatessPropertyName = "ThresholdAggregates";
    private ICollection<ThresholdAggregateInfo> _thresholdAggregates = null;
    /// <summary>
    /// The base aggregate list that SendFilteredThresholdAggregatesResetMessage copies; it stays
    /// null until the first stored aggregates message arrives.
    /// </summary>
    public ICollection<ThresholdAggregateInfo> ThresholdAggregates
    {
        get => _thresholdAggregates;
        set
        {
            if( _thresholdAggregates == value)
            {
                return;
            }

            _thresholdAggregates = value;
            OnPropertyChanged(ThresholdAggregatessPropertyName);
        }
    }
    #endregion
}
