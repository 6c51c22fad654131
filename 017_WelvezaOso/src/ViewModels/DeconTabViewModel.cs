using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Welveza.MassSpectrometry;
using Welveza.I2MS.SpectrumCreation;
using Welveza.SpectralProcessing;
using Welveza.SpectralProcessing.Deconvolution;
using Welveza.SpectralViewing.ViewModels;
using Welveza.Brimerel;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace Welveza.Oso.ViewModels;

public class DeconTabViewModel : ChildObservableObject
{
    #region Labeled Observable Properties

    public const string MassResultsPropertyName = "MassResults";
    private ObservableCollection<DeconResult> _massResults;

    public const string SelectedMassResultPropertyName = "SelectedMassResult";
    private DeconResult _selectedMassResult;

    public const string SpectrumChartViewModelPropertyName = "SpectrumChartViewModel";
    private SpectralChartViewModel _spectrumChartViewModel;

    private double _chargeCarrier;

    #endregion

    #region Constructors

    public DeconTabViewModel() : base(null, "Test Decon", "") { }

    public DeconTabViewModel(
        MainViewModel mainViewModel,
        string tabName,
        string imageSource
    ) : base(mainViewModel, tabName, imageSource)
    {
        InitializeCommands();
    }

    #endregion

    private void InitializeCommands()
    {
        RunXtractCommand = new RelayCommand(RunXtract);
    }

    public RelayCommand RunXtractCommand { get; set; }

    private async void RunXtract()
    {
        // The spectrum is fetched on the UI thread; only the deconvolution itself runs in the
        // background. A failure here ends in an async void method, so nothing awaits or catches
        // it.
        // As in the Spectrum tab's decon, the spectrum is the one shown, masses in daltons.
        var isMassSpectrum = MainViewModel.ChildViewers.OfType<SpectrumTabViewModel>().First().IsMassSpectrum;
        var spectrum = MainViewModel.GetCurrentSpectrum(isMassSpectrum);
        // A mass view holds neutral masses; it is deconvolved as its [M+H]+ form with a charge
        // range of 1 to 1, since Xtract reads a charge 1 peak as [M+H]+, so the masses found are
        // the masses shown. The m/z view uses the main view model's charge range.
        var masses = await RunXtract(isMassSpectrum ? PlusProtonProfileSpectrum.Create((IProfileSpectrum)spectrum) : spectrum, isMassSpectrum ? 1 : MainViewModel.StartCharge, isMassSpectrum ? 1 : MainViewModel.EndCharge);
        // The tab shows the spectrum the user was looking at, with the fits drawn over it.
        SpectrumChartViewModel = new SpectralChartViewModel { ShowLegend = false, StrokeThickness = 1 };
        await SpectrumUtility.AddOrUpdateSpectrum(null, SpectrumChartViewModel, spectrum);
        // The proton charges the fits and the rows' zoom in the m/z view; the mass view's are
        // neutral. It is set before the rows, so a row selected as they arrive zooms with it.
        _chargeCarrier = isMassSpectrum ? 0 : 1.007276466;
        // A new collection replaces the old one rather than being filled in place, so the setter
        // raises a single change notification.
        MassResults = new ObservableCollection<DeconResult>(masses.Select(x => new DeconResult(x)));

        await AddFitAnnotations(masses, SpectrumChartViewModel, MainViewModel.InformationProvider, _chargeCarrier);
    }

    public static async Task<ICollection<IInferredNeutralMass>?> RunXtract(
        IMzSpectrum spectrum,
        int startCharge = 1,
        int endCharge = 1)
    {
        // Both centroiding and deconvolution run on a pool thread so the UI stays responsive; the
        // parameter is reassigned inside the lambda only.
        return await Task.Run(
            () =>
            {
                // centroid it if it's profile spectrum
                if (spectrum is IProfileSpectrum profileSpectrum)
                {
                    Centroider centroider = new Centroider();
                    spectrum = centroider.CalculateCentroidData(profileSpectrum);
                }

                // Xtract reads each peak's resolution from the centroided spectrum, and its noise
                // from the spectrum's sampled noise (zero where there is none).
                spectrum = new CentroidSpectrum(
                    spectrum.GetMz(),
                    spectrum.GetIntensity(),
                    ((ICentroidSpectrum)spectrum).GetResolution(),
                    spectrum.SampledNoise);

                XtractParameters xtractParameters = new XtractParameters();
                // The mass window is taken from the spectrum's own first and last m/z, so the
                // whole spectrum is always searched.
                xtractParameters.SetParameter(XtractParameters.StartMass, spectrum.FirstMz);
                xtractParameters.SetParameter(XtractParameters.EndMass, spectrum.LastMz);
                // With the defaults of 1 and 1, only singly charged species are considered.
                xtractParameters.SetParameter(XtractParameters.StartCharge, startCharge);
                xtractParameters.SetParameter(XtractParameters.EndCharge, endCharge);
                xtractParameters.SetParameter(XtractParameters.ResolutionAt400, 200_000);
                xtractParameters.SetParameter(
                    XtractParameters.AnalyzerType,
                    "Analyzer_Sector");
                // An empty path makes Xtract use its built-in averagine table (no table file is shipped).
                xtractParameters.SetParameter(XtractParameters.AveragineTablePath, string.Empty);

                Xtract deconvoluter = new Xtract(xtractParameters);

                return deconvoluter.InferMass(spectrum);
            });
    }

