namespace Dorveto.Core.Data;

using System.Text.Json;
using System.Text.Json.Serialization;

[global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.SnakeCaseLower, WriteIndented = true, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip, AllowTrailingCommas = false, UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow, RespectNullableAnnotations = true, RespectRequiredConstructorParameters = true)]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorveto.Core.Data.ModelsDocument))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorveto.Core.Data.ReleasesDocument))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorveto.Core.Data.UpgradePathsDocument))]
public sealed partial class DatabaseJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
}
