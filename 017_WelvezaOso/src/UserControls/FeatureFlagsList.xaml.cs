using System.Windows.Controls;

namespace Welveza.Oso.UserControls
{
  /// <summary>
  /// Interaction logic for FeatureFlagsList.xaml
  /// </summary>
  public partial class FeatureFlagsList : UserControl
  {
    /// <summary>
    /// No code-behind logic; the list's content comes from its XAML and data context.
    /// </summary>
    public FeatureFlagsList()
    {
      InitializeComponent();
    }
  }
}
