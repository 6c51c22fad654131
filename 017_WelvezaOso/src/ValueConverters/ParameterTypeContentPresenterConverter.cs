/*
 * Builds the editor control for one parameter row. values[0] is a field name, values[1] is the
 * source whose Value property the editor binds two-way, and values[2] is the parameter object
 * whose type is searched for that field. The Type on the field's CadmiumParameterAttribute picks
 * the control, and any unmatched case falls back to a right-aligned TextBox bound on Text.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welveza.I2MS;

namespace Welveza.Oso.ValueConverters
{
  internal class ParameterTypeContentPresenterConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      var propertyName = values[0] as string;
      // A values[2] that is not a ParametersBase skips the attribute lookup and takes the TextBox
      // at the end.
      if (values[2] is ParametersBase)
      {
        var enumType = values[2].GetType();
        // GetField with no binding flags sees only public fields, so a name without such a field
        // returns null instead of a control.
        if (enumType.GetField(propertyName) == null)
        {
          return null;
        }

        // The attribute may be absent, which leaves dataType null and sends the row to the plain
        // TextBox branch.
        CadmiumParameterAttribute attribute = (CadmiumParameterAttribute)enumType.GetField(propertyName).GetCustomAttribute(typeof(CadmiumParameterAttribute));
        var dataType = attribute?.Type;
        if (dataType != null)
        {
          if (dataType == typeof(int))
          {
            var valueTb = new Syncfusion.Windows.Shared.IntegerTextBox
            {
              HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
            };

            valueTb.SetBinding(Syncfusion.Windows.Shared.IntegerTextBox.ValueProperty, new Binding
            {
              Source = values[1],
              Path = new PropertyPath("Value"),
              Mode = BindingMode.TwoWay,
            });

            return valueTb;
          }
          else if (dataType == typeof(double) || dataType == typeof(float))
          {
            // float shares the double editor, and DecimalPlaces from the attribute caps the digits
            // shown after the decimal point.
            var valueTb = new Syncfusion.Windows.Shared.DoubleTextBox
            {
              HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
              MaximumNumberDecimalDigits = attribute.DecimalPlaces,
            };

            valueTb.SetBinding(Syncfusion.Windows.Shared.DoubleTextBox.ValueProperty, new Binding
            {
              Source = values[1],
              Path = new PropertyPath("Value"),
              Mode = BindingMode.TwoWay,
            });

            return valueTb;
          }
          else if (dataType == typeof(bool))
          {
            // A bool binds IsChecked rather than text and keeps the default alignment.
            var valueTb = new System.Windows.Controls.CheckBox();

            valueTb.SetBinding(System.Windows.Controls.CheckBox.IsCheckedProperty, new Binding
            {
              Source = values[1],
              Path = new PropertyPath("Value"),
              Mode = BindingMode.TwoWay,
            });

            return valueTb;
          }
          else
          {
            // Any other declared type, such as string, is edited as text and relies on the
            // binding's own conversion to the source type.
            var valueTb = new TextBox
            {
              HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            valueTb.SetBinding(TextBox.TextProperty, new Binding
            {
              Source = values[1],
              Path = new PropertyPath("Value"),
              Mode = BindingMode.TwoWay,
            });

            return valueTb;
          }
        }
        else
        {
          var valueTb = new TextBox
          {
            HorizontalContentAlignment = HorizontalAlignment.Right,
          };
          valueTb.SetBinding(TextBox.TextProperty, new Binding
          {
            Source = values[1],
            Path = new PropertyPath("Value"),
            Mode = BindingMode.TwoWay,
          });
          return valueTb;
        }
      }

      var tb = new TextBox
      {
        HorizontalContentAlignment = HorizontalAlignment.Right,
      };
      tb.SetBinding(TextBox.TextProperty, new Binding
      {
        Source = values[1],
        Path = new PropertyPath("Value"),
        Mode = BindingMode.TwoWay,
      });
      return tb;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      // Edits flow through each editor's own two-way binding to values[1], not through this
      // method.
      throw new NotImplementedException();
    }
  }
}
