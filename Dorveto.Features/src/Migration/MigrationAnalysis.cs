namespace Dorveto.Features.Migration;

/// <summary>
/// Everything the UI needs before deciding whether "Migrate" is allowed.
/// Combines the existing structural/pre-checks with the new mapping-specific
/// findings and the explicitly-classified interface references.
/// </summary>
public sealed record MigrationAnalysis(
    IReadOnlyList<MigrationFinding> PreChecks,
    IReadOnlyList<MigrationFinding> MappingFindings,
    IReadOnlyList<InterfaceReference> References,
    IReadOnlyDictionary<string, int> UsageCount,
    IReadOnlyList<string> UnusedUnmapped)
{
    /// <summary>
    /// True when any error-severity finding exists. The UI must not offer
    /// Migrate while this holds; warnings and info do not block.
    /// </summary>
    public bool IsBlocked => Blocking.Any();

    /// <summary>The findings that block migration, across both finding sources.</summary>
    public IEnumerable<MigrationFinding> Blocking
        => PreChecks.Concat(MappingFindings).Where(f => f.Severity == FindingSeverity.Error);
}
