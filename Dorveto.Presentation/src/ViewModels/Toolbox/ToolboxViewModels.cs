/*
 * View models for the toolbox's export and import screens, plus two row records for VPN grids. The
 * export model turns a loaded config document into tables on a background task and rebuilds them
 * whenever the config or the UI culture changes. A version counter drops any build that finishes
 * after a newer one has started. The import model converts CSV text, loaded from a file or set
 * directly, for the chosen import kind. It then lists the conversion errors and offers the
 * generated script for copying or saving.
 */
using System.Collections.ObjectModel;
using System.Data;
using Dorveto.Core.Config;
using Dorveto.Features.Toolbox.Export;
using Dorveto.Features.Toolbox.Import;
using Dorveto.Features.Toolbox.Vpn;
using Dorveto.Lan;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels.Toolbox;

public sealed class ExportViewModel : ObservableObject
{
    private readonly IDialogService _dialogs;
    private IReadOnlyList<ExportTable> _tables = Array.Empty<ExportTable>();
    private ExportTable? _selected;
    /// <summary>
    /// Each RunAsync takes the next value; after the await a run applies its result only if no
    /// later run started. Example: run 1 (version 1) and run 2 (version 2) overlap, and run 1
    /// finishing late sees 1 != 2 and returns.
    /// </summary>
    private int _version;

    public ExportViewModel(IDialogService dialogs)
    {
        _dialogs = dialogs;
        Config = new ConfigSlotViewModel(dialogs, "Export.Pick");
        Config.Changed += (_, _) => ToolOutput.Run(RunAsync);
        SaveXlsxCommand = new RelayCommand(SaveXlsx, () => _tables.Count > 0);
        SaveCsvCommand = new RelayCommand(SaveCsv, () => _selected is not null);
        // Table content depends on the culture passed to ConfigExport.Build, so a language change
        // rebuilds everything.
        Loc.Instance.PropertyChanged += (_, _) => ToolOutput.Run(RunAsync);
    }

    public ConfigSlotViewModel Config { get; }
    public ObservableCollection<ExportTable> Tables { get; } = [];
    public RelayCommand SaveXlsxCommand { get; }
    public RelayCommand SaveCsvCommand { get; }

