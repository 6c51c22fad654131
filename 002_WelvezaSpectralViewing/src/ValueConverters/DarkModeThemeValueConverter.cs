/*
 * Turns a bool into a SciChart theme name string: "SciChartv4Dark" for true and "BrightSpark" for
 * false. Any other input, null included, throws a TopDownException. Conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welveza.SpectralViewing.ValueConverters;

public class DarkModeThemeValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b)
        {
            return b ? "SciChartv4Dark" : "BrightSpark";
        }
        else
        {
            throw new TopDownException("Expected bool value to pick theme.");
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
