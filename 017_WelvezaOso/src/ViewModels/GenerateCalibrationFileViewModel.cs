/*
 * Collects input data files from a file dialog or a drop, runs an autocalibration over them while
 * plotting one normalized score curve per file, and writes the result to a CSV calibration file.
 * The run command starts RunAutocalibration, which builds one transient processor and then visits
 * the files in turn, taking one item from each file per pass. Each item goes through RunOneFile,
 * and the chart series is created or updated from the result. The last result per file ends up in
 * FinalProcessingInfos. Saving first cancels any running task and awaits it through the shared
 * _cancellationTokenSource and _autoCalTask, so a partial run can still be written.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Welveza.I2MS.ChargeAssignment;
using Welveza.Oso.Properties;
using Welveza.I2MS.Transients;
using Welveza.SpectralProcessing;
using Welveza.Brimerel;
using Welveza.Tools;
using Welveza.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Environment = System.Environment;
using MathNet.Numerics.Statistics;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace Welveza.Oso.ViewModels;

public class GenerateCalibrationFileViewModel : ObservableObject
{
  private UtilityService _utilityService;
  /// <summary>
  /// Created anew by each run. Cancelled by CancelAutoCalProcess, which both the save command and
  /// outside callers use.
  /// </summary>
  private CancellationTokenSource? _cancellationTokenSource;
  /// <summary>
  /// Holds the last run's task so that saving can await it. A finished task stays here, and
  /// awaiting it again returns at once.
  /// </summary>
  private Task? _autoCalTask;

  public GenerateCalibrationFileViewModel()
  {
    // Selects the 50000 window for RollingAutocalibration. If this is false or null, the run uses
    // 100000.
    Is50K = true;

    IsInternal = App.GetIsInternal();

    _utilityService = App.GetUtilityService();

    AutocalibrationRenderableSeries = new ObservableCollection<IRenderableSeriesViewModel>();
    AutocalibrationAnnotations = new ObservableCollection<IAnnotationViewModel>();
    InputFileNames = [];
    FinalProcessingInfos = [];

    InitializeCommands();
  }

  public event EventHandler? Saved;

  private void InitializeCommands()
  {
    PickInputDirectoryCommand = new RelayCommand(PickInputDirectoryCommandAux);
    SaveFileCommand = new RelayCommand(SaveFileCommandAux);
    PickFilterTemplateCommand = new RelayCommand(PickFilterTemplateCommandAux);
    RunAutoCalibrationCommand = new RelayCommand(RunAutoCalibrationCommandAux);
  }

  /// <summary>
  /// InputFileNames is deduplicated by bare file name, but InputFiles is deduplicated by full path.
  /// So two files with the same name in different folders are shown once but processed twice.
  /// </summary>
  public void HandleFiles(string[] droppedFilePaths)
  {
    InputFileNames.AddRange(Array.ConvertAll(droppedFilePaths, Path.GetFileName).Where(x => !InputFileNames.Contains(x)));
    InputFiles = (InputFiles ?? []).Union(droppedFilePaths).ToArray();
  }

  public RelayCommand PickInputDirectoryCommand { get; set; }

  private async void PickInputDirectoryCommandAux()
  {
    var dlg = new OpenFileDialog
    {
      DefaultExt = ".raw",
      Filter = "Raw file|*.raw",
      InitialDirectory = Oso.Properties.Settings.Default.DefaultWorkingDirectory,
      Multiselect = true,
    };

    bool? result = dlg.ShowDialog();
    if (result == true)
    {
      var folder = Path.GetDirectoryName(dlg.FileName);
      // The chosen folder is remembered as the default only when it is shorter than 240
      // characters. Otherwise the default becomes the application folder path.
      if ( folder!.Length < 240)
      {
        Welveza.Oso.Properties.Settings.Default.DefaultWorkingDirectory = Path.GetDirectoryName(dlg.FileName);
      }
      else
      {
        Welveza.Oso.Properties.Settings.Default.DefaultWorkingDirectory = UtilityService.GetApplicationFolderPath();
      }

      if (dlg.FileNames != null && dlg.FileNames.Length != 0)
      {
        InputFileNames.AddRange(Array.ConvertAll(dlg.FileNames, Path.GetFileName).Where(x => !InputFileNames.Contains(x)));
        InputFiles = (InputFiles ?? []).Union(dlg.FileNames).ToArray();
      }
    }
  }

  #region InputFileNames

  public const string InputFileNamesPropertyName = "InputFileNames";
  private ObservableCollection<string> _inputFileNames;

  public ObservableCollection<string> InputFileNames
  {
    get => _inputFileNames;
    set
    {
      if (_inputFileNames == value)
      {
        return;
      }

      _inputFileNames = value;
      OnPropertyChanged(InputFileNamesPropertyName);
    }
  }
  #endregion

  #region InputFiles

  public const string InputFilesPropertyName = "InputFiles";
  private string[] _inputFiles;

  public string[] InputFiles
  {
    get => _inputFiles;
    set
    {
      if (_inputFiles == value)
      {
        return;
      }

      _inputFiles = value;
      OnPropertyChanged(InputFilesPropertyName);
    }
  }

  #endregion

  #region SelectedFilterTemplate

  public const string SelectedFilterTemplatePropertyName = "SelectedFilterTemplate";
  private FilterTemplateSummary _selectedFilterTemplate;

  public FilterTemplateSummary SelectedFilterTemplate
  {
    get => _selectedFilterTemplate;
    set
    {
      if (_selectedFilterTemplate == value)
      {
        return;
      }

      _selectedFilterTemplate = value;
      OnPropertyChanged(SelectedFilterTemplatePropertyName);
    }
  }

  #endregion

  #region FinalProcessingInfos

  public const string FinalProcessingInfosPropertyName = "FinalProcessingInfos";
  private List<ProcessingInfo> _FinalProcessingInfos;

  public List<ProcessingInfo> FinalProcessingInfos
  {
    get => _FinalProcessingInfos;
    set
    {
      if (_FinalProcessingInfos == value)
      {
        return;
      }

      _FinalProcessingInfos = value;
      OnPropertyChanged(FinalProcessingInfosPropertyName);

      OnPropertyChanged("CanSaveCalibration");
    }
  }

  #endregion

  #region SaveFilePath

  public const string SaveFilePathPropertyName = "SaveFilePath";
  private string _SaveFilePath = default;

  public string SaveFilePath
  {
    get
    {
      return _SaveFilePath;
    }

    set
    {
      if (_SaveFilePath == value)
      {
        return;
      }

      _SaveFilePath = value;
      OnPropertyChanged(SaveFilePathPropertyName);
    }
  }

  #endregion

  private static readonly ColorGenerator ColorGenerator = new();

  /// <summary>
  /// Result of one processing step for one file. Preprocessed is the peak count of that item's
  /// transient and Processed is its single-ion count. MedianSlope and StandardDeviation cover every
  /// slope gathered for the file so far.
  /// </summary>
  public record ProcessingInfo(List<ScorePair> AutoCalScores, double Coefficient, int Preprocessed, int Processed, double MedianSlope, int MedianCharge, double AverageSlope, double StandardDeviation, InjectionModeType InjectionModeType);

  /// <summary>
  /// Per-file state that persists across passes of the round-robin loop. The enumerator is kept as
  /// the non-generic IEnumerator, which is why its Current value is cast back to IStoriBytesInfo.
  /// </summary>
  private class CalibrationInputFileInfo(string inputFile, StoriBytesReader storiBytesReader, XyDataSeries<double, double> calibrationDataSeries, bool addedSeries, Color seriesColor, RollingAutocalibration rollingAutocalibration, List<double> slopes, ProcessingInfo? processingInfo, IEnumerator<IStoriBytesInfo> storiBytesEnumerator, InjectionModeType injectionModeType)
  {
    public string FileName { get; set; } = inputFile;
    public StoriBytesReader BytesReader { get; set; } = storiBytesReader;
    public XyDataSeries<double, double> CalibrationDataSeries { get; set; } = calibrationDataSeries;
    public bool AddedSeries { get; set; } = addedSeries;
    public Color SeriesColor { get; set; } = seriesColor;
    public RollingAutocalibration RollingAutocal { get; set; } = rollingAutocalibration;
    public List<double> Slopes { get; set; } = slopes;
    public ProcessingInfo? AutoCalProcessingInfo { get; set; } = processingInfo;
    public System.Collections.IEnumerator StoriBytesstoriBytesEnumerator { get; set; } = storiBytesEnumerator;
    public InjectionModeType InjectionModeType { get; set; } = injectionModeType;
  }

  public RelayCommand SaveFileCommand { get; set; }

  /// <summary>
  /// Cancelling and awaiting before writing lets the run loop finish its current pass and assign
  /// FinalProcessingInfos. Without this, the file would be written from stale or empty results.
  /// </summary>
  private async void SaveFileCommandAux()
  {
    CancelAutoCalProcess();
    if (_autoCalTask != null)
    {
      await _autoCalTask;
    }
    await WriteCalibrationFile();
  }

  public RelayCommand PickFilterTemplateCommand { get; set; }

  private async void PickFilterTemplateCommandAux()
  {
    var dlg = new OpenFileDialog
    {
      DefaultExt = ".json",
      Filter = "JSON file|*.json",
      InitialDirectory = Oso.Properties.Settings.Default.FilterTemplateFileDirectory,
    };

    bool? result = dlg.ShowDialog();
    if (result == true)
    {
      var templates = _utilityService.GetFilterTemplates();

      // Only templates that the utility service already lists can be selected. A file outside that
      // list sets the selection to null.
      SelectedFilterTemplate = templates.Where(x => x.FullPath == dlg.FileName).FirstOrDefault();
    }
  }

  #region AutocalibrationRenderableSeries

  public const string AutocalibrationRenderableSeriesPropertyName = "AutocalibrationRenderableSeries";
  private ObservableCollection<IRenderableSeriesViewModel> _autocalibrationRenderableSeries;

  public ObservableCollection<IRenderableSeriesViewModel> AutocalibrationRenderableSeries
  {
    get => _autocalibrationRenderableSeries;
    set
    {
      if (_autocalibrationRenderableSeries == value)
      {
        return;
      }

      _autocalibrationRenderableSeries = value;
      OnPropertyChanged(AutocalibrationRenderableSeriesPropertyName);
    }
  }

  #endregion

  #region AutocalibrationAnnotations

  public const string AutocalibrationAnnotationsPropertyName = "AutocalibrationAnnotations";
  private ObservableCollection<IAnnotationViewModel> _autocalibrationAnnotations;

  public ObservableCollection<IAnnotationViewModel> AutocalibrationAnnotations
  {
    get => _autocalibrationAnnotations;
    set
    {
      if (_autocalibrationAnnotations == value)
      {
        return;
      }

      _autocalibrationAnnotations = value;
      OnPropertyChanged(AutocalibrationAnnotationsPropertyName);
    }
  }

  #endregion

  public RelayCommand RunAutoCalibrationCommand { get; set; }

  private async void RunAutoCalibrationCommandAux()
  {
    // Does nothing when no files have been added. IsRunning is set both here and inside
    // RunAutocalibration, so either path clears it when done.
    if (InputFiles is not { Length: > 0})
    {
      return;
    }

    IsRunning = true;

    _autoCalTask = RunAutocalibration();
    await _autoCalTask;

    IsRunning = false;
  }

  private async Task RunAutocalibration()
  {
    List<IStoriBytesProvider> providers = [];

    try
    {
      IsRunning = true;

      _cancellationTokenSource = new CancellationTokenSource();
      var token = _cancellationTokenSource.Token;
      // Caps parallel work at one fewer than the logical processor count, for example 7 on an
      // 8-processor machine.
      ParallelOptions po = new() { MaxDegreeOfParallelism = Environment.ProcessorCount - 1 };
      var storiTransientProcessorParameters = new StoriTransientProcessor.Parameters();
      // Building the matrix runs on the thread pool so the UI thread stays responsive. The
      // processor built from it is shared by every file in the run.
      var matrix = await Task.Run(() => StoriTransientProcessor.BuildMatrix(storiTransientProcessorParameters));
      var transientProcessor = new StoriTransientProcessor(storiTransientProcessorParameters, matrix);

      List<CalibrationInputFileInfo> calibrationInputFileInfos = [];
      int count = 0;
      foreach (var inputFile in InputFiles)
      {
        InjectionModeType injectionModeType = InjectionModeType.FtFull;
        // Only .raw files have their injection mode read from the tune of their first scan. Any
        // other extension keeps FtFull.
        if (Path.GetExtension(inputFile).ToLower() == ".raw")
        {
          using (var reader = new RawFileReader(inputFile))
          {
            injectionModeType = await reader.GetTuneInjectionMode(reader.FirstScanNumber);
          }
        }
        var storiBytesProvider = UtilityService.Service.GetStoriBytesProvider(inputFile);
        // The sum of all providers' file counts is the progress denominator. For example, with
        // providers of 10 and 30 items, progress reads 0.5 after 20 items.
        count += storiBytesProvider.GetFileCount();
        providers.Add(storiBytesProvider);
        var storiBytesEnumerator = storiBytesProvider.GetStoriBytes().GetEnumerator();


        CurrentAutoCalFileName = Path.GetFileName(inputFile);

        StoriBytesReader storiBytesReader = new();
        if (SelectedFilterTemplate != null)
        {
          // The template is deserialized again for each input file. If it has no MzFilter, the
          // default reader is kept.
          var filterTemplate = _utilityService.DeserializeFilterTemplate(SelectedFilterTemplate.FullPath);
          if (filterTemplate?.MzFilter != null)
          {
            storiBytesReader = new StoriBytesReader(filterTemplate.MzFilter);
          }
        }

        calibrationInputFileInfos.Add(new CalibrationInputFileInfo(
        CurrentAutoCalFileName, storiBytesReader, new XyDataSeries<double, double>() { SeriesName = inputFile }, 
        false, 
        ColorGenerator.GetNextColor(), 
        new RollingAutocalibration(Is50K == true ? 50000 : 100000),
        [], 
        null,
        storiBytesEnumerator, injectionModeType));
      }

      bool remainingInfos = true;
      int progressCount = 0;
      // Each pass takes at most one item from every file. The loop ends when no enumerator
      // advanced during a pass. Cancellation is checked only before each item, so results gathered
      // up to then are still kept.
      while (remainingInfos)
      {
        remainingInfos = false;
        foreach (var calibrationInputFileInfo in calibrationInputFileInfos)
        {
          if (!token.IsCancellationRequested && calibrationInputFileInfo.StoriBytesstoriBytesEnumerator.MoveNext())
          {
            remainingInfos = true;
            progressCount++;
            ProgressValue = (double)progressCount / count;
            var storiBytesInfo = (IStoriBytesInfo)calibrationInputFileInfo.StoriBytesstoriBytesEnumerator.Current;
            // Each call is awaited before the next one starts. This means a file's Slopes list and
            // RollingAutocal are never used by two calls at once.
            calibrationInputFileInfo.AutoCalProcessingInfo = await RunOneFile(calibrationInputFileInfo.BytesReader, storiBytesInfo, transientProcessor, calibrationInputFileInfo.RollingAutocal, calibrationInputFileInfo.Slopes, calibrationInputFileInfo.InjectionModeType, po);

            var calibrationSeries = new LineRenderableSeriesViewModel { StrokeThickness = 1, Stroke = calibrationInputFileInfo.SeriesColor, DataSeries = calibrationInputFileInfo.CalibrationDataSeries };

            if (calibrationInputFileInfo.AutoCalProcessingInfo != null)
            {
              // On a file's first result, a data series sized to the score count is created and
              // added to the chart. Its points are appended as (coefficient, score), with the
              // score min–max scaled to 0..1. For example, scores 2, 4 and 6 become 0, 0.5 and 1.
              if (!calibrationInputFileInfo.AddedSeries)
              {
                var minScore = calibrationInputFileInfo.AutoCalProcessingInfo.AutoCalScores.Min(x => x.Score);
                var range = calibrationInputFileInfo.AutoCalProcessingInfo.AutoCalScores.Max(x => x.Score) - minScore;
                calibrationInputFileInfo.CalibrationDataSeries = new XyDataSeries<double, double>(calibrationInputFileInfo.AutoCalProcessingInfo.AutoCalScores.Count) { SeriesName = calibrationInputFileInfo.FileName };
                calibrationSeries.DataSeries = calibrationInputFileInfo.CalibrationDataSeries;
                AutocalibrationRenderableSeries.Add(calibrationSeries);
                for (int i = 0; i < calibrationInputFileInfo.AutoCalProcessingInfo.AutoCalScores.Count; i++)
                {
                  var score = calibrationInputFileInfo.AutoCalProcessingInfo.AutoCalScores[i];
                  calibrationInputFileInfo.CalibrationDataSeries.Append(score.Coefficient, (score.Score - minScore) / range);
                }

                calibrationInputFileInfo.AddedSeries = true;
              }
              else
              {
                // Later results rewrite only the Y values by index. The X values from the first
                // result are kept, and the code relies on each later score list being at least as
                // long as that first one.
                UpdateAutoCal(calibrationInputFileInfo.AutoCalProcessingInfo.AutoCalScores, calibrationInputFileInfo.AutoCalProcessingInfo.Coefficient, progressCount % 50 == 0, calibrationInputFileInfo.CalibrationDataSeries);
              }
            }
          }
        }
      }
      // Files whose enumerator yielded nothing leave a null entry here. Setting this property also
      // raises the change notification for CanSaveCalibration.
      FinalProcessingInfos = [.. calibrationInputFileInfos.Select(x => x.AutoCalProcessingInfo)];
    }

    catch (Exception exception)
    {
      MessageBox.Show(exception.Message ?? "", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    finally
    {
      // Providers are disposed whether the run finishes, is cancelled or throws. IsRunning is also
      // cleared here in every case.
      foreach (var provider in providers)
      {
        provider.Dispose();
      }

      IsRunning = false;
    }
  }

  /// <summary>
  /// Reads and processes one transient off the UI thread. The item's ion slopes are added to the
  /// file's running slope list and its ions to the rolling autocalibration. The coefficient is then
  /// derived from the accumulated scores.
  /// </summary>
  private async Task<ProcessingInfo?> RunOneFile(StoriBytesReader reader, IStoriBytesInfo info, StoriTransientProcessor transientProcessor,
    RollingAutocalibration autocalibration, List<double> slopes, InjectionModeType injectionModeType,
    ParallelOptions po, CancellationToken token = default, IProgress<double>? progress = null)
  {
    return await Task.Run(() =>
    {
      var transient = reader.Read(info);

      var singleIons = transientProcessor.ProcessTransient(-1, transient, po, null, token).ToArray();

      slopes.AddRange(singleIons.Select(x => x.Slope));
      var median = slopes.Median();

      autocalibration.AppendIons(singleIons);

      var scores = autocalibration.GetScores();
      var coefficient = Autocalibration.FindCoefficient(scores, 9);

      // When FindCoefficient returns 0, the rolling calibration's own ChargeToSlope is used
      // instead.
      if (coefficient == 0)
      {
        coefficient = autocalibration.ChargeToSlope;
      }

      // For example, a median slope of 250 with coefficient 12.3 gives 20.33, which rounds to
      // charge 20. AverageSlope is then 20 × 12.3 = 246.
      var medianCharge = (int)Math.Round(median / coefficient, MidpointRounding.AwayFromZero);

      return new ProcessingInfo(scores, coefficient, transient.Peaks.Count, singleIons.Length, slopes.Median(), medianCharge, medianCharge * coefficient, slopes.StandardDeviation(), injectionModeType);
    });
  }

  /// <summary>
  /// Min–max scales the new scores into the existing series in place, using the same normalization
  /// as the first result.
  /// </summary>
  private void UpdateAutoCal(List<ScorePair> scores, double coefficient, bool showPeak, XyDataSeries<double, double> calibrationDataSeries)
  {
    var minScore = scores.Min(x => x.Score);
    var range = scores.Max(x => x.Score) - minScore;
    for (int i = 0; i < scores.Count; i++)
    {
      var score = scores[i];
      calibrationDataSeries.Update(i, (score.Score - minScore) / range);
    }
  }

  private async Task WriteCalibrationFile()
  {
    // Because the all-null case returns here, a list with a single entry always holds a non-null
    // result by the time the single-file branch reads it.
    if (FinalProcessingInfos.Count == 0 || FinalProcessingInfos.All(x => x == null))
    {
      return;
    }

    var dlg = new SaveFileDialog
    {
      Filter = "Comma Separated Files | *.csv",
      InitialDirectory = Oso.Properties.Settings.Default.CalibrationFileDirectory,
    };
    var result = dlg.ShowDialog();
    if (result == true)
    {
      StringBuilder sb = new();
      // The header is one string with an embedded newline: the injection mode comment of the first
      // non-null result, then the column names.
      sb.Append($"#InjectionMode:{FinalProcessingInfos.First(x => x != null).InjectionModeType}{Environment.NewLine}Charge,Slope,StandardDeviation");
      // With one file, the output is a full table for charges 1 to the maximum possible charge.
      // Each slope is charge × coefficient and each deviation is slope / 25. For example,
      // coefficient 12 at charge 3 gives the row 3,36,1.44.
      if (FinalProcessingInfos.Count == 1)
      {
        var coefficient = FinalProcessingInfos.First().Coefficient;
        int maxCharge = App.GetMaximumPossibleCharge();
        await File.WriteAllLinesAsync(dlg.FileName, [sb.ToString(), .. Enumerable.Range(1, maxCharge).Select(x => $"{x},{string.Format(CultureInfo.InvariantCulture, "{0}", x * coefficient)},{string.Format(CultureInfo.InvariantCulture, "{0}", (x * coefficient) / 25.0)}")]);
      }
      else
      {
        // With several files, the output has one row per file holding its median charge, average
        // slope and deviation. A null result writes an empty row of two commas. Invariant culture
        // keeps the decimal separator as a period.
        await using var writer = new StreamWriter(dlg.FileName);
        await writer.WriteLineAsync(sb.ToString());
        foreach (var info in FinalProcessingInfos)
        {
          await writer.WriteLineAsync(string.Create(CultureInfo.InvariantCulture, $"{info?.MedianCharge},{info?.AverageSlope},{info?.StandardDeviation}"));
        }

      }

      // Records the saved path and raises Saved only after a write has actually happened.
      // Cancelling the dialog leaves both untouched.
      SaveFilePath = dlg.FileName;
      Saved?.Invoke(this, EventArgs.Empty);
    }
  }

  public void CancelAutoCalProcess()
  {
    // Has no effect before the first run, and no effect once the source has already been
    // cancelled.
    _cancellationTokenSource?.Cancel();
  }

  #region IsRunning
  public const string IsRunningPropertyName = "IsRunning";
  private bool _IsRunning = default;

  public bool IsRunning
  {
    get => _IsRunning;
    set
    {
      if (_IsRunning == value)
      {
        return;
      }

      _IsRunning = value;
      OnPropertyChanged(IsRunningPropertyName);

      OnPropertyChanged("CanSaveCalibration");
    }
  }

  /// <summary>
  /// True while a run is active, since saving then cancels it and keeps partial results. Also true
  /// once any results exist, and this count includes null entries.
  /// </summary>
  public bool CanSaveCalibration => IsRunning || FinalProcessingInfos.Count > 0;



  #endregion

  #region Is50K

  public const string Is50KPropertyName = "Is50K";
  /// <summary>
  /// Is50K and Is100K are stored independently, and neither setter changes the other.
  /// </summary>
  private bool? _Is50K = true;

  public bool? Is50K
  {
    get => _Is50K;
    set
    {
      if (_Is50K == value)
      {
        return;
      }

      _Is50K = value;
      OnPropertyChanged(Is50KPropertyName);
    }
  }

  #endregion

  #region Is100K

  public const string Is100KPropertyName = "Is100K";
  private bool? _Is100K = false;

  public bool? Is100K
  {
    get => _Is100K;
    set
    {
      if (_Is100K == value)
      {
        return;
      }

      _Is100K = value;
      OnPropertyChanged(Is100KPropertyName);
    }
  }

  #endregion

  #region CurrentAutoCalFileName

  public const string CurrentAutoCalFileNamePropertyName = "CurrentAutoCalFileName";
  private string _currentAutoCalFileName;

  public string CurrentAutoCalFileName
  {
    get => _currentAutoCalFileName;
    set
    {
      if (_currentAutoCalFileName == value)
      {
        return;
      }

      _currentAutoCalFileName = value;
      OnPropertyChanged(CurrentAutoCalFileNamePropertyName);
    }
  }
  #endregion

  #region ProgressValue

  public const string ProgressValuePropertyName = "ProgressValue";
  private double _progressValue;

  /// <summary>
  /// Set from the run loop as a fraction between 0 and 1 of the summed provider counts.
  /// </summary>
  public double ProgressValue
  {
    get => _progressValue;
    set
    {
      if (_progressValue == value)
      {
        return;
      }

      _progressValue = value;
      OnPropertyChanged(ProgressValuePropertyName);
    }
  }

  #endregion

  #region IsInternal

  public const string IsInternalPropertyName = "IsInternal";
  private bool _isInternal = default;

  public bool IsInternal
  {
    get => _isInternal;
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
