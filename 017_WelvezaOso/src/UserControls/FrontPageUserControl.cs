using System.Windows.Controls;

namespace Welveza.Oso.UserControls
{
  /// <summary>
  /// Interaction logic for FrontPageUserControl.xaml
  /// </summary>
  public partial class FrontPageUserControl : UserControl
  {
    /// <summary>
    /// Only loads its XAML; all content and behaviour come from markup and bindings.
    /// </summary>
    public FrontPageUserControl()
    {
      InitializeComponent();
    }
  }
}
