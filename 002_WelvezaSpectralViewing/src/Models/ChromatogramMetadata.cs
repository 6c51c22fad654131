using SciChart.Charting.Model.DataSeries;
using System.ComponentModel;

namespace Welveza.SpectralViewing.Models;

/// <summary>
/// Per-point metadata of a chromatogram: the selection flag and the label text shown for the point.
/// </summary>
public class ChromatogramMetadata : IPointMetadata, INotifyPropertyChanged
{
    private bool _isSelected;
    private string _label;

    public ChromatogramMetadata(string label)
    {
        _label = label;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
                return;
            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public string Label
    {
        get => _label;
        set
        {
            if (_label == value)
                return;
            _label = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Label)));
        }
    }
}
