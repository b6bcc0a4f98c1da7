using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorveto.Core.Data;

#region Generic source provenance

/// <summary>
/// Written by member name as declared, since no naming policy is given to the converter.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<SourceKind>))]
public enum SourceKind
{
    Official,
    Derivative,
    Community,
    Repo,
    Issue
}

/// <summary>
/// Url is non-nullable, so with RespectNullableAnnotations a null url fails deserialization.
/// </summary>
public sealed record SourceRef(SourceKind Kind, string Url, string? Title = null, DateOnly? RetrievedAt = null);

/// <summary>
/// Stored by number like UpgradeRisk, so keep the member order.
/// </summary>
public enum VerificationStatus
{
    Verified,
    Reported,
    Disputed,
    Unknown
}

public sealed record Sourced<T>(
    [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)] T? Value,
    VerificationStatus Status,
    IReadOnlyList<SourceRef> Sources,
    string? Note = null)
{
    /// <summary>
    /// Computed from Status, so it is kept out of the JSON.
    /// </summary>
    [JsonIgnore]
    public bool IsVerified => Status == VerificationStatus.Verified;
}

#endregion

public sealed record ModelsDocument(
    int SchemaVersion,
    DateOnly AsOf,
    string Provider,
    IReadOnlyList<ModelSummary> Models);

public sealed record ModelSummary(
    string Id,
    string DisplayName,
    IReadOnlyList<Sourced<string>>? Aliases,
    ModelParent Parent,
    string Status, // e.g. "current", "beta", "preview"
    Sourced<DateOnly?> ReleaseDate);

public sealed record ReleasesDocument(
    int SchemaVersion,
    DateOnly AsOf,
    IReadOnlyList<ModelRelease> Releases);

public sealed record UpgradePathsDocument(
    int SchemaVersion,
    DateOnly AsOf,
    IReadOnlyList<UpgradePath> Paths);

public sealed record UpgradePath(
    string FromModelId,
    string ToModelId,
    UpgradeRisk Risk,
    string? RiskSummary = null,
    string? ConfidenceNote = null,
    IReadOnlyList<SourceRef>? Sources = null)
{
    /// <summary>
    /// True if <paramref name="from"/> and <paramref name="to"/> form any declared editorial judgment
    /// (in either direction). Lets the CLI distinguish "no judgment" from "migration safe" for migrations.
    /// </summary>
    public static bool HasDeclaredJudgment(IReadOnlyList<UpgradePath>? paths, string from, string to)
    {
        // Comparison is ordinal and case-insensitive, so "A" and "a" name the same model.
        if (paths is null) return false;
        foreach (UpgradePath p in paths)
        {
            if (string.Equals(p.FromModelId, from, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.ToModelId, to, StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(p.FromModelId, to, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.ToModelId, from, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the editorial judgment for any pair oriented either way, swapping direction-sensitive metadata
    /// when the lookup runs against <c>ToModelId -> FromModelId</c>. The risk classification stays unchanged
    /// because risk is symmetric; the <paramref name="notes"/> describing deprecation context is reported
    /// against the target the user is trying to reach.
    /// </summary>
    public static UpgradePath? Find(
        IReadOnlyList<UpgradePath>? paths,
        string from,
        string to,
        out string? notes)
    {
        // Reset first so callers see null notes whenever no entry matches.
        notes = null;
        if (paths is null) return null;

        foreach (UpgradePath p in paths)
        {
            if (string.Equals(p.FromModelId, from, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.ToModelId, to, StringComparison.OrdinalIgnoreCase))
            {
                notes = p.ConfidenceNote;
                return p;
            }

            // A reverse entry is returned as stored, so its FromModelId and ToModelId are swapped
            // relative to the caller's from and to. Forward and reverse are tested per entry, so
            // the first entry in list order that matches either way wins.
            if (string.Equals(p.FromModelId, to, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.ToModelId, from, StringComparison.OrdinalIgnoreCase))
            {
                notes = p.ConfidenceNote;
                return p;
            }
        }

        return null;
    }
}

public sealed record ModelRelease(
    string Version,
    string ModelId,
    DateOnly? ReleaseDate,
    SourceRef Source);

public sealed record ModelParent(
    string Family, // e.g. "claude", "gpt", "gemini"
    string Generation, // e.g. "4.5", "5.5", "3.1"
    string? Tier = null); // e.g. "sonnet", "opus", "haiku", "pro", "flash"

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

/// <summary>
/// Without a string converter this is stored as its number, so reordering or inserting members
/// changes what saved files mean.
/// </summary>
public enum UpgradeRisk
{
    IDENTIFIER_COMPATIBLE,        // Just works: trivial ID swap
    MIGRATION_NO_ID_BREAK,        // ID works but semantics might differ (e.g. reasoning levels)
    GENERATION_BREAKING,          // Genuine breaking changes
    DEPRECATED_UPSTREAM           // User is on an EOL model
}
