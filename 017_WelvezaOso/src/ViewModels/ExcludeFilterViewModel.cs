/*
 * Holds an exclude filter's bounds and display data for binding. Only Start and End raise change
 * notifications, and only when the new value differs; the other properties give no notice when
 * set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SciChart.Charting.Visuals.Annotations;

namespace Welveza.Oso.ViewModels;

public class ExcludeFilterViewModel : ObservableObject, IFilterViewModel
{
    #region Constructors

    public ExcludeFilterViewModel()
    {
    }

    #endregion

    #region Public Observable Properties

    public string Id { get; set; }
    public string Type { get; set; }
    public bool IsIncludeFilter { get; set; }
    public string Name { get; set; }
    public string Display { get; set; }
    public List<Range> Ranges { get; set; }
    public List<BoxAnnotation> Annotations { get; set; }

    public const string StartPropertyName = "Start";
    private double _start;

    public double Start
    {
        get => _start;
        set
        {
            // Because of ==, a NaN never equals itself, so setting NaN raises a notification every
            // time.
            if (_start == value)
                return;

            _start = value;
            OnPropertyChanged(StartPropertyName);
        }
    }

    public const string EndPropertyName = "End";
    private double _end;

    public double End
    {
        get => _end;
        set
        {
            if (_end == value)
                return;

            _end = value;
            OnPropertyChanged(EndPropertyName);
        }
    }

    #endregion
}
