/*
 * Turns a bound ObservableCollection<GradientStop> into a LinearGradientBrush that is black
 * outside the band spanned by the scheme colors. Any other input yields a brush with no stops.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace Welveza.Oso.ValueConverters
{
  public class OsoGradientStopsToLinearGradientBrushConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var brush = new LinearGradientBrush();

      if (value is ObservableCollection<GradientStop> stops)
      {
        stops.OrderBy(x => x.Offset);
        var v100Stops = stops.Where(x => x.Color == App.GetColor("DefaultColorScheme0"));
        var v25Stop = stops.Where(x => x.Color == App.GetColor("DefaultColorScheme25")).FirstOrDefault();
        var v50Stop = stops.Where(x => x.Color == App.GetColor("DefaultColorScheme50")).FirstOrDefault();
        var v75Stop = stops.Where(x => x.Color == App.GetColor("DefaultColorScheme75")).FirstOrDefault();
        var v0Stops = stops.Where(x => x.Color == App.GetColor("DefaultColorScheme100"));

        // Min and Max throw on an empty sequence, so the input needs at least one stop in the
        // DefaultColorScheme0 color and one in the DefaultColorScheme100 color.
        var minV100Offset = v100Stops.Min(x => x.Offset);
        var maxV100Offset = v100Stops.Max(x => x.Offset);
        var minV0Offset = v0Stops.Min(x => x.Offset);
        var maxV0Offset = v0Stops.Max(x => x.Offset);

        // Two stops at the same offset make a hard edge. With scheme-0 stops at 0.1 and 0.2 and
        // scheme-100 stops at 0.8 and 0.9, the brush is black from 0 to 0.2, jumps to the scheme-0
        // color at 0.2, runs through the three middle stops, reaches the scheme-100 color at 0.8,
        // and stays black from 0.8 to 1.
        brush.GradientStops.Add(new GradientStop(Colors.Black, 0));
        brush.GradientStops.Add(new GradientStop(Colors.Black, maxV100Offset));
        brush.GradientStops.Add(new GradientStop(App.GetColor("DefaultColorScheme0"), maxV100Offset));
        brush.GradientStops.Add(v25Stop);
        brush.GradientStops.Add(v50Stop);
        brush.GradientStops.Add(v75Stop);
        brush.GradientStops.Add(new GradientStop(App.GetColor("DefaultColorScheme100"), minV0Offset));
        brush.GradientStops.Add(new GradientStop(Colors.Black, minV0Offset));
        brush.GradientStops.Add(new GradientStop(Colors.Black, 1));
      }

      return brush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
