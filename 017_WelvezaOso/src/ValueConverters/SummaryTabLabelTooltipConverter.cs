/*
 * Looks up the text for a summary tab label, with values[0] as the key and values[1] as a
 * string-to-string dictionary. An unknown key returns values[0] itself, and a non-dictionary gives
 * an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Welveza.Oso.ValueConverters
{
  public class SummaryTabLabelTooltipConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Passes UnsetValue on while any bound input is still unresolved.
      if(values.Any(x => x == DependencyProperty.UnsetValue))
      {
        return DependencyProperty.UnsetValue;
      }

      if(values[1] is Dictionary<string, string> dict)
      {
        var key = values[0].ToString();
        if (dict.ContainsKey(key))
        {
          return dict[key];
        }
        else
        {
          return values[0];
        }
      }
      else
      {
        return string.Empty;
      }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
