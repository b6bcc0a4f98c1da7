using System.Text.Json.Serialization;

namespace Dorveto.Features.Migration;

[JsonSerializable(typeof(MappingTemplate))]
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    WriteIndented = true)]
internal sealed partial class MappingTemplateJson : JsonSerializerContext;
