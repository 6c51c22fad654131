/*
 * Builds a dialog that compares a base spectrum with spectra loaded from chosen files, drawing
 * each as a series on one shared chart. Every entry in Files keeps its raw ions, so its spectrum
 * can be rebuilt on a background thread whenever ResolutionAdjust or ShowRawCharge changes.
 * CreateFromSpectrum sets the settings and adds the base entry first. AddFileCommand reads ions
 * from each chosen database and adds a flipped entry. Toggling an entry's IsVisible or IsFlipped
 * removes or re-adds its chart series. SpectrumId ties each entry to its chart series and is null
 * while the entry is hidden.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Welveza.I2MS.Database.I2MS;
using Welveza.IO;
using Welveza.MassSpectrometry;
using Welveza.Oso.Properties;
using Welveza.SpectralViewing;
using Welveza.SpectralViewing.ViewModels;
using Welveza.Windows;

namespace Welveza.Oso.ViewModels;

public class CompareDialogViewModel : ObservableObject
{
    /// <summary>
    /// Used only when ShowRawCharge is on, and set only through CreateFromSpectrum.
    /// </summary>
    private double _calibrationCoefficient;

    public CompareDialogViewModel()
    {
        InitializeCommands();
        this.Files = new ObservableCollection<CompareFileModel>();
        this.SpectrumChartViewModel = new SpectralChartViewModel()
        {
            RulerEnabled = true,
            ShowLegend = false,
            NormalizationMode = NormalizationMode.IntraSeries,
        };
        // Listening to its own notifications is what turns a change of ResolutionAdjust or
        // ShowRawCharge into a rebuild of every spectrum.
        this.PropertyChanged += CompareDialogViewModel_PropertyChanged;
    }

    /// <summary>
    /// Only those two property names start a rebuild; changes to IsBusy, Files and the rest are
    /// ignored here.
    /// </summary>
    private async void CompareDialogViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(this.ResolutionAdjust))
        {
            await this.UpdateAllSpectra("Resolution Adjusting...");
        }
        else if (e.PropertyName == nameof(this.ShowRawCharge))
        {
            await this.UpdateAllSpectra("Toggling Raw Charge...");
        }
    }

    public static async Task<CompareDialogViewModel> CreateFromSpectrum(bool isMzSpectrum, ReadOnlyMemory<PlotIonInfo> cachedBaseIons, double resolutionAdjust, bool isNonQuantizedSpectrum, double calibrationCoefficient)
    {
        // Backing fields are written directly rather than through the setters, so no
        // PropertyChanged is raised and no UpdateAllSpectra starts while the dialog is still being
        // built.
        var rtn = new CompareDialogViewModel()
        {
            _calibrationCoefficient = calibrationCoefficient,
            _showRawCharge = isNonQuantizedSpectrum,
            _resolutionAdjust = resolutionAdjust,
            _isMzSpectrum = isMzSpectrum
        };
        rtn.SpectrumChartViewModel.YAxisTitle = "Normalized Intensity (%)";
        rtn.SpectrumChartViewModel.XAxisTitle = isMzSpectrum ?
            (string)Application.Current.Resources["axisTitleMz"] :
            (string)Application.Current.Resources["axisTitleMass"];
        // GetUpdatedSpectrum reads ShowRawCharge, IsMzSpectrum and ResolutionAdjust, so the fields
        // above must already be set for the base spectrum to match the dialog's settings.
        var spectrum = await rtn.GetUpdatedSpectrum(cachedBaseIons);
        await rtn.SetBaseSpectrum(spectrum, cachedBaseIons);
        return rtn;
    }

    #region Public Properties

    public const string IsBusyPropertyName = "IsBusy";
    private bool _isBusy = false;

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

    public const string IsBusyMessagePropertyName = "IsBusyMessage";
    private string _isBusyMessage;

    public string IsBusyMessage
    {
        get => _isBusyMessage;
        set
        {
            if (_isBusyMessage == value)
            {
                return;
            }

            _isBusyMessage = value;
            OnPropertyChanged(IsBusyMessagePropertyName);
        }
    }

    public const string SpectrumChartViewModelPropertyName = "SpectrumChartViewModel";
    private SpectralChartViewModel _SpectrumChartViewModel;

    public SpectralChartViewModel SpectrumChartViewModel
    {
        get => _SpectrumChartViewModel;
        set
        {
            if (_SpectrumChartViewModel == value)
            {
                return;
            }

            _SpectrumChartViewModel = value;
            OnPropertyChanged(SpectrumChartViewModelPropertyName);
        }
    }

    private ObservableCollection<CompareFileModel> _files;

    public ObservableCollection<CompareFileModel> Files
    {
        get => _files;
        set => SetProperty(ref _files, value);
    }

    public const string ResolutionAdjustPropertyName = "ResolutionAdjust";
    private double _resolutionAdjust;

    public double ResolutionAdjust
    {
        get => _resolutionAdjust;
        set
        {
            // An equal value returns without notifying, so the costly rebuild runs only on a real
            // change.
            if (_resolutionAdjust == value)
            {
                return;
            }

            _resolutionAdjust = value;
            OnPropertyChanged(ResolutionAdjustPropertyName);
        }
    }

    private bool _showRawCharge = false;

    public bool ShowRawCharge
    {
        get => _showRawCharge;
        // SetProperty raises PropertyChanged under this property's name, which the constructor's
        // handler turns into a rebuild.
        set => SetProperty(ref _showRawCharge, value);
    }

    private bool _ResolutionAdjustEnabled = true;

    /// <summary>
    /// Turned off for the length of UpdateAllSpectra and turned back on in its finally block.
    /// </summary>
    public bool ResolutionAdjustEnabled
    {
        get => _ResolutionAdjustEnabled;
        set => SetProperty(ref _ResolutionAdjustEnabled, value);
    }

    public const string IsMzSpectrumPropertyName = "IsMzSpectrum";
    private bool _isMzSpectrum = false;

    public bool IsMzSpectrum
    {
        get => _isMzSpectrum;
        set
        {
            if (_isMzSpectrum == value)
            {
                return;
            }

            _isMzSpectrum = value;
            OnPropertyChanged(IsMzSpectrumPropertyName);
        }
    }

    #endregion

    #region Commands

    public RelayCommand AddFileCommand { get; set; }

    /// <summary>
    /// Selected files are added one after another; a failure on one shows a message and the loop
    /// goes on with the next. Zoom extents are applied once, after all files are in.
    /// </summary>
    private async void AddFileCommandAux()
    {
        var fileDialog = new OpenFileDialog()
        {
            InitialDirectory = Settings.Default.DefaultWorkingDirectory,
            DefaultExt = ".dmt",
            Multiselect = true,
            Filter = "Direct Mass Technology file|*.dmt|I2MS file|*.i2ms"
        };
        // ShowDialog returns a nullable bool, so both false and null count as cancelled and
        // nothing is added.
        if (fileDialog.ShowDialog() == true)
        {
            foreach (var path in fileDialog.FileNames)
            {
                try
                {
                    await this.AddCompareFileSpectrum(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Could not open {Path.GetFileName(path)}: {ex.Message}");
                }
            }

            this.SpectrumChartViewModel.AnimateZoomExtents();
        }
    }

    public RelayCommand<CompareFileModel> DeleteFileCommand { get; set; }

    /// <summary>
    /// A hidden entry has no chart series, so only a non-null id is removed from the chart.
    /// Unsubscribing stops later changes on the removed entry from reaching the chart.
    /// </summary>
    private async void DeleteFileCommandAux(CompareFileModel model)
    {
        if (model.SpectrumId != null)
        {
            await this.SpectrumChartViewModel.RemoveSpectralData(model.SpectrumId.Value);
        }
        model.PropertyChanged -= this.Model_PropertyChanged;
        this.Files.Remove(model);
    }

    private void InitializeCommands()
    {
        this.AddFileCommand = new RelayCommand(this.AddFileCommandAux);
        this.DeleteFileCommand = new RelayCommand<CompareFileModel>(this.DeleteFileCommandAux);
    }

    #endregion
    /// <summary>
    /// One generator for the whole dialog, so each new entry gets the next color in sequence, the
    /// base entry first.
    /// </summary>
    private ColorGenerator _colorGenerator = new();

    /// <summary>
    /// The base entry has no File, so its Name is "(Original)"; it cannot be deleted and is drawn
    /// unflipped.
    /// </summary>
    public async Task SetBaseSpectrum(IMzSpectrum spectrum, ReadOnlyMemory<PlotIonInfo> cachedBaseIons)
    {
        var model = new CompareFileModel()
        {
            CachedIons = cachedBaseIons,
            Spectrum = spectrum,
            CanDelete = false,
            IsVisible = true,
            IsFlipped = false,
            Color = _colorGenerator.GetNextColor()
        };
        await this.AddNewModel(model);
    }

    private async Task AddNewModel(CompareFileModel model)
    {
        // The handler is attached first and the entry joins Files only after the chart has
        // returned its series id. Setting SpectrumId notifies, but the handler ignores that name.
        model.PropertyChanged += this.Model_PropertyChanged;
        model.SpectrumId = await this.SpectrumChartViewModel.AddSpectralData(
            model.Spectrum,
            model.Name,
            true,
            null,
            model.Color,
            model.IsFlipped);
        this.Files.Add(model);
    }

    /// <summary>
    /// Only IsVisible and IsFlipped lead to chart work; assignments to Spectrum and SpectrumId made
    /// elsewhere in this class do not re-enter here.
    /// </summary>
    private async void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not CompareFileModel model)
        {
            return;
        }

        if (e.PropertyName == nameof(CompareFileModel.IsVisible))
        {
            await this.UpdateSpectrumVisibility(model);
        }
        else if (e.PropertyName == nameof(CompareFileModel.IsFlipped))
        {
            await this.FlipSpectrum(model);
        }
    }

    /// <summary>
    /// The finally block clears IsBusy even when reading the file throws; the exception then
    /// reaches AddFileCommandAux, which reports it. A file with no ions is reported and not added.
    /// </summary>
    private async Task AddCompareFileSpectrum(string filePath)
    {
        try
        {
            this.IsBusyMessage = "Generating Comparison...";
            this.IsBusy = true;
            var model = await this.CreateCompareSpectrum(filePath);
            if (model == null)
            {
                MessageBox.Show("File contains no ions.");
                return;
            }

            await this.AddNewModel(model);
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Entries are rebuilt one at a time from their cached ions with the current settings. A hidden
    /// entry gets a new Spectrum but no chart call.
    /// </summary>
    private async Task UpdateAllSpectra(string message)
    {
        try
        {
            this.ResolutionAdjustEnabled = false;
            this.IsBusyMessage = message;
            this.IsBusy = true;
            foreach (var file in this.Files)
            {
                var spectrum = await this.GetUpdatedSpectrum(file.CachedIons);
                file.Spectrum = spectrum;
                // A hidden spectrum has no chart id; only its stored spectrum is replaced, and it is
                // drawn with the model's name, color and flip when shown again.
                if (file.SpectrumId == null && file.IsVisible)
                {
                    file.SpectrumId = await this.SpectrumChartViewModel.AddSpectralData(
                        file.Spectrum,
                        file.Name,
                        true,
                        null,
                        file.Color,
                        file.IsFlipped);
                }
                else if (file.SpectrumId != null)
                {
                    await this.SpectrumChartViewModel.UpdateSpectralData(file.SpectrumId.Value, file.Spectrum);
                }
            }

            this.IsBusy = false;
        }
        finally
        {
            this.ResolutionAdjustEnabled = true;
        }
    }

    /// <summary>
    /// The settings are read inside the background task, so the spectrum uses their values at the
    /// moment the task runs. In raw-charge mode the calibration coefficient and the kilodalton
    /// display setting are passed on; otherwise IsMzSpectrum chooses between an m/z spectrum and a
    /// mass spectrum.
    /// </summary>
    private async Task<IMzSpectrum> GetUpdatedSpectrum(ReadOnlyMemory<PlotIonInfo> ions)
    {
        return await Task.Run(() =>
        {
            var weight = this.GetCreateSpectrumWeight();
            if (this.ShowRawCharge)
            {
                return SpectrumUtility.CreateNonQuantizedSpectrum(ions, _calibrationCoefficient, weight, UtilityService.Service.DisplayKilodaltons, 1);
            }
            else
            {
                return SpectrumUtility.CreateSpectrum(ions, this.IsMzSpectrum, weight);
            }
        });
    }

    /// <summary>
    /// Opening the database, updating it and reading ions all run off the UI thread, and the ions
    /// are copied into an array. The admin update finishes before the reader opens the file. An
    /// empty result yields null. A compare entry starts flipped and can be deleted.
    /// </summary>
    private async Task<CompareFileModel?> CreateCompareSpectrum(string filePath)
    {
        IMzSpectrum spectrum;
        ReadOnlyMemory<PlotIonInfo> cachedCompareIons = await Task.Run(() =>
        {
            var admin = new SQLiteI2msDatabaseAdmin(filePath);
            admin.UpdateIfNeeded();
            using var reader = new SQLiteI2msReader(filePath);
            return reader.CreateIonsForPlots().ToArray();
        });

        if (cachedCompareIons.IsEmpty)
        {
            return null;
        }

        spectrum = await this.GetUpdatedSpectrum(cachedCompareIons);

        return new CompareFileModel()
        {
            File = new FileInfo(filePath),
            CachedIons = cachedCompareIons,
            Spectrum = spectrum,
            CanDelete = true,
            IsVisible = true,
            IsFlipped = true,
            Color = _colorGenerator.GetNextColor()
        };
    }

    /// <summary>
    /// A ResolutionAdjust above 0.0001 gives its reciprocal, so 2 gives 0.5 and 0.25 gives 4. Zero,
    /// negative values or anything at or below the threshold leave the weight at 1, which avoids
    /// dividing by zero.
    /// </summary>
    private double GetCreateSpectrumWeight()
    {
        var weight = 1d;
        if (this.ResolutionAdjust > 0.0001d)
        {
            weight = 1 / this.ResolutionAdjust;
        }

        return weight;
    }

    /// <summary>
    /// Showing an entry adds a new series from its stored Spectrum, name, color and flip, and keeps
    /// the new id. Hiding removes the series and clears the id, which UpdateAllSpectra later
    /// checks.
    /// </summary>
    private async Task UpdateSpectrumVisibility(CompareFileModel model)
    {
        if (model.IsVisible)
        {
            model.SpectrumId = await this.SpectrumChartViewModel.AddSpectralData(
                model.Spectrum,
                model.Name,
                true,
                null,
                model.Color,
                model.IsFlipped);
        }
        else if (model.SpectrumId != null)
        {
            await this.SpectrumChartViewModel.RemoveSpectralData(model.SpectrumId.Value);
            model.SpectrumId = null;
        }
    }

    /// <summary>
    /// Flip is passed only when a series is created, so a visible entry is removed and added again
    /// with the new IsFlipped. A hidden entry needs nothing now, because its flip is read when it
    /// is shown again.
    /// </summary>
    private async Task FlipSpectrum(CompareFileModel model)
    {
        if (model.SpectrumId != null)
        {
            await this.SpectrumChartViewModel.RemoveSpectralData(model.SpectrumId.Value);
            model.SpectrumId = await this.SpectrumChartViewModel.AddSpectralData(
                model.Spectrum,
                model.Name,
                true,
                null,
                model.Color,
                model.IsFlipped);
        }
    }
}
