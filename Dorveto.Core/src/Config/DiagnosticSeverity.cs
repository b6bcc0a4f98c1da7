/*
 * Severity levels for diagnostics, rising from Info through Warning to Error.
 */
namespace Dorveto.Core.Config;

public enum DiagnosticSeverity
{
    Info,
    Warning,
    Error,
}
