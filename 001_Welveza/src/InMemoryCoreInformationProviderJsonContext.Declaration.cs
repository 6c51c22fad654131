using System.Text.Json.Serialization;

namespace Welveza;

[JsonSerializable(typeof(InMemoryCoreInformationProvider))]
[JsonSourceGenerationOptions(UseStringEnumConverter = true)]
internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext;
