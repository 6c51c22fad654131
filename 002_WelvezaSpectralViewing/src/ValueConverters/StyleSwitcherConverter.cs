/*
 * Picks one of several bound values from two bool flags. values[0] is the dark-mode flag and
 * values[1] the title flag. A title gets values[4]; otherwise it gets values[2] in dark mode and
 * values[3] in light mode. It returns null when there are fewer than three values or either flag
 * is not a bool.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welveza.SpectralViewing.ValueConverters;

public class StyleSwitcherConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values is not null && values.Length > 2 )
        {
            if (values[0] is bool isDarkMode && values[1] is bool isTitle)
            {
                if(isTitle)
                {
                    return values[4];
                }

                return isDarkMode ? values[2] : values[3];
            }
        }
        return null;
    }

    /// <summary>
    /// Conversion back from the chosen value is not supported.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