    public static async Task<ICollection<IInferredNeutralMass>?> RunThrash(
        IMzSpectrum spectrum,
        ICoreInformationProvider informationProvider,
        int startCharge = 1,
        int endCharge = 1)
    {
        return await Task.Run(
            () =>
            {
                // centroid it if it's profile spectrum
                if (spectrum is IProfileSpectrum profileSpectrum)
                {
                    Centroider centroider = new Centroider();
                    spectrum = centroider.CalculateCentroidData(profileSpectrum);
                }

                var parameters = new ThrashParameters();

                // Only the upper charge bound is applied; startCharge is accepted but never passed
                // on.
                parameters.SetParameter(ThrashParameters.MaximumCharge, endCharge);
                parameters.SetParameter(ThrashParameters.MaximumMass, 200_000);
                parameters.SetParameter(ThrashParameters.SignalToNoiseCutoff, 3);
                parameters.SetParameter(ThrashParameters.MinimumRL, 0.9);
                parameters.SetParameter(ThrashParameters.AveragineToleranceInPpm, 3.0);
                // Each window is as wide as the averagine pattern (size 0): a 1 m/z window holds
                // about one peak of a singly charged envelope, whose monoisotopic peak is then
                // placed an isotope high.
                parameters.SetParameter(ThrashParameters.WindowSize, 0.0);

                // The averagine table covers masses 100 to 200000, matching MaximumMass above, so
                // every candidate mass has an entry.
                var averagineCache = PrecomputedAveragineCache.CreateAndFill(
                    informationProvider,
                    100,
                    200_000);

                Thrash thrash = new Thrash(parameters, averagineCache);

                // The awaited result can be null, per the nullable return type.
                var results = thrash.InferMass(spectrum, default);

                return results;
            });
    }

    public static async Task AddFitAnnotations(
        ICollection<IInferredNeutralMass> results,
        SpectralChartViewModel viewModel,
        ICoreInformationProvider informationProvider,
        double chargeCarrier = 1.007276466,
        double xScale = 1)
    {
        // Isotope distributions are generated off the UI thread; only the final hand-off to the
        // chart runs on the caller's context.
        var annotations = await Task.Run(
            () =>
            {
                var chain = new List<ISpectralAnnotation>(results.Count);

                // 1.007276466 is the proton mass. Each distribution is charged with the given
                // carrier: the proton for m/z, none for a mass view's (charge 1) neutral masses,
                // whose x values are divided by xScale (1000 when the chart shows kDa).
                Mercury7 generator = new Mercury7(1.0e-5, 1.007276466);

                foreach (var result in results)
                {
                    // One averagine distribution is built per neutral mass and reused for every
                    // charge state of that mass.
                    var generalIsotopicDistr = AveragineUtility.GetAveragineDistribution(
                        generator,
                        result.Mass,
                        informationProvider);

                    foreach (var resultChargeState in result.ChargeStates)
                    {
                        var isotopeFractionResult = generalIsotopicDistr.CreateChargedDistribution(resultChargeState.Charge, chargeCarrier);

                        // Theoretical relative abundances are scaled by the summed observed
                        // intensity. For example, a fraction of 0.3 with SumIntensity 1e6 becomes
                        // 3e5.
                        double[] yvalues = [.. isotopeFractionResult.GetIntensity().Select(x => x * result.SumIntensity)];

                        chain.Add(
                            new SpectralAnnotation(
                                isotopeFractionResult.GetMz().Select(x => x / xScale).ToArray(),
                                yvalues));
                    }
                }

                return chain;
            });

        viewModel.AddIsotopicFitAnnotations(annotations);
    }

    #region Event Handling

    private void ZoomToDeconResult(DeconResult result)
    {
        // Each charge state Xtract found for the row sits where the chart shows it,
        // (Mass + z × carrier) / z, as AddFitAnnotations draws the fits.
        SpectrumChartViewModel?.ZoomToChargeStates(
            [
                .. result.ChargeStates.Select(x => new IsotopicallyResolvedChargeStatePosition(x.Charge, (result.Mass + x.Charge * _chargeCarrier) / x.Charge))
            ], false);
    }

    private record SpectralAnnotation(IList<double> XValues, IList<double> YValues) : ISpectralAnnotation;

    #endregion

    #region Public Observable Properties

    private record IsotopicallyResolvedChargeStatePosition(int Charge, double MonoisotopicMz)
        : IIsotopicallyResolvedChargeStatePosition
    {
        public IMzIntensityData GetTheoreticalIsotopeFit()
        {
            // Zooming needs only the position, so the fit is the monoisotopic m/z alone.
            return new CentroidSpectrum([MonoisotopicMz], [1d], null);
        }
    }

    public ObservableCollection<DeconResult> MassResults
    {
        get => _massResults;
        set
        {
            if (_massResults == value)
                return;

            _massResults = value;
            OnPropertyChanged(MassResultsPropertyName);
        }
    }

    public DeconResult SelectedMassResult
    {
        get => _selectedMassResult;
        set
        {
            if (_selectedMassResult == value)
                return;

            _selectedMassResult = value;
            OnPropertyChanged(SelectedMassResultPropertyName);

            // Clearing the selection leaves the chart's zoom as it is.
            if (_selectedMassResult != null)
                ZoomToDeconResult(_selectedMassResult);
        }
    }

    public SpectralChartViewModel SpectrumChartViewModel
    {
        get => _spectrumChartViewModel;
        set
        {
            if (_spectrumChartViewModel == value)
                return;

            _spectrumChartViewModel = value;
            OnPropertyChanged(SpectrumChartViewModelPropertyName);
        }
    }

    #endregion
}
