/*
 * Rebuilds the AAV chart each time an IonsResetMessage arrives. The spectrum is computed on a pool
 * thread, then a fresh chart view model is built on the UI dispatcher and filled only when the
 * spectrum has points. Cleanup drops the chart.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;
using Welveza.Oso.Messages;
using Welveza.SpectralViewing.ViewModels;

namespace Welveza.Oso.ViewModels;

/// <summary>
/// The AAV tab: the mass spectrum of the ions currently shown (after the charge and heatmap
/// filters), rebuilt whenever the ions are reset.
/// </summary>
public class AavTabViewModel : ChildObservableObject
{
    private SpectralChartViewModel _spectrumChartViewModel;

    public AavTabViewModel(MainViewModel mainViewModel, string tabName, string imageSource)
        : base(mainViewModel, tabName, imageSource)
    {
        // The handler reaches the tab through r instead of capturing this, so the weak
        // registration does not keep the tab alive.
        WeakReferenceMessenger.Default.Register<AavTabViewModel, IonsResetMessage>(this, (r, m) => r.IonsResetHandler(m));
    }

    public SpectralChartViewModel SpectrumChartViewModel
    {
        get => _spectrumChartViewModel;
        set => SetProperty(ref _spectrumChartViewModel, value);
    }

    private async void IonsResetHandler(IonsResetMessage message)
    {
        var ions = message.Ions;
        var spectrum = await Task.Run(() => SpectrumUtility.CreateSpectrum(ions));

        await Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            // A new chart replaces the old one, so bindings see a property change; an empty
            // spectrum leaves the new chart blank.
            SpectrumChartViewModel = new SpectralChartViewModel { ShowLegend = false, StrokeThickness = 1 };
            if (spectrum.Length > 0)
            {
                await SpectrumUtility.AddOrUpdateSpectrum(null, SpectrumChartViewModel, spectrum);
            }
        });
    }

    protected override async Task Cleanup()
    {
        SpectrumChartViewModel = null;
    }
}
