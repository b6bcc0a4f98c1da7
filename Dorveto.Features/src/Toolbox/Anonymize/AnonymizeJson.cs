using System.Text.Json.Serialization;

namespace Dorveto.Features.Toolbox.Anonymize;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower, UseStringEnumConverter = true)]
[JsonSerializable(typeof(AnonymizationMap))]
internal sealed partial class AnonymizeJson : JsonSerializerContext
{
}
