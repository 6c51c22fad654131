using System.Text.Json.Serialization;

namespace Welveza;

[JsonSerializable(typeof(InMemoryCoreInformationProvider))]
internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext;
