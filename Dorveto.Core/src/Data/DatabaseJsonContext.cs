using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorveto.Core.Data;

[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    WriteIndented = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = false,
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    RespectNullableAnnotations = true,
    RespectRequiredConstructorParameters = true)]
[JsonSerializable(typeof(ModelsDocument))]
[JsonSerializable(typeof(ReleasesDocument))]
[JsonSerializable(typeof(UpgradePathsDocument))]
public sealed partial class DatabaseJsonContext : JsonSerializerContext;
