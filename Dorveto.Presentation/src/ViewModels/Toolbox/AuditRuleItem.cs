using Dorveto.Features.Toolbox.Audit;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>
/// One rule card of the compliance audit (Audit.Ui, Toolbox.Audit D2b): all rules
/// of the catalog, pass AND fail - an empty fail-bucket means "passed" (D9).
/// </summary>
public sealed class AuditRuleItem
{
    public AuditRuleItem(
        AuditRule rule,
        IReadOnlyList<AuditFinding> findings,
        System.Globalization.CultureInfo culture)
    {
        Id = rule.Id;
        Severity = rule.Severity;
        // Severity text comes from the feature's own text table in the passed culture, not from
        // the UI localizer.
        SeverityText = Dorveto.Features.Toolbox.ToolText.Get("Severity." + rule.Severity, culture);
        // Any finding fails the card; only High rules show as Failed, every other severity as
        // Warning.
        ItemSeverity = findings.Count == 0
            ? ItemSeverity.Passed
            : rule.Severity == AuditSeverity.High ? ItemSeverity.Failed : ItemSeverity.Warning;
        Passed = findings.Count == 0;
        Title = rule.Title(culture);
        Why = rule.Why(culture);
        Fix = rule.Fix(culture);
        // Each occurrence reads "location: detail", with the detail localized in the given
        // culture.
        Occurrences = findings.Select(f => f.Location + ": " + f.Detail(culture)).ToList().AsReadOnly();
        Sources = rule.Sources;
    }

    public string Id { get; }
    public AuditSeverity Severity { get; }
    public string SeverityText { get; }
    public ItemSeverity ItemSeverity { get; }
    public bool Passed { get; }
    public string Title { get; }
    public string Why { get; }
    public string Fix { get; }
    public IReadOnlyList<string> Occurrences { get; }
    public IReadOnlyList<AuditSource> Sources { get; }
}
