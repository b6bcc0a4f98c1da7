using System.Text.Json.Serialization;

namespace Dorveto.Core.Data;

/// Where a fact came from, and how much it can be trusted.
public sealed record SourceRef(
    [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)] string Url,
    string Title,
    DateOnly VerifiedOn,
    string? Note = null,
    SourceKind? Kind = null)
{
    /// <summary>
    /// A null Kind reads as the enum's default member, so callers never see null here.
    /// </summary>
    [JsonIgnore]
    public SourceKind EffectiveKind => Kind.GetValueOrDefault();
}

/// Attach provenance to a value without losing track of it.
public sealed record Sourced<T>(
    [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)] T Value,
    VerificationStatus Status,
    IReadOnlyList<SourceRef> Sources,
    string? Note = null)
{
    /// <summary>
    /// Only an explicit Verified status counts; any other status reads as unverified.
    /// </summary>
    [JsonIgnore]
    public bool IsVerified => Status == VerificationStatus.Verified;

    /// <summary>
    /// Value is left at its default and Sources empty, so callers must check Status before reading
    /// Value.
    /// </summary>
    public static Sourced<T> Unverified(string note) =>
        new(default!, VerificationStatus.Unverified, Array.Empty<SourceRef>(), note);
}
