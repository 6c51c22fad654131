/*
 * Attaches a settable selection flag to spectral chart points as SciChart point metadata.
 */
using System.ComponentModel;
using SciChart.Charting.Model.DataSeries;

namespace Welveza.Oso.ViewModels;

public class OsoSpectralPointMetaData : IPointMetadata, INotifyPropertyChanged
{
    public bool IsSelected { get; set; }
    public event PropertyChangedEventHandler PropertyChanged;
    
}
