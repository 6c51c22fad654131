/*
 * Backs a summary tab that lists selected processing parameters and plots how many ions each
 * threshold filter removes. Two messenger registrations drive it. A parameters reset refills the
 * flat-buffer and charge-assignment parameter lists from the exposed-name set. A
 * threshold-aggregates reset rebuilds a stacked Remaining/Filtered column chart and a percent line
 * chart, with tooltip text per label, computing the data on a worker thread while bound
 * collections are changed through the application dispatcher. Three commands write out what is
 * shown: the parameters as a JSON template or CSV, and the chart's remaining counts as a
 * per-threshold CSV table.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Welveza.I2MS;
using Welveza.I2MS.Database;
using Welveza.I2MS.Transients;
using Welveza.Json;
using Welveza.Oso.Messages;
using Welveza.Oso.Properties;
using Welveza.SpectralProcessing;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.ViewportManagers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;
using System.Linq;



namespace Welveza.Oso.ViewModels
{
    /// <summary>
    /// Collections and chart objects are created once in Initialize and later cleared and refilled
    /// in place, so bindings keep the same instances; only the label provider and tooltip
    /// dictionaries are replaced by new objects on each rebuild.
    /// </summary>
    public class SummaryTabViewModel : ChildObservableObject
    {
        /// <summary>
        /// Obtained from App in Initialize; supplies parameter lookup, charge-assigner types and
        /// the parameter-file writer used by the template export.
        /// </summary>
        private UtilityService _utilityService;

        public const string IsGeneratingPlotPropertyName = "IsGeneratingPlot";
        /// <summary>
        /// True while a threshold histogram rebuild is in progress; set and reset only by
        /// ThresholdAggregatesResetHandler.
        /// </summary>
        private bool _isGeneratingPlot ;

        public const string FlatBufferProcessingParametersPropertyName = "FlatBufferProcessingParameters";
        /// <summary>
        /// Filled by ParametersResetHandler with the exposed transient-processor parameters; each
        /// entry's Type is StoriTransientProcessor.Parameters.
        /// </summary>
        private ObservableCollection<SummaryTabParameter> _flatBufferProcessingParameters;

        public const string ChargeAssignmentParametersPropertyName = "ChargeAssignmentParameters";
        /// <summary>
        /// Exposed charge-assignment parameters, each tagged with the assigner parameter type for
        /// its group; GenerateTemplateParameter reads the type of the first entry only.
        /// </summary>
        private ObservableCollection<SummaryTabParameter> _chargeAssignmentParameters;

        public const string ThresholdRenderableSeriesPropertyName = "ThresholdRenderableSeries";
        /// <summary>
        /// Holds the Remaining and Filtered stacked columns, in that order; ExportIonsFiltersToCSV
        /// reads the first one as its source of remaining counts.
        /// </summary>
        private ObservableCollection<IRenderableSeries> _thresholdRenderableSeries;

        public const string ThresholdRenderableSeriesViewportManagerPropertyName = "ThresholdRenderableSeriesViewportManager";
        private IViewportManager _thresholdRenderableSeriesViewportManager;

        public const string ThresholdXAxisLabelProviderPropertyName = "ThresholdXAxisLabelProvider";
        /// <summary>
        /// Turns chart x indices into the threshold names collected with the histogram; set to null
        /// while a rebuild is pending.
        /// </summary>
        private SummaryThresholdFilterXAxisLabelProvider _thresholdXAxisLabelProvider;

        public const string ThresholdPercentRenderableSeriesPropertyName = "ThresholdPercentRenderableSeries";
        /// <summary>
        /// Holds the single percent line series, whose y values are each filter's removed count as
        /// a fraction of the starting count.
        /// </summary>
        private ObservableCollection<IRenderableSeriesViewModel> _thresholdPercentRenderableSeries;

        public const string ThresholdPercentRenderableSeriesViewportManagerPropertyName = "ThresholdPercentRenderableSeriesViewportManager";
        private IViewportManager _thresholdPercentRenderableSeriesViewportManager;

        public const string LabelTooltipMappingPropertyName = "LabelTooltipMapping";
        /// <summary>
        /// Maps each threshold name to its description, with its parameter text on a second line
        /// when one exists.
        /// </summary>
        private Dictionary<String, String> _labelTooltipMapping;

        public const string LabelTooltipMapping2PropertyName = "LabelTooltipMapping2";
        /// <summary>
        /// Receives the same dictionary instance as LabelTooltipMapping on every rebuild.
        /// </summary>
        private Dictionary<String, String> _labelTooltipMapping2;

        /// <summary>
        /// Lower-case names of the parameters shown on the tab; incoming names are lower-cased
        /// before lookup, so matching ignores case.
        /// </summary>
        private readonly HashSet<String> _exposedParameters = new HashSet<String>()
        {
            "rsquaredthreshold",
            "durationthreshold",
            "minimumtimeofdeath",
            "signaltonoisethreshold",
            "ppm",
            "minionsinbin",
            "numchargeneighbors",
            "numisotopeneighbors",
            "numberofaveragedions",
            "mztolerance",
            "maximumtimeofbirth",
            "fccorrection"
        };

        /// <summary>
        /// Runs neither Initialize, InitializeCommands nor the message registrations, so the
        /// service, collections and commands stay null.
        /// </summary>
        public SummaryTabViewModel() : base(null, "Test Summary", "")
        {
        }

        /// <summary>
        /// Registers for both reset messages before Initialize runs, then creates the service,
        /// collections and commands.
        /// </summary>
        public SummaryTabViewModel(MainViewModel mainViewModel, string tabName, string imageSource) :
            base(mainViewModel, tabName, imageSource)
        {
            // The handlers receive the recipient as r instead of capturing this, so the lambdas
            // hold no reference to this view model.
            WeakReferenceMessenger.Default.Register<SummaryTabViewModel, ThresholdAggregatesResetMessage>(this, (r, m) => r.ThresholdAggregatesResetHandler(m));
            WeakReferenceMessenger.Default.Register<SummaryTabViewModel, ParametersResetMessage>(this, (r, m) => r.ParametersResetHandler(m));
            
            Initialize();
            InitializeCommands();
        }

        private void Initialize()
        {
            _utilityService = App.GetUtilityService();

            LabelTooltipMapping = new Dictionary<String, String>();

            // Both viewport managers have ZoomExtents called at the end of every histogram
            // rebuild.
            ThresholdRenderableSeriesViewportManager = new DefaultViewportManager();
            ThresholdRenderableSeries = new ObservableCollection<IRenderableSeries>();

            ThresholdPercentRenderableSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            ThresholdPercentRenderableSeriesViewportManager = new DefaultViewportManager();

            FlatBufferProcessingParameters = new ObservableCollection<SummaryTabParameter>();
            ChargeAssignmentParameters = new ObservableCollection<SummaryTabParameter>();
        }

        /// <summary>
        /// Each command wraps a private Aux method that asks for a file name before doing any work.
        /// </summary>
        private void InitializeCommands()
        {
            GenerateTemplateParameterCommand = new RelayCommand(GenerateTemplateParameterCommandAux);
            ExportSummaryParametersToCSVCommand = new RelayCommand(ExportSummaryParametersToCSVCommandAux);
            ExportIonsFiltersToCSVCommand = new RelayCommand(ExportIonsFiltersToCSVCommandAux);
        }

        #region Commands

        public RelayCommand GenerateTemplateParameterCommand { get; set; }

        /// <summary>
        /// Opens a save dialog in the configured template directory; a cancelled dialog, reported
        /// as false or null, writes nothing.
        /// </summary>
        private void GenerateTemplateParameterCommandAux()
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".json";
            saveFileDialog.InitialDirectory = Settings.Default.ParameterTemplateDirectory;
            saveFileDialog.Filter = "JavaScript Object Notation (json)|*.json";
            var fileDialogSuccess = saveFileDialog.ShowDialog();
            if (fileDialogSuccess ?? false)
            {
                GenerateTemplateParameter(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Copies the shown values onto fresh parameter objects, groups them the way UtilityService
        /// expects and writes the selected set as the template file.
        /// </summary>
        private void GenerateTemplateParameter(String fileName)
        {
            var groups = new List<ParameterGroup>();

            var flatBufferParameters = new Welveza.I2MS.Transients.StoriTransientProcessor.Parameters
            {
                Name = UtilityService.STORIProcessor
            };


            foreach (var parameter in FlatBufferProcessingParameters)
            {
                flatBufferParameters.SetParameter(parameter.Name, parameter.Value, true);
            }

            // The charge-assigner type is taken from the first listed parameter, so every shown
            // charge parameter is taken to belong to one assigner. When the list is empty, no
            // charge-assigner parameters are added.
            var chargeAssignmentParameters = ChargeAssignmentParameters.Count > 0 ? _utilityService.GetChargeAssignerParameters(ChargeAssignmentParameters.First().Type) : null;
            foreach (var parameter in ChargeAssignmentParameters)
            {
                chargeAssignmentParameters.SetParameter(parameter.Name, parameter.Value, true);
            }

            // Transient-processor parameters are added first; the charge-assignment group is added
            // only when a charge parameter was listed, so a tab with none writes a template
            // without that group.
            _utilityService.AddTransientProcessorParameters(groups, new ParametersBase[] { flatBufferParameters });
            if (chargeAssignmentParameters != null)
                _utilityService.AddChargeAssignmentParameters(groups, new ParametersBase[] { chargeAssignmentParameters });

            // GetSelectedParameters turns the built groups into the object that
            // WriteParametersFile writes to fileName.
            var parameters = _utilityService.GetSelectedParameters(groups);
            UtilityService.WriteParametersFile(fileName, parameters);
        }

        public RelayCommand ExportSummaryParametersToCSVCommand { get; set; }

        /// <summary>
        /// Declared async void so the relay command can start it; unlike the template export, the
        /// dialog is given no initial directory.
        /// </summary>
        private async void ExportSummaryParametersToCSVCommandAux()
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = "Comma-Separated Values (csv)|*.csv";
            var fileDialogSuccess = saveFileDialog.ShowDialog();
            if (fileDialogSuccess ?? false)
            {
                // The export is awaited, so any failure while writing is shown to the user.
                try
                {
                    await ExportSummaryParametersToCSV(saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes a header row and one row per parameter, flat-buffer entries first, each as
        /// GroupName, Name and Value separated by a comma and a space.
        /// </summary>
        private async Task ExportSummaryParametersToCSV(String filepath)
        {
            // The using declaration disposes the writer when the method ends, which flushes the
            // written lines to the file.
            using var writer = new StreamWriter(filepath);

            await writer.WriteLineAsync("Algorithm, Parameter, Value");
            foreach (var param in FlatBufferProcessingParameters)
            {
                await writer.WriteLineAsync($"{param.GroupName}, {param.Name}, {param.Value}");
            }
            foreach (var param in ChargeAssignmentParameters)
            {
                await writer.WriteLineAsync($"{param.GroupName}, {param.Name}, {param.Value}");
            }
        }

        public RelayCommand ExportIonsFiltersToCSVCommand { get; set; }

        /// <summary>
        /// Same dialog and error flow as the parameter export, applied to the threshold table.
        /// </summary>
        private async void ExportIonsFiltersToCSVCommandAux()
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = "Comma-Separated Values (csv)|*.csv";
            var fileDialogSuccess = saveFileDialog.ShowDialog();
            if (fileDialogSuccess ?? false)
            {
                // This is awaited too, so errors inside ExportIonsFiltersToCSV are shown.
                try
                {
                    await ExportIonsFiltersToCSV(saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds the filter table from the chart's Remaining y values, one row per x index,
        /// labelled through the x-axis label provider. Filtered is the drop from the previous
        /// remaining count; the of-current columns divide that drop by the previous count and the
        /// of-total columns divide it by the first count. Shares are written as fractions such as
        /// 0.8, not as percentages.
        /// </summary>
        private async Task ExportIonsFiltersToCSV(String filepath)
        {
            using var writer = new StreamWriter(filepath);

            await writer.WriteLineAsync("Threshold, Remaining, Filtered, % Remaining of Current, % Filtered of Current,% Remaining of Total, % Filtered of Total");
            
            // Needs a built histogram: First throws when the series collection is empty, and the
            // caller shows that exception in a message box.
            var values = ThresholdRenderableSeries.First().DataSeries.YValues;

            // The first value is the starting count and the base of every of-total column; its row
            // writes fixed shares of 1 and 0.
            int startCount = Convert.ToInt32(values[0]);
            writer.WriteLine($"{ThresholdXAxisLabelProvider.FormatLabel(0)}, {startCount}, 0, 1, 0,1,0");
            // The loop stops before the last index, which gets its own row below with the same
            // formula; the final row reads index Count - 2, so the table needs at least two
            // values.
            for (int i = 1; i < values.Count - 1; i++)
            {
                var previousCount = Convert.ToInt32(values[i - 1]);
                var value = Convert.ToInt32(values[i]);
                // Example with remaining values 1000, 800, 700: the row for 800 is 800, 200, 0.8,
                // 0.2, 0.8, 0.2, and the final row for 700 is 700, 100, 0.875, 0.125, 0.9, 0.1.
                writer.WriteLine($"{ThresholdXAxisLabelProvider.FormatLabel(i)}, {value}, {previousCount - value}, {1 - (previousCount - value) / (double)previousCount},{(previousCount - value) / (double)previousCount},{1 - (previousCount - value) / Convert.ToDouble(startCount)},{(previousCount - value) / Convert.ToDouble(startCount)}");
            }
            var previousCountFinal = Convert.ToInt32(values[values.Count - 1 - 1]);
            var valueFinal = Convert.ToInt32(values[values.Count - 1]);
            writer.WriteLine($"{ThresholdXAxisLabelProvider.FormatLabel(values.Count - 1)}, {valueFinal}, {previousCountFinal - valueFinal}, {1 - (previousCountFinal - valueFinal) / (double)previousCountFinal},{(previousCountFinal - valueFinal) / (double)previousCountFinal},{1 - (previousCountFinal - valueFinal) / Convert.ToDouble(startCount)},{(previousCountFinal - valueFinal) / Convert.ToDouble(startCount)}");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Ignores the initial-load message; otherwise it clears the threshold chart and rebuilds
        /// it only when the aggregates hold an EventIgnored entry with a non-zero count, because
        /// that entry is the starting count every filter share and the percent line divide by.
        /// </summary>
        private async void ThresholdAggregatesResetHandler(ThresholdAggregatesResetMessage message)
        {
            if (message.IsInitialLoad)
            {
                return;
            }

            IsGeneratingPlot = true;

            // Clearing goes through the dispatcher so the bound label provider and series
            // collection are changed on the UI thread.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ThresholdXAxisLabelProvider = null;
                ThresholdRenderableSeries.Clear();
            });

            // Materialised once, so the check below and the histogram pass work on the same list.
            var thresholdAggregates = message.ThresholdAggregates.ToList();

            if (thresholdAggregates.Count > 0)
            {
                if(thresholdAggregates.Any(x => x.Event == ThresholdEvent.EventIgnored && x.Count > 0))
                {
                    // The inner lambda is async, so the task it returns is awaited as well, and
                    // IsGeneratingPlot stays true until the histogram has finished building or failed.
                    try
                    {
                        await await Application.Current.Dispatcher.InvokeAsync(
                                async () =>
                                {
                                    await CreateThresholdAggregateHistograms(thresholdAggregates, message.IsFiltered);
                                });
                    }
                    finally
                    {
                        IsGeneratingPlot = false;
                    }
                }
            }

            // Also reached when no histogram is built, so the flag does not stay true for an empty
            // aggregate list or a zero starting count.
            IsGeneratingPlot = false;
        }

        /// <summary>
        /// Replaces both parameter lists with the exposed entries of the new parameter set; any
        /// entry whose lower-cased name is not in _exposedParameters is dropped.
        /// </summary>
        private void ParametersResetHandler(ParametersResetMessage message)
        {
            FlatBufferProcessingParameters.Clear();
            ChargeAssignmentParameters.Clear();


            foreach (var parameter in _utilityService.GetTransientParameters(message.Parameters))
            {
                if (_exposedParameters.Contains(parameter.Name.ToLower()))
                {
                    FlatBufferProcessingParameters.Add(new SummaryTabParameter
                    {
                        GroupName = parameter.GroupName,
                        Name = parameter.Name,
                        Value = parameter.Value,
                        Type = typeof(StoriTransientProcessor.Parameters)
                    });
                }
            }

            IEnumerable<II2msParameter> parameterGroups = _utilityService.GetAllChargeAssignmentParameters(message.Parameters);
            foreach (var parameter in parameterGroups)
            {
                if(_exposedParameters.Contains(parameter.Name.ToLower()))
                {
                    // The assigner type is looked up per parameter from its group name among all
                    // charge-assignment parameters, so different groups can carry different types.
                    var assemblyParameterType = _utilityService.GetChargeAssignerType(parameter.GroupName, parameterGroups);
                    ChargeAssignmentParameters.Add(new SummaryTabParameter
                    {
                        GroupName = parameter.GroupName,
                        Name = parameter.Name,
                        Value = parameter.Value,
                        Type = assemblyParameterType
                    });
                }
            }

        }


        /// <summary>
        /// Computes three data series on a worker thread, then builds the renderable series after
        /// the await, which resumes on the dispatcher that invoked this method. Each non-zero
        /// aggregate takes one x index in list order, so in filtered mode the AggregateCount entry
        /// has to come before its UserFiltered entry.
        /// </summary>
        private async Task CreateThresholdAggregateHistograms(IEnumerable<ThresholdAggregateInfo> cachedThresholdAggregates, Boolean isFiltered)
        {
            ThresholdRenderableSeries.Clear();
            ThresholdPercentRenderableSeries.Clear();
           
            var seriesCollection = await Task.Run(() =>
            {
                var includedSeries = new XyDataSeries<Double, Double> { SeriesName = "Remaining" };
                var excludedSeries = new XyDataSeries<Double, Double> { SeriesName = "Filtered" };
                var percentSeries = new XyDataSeries<Double, Double> { SeriesName = "Percent" };

                // SingleOrDefault throws if there is more than one EventIgnored aggregate; its
                // count seeds the running remaining count and is the divisor of the percent line.
                var startCount = cachedThresholdAggregates.SingleOrDefault(x => x.Event == ThresholdEvent.EventIgnored)?.Count ?? 0;

                int count = startCount;
                double finalUserCount = 0;
                int mz = 0;
                var labels = new List<String>();
                var map = new Dictionary<String, String>();
                // Zero-count aggregates are skipped entirely and take no x index, label or
                // tooltip.
                foreach (var cached in cachedThresholdAggregates
                                            .Where(x => x.Count != 0))
                {
                    // In filtered mode the AggregateCount entry gets no label and no columns,
                    // because its slot is taken by the UserFiltered entry that follows.
                    if (!(cached.Event == ThresholdEvent.AggregateCount && isFiltered))
                    {
                        labels.Add(cached.Name);
                    }
                    // Dictionary.Add throws on a repeated name, so the non-zero aggregates must
                    // have distinct names.
                    map.Add(cached.Name, cached.Description);
                    if (cached.Parameter != null)
                    {
                        map[cached.Name] += Environment.NewLine + cached.Parameter;
                    }
                    
                    if (cached.Event != ThresholdEvent.EventIgnored && cached.Event != ThresholdEvent.AggregateCount && cached.Id != "UserFiltered")
                    {
                        // Ordinary filters subtract their count from the running total, and their
                        // shares are of the count before the filter. Example: start 1000 and a
                        // filter of 200 give remaining 800 at 80.00%, filtered 200 at 20.00% and
                        // percent y 0.2; a next filter of 100 gives 700 at 87.50% and 100 at
                        // 12.50%.
                        count -= cached.Count;
                        double totalCount = cached.Count + count;
                        includedSeries.Append(mz,                       count, new SummaryMetadata($"{count / totalCount:p2}"));
                        excludedSeries.Append(mz,             cached.Count, new SummaryMetadata($"{cached.Count / totalCount:p2}"));
                        percentSeries.Append(mz,              cached.Count / (Double)startCount, new SummaryMetadata($"{cached.Count:n0}"));
                    }
                    else if (cached.Event == ThresholdEvent.EventIgnored || (cached.Event == ThresholdEvent.AggregateCount && !isFiltered))
                    {
                        // The starting count, and the final aggregate count when not filtered,
                        // show as a full Remaining column with zero filtered and zero percent.
                        includedSeries.Append(mz,                       cached.Count,                        new SummaryMetadata($"{1.0:p2}"));
                        excludedSeries.Append(mz,                       0.0,                                 new SummaryMetadata($"{0.0:p2}"));
                        percentSeries.Append(mz,                        0.0,                                 new SummaryMetadata($"{0.0:p2}"));
                    }
                    else if (cached.Event == ThresholdEvent.AggregateCount && isFiltered)
                    {
                        // Stores the count before user filtering; mz still advances, so the next
                        // UserFiltered entry draws at this index.
                        finalUserCount = cached.Count;
                    }
                    else if (cached.Id == "UserFiltered")
                    {
                        double tmpInclude = finalUserCount - cached.Count;
                        // UserFiltered is measured against finalUserCount, not the running count,
                        // and drawn at mz - 1, the slot the AggregateCount left empty; e.g. 700
                        // before and 50 user-filtered give 650 at 92.86% and 50 at 7.14%.
                        includedSeries.Append(mz - 1,                   finalUserCount - cached.Count,       new SummaryMetadata($"{tmpInclude / finalUserCount:p2}"));
                        excludedSeries.Append(mz - 1,                   cached.Count,                        new SummaryMetadata($"{cached.Count / finalUserCount:p2}"));
                        percentSeries.Append(mz - 1,                    cached.Count / (Double)startCount,   new SummaryMetadata($"{cached.Count:n0}"));
                    }
                    // mz counts every non-zero aggregate, including the unlabelled AggregateCount,
                    // so labels and x indices line up only because UserFiltered reuses that index.
                    mz++;
                }
                return (includedSeries, excludedSeries, percentSeries, labels, map);
            });
            // A new provider is built from the collected labels on each rebuild, so label index i
            // names x index i.
            ThresholdXAxisLabelProvider = new SummaryThresholdFilterXAxisLabelProvider(seriesCollection.labels.ToArray());
            // Both tooltip properties get the same dictionary object.
            LabelTooltipMapping = seriesCollection.map;
            LabelTooltipMapping2 = seriesCollection.map;
            // Both column series share StackedGroupId "Threshold", so Filtered stacks on top of
            // Remaining at each x index; a point width of 0.9 with zero absolute spacing leaves a
            // small gap between columns.
            var megaSeriesIncluded = new StackedColumnRenderableSeries
            {
                DataSeries = seriesCollection.includedSeries,
                DataPointWidth = 0.9,
                Fill = new SolidColorBrush(MainViewModel.DefaultColorScheme100),
                Opacity = 0.8,
                Stroke = Colors.Transparent,
                ShowLabel = false,
                Spacing = 0,
                SpacingMode = SpacingMode.Absolute,
                StackedGroupId = "Threshold"
            };
            var megaSeriesExcluded = new StackedColumnRenderableSeries
            {
                DataSeries = seriesCollection.excludedSeries,
                DataPointWidth = 0.9,
                Fill = new SolidColorBrush(MainViewModel.DefaultColorScheme25),
                Opacity = 0.8,
                Stroke = Colors.Transparent,
                ShowLabel = false,
                Spacing = 0,
                SpacingMode = SpacingMode.Absolute,
                StackedGroupId = "Threshold"
            };
            // The percent line is a series view model, matching the IRenderableSeriesViewModel
            // collection it is added to, unlike the column series.
            var megaSeriesPercent = new LineRenderableSeriesViewModel
            {
                DataSeries = seriesCollection.percentSeries,
                PointMarker = new EllipsePointMarker 
                    { Height = 5, 
                        Width = 5, 
                        Opacity = 1,
                        Fill = MainViewModel.DefaultColorScheme100,
                        Stroke = MainViewModel.DefaultColorScheme100,
                    },
                    Stroke = MainViewModel.DefaultColorScheme100
            };


            // Cleared again right before adding, so the collection holds exactly the new series
            // whatever was added since the earlier clears.
            ThresholdRenderableSeries.Clear();
            ThresholdRenderableSeries.Add(megaSeriesIncluded);
            ThresholdRenderableSeries.Add(megaSeriesExcluded);

            ThresholdPercentRenderableSeries.Clear();
            ThresholdPercentRenderableSeries.Add(megaSeriesPercent);

            // Rescales both charts to the ranges of the new data.
            ThresholdRenderableSeriesViewportManager.ZoomExtents();
            ThresholdPercentRenderableSeriesViewportManager.ZoomExtents();

        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// The setters here raise a change only when the value differs, using reference equality
        /// for collections, dictionaries and managers.
        /// </summary>
        public bool IsGeneratingPlot
        {
            get => _isGeneratingPlot;
            set
            {
                if (_isGeneratingPlot == value) return;
                _isGeneratingPlot = value;
                OnPropertyChanged(IsGeneratingPlotPropertyName);
            }
        }

        public ObservableCollection<SummaryTabParameter> FlatBufferProcessingParameters
        {
            get => _flatBufferProcessingParameters;
            set
            {
                if (_flatBufferProcessingParameters == value) return;
                _flatBufferProcessingParameters = value;
                OnPropertyChanged(FlatBufferProcessingParametersPropertyName);
            }
        }

        public ObservableCollection<SummaryTabParameter> ChargeAssignmentParameters
        {
            get => _chargeAssignmentParameters;
            set
            {
                if (_chargeAssignmentParameters == value) return;
                _chargeAssignmentParameters = value;
                OnPropertyChanged(ChargeAssignmentParametersPropertyName);
            }
        }

        public ObservableCollection<IRenderableSeries> ThresholdRenderableSeries
        {
            get => _thresholdRenderableSeries;
            set
            {
                if (_thresholdRenderableSeries == value) return;
                _thresholdRenderableSeries = value;
                OnPropertyChanged(ThresholdRenderableSeriesPropertyName);
            }
        }

        public IViewportManager ThresholdRenderableSeriesViewportManager
        {
            get => _thresholdRenderableSeriesViewportManager;
            set
            {
                if (_thresholdRenderableSeriesViewportManager == value) return;
                _thresholdRenderableSeriesViewportManager = value;
                OnPropertyChanged(ThresholdRenderableSeriesViewportManagerPropertyName);
            }
        }

        public SummaryThresholdFilterXAxisLabelProvider ThresholdXAxisLabelProvider
        {
            get => _thresholdXAxisLabelProvider;
            set
            {
                if (_thresholdXAxisLabelProvider == value) return;
                _thresholdXAxisLabelProvider = value;
                OnPropertyChanged(ThresholdXAxisLabelProviderPropertyName);
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> ThresholdPercentRenderableSeries
        {
            get => _thresholdPercentRenderableSeries;
            set
            {
                if (_thresholdPercentRenderableSeries == value) return;
                _thresholdPercentRenderableSeries = value;
                OnPropertyChanged(ThresholdPercentRenderableSeriesPropertyName);
            }
        }

        public IViewportManager ThresholdPercentRenderableSeriesViewportManager
        {
            get => _thresholdPercentRenderableSeriesViewportManager;
            set
            {
                if (_thresholdPercentRenderableSeriesViewportManager == value) return;
                _thresholdPercentRenderableSeriesViewportManager = value;
                OnPropertyChanged(ThresholdPercentRenderableSeriesViewportManagerPropertyName);
            }
        }

        public Dictionary<String, String> LabelTooltipMapping
        {
            get => _labelTooltipMapping;
            set
            {
                if (_labelTooltipMapping == value) return;
                _labelTooltipMapping = value;
                OnPropertyChanged(LabelTooltipMappingPropertyName);
            }
        }

        public Dictionary<String, String> LabelTooltipMapping2
        {
            get => _labelTooltipMapping2;
            set
            {
                if (_labelTooltipMapping2 == value) return;
                _labelTooltipMapping2 = value;
                OnPropertyChanged(LabelTooltipMapping2PropertyName);
            }
        }

        #endregion Properties

    }

    /// <summary>
    /// GroupName fills the Algorithm column of the parameter CSV, and Type selects the
    /// charge-assigner parameter object when a template is written.
    /// </summary>
    public class SummaryTabParameter : OsoParameter
    {
        public String GroupName { get; set; }
        public Type Type { get; set; }
    }

    /// <summary>
    /// Point metadata for chart columns and line points; Label holds the formatted share or count
    /// made when the point is appended.
    /// </summary>
    public class SummaryMetadata : IPointMetadata, System.ComponentModel.INotifyPropertyChanged
    {
        private string label;

        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(IsSelectedPropertyName));
            }
        }

        public const string LabelPropertyName = "Label";
        public string Label
        {
            get => label;
            set
            {
                if (label == value) return;
                label = value;

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(LabelPropertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets through the property, which raises PropertyChanged before any handler can be
        /// attached.
        /// </summary>
        public SummaryMetadata(string label)
        {
            this.Label = label;
        }
    }
}
