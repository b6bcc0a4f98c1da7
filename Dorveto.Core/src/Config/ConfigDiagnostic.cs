namespace Dorveto.Core.Config;

/// <summary>
/// A problem found while reading or checking a configuration. Producers
/// only ever report a stable code plus the details behind it.
/// </summary>
public sealed record ConfigDiagnostic(
    string Code,
    DiagnosticSeverity Severity,
    int? Line,
    IReadOnlyList<string> Arguments)
{
    /// <summary>
    /// All three factories differ only in severity; a null line means the problem is not tied to
    /// one source line, and no arguments yields an empty list.
    /// </summary>
    public static ConfigDiagnostic Info(string code, int? line = null, params string[] args) =>
        new(code, DiagnosticSeverity.Info, line, args);

    public static ConfigDiagnostic Warning(string code, int? line = null, params string[] args) =>
        new(code, DiagnosticSeverity.Warning, line, args);

    public static ConfigDiagnostic Error(string code, int? line = null, params string[] args) =>
        new(code, DiagnosticSeverity.Error, line, args);
}