    public ExportTable? SelectedTable
    {
        get => _selected;
        set
        {
            if (!Set(ref _selected, value)) return;
            OnPropertyChanged(nameof(Preview));
            SaveCsvCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// A fresh DataTable is built on every read, so raising PropertyChanged for Preview is what
    /// refreshes the grid.
    /// </summary>
    public DataView? Preview
    {
        get
        {
            if (_selected is null) return null;
            var data = new DataTable();
            foreach (var header in _selected.Headers)
            {
                var name = header;
                // DataTable needs unique column names, so repeats get the first free numeric
                // suffix. Example: headers "Port", "Port", "Port" become "Port", "Port 2", "Port
                // 3".
                for (var n = 2; data.Columns.Contains(name); n++) name = $"{header} {n}"; // CSV allows duplicate headers
                data.Columns.Add(name, typeof(string));
            }

            // Cells are added by position, so the nth value lands in the nth header's column.
            foreach (var row in _selected.Rows) data.Rows.Add(row.Cast<object>().ToArray());
            return data.DefaultView;
        }
    }

    public string Summary => _tables.Count == 0
        ? Loc.T("Export.LoadFirst")
        : string.Join(" · ", _tables.Select(t => $"{t.Name}: {t.Rows.Count}"));

    public async Task RunAsync()
    {
        // Remembers the selected table's position so the same slot is reselected after the
        // rebuild. IndexOf gives -1 for a table no longer listed, which is clamped to 0.
        var keep = _selected is null ? 0 : Math.Max(0, Tables.IndexOf(_selected));
        var version = ++_version;
        IReadOnlyList<ExportTable> built = Array.Empty<ExportTable>();
        // With no loaded config the list stays empty, which clears the tables and disables XLSX
        // save.
        if (Config.IsLoaded)
        {
            // The document and culture are captured here on the calling thread, so the background
            // build uses the values current when this run started.
            var doc = Config.Document!;
            var culture = Loc.Instance.Culture;
            built = await Task.Run(() => ConfigExport.Build(doc, culture));
        }

        if (version != _version) return;
        _tables = built;
        Tables.Clear();
        foreach (var t in _tables) Tables.Add(t);
        // Clamped to the new count. Example: keep 3 with 2 new tables selects index Min(3, 1) = 1.
        SelectedTable = Tables.Count > 0 ? Tables[Math.Min(keep, Tables.Count - 1)] : null;
        // Raised again because the SelectedTable setter only notifies when the reference actually
        // changes.
        OnPropertyChanged(nameof(Preview));
        OnPropertyChanged(nameof(Summary));
        SaveXlsxCommand.RaiseCanExecuteChanged();
    }

    private void SaveXlsx() => ToolOutput.Save(_dialogs, "Export.SaveXlsx", "Excel (*.xlsx)|*.xlsx",
        ToolOutput.Suggest(Config.Path, "export", ".xlsx"), XlsxWriter.Write(_tables), Config.Path);

    private void SaveCsv()
    {
        if (_selected is null) return;
        ToolOutput.Save(_dialogs, "Export.SaveCsv", "CSV (*.csv)|*.csv",
            ToolOutput.Suggest(Config.Path, _selected.Name.ToLowerInvariant().Replace(' ', '-'), ".csv"),
            CsvWriter.ToBytes(CsvWriter.Write(_selected)), Config.Path);
    }
}

public sealed class ImportViewModel : ObservableObject
{
    private readonly IDialogService _dialogs;
    private readonly IShell _shell;
    private ImportKind _kind;
    /// <summary>
    /// An empty string means no input. Convert then leaves the result null, so Summary shows the
    /// load prompt and Script is empty.
    /// </summary>
    private string _csv = "";
    private string? _csvPath;
    private ImportResult? _result;

    public ImportViewModel(IDialogService dialogs, IShell shell)
    {
        _dialogs = dialogs;
        _shell = shell;
        BrowseCommand = new AsyncRelayCommand(async () =>
        {
            var path = _dialogs.OpenFile(Loc.T("Import.Pick"), "CSV (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*");
            if (path is not null) await LoadCsvAsync(path);
        });
        SaveTemplateCommand = new RelayCommand(() => ToolOutput.Save(_dialogs, "Import.SaveTemplate",
            "CSV (*.csv)|*.csv", $"dorveto-{_kind.ToString().ToLowerInvariant()}-template.csv",
            CsvWriter.ToBytes(CsvImport.Template(_kind))));
        CopyCommand = new RelayCommand(() => _shell.CopyText(Script), () => Script.Length > 0);
        SaveCommand = new RelayCommand(() => ToolOutput.Save(_dialogs, "Tool.SaveScript",
            ToolOutput.ScriptFilter, ToolOutput.Suggest(_csvPath, "script", ".txt"),
            ToolOutput.Utf8(Script), _csvPath), () => Script.Length > 0);
        // Rerunning Convert after a language change re-raises Summary and Script and rebuilds the
        // error list.
        Loc.Instance.PropertyChanged += (_, _) => Convert();
    }

    public IReadOnlyList<ImportKind> Kinds { get; } = Enum.GetValues<ImportKind>();

    public ImportKind Kind
    {
        get => _kind;
        set
        {
            if (!Set(ref _kind, value)) return;
            OnPropertyChanged(nameof(Columns));
            Convert();
        }
    }

    public string Columns => string.Join(", ", CsvImport.Columns(_kind));

    public string? CsvPath
    {
        get => _csvPath;
        private set => Set(ref _csvPath, value);
    }

    public AsyncRelayCommand BrowseCommand { get; }
    public RelayCommand SaveTemplateCommand { get; }
    public RelayCommand CopyCommand { get; }
    public RelayCommand SaveCommand { get; }
    public ObservableCollection<MessageItem> Errors { get; } = [];

    /// <summary>
    /// A script appears only for a successful conversion, prefixed with header lines that use the
    /// CSV path.
    /// </summary>
    public string Script => _result is { Ok: true } r ? ToolOutput.ScriptHeaderLines("Nav.Import", _csvPath) + r.Script : "";

    public string Summary => _result is null ? Loc.T("Import.LoadFirst")
        : _result.Ok ? Loc.F("Import.Ok", _result.Objects) : Loc.F("Import.Failed", _result.Errors.Count);

    public async Task LoadCsvAsync(string path)
    {
        // The path is stored only after the read completes, so a failed read keeps the previous
        // text and path.
        _csv = await InputFile.ReadAllTextAsync(path);
        CsvPath = path;
        Convert();
    }

    public void SetCsv(string csv)
    {
        _csv = csv;
        Convert();
    }

    private void Convert()
    {
        _result = _csv.Length == 0 ? null : CsvImport.Convert(_kind, _csv);
        Errors.Clear();
        foreach (var error in _result?.Errors ?? Array.Empty<ImportError>())
        {
            // The text comes from a delegate, so it is formatted in whatever culture is current
            // when it is read.
            Errors.Add(new MessageItem(ItemSeverity.Error, error.Code, () => error.Format(Loc.Instance.Culture)));
        }

        OnPropertyChanged(nameof(Script));
        OnPropertyChanged(nameof(Summary));
        CopyCommand.RaiseCanExecuteChanged();
        SaveCommand.RaiseCanExecuteChanged();
    }
}

/// <summary>
/// One display row of VPN tunnel settings, with every field already rendered as text.
/// </summary>
public sealed record VpnRow(string Vdom, string Tunnel, string Phase, string Name, string Endpoints,
    string Proposal, string DhGroups, string Lifetime, string Extra);

/// <summary>
/// One display row of a VPN comparison: a parameter's local and remote values with the check
/// result, its severity and its text.
/// </summary>
public sealed record VpnCheckRow(string Tunnels, string Parameter, string Local, string Remote,
    VpnCheckResult Result, ItemSeverity Severity, string ResultText);
