using System.Text.Json.Serialization;

namespace Dorveto.Features.Migration;

// ═════════════════════════════════════════════════════════════════════════════
// PART 0: JSON STORAGE MODELS — source-generated for trim safety
[JsonSerializable(typeof(MappingTemplate))]
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    WriteIndented = true)]
internal sealed partial class MappingTemplateJson : JsonSerializerContext;
