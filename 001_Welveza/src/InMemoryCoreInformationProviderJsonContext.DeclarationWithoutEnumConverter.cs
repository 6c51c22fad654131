using System.Text.Json;
using System.Text.Json.Serialization;
using Welveza.Biochemistry;
using Welveza.Digestion;
using Welveza.MassSpectrometry;
using Welveza.Tools;

namespace Welveza;

[JsonSerializable(typeof(InMemoryCoreInformationProvider))]
internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext;
