/*
 * Audit outcome holding rules, findings, score and notes; rules are split by whether any finding
 * cites their Id.
 */
namespace Dorveto.Features.Toolbox.Audit;

using System.Linq;

public sealed record AuditReport(
    IReadOnlyList<AuditRule> Rules,
    IReadOnlyList<AuditFinding> Findings,
    int Score,
    IReadOnlyList<string> Notes)
{
    public IEnumerable<AuditRule> FailedRules => Rules.Where(r => Findings.Any(f => f.RuleId == r.Id));
    public IEnumerable<AuditRule> PassedRules => Rules.Where(r => Findings.All(f => f.RuleId != r.Id));
    /// <summary>
    /// Severity weights: High gives 15, Medium 8, and Low or any other value 3.
    /// </summary>
    public static int Weight(AuditSeverity s) => s switch { AuditSeverity.High => 15, AuditSeverity.Medium => 8, _ => 3 };
}
