/*
 * Compares two loaded configurations section by section and shows the result as filterable rows, a
 * count summary and a CSV export. A change in either slot starts RunAsync, which diffs both
 * documents off the UI thread and stores the result. Refresh then rebuilds Rows and Summary from
 * that stored result, the filter text and the current language. A shared version counter drops
 * results from runs overtaken by a later change, so the newest run wins. The export reads the
 * stored result directly, not the filtered rows.
 */
using System.Collections.ObjectModel;
using Dorveto.Core.Config;
using Dorveto.Features.Toolbox;
using Dorveto.Features.Toolbox.Export;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>
/// One rendered row of the compare list (Compare fallback #051: structured table,
/// not a flat string) - Location/Change/Details stay in fixed columns even with
/// filter text present.
/// </summary>
public sealed record CompareRow(
    string Location,
    SectionChangeKind Kind,
    string KindText,
    string Details);

/// <summary>
/// Compare (Toolbox.Compare): section diff instead of whole-file diff - the
/// immediate-reject finding this project exists for. D3 autorun & CSV export.
/// </summary>
public sealed class CompareViewModel : ObservableObject
{
    private readonly IDialogService _dialogs;
    private SectionDiffResult _result;
    /// <summary>
    /// Incremented by every RunAsync call; a finishing run publishes its diff only if no later call
    /// has incremented it since.
    /// </summary>
    private int _version;

    public CompareViewModel(IDialogService dialogs)
    {
        _dialogs = dialogs;
        Left = new ConfigSlotViewModel(dialogs, "Compare.Left");
        Right = new ConfigSlotViewModel(dialogs, "Compare.Right");
        // Both documents must be present (D3 Compare trigger): re-run whenever
        // either side changes.
        Left.Changed += (_, _) => ToolOutput.Run(RunAsync);
        Right.Changed += (_, _) => ToolOutput.Run(RunAsync);
        // Export is enabled only for a non-identical result; Refresh re-queries this on every
        // rebuild.
        ExportCsvCommand = new RelayCommand(ExportCsv, () => _result is { Identical: false });
        // Rebuilds on any localization change, so the summary and kind texts switch language
        // without re-running the diff.
        Loc.Instance.PropertyChanged += (_, _) => Refresh();
    }

    public ConfigSlotViewModel Left { get; }
    public ConfigSlotViewModel Right { get; }

    public ObservableCollection<CompareRow> Rows { get; } = new();

    public RelayCommand ExportCsvCommand { get; }

    private string _summary = "";
    public string Summary { get => _summary; private set => Set(ref _summary, value); }

    private string _filter = "";

    /// <summary>Free-text filter over the structured columns (#051 P3).</summary>
    public string Filter
    {
        get => _filter;
        set { if (Set(ref _filter, value)) Refresh(); }
    }

    public async Task RunAsync()
    {
        if (!Left.IsLoaded || !Right.IsLoaded)
        {
            // Bumping the version also invalidates a diff still running, so it cannot repopulate
            // the view after a side was unloaded.
            _version++;
            _result = null;
            Refresh();
            return;
        }

        // The documents are captured before the background task starts, so the diff uses the pair
        // present at trigger time.
        var left = Left.Document;
        var right = Right.Document;
        var version = ++_version;
        var diff = await Task.Run(() => SectionDiff.Compare(left, right));
        // Example: run A takes version 1, then run B takes 2; when A finishes, 1 differs from 2
        // and its result is dropped.
        if (version != _version) return;
        _result = diff;
        Refresh();
    }

    private void Refresh()
    {
        Rows.Clear();
        // Raised before the early returns, so the export button tracks _result in every branch.
        ExportCsvCommand.RaiseCanExecuteChanged();
        if (_result is null)
        {
            Summary = Loc.T("Compare.LoadBoth");
            return;
        }

        if (_result.Identical)
        {
            Summary = Loc.T("Compare.Identical");
            return;
        }

        Summary = Loc.F("Compare.Summary",
            _result.Changes.Count(c => c.Kind == SectionChangeKind.Added),
            _result.Changes.Count(c => c.Kind == SectionChangeKind.Removed),
            _result.Changes.Count(c => c.Kind == SectionChangeKind.Changed),
            _result.Summaries.Count);

        foreach (var change in _result.Changes)
        {
            var row = ToRow(change);
            // An empty filter keeps every row; otherwise a row stays when Location or Details
            // contains the text, ignoring case; the kind text is not searched.
            if (_filter.Length != 0
                && !row.Location.Contains(_filter, StringComparison.OrdinalIgnoreCase)
                && !row.Details.Contains(_filter, StringComparison.OrdinalIgnoreCase))
                continue;
            Rows.Add(row);
        }
    }

    private static CompareRow ToRow(SectionChange c)
    {
        // One line per field: added sections show only the new value, removed ones only the old,
        // and changed ones both, with null shown as localized "not set".
        var details = string.Join('\n',
            c.Fields.Select(f => c.Kind switch
            {
                SectionChangeKind.Added => $"+ {f.Field}: {f.After}",
                SectionChangeKind.Removed => $"− {f.Field}: {f.Before}",
                _ => $"{f.Field}: {f.Before ?? Loc.T("Compare.NotSet")} → {f.After ?? Loc.T("Compare.NotSet")}",
            }));
        return new CompareRow(
            c.Location,
            c.Kind,
            Loc.T("Compare.Kind." + c.Kind),
            details);
    }

    private void ExportCsv()
    {
        if (_result is null) return;
        const string stem = "compare";
        var columns = new[]
        {
            Loc.T("Compare.Col.Location"), Loc.T("Compare.Col.Change"),
            Loc.T("Compare.Col.Field"), Loc.T("Compare.Col.Before"), Loc.T("Compare.Col.After"),
        };
        var rows = new List<IReadOnlyList<string>>();
        foreach (var change in _result.Changes)
        {
            // A change with no fields still gets one row with empty field cells, so it is not lost
            // from the file.
            if (change.Fields.Count == 0)
            {
                rows.Add(new[] { change.Location, Loc.T("Compare.Kind." + change.Kind), "", "", "" });
                continue;
            }
            // One row per field, with nulls written as empty cells; the Filter is not applied
            // here.
            rows.AddRange(change.Fields.Select(f => (IReadOnlyList<string>)new[]
            {
                change.Location, Loc.T("Compare.Kind." + change.Kind), f.Field, f.Before ?? "", f.After ?? "",
            }));
        }

        var table = new ExportTable(stem, columns, rows);
        ToolOutput.Save(_dialogs, "Compare.ExportCsv", "CSV (*.csv)|*.csv", ToolOutput.Suggest(Left.Path, stem, ".csv"),
            CsvWriter.ToBytes(CsvWriter.Write(table, ',')), new[] { Left.Path, Right.Path });
    }
}
