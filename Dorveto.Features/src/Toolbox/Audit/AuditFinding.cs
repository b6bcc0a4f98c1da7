/*
 * One audit hit, naming its rule, severity, location and the arguments for its detail text.
 */
namespace Dorveto.Features.Toolbox.Audit;

using System.Globalization;

public sealed record AuditFinding(
    string RuleId,
    AuditSeverity Severity,
    string Location,
    IReadOnlyList<string> Arguments)
{
    public string Detail(CultureInfo? c = null) => ToolText.Format(RuleId + ".Detail", Arguments, c);
}
