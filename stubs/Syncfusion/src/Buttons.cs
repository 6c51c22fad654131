// Stand-in for Syncfusion's ButtonAdv, DropDownButtonAdv, DropDownMenuGroup, DropDownMenuItem and SizeMode:
// plain WPF buttons, lists and menu items that show their Label or Header.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public enum SizeMode
    {
        Normal
    }

    /// <summary>A WPF Button whose content is its Label.</summary>
    public class ButtonAdv : Button
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string), typeof(ButtonAdv), new PropertyMetadata(null, (d, e) => ((ButtonAdv)d).Content = e.NewValue));

        public static readonly DependencyProperty SizeModeProperty = DependencyProperty.Register(
            nameof(SizeMode), typeof(SizeMode), typeof(ButtonAdv), new PropertyMetadata(SizeMode.Normal));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public SizeMode SizeMode
        {
            get => (SizeMode)GetValue(SizeModeProperty);
            set => SetValue(SizeModeProperty, value);
        }
    }

    /// <summary>Holds its menu (a DropDownMenuGroup) as content; the stand-in shows it in place, not in a pop-up.</summary>
    public class DropDownButtonAdv : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string), typeof(DropDownButtonAdv), new PropertyMetadata(null));

        public static readonly DependencyProperty SizeModeProperty = DependencyProperty.Register(
            nameof(SizeMode), typeof(SizeMode), typeof(DropDownButtonAdv), new PropertyMetadata(SizeMode.Normal));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public SizeMode SizeMode
        {
            get => (SizeMode)GetValue(SizeModeProperty);
            set => SetValue(SizeModeProperty, value);
        }
    }

    /// <summary>The list of DropDownMenuItems of a DropDownButtonAdv.</summary>
    public class DropDownMenuGroup : ItemsControl
    {
    }

    /// <summary>A WPF MenuItem (Header, Click).</summary>
    public class DropDownMenuItem : MenuItem
    {
    }
}
