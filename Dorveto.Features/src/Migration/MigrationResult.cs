/*
 * Bundles a migration's analysis, source, optional output and three finding lists, deriving
 * blocked and valid flags from them.
 */
using Dorveto.Core;

namespace Dorveto.Features.Migration;

public sealed record MigrationResult(MigrationAnalysis Analysis, string SourceText, string? OutputText, byte[]? OutputBytes, IReadOnlyList<MigrationFinding> Changes, IReadOnlyList<MigrationFinding> Validation, IReadOnlyList<MigrationFinding> Checklist)
{
    public bool IsBlocked => Analysis.IsBlocked;
    /// <summary>
    /// Needs text output; an empty validation list then counts as valid, and byte output alone
    /// never does.
    /// </summary>
    public bool IsValid => OutputText is not null && Validation.All(v => v.Severity != FindingSeverity.Error);
}
