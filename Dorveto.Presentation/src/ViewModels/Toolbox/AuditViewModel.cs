/*
 * Runs an audit over the document in its config slot and turns the resulting report into bindable
 * rule rows, notes, a score and summary text. Loading or clearing the slot starts RunAsync, which
 * runs the engine on a background thread and keeps the report only if no newer run has started in
 * the meantime. Refresh then rebuilds the Rules and Notes collections and announces the derived
 * properties. Refresh also runs on a culture change or when ShowPassed flips, so rows are rebuilt
 * in the current culture. ExportCsv writes every rule of the report, whatever the filter, through
 * the shared save path.
 */
using Dorveto.Features.Toolbox;
using Dorveto.Features.Toolbox.Audit;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;
using System.Collections.ObjectModel;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>Audit + scorecard: rules, evidence, and the score.</summary>
public sealed class AuditViewModel : ObservableObject
{
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Incremented on every run and every unload; a finished background audit compares its captured
    /// copy against this value and drops its report if another run has started since, so a slower
    /// older audit never overwrites a newer one.
    /// </summary>
    private int _version;
    private AuditReport? _report;
    private bool _showPassed;

    public AuditViewModel(IDialogService dialogs, IShell shell)
    {
        _dialogs = dialogs;

        Config = new ConfigSlotViewModel(dialogs, "Audit.Pick");
        // Event handlers return void, so the run goes through ToolOutput.Run, which awaits it and
        // passes exceptions to the shared error handler.
        Config.Changed += (_, _) => ToolOutput.Run(RunAsync);
        OpenSourceCommand = new RelayCommand(p =>
        {
            if (p is string url) shell.OpenUrl(url);
        });
        // Can-execute depends on _report, so Refresh re-raises it after every report change,
        // including when the report becomes null.
        ExportCsvCommand = new RelayCommand(ExportCsv, () => _report is not null);

        // AuditRuleItem receives the culture when it is built, so rows must be rebuilt, not just
        // re-announced, for a language change to show.
        Loc.Instance.PropertyChanged += (_, _) => Refresh();
    }

    public ObservableCollection<AuditRuleItem> Rules { get; } = [];
    public ObservableCollection<string> Notes { get; } = [];

    public ConfigSlotViewModel Config { get; }
    public RelayCommand OpenSourceCommand { get; }
    public RelayCommand ExportCsvCommand { get; }

    public bool HasReport => _report is not null;
    public int Score => _report?.Score ?? 0;
    public string ScoreText => _report is null ? "" : Loc.F("Audit.Score", _report.Score);
    /// <summary>
    /// Failed rules are counted by severity in the order High, Medium, Low, then passed rules; for
    /// example, two High failures, one Low failure and five passes format as (2, 0, 1, 5).
    /// </summary>
    public string SummaryText => _report is null ? Loc.T("Audit.LoadFirst")
        : Loc.F("Audit.Summary", _report.FailedRules.Count(r => r.Severity == AuditSeverity.High),
            _report.FailedRules.Count(r => r.Severity == AuditSeverity.Medium),
            _report.FailedRules.Count(r => r.Severity == AuditSeverity.Low),
            _report.PassedRules.Count());

    public bool ShowPassed
    {
        get => _showPassed;
        set { if (Set(ref _showPassed, value)) Refresh(); }
    }

    public async Task RunAsync()
    {
        if (!Config.IsLoaded)
        {
            // Bumping the version here also invalidates an audit still running for the previous
            // document, so its result is discarded when it arrives.
            _version++;
            _report = null;
            Refresh();
            return;
        }
        // Captured before the await so the background lambda audits this document even if the slot
        // is reloaded during the run.
        var doc = Config.Document!;
        var version = ++_version;
        var report = await Task.Run(() => AuditEngine.Run(doc));
        // A newer run or an unload happened during the await; this stale report is dropped.
        if (version != _version) return;
        _report = report;
        Refresh();
    }

    private void Refresh()
    {
        Rules.Clear();
        Notes.Clear();
        var culture = Loc.Instance.Culture;
        if (_report is not null)
        {
            // Each rule collects its findings by scanning the whole findings list, so cost grows
            // as rules times findings. Items whose Passed is true are dropped unless ShowPassed is
            // set; the rest sort with failed rows first (false orders before true), then by
            // descending severity.
            foreach (var item in _report.Rules.Select(r =>
                     {
                         List<AuditFinding> findings = [];
                         foreach (AuditFinding f in _report.Findings)
                             if (f.RuleId == r.Id)
                                 findings.Add(f);
                         return new AuditRuleItem(r, [.. findings], culture);
                     }).Where(i => _showPassed || !i.Passed).OrderBy(i => i.Passed)
                     .ThenByDescending(i => i.Severity))
                Rules.Add(item);
            foreach (var note in _report.Notes)
                Notes.Add(ToolText.Get(note, culture));
        }
        // These properties are computed and have no setters, so they are announced explicitly
        // after every rebuild, including the empty one after unload.
        OnPropertyChanged(nameof(HasReport));
        OnPropertyChanged(nameof(Score));
        OnPropertyChanged(nameof(ScoreText));
        OnPropertyChanged(nameof(SummaryText));
        ExportCsvCommand.RaiseCanExecuteChanged();
    }

    private void ExportCsv()
    {
        if (_report is null) return;
        var culture = Loc.Instance.Culture;
        List<IReadOnlyList<string>> rows = [];
        foreach (AuditRule r in _report.Rules)
        {
            List<AuditFinding> findings = _report.Findings
                .Where(f => f.RuleId == r.Id).ToList();
            // All sources share one cell as "Title <Url>" joined by " | "; two sources give "A
            // <u1> | B <u2>".
            string sources = string.Join(" | ", r.Sources.Select(s => s.Title + " <" + s.Url + ">"));
            // A rule without findings still gets one row, marked passed with an empty detail, so
            // the export lists every rule regardless of ShowPassed.
            if (findings.Count == 0)
            {
                rows.Add([r.Id, ToolText.Get("Severity." + r.Severity, culture), r.Title(culture),
                    Loc.T("Audit.Passed"), "", r.Fix(culture), sources]);
                continue;
            }
            foreach (AuditFinding f in findings)
                rows.Add([r.Id, ToolText.Get("Severity." + r.Severity, culture), r.Title(culture),
                    f.Location, f.Detail(culture), r.Fix(culture), sources]);
        }
        var table = new Features.Toolbox.Export.ExportTable("audit",
            [Loc.T("Audit.Col.Rule"), Loc.T("Audit.Col.Severity"), Loc.T("Audit.Col.Title"),
                Loc.T("Audit.Col.Where"), Loc.T("Audit.Col.Detail"), Loc.T("Audit.Col.Fix"),
                Loc.T("Audit.Col.Sources")], rows);
        // The loaded config path is passed as protected so the export cannot overwrite it; a
        // source "fw.conf" suggests "fw.audit.csv" in the same folder.
        ToolOutput.Save(_dialogs, "Audit.ExportCsv", "CSV (*.csv)|*.csv",
            ToolOutput.Suggest(Config.Path, "audit", ".csv"),
            Features.Toolbox.Export.CsvWriter.ToBytes(Features.Toolbox.Export.CsvWriter.Write(table, ',')),
            Config.Path);
    }
}
