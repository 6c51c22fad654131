/*
 * Point metadata for summary chart points, holding a selection flag and a text label. Each one
 * raises PropertyChanged with its constant name only when the value really changes.
 */
using System.ComponentModel;
using SciChart.Charting.Model.DataSeries;

namespace Welveza.Oso.ViewModels;

public class SummarymMetadata : IPointMetadata, INotifyPropertyChanged
{
    /// <summary>
    /// Subscribers can compare against this constant instead of a repeated literal.
    /// </summary>
    public const string IsSelectedPropertyName = "IsSelected";
    private bool _isSelected;
    public const string LabelPropertyName = "Label";
    private string _label;

    public SummarymMetadata(string label)
    {
        // This goes through the setter, but no handler can be attached yet, so no event reaches
        // anyone.
        Label = label;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            // Setting the same value twice raises only one notification.
            if (_isSelected == value)
            {
                return;
            }
            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsSelectedPropertyName));
        }
    }
    
    public string Label
    {
        get
        {
            return _label;
        }
        set
        {
            // Strings compare by value, so an equal new string raises nothing.
            if (_label == value)
            {
                return;
            }
            _label = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(LabelPropertyName));
        }
    }

}
