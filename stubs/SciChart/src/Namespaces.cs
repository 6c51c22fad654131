// Stand-in for SciChart namespaces that 002 and 017 import but take no types from: they exist here empty.
namespace SciChart.Charting.Common.Extensions { internal static class NamespaceMarker { } }
namespace SciChart.Charting.Model.ChartData { internal static class NamespaceMarker { } }
namespace SciChart.Charting.Visuals.Events { internal static class NamespaceMarker { } }
namespace SciChart.Charting.Visuals.RenderableSeries.Overrides { internal static class NamespaceMarker { } }
namespace SciChart.Core.Model { internal static class NamespaceMarker { } }
namespace SciChart.Core.Model.Render { internal static class NamespaceMarker { } }
namespace SciChart.Data.Helpers { internal static class NamespaceMarker { } }
namespace SciChart.Data.Model.DataSeries.SmartDownsampling { internal static class NamespaceMarker { } }
namespace SciChart.Drawing.LowLevelDx { internal static class NamespaceMarker { } }
