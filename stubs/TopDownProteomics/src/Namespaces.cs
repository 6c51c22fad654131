// Stands in for the TopDownProteomics package: namespaces the callers import but take no type from.
// A namespace only reaches a referencing assembly through a type, so each holds one internal marker.
namespace TopDownProteomics.Search { internal static class NamespaceMarker { } }
namespace TopDownProteomics.Utils { internal static class NamespaceMarker { } }
namespace TopDownProteomics.IO.MzML { internal static class NamespaceMarker { } }
namespace TopDownProteomics.MassSpectrometry.PairCollections { internal static class NamespaceMarker { } }
namespace TopDownProteomics.Extensions { internal static class NamespaceMarker { } }
