using System.Text.Json.Serialization;

namespace Welveza;

internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext
{
}
