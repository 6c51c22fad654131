// Stand-in for Syncfusion's IntegerTextBox and DoubleTextBox: a plain WPF TextBox whose text is kept in step
// with a numeric Value.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    public class IntegerTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(long?), typeof(IntegerTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((IntegerTextBox)d).Text = ((long?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty));

        public long? Value
        {
            get => (long?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// This stub accepts any typed text: text that does not parse as a whole number just leaves
        /// Value as it was, whereas Syncfusion's IntegerTextBox keeps non-numeric input out.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (long.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out long value) && value != Value)
            {
                Value = value;
            }
        }
    }

    public class DoubleTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(DoubleTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DoubleTextBox)d).ShowValue()));

        public static readonly DependencyProperty MaximumNumberDecimalDigitsProperty = DependencyProperty.Register(
            nameof(MaximumNumberDecimalDigits), typeof(int), typeof(DoubleTextBox),
            new PropertyMetadata(2, (d, e) => ((DoubleTextBox)d).ShowValue()));

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>Digits shown after the decimal point.</summary>
        public int MaximumNumberDecimalDigits
        {
            get => (int)GetValue(MaximumNumberDecimalDigitsProperty);
            set => SetValue(MaximumNumberDecimalDigitsProperty, value);
        }

        private void ShowValue()
        {
            string text = Value?.ToString("0." + new string('#', System.Math.Max(0, MaximumNumberDecimalDigits)), CultureInfo.CurrentCulture) ?? string.Empty;
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double shown) || shown != Value)
            {
                Text = text;
            }
        }

        /// <summary>
        /// As with IntegerTextBox, this stub lets any text be typed and ignores text that does not
        /// parse, unlike Syncfusion's numeric editor.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value) && value != Value)
            {
                Value = value;
            }
        }
    }
}
