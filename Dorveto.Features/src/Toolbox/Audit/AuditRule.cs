namespace Dorveto.Features.Toolbox.Audit;

using System.Globalization;

public sealed record AuditRule(
    string Id,
    AuditSeverity Severity,
    IReadOnlyList<AuditSource> Sources)
{
    /// <summary>
    /// Each text key is the rule Id plus a fixed suffix, so every rule needs Title, Why and Fix
    /// entries in ToolText.
    /// </summary>
    public string Title(CultureInfo? c = null) => ToolText.Get(Id + ".Title", c);
    public string Why(CultureInfo? c = null) => ToolText.Get(Id + ".Why", c);
    public string Fix(CultureInfo? c = null) => ToolText.Get(Id + ".Fix", c);
}

/// <summary>Ordered from low to high, so sorting by it puts the most serious last.</summary>
public enum AuditSeverity
{
    Low,
    Medium,
    High,
}
