// Stands in for the vendor data library: namespaces that callers import but take no types from.
namespace BrimerelFisher.CommonCore.BackgroundSubtraction { internal static class NamespaceMarker { } }
namespace BrimerelFisher.CommonCore.Qa.SchemaHandlerDataContracts { internal static class NamespaceMarker { } }
namespace BrimerelFisher.CommonCore.Shared.Architecture.DesignByContract { internal static class NamespaceMarker { } }
