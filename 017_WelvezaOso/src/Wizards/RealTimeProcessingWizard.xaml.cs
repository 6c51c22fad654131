/*
 * Shows a window whose Run button only sets a true dialog result, which closes it when it was
 * opened with ShowDialog. No processing happens in this code itself.
 */
#nullable enable

using System.Windows;
using Welveza.I2MS;
using SciChart.Charting.Model.DataSeries;
using Welveza.SpectralProcessing;
using Welveza.SpectralViewing;
using Welveza.Windows;
using Syncfusion.Windows.Tools.Controls;

namespace Welveza.Oso.Wizards;

/// <summary>
/// Interaction logic for RealTimeProcessingWizard.xaml
/// </summary>
public partial class RealTimeProcessingWizard  : Window
{
    public RealTimeProcessingWizard()
    {
        this.InitializeComponent();
    }
    
    private async void BtnRunClick(object sender, RoutedEventArgs e)
    {
        this.DialogResult = true;
    }
}
