// Stand-in for Syncfusion namespaces that 017 imports but takes no types from: they exist here empty.
namespace Syncfusion.UI.Xaml.Grid.Helpers { internal static class NamespaceMarker { } }
namespace Syncfusion.UI.Xaml.Grid.ScrollAxis { internal static class NamespaceMarker { } }
namespace Syncfusion.Windows.Controls.Input { internal static class NamespaceMarker { } }
