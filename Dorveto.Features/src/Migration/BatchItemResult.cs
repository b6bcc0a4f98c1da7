namespace Dorveto.Features.Migration;

/// <summary>
/// One device's outcome from a batch run.
/// </summary>
/// <param name="SourcePath">The source location this came from.</param>
/// <param name="Request">The request the run used; null if it could not be built.</param>
/// <param name="Result">The engine result; null when the item failed before/while running.</param>
/// <param name="OutputPath">Where the target config was written; null in dry-runs or on failure.</param>
/// <param name="ReportPath">Where the per-device report was written; null in dry-runs.</param>
/// <param name="Error">A failure message when the item could not be processed at all.</param>
public sealed record BatchItemResult(string SourcePath, MigrationRequest? Request, MigrationResult? Result,
    string? OutputPath, string? ReportPath, string? Error)
{
    /// <summary>True when the device was processed and its result has no errors.</summary>
    public bool Succeeded => Error == null && Result is { IsValid: true };
}
