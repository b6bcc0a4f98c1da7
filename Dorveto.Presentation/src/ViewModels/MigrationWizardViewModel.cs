/*
 * Drives a five-step migration wizard: load a source configuration and pick a target, review
 * pre-checks, map source ports to target ports, run the transform, then save or report the output.
 * Inputs flow from LoadSourceAsync and the target selector into OnInputsChanged, which rebuilds
 * the port lists and starts an analysis; every mapping edit also starts an analysis, and Publish
 * copies each result into the observable collections. RunMigrationAsync turns the latest request
 * plus the current mapping into a result, which feeds the diff rows and the save, export and print
 * commands. Version counters drop background work that finishes after newer inputs, and a
 * suppression flag batches row edits into one analysis.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using InterfaceMapping = Dorveto.Features.Migration.InterfaceMapping;
using System.Text;
using Dorveto.Core.Config;
using Dorveto.Core.Data;
using Dorveto.Features.Migration;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels;

public sealed class MigrationWizardViewModel : ObservableObject
{
    /// <summary>
    /// Standard file-dialog filter format: pairs of description and semicolon-separated patterns,
    /// joined by '|'.
    /// </summary>
    public const string ConfigFilter =
        "FortiOS configuration (*.conf;*.cfg;*.txt)|*.conf;*.cfg;*.txt|All files (*.*)|*.*";

    public const string TemplateFilter =
        "Dorveto mapping template (*.swmap.json)|*.swmap.json|JSON (*.json)|*.json";

    private readonly IDialogService _dialogs;
    private readonly IReportPrinter _printer;
    private readonly IShell _shell;

    /// <summary>
    /// Backing field for Step; its int value is also the StepIndex exposed to the view.
    /// </summary>
    private WizardStep _step;
    private string? _sourcePath;
    private SourceProfile? _source;
    private ConfigInspection? _sourceInspection;
    private MigrationAnalysis? _analysis;
    private MigrationResult? _result;
    /// <summary>
    /// Request behind the latest analysis that was still current when it finished;
    /// RunMigrationAsync builds its run request from this one.
    /// </summary>
    private MigrationRequest? _request;
    private string? _savedPath;
    private bool _busy;
    private bool _showAllDiff;
    /// <summary>
    /// Bumped on every analysis start (and whenever inputs become incomplete); a finished analysis
    /// is applied only if its captured number still matches.
    /// </summary>
    private int _analysisVersion;
    /// <summary>
    /// Same scheme for diff refreshes; Reset also bumps it so a pending diff cannot fill the
    /// cleared rows.
    /// </summary>
    private int _diffVersion;
    /// <summary>
    /// While true, OnSourcePortChanged ignores Target changes, so bulk edits trigger one Reanalyze
    /// instead of one per row.
    /// </summary>
    private bool _suppressRowEvents;

    public MigrationWizardViewModel(
        ModelDatabase db,
        IDialogService dialogs,
        IReportPrinter printer,
        IShell shell)
    {
        _dialogs = dialogs;
        _printer = printer;
        _shell = shell;

        Target = new TargetSelectorViewModel(db);
        // Any change to the target settings resets the result and analysis and rebuilds both port
        // lists.
        Target.Changed += (_, _) => OnInputsChanged();

        BrowseSourceCommand = new AsyncRelayCommand(async () =>
        {
            string? path = dialogs.OpenFile(Loc.T("Wizard.Load.PickSource"), ConfigFilter);
            if (path is not null) await LoadSourceAsync(path);
        });
        BrowseTargetCommand = new AsyncRelayCommand(async () =>
        {
            string? path = dialogs.OpenFile(Loc.T("Wizard.Load.PickTarget"), ConfigFilter);
            if (path is not null) await Target.LoadBackupAsync(path);
        });

        NextCommand = new AsyncRelayCommand(GoNextAsync, () => CanGoNext);
        // Steps back one enum value, clamped at Load; disabled on the first step and while busy.
        BackCommand = new RelayCommand(() => Step = (WizardStep)Math.Max(0, (int)Step - 1),
            () => Step > WizardStep.Load && !IsBusy);

        AutoMapCommand = new RelayCommand(AutoMap, () => _source is not null);
        ClearMappingCommand = new RelayCommand(() =>
        {
            _suppressRowEvents = true;
            foreach (SourcePortItem row in SourcePorts) row.Target = null;
            _suppressRowEvents = false;
            Reanalyze();
        }, () => _source is not null);
        UnmapCommand = new RelayCommand(p =>
        {
            // This goes through OnSourcePortChanged, so a single unmap triggers its own Reanalyze.
            if (p is SourcePortItem row) row.Target = null;
        });

        SaveTemplateCommand = new RelayCommand(SaveTemplate, () => _source is not null);
        LoadTemplateCommand = new RelayCommand(LoadTemplate, () => _source is not null);

        SaveConfigCommand = new RelayCommand(SaveConfig, () => _result?.IsValid == true);
        ExportHtmlCommand = new RelayCommand(ExportHtml, () => _result is not null);
        PrintPdfCommand = new RelayCommand(PrintPdf, () => _result is not null);
        OpenFolderCommand = new RelayCommand(() =>
        {
            if (_savedPath is not null)
                _shell.OpenFolder(Path.GetDirectoryName(_savedPath));
        }, () => _savedPath is not null);

        NewCommand = new RelayCommand(Reset);
    }

    // ------------------------------------------------------------------ properties

    public TargetSelectorViewModel Target { get; }

    public ObservableCollection<MessageItem> SourceDiagnostics { get; } = [];
    public ObservableCollection<MessageItem> PreChecks { get; } = [];
    public ObservableCollection<MessageItem> MappingFindings { get; } = [];
    public ObservableCollection<SourcePortItem> SourcePorts { get; } = [];
    public ObservableCollection<TargetPortItem> TargetPorts { get; } = [];
    public ObservableCollection<MessageItem> Changes { get; } = [];
    public ObservableCollection<MessageItem> Validation { get; } = [];
    public ObservableCollection<MessageItem> Checklist { get; } = [];
    public ObservableCollection<SideBySideRow> DiffRows { get; } = [];

    public AsyncRelayCommand BrowseSourceCommand { get; }
    public AsyncRelayCommand BrowseTargetCommand { get; }
    public AsyncRelayCommand NextCommand { get; }
    public RelayCommand BackCommand { get; }
    public RelayCommand AutoMapCommand { get; }
    public RelayCommand ClearMappingCommand { get; }
    public RelayCommand UnmapCommand { get; }
    public RelayCommand SaveTemplateCommand { get; }
    public RelayCommand LoadTemplateCommand { get; }
    public RelayCommand SaveConfigCommand { get; }
    public RelayCommand ExportHtmlCommand { get; }
    public RelayCommand PrintPdfCommand { get; }
    public RelayCommand OpenFolderCommand { get; }
    public RelayCommand NewCommand { get; }

    public WizardStep Step
    {
        get => _step;
        set
        {
            if (!Set(ref _step, value)) return;
            OnPropertyChanged(nameof(StepIndex));
            RaiseCommands();
        }
    }

    public int StepIndex => (int)_step;

    public bool IsBusy
    {
        get => _busy;
        private set { if (Set(ref _busy, value)) RaiseCommands(); }
    }

    public string? SourcePath { get => _sourcePath; private set => Set(ref _sourcePath, value); }

    public string SourceSummary
    {
        get
        {
            // No file loaded yet gives the "none" text; a file of another kind gives a per-kind
            // text whose key ends with the ConfigFileKind name.
            if (_sourceInspection is null) return Loc.T("Source.Summary.None");
            if (_sourceInspection.Kind != ConfigFileKind.FortiOsText)
                return Loc.T("Source.Summary.Kind." + _sourceInspection.Kind);
            ConfigHeader? header = _sourceInspection.Header;
            // A FortiOS text file without a parsed header yields an empty summary.
            if (header is null) return "";
            return Loc.F("Source.Summary",
                header.PlatformCode ?? "?",
                header.Version ?? "?",
                header.Build ?? "?",
                _sourceInspection.Document!.LineCount,
                InterfaceInventory.Physical(_sourceInspection.Document!).Count);
        }
    }

    /// <summary>
    /// Ready only for a FortiOS text file whose inspection reported no errors; a loaded file of
    /// another kind leaves the wizard on step 1.
    /// </summary>
    public bool IsSourceReady => _sourceInspection is { Kind: ConfigFileKind.FortiOsText, HasErrors: false };

    /// <summary>
    /// Each step has its own gate: Load needs both sides ready, PreChecks needs an analysis with no
    /// error-level pre-check, Mapping needs an unblocked analysis, Transform needs a valid result;
    /// Report is the last step, so Next stays disabled there.
    /// </summary>
    public bool CanGoNext => !IsBusy && Step switch
    {
        WizardStep.Load => IsSourceReady && Target.IsReady,
        WizardStep.PreChecks => _analysis is not null && !_analysis.PreChecks.Any(f => f.Severity == FindingSeverity.Error),
        WizardStep.Mapping => _analysis is { IsBlocked: false },
        WizardStep.Transform => _result?.IsValid == true,
        _ => false
    };

    /// <summary>
    /// Looks only at error-level mapping findings; the Mapping gate in CanGoNext uses the analysis'
    /// IsBlocked instead.
    /// </summary>
    public bool HasBlockingMapping => _analysis?.MappingFindings.Any(f => f.Severity == FindingSeverity.Error) == true;

    public bool ShowAllDiff
    {
        get => _showAllDiff;
        // Rebuilds the diff in the background; the version check in RefreshDiffAsync discards a
        // refresh overtaken by a newer toggle.
        set { if (Set(ref _showAllDiff, value)) _ = RefreshDiffAsync(); }
    }

    public string? SavedPath { get => _savedPath; private set => Set(ref _savedPath, value); }
    public MigrationResult? Result => _result;

    // ------------------------------------------------------------------ step 1

    public async Task LoadSourceAsync(string path)
    {
        IsBusy = true;
        try
        {
            // The file is read here, while inspection runs on the thread pool; IsBusy is cleared
            // in finally even if either throws, and the exception still propagates to the caller.
            byte[] bytes = await InputFile.ReadAllBytesAsync(path);
            ConfigInspection inspection = await Task.Run(() => ConfigInspector.Inspect(bytes));
            _sourceInspection = inspection;
            // A profile is built only for FortiOS text that produced a document; any other file
            // leaves _source null, which disables the mapping commands.
            _source = inspection is { Kind: ConfigFileKind.FortiOsText, Document: not null }
                ? SourceProfile.From(inspection)
                : null;
            SourcePath = path;

            SourceDiagnostics.Clear();
            foreach (ConfigDiagnostic d in inspection.Diagnostics) SourceDiagnostics.Add(MessageItem.From(d));

            OnPropertyChanged(nameof(SourceSummary));
            OnPropertyChanged(nameof(IsSourceReady));
            // A new source invalidates the analysis and result and rebuilds the port rows, keeping
            // earlier choices where they still apply.
            OnInputsChanged();
        }
        finally { IsBusy = false; }
    }

    public Task DropFileAsync(string path, bool asTarget) =>
        asTarget ? Target.LoadBackupAsync(path) : LoadSourceAsync(path);

    // ------------------------------------------------------------------ step 2

    public void Map(string source, string target)
    {
        // Unknown source names and targets not in TargetPorts are ignored silently; a valid
        // assignment then goes through OnSourcePortChanged.
        SourcePortItem? row = SourcePorts.FirstOrDefault(s => s.Name == source);
        if (row is null || TargetPorts.All(t => t.Name != target)) return;
        row.Target = target;
    }

    private void OnSourcePortChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_suppressRowEvents || e.PropertyName != nameof(SourcePortItem.Target)) return;
        if (sender is not SourcePortItem row) return;

        _suppressRowEvents = true;
        try
        {
            // A target may serve one source.
            string? target = row.Target;
            if (target is not null)
                foreach (SourcePortItem other in SourcePorts.Where(s => !ReferenceEquals(s, row) && s.Target == target))
                    other.Target = null;
        }
        finally { _suppressRowEvents = false; }

        // Runs once per user edit, after the conflicting rows are cleared.
        Reanalyze();
    }

    /// <summary>
    /// Maps each source port to the target port with exactly the same name (ordinal compare) and
    /// clears every other row, overwriting any manual choices.
    /// </summary>
    private void AutoMap()
    {
        HashSet<string> targets = TargetPorts.Select(t => t.Name)
            .ToHashSet(StringComparer.Ordinal);
        _suppressRowEvents = true;
        foreach (SourcePortItem row in SourcePorts)
            row.Target = targets.Contains(row.Name) ? row.Name : null;
        _suppressRowEvents = false;
        Reanalyze();
    }

    private InterfaceMapping CurrentMapping()
    {
        InterfaceMapping map = new();
        // Unmapped rows are included with a null target, so the mapping lists every source
        // physical port.
        foreach (SourcePortItem row in SourcePorts) map[row.Name] = row.Target;
        return map;
    }

    private void SaveTemplate()
    {
        string directory = Path.GetDirectoryName(_sourcePath ?? ".") ?? ".";
        // Suggested name is "<platform code>-to-<target label>.swmap.json", with "source" when no
        // platform code is known, placed next to the source file or in the current directory.
        string suggestion = $"{_source?.PlatformCode ?? "source"}-to-{Target.Label}.swmap.json";
        string? path = _dialogs.SaveFile(Loc.T("Wizard.Mapping.SaveTemplate"), TemplateFilter,
            Path.Combine(directory, suggestion));
        if (path is null) return;

        MappingTemplate template = CurrentMapping().ToTemplate(Path.GetFileNameWithoutExtension(path),
            _source?.PlatformCode, Target.Label);
        // The source path, when known, is passed as the third argument to SafeOutput.Write.
        SafeOutput.Write(path, Encoding.UTF8.GetBytes(template.ToJson()),
            _sourcePath is null ? [] : [_sourcePath]);
    }

    private void LoadTemplate()
    {
        string? path = _dialogs.OpenFile(Loc.T("Wizard.Mapping.LoadTemplate"), TemplateFilter);
        if (path is null) return;

        MappingTemplate template;
        try { template = MappingTemplate.FromJson(InputFile.ReadAllText(path)); }
        catch (Exception ex) when (ex is InvalidDataException or System.Text.Json.JsonException)
        {
            _dialogs.ShowError(Loc.T("Error.TemplateInvalid"));
            return;
        }

        HashSet<string> targets = TargetPorts.Select(t => t.Name).ToHashSet(StringComparer.Ordinal);
        _suppressRowEvents = true;
        foreach (SourcePortItem row in SourcePorts)
            row.Target = template.Map.TryGetValue(row.Name, out string? mapped) && targets.Contains(mapped)
                ? mapped
                : null;
        _suppressRowEvents = false;

        Reanalyze();
    }

    private void OnInputsChanged()
    {
        // Cleared before the rebuild so that CanGoNext and the report commands never act on
        // results from the previous inputs.
        _result = null;
        _analysis = null;
        RebuildPorts();
        Reanalyze();
    }

    private void RebuildPorts()
    {
        // Remember what the user already decided when we rebuild the lists, so that
        // changing the target settings does not clobber an in-progress mapping. A port falls back
        // to the same-named target only when no other row already held that target.
        Dictionary<string, string?> prior = SourcePorts.ToDictionary(s => s.Name, s => s.Target, StringComparer.Ordinal);

        SourcePorts.Clear();
        TargetPorts.Clear();

        TargetProfile? target = Target.BuildProfile();
        // Both lists stay empty until a source profile and a complete target profile exist.
        if (_source is null || target is null) return;

        // Analysed with an empty mapping here only to read how often each source port is used,
        // shown on its row.
        MigrationAnalysis analysis = MigrationEngine.Analyze(new MigrationRequest(_source, target, new InterfaceMapping()));
        foreach (string physical in target.PhysicalInterfaces)
            TargetPorts.Add(new TargetPortItem(physical));

        HashSet<string> targetNames = target.PhysicalInterfaces.ToHashSet(StringComparer.Ordinal);
        foreach (DeclaredInterface port in _source.PhysicalInterfaces)
        {
            var row = new SourcePortItem(port.Name, analysis.UsageCount.GetValueOrDefault(port.Name));
            // Rows get their initial target before the PropertyChanged handler is attached, so
            // building the list starts no per-row analysis.
            row.Target = prior.TryGetValue(port.Name, out string? previous) && previous is not null && targetNames.Contains(previous)
                ? previous
                : targetNames.Contains(port.Name) && !prior.ContainsValue(port.Name) ? port.Name : null;
            row.PropertyChanged += OnSourcePortChanged;
            SourcePorts.Add(row);
        }
    }

    /// <summary>
    /// Returns a fresh copy of the target names on each read; Publish raises its change so bound
    /// pickers reload.
    /// </summary>
    public IEnumerable<string> TargetChoices => [.. TargetPorts.Select(t => t.Name)];

    public async Task ReanalyzeAsync()
    {
        TargetProfile? target = Target.BuildProfile();
        // Incomplete inputs clear the analysis immediately instead of starting a background run.
        if (_source is null || target is null)
        {
            // A new version number drops any analysis still running for the earlier inputs.
            _analysisVersion++;
            _analysis = null;
            Publish();
            return;
        }

        int version = ++_analysisVersion;
        var request = new MigrationRequest(_source, target, CurrentMapping());
        // The request is captured before the await, so later mapping edits cannot change what this
        // run analyses.
        MigrationAnalysis analysis = await Task.Run(() => MigrationEngine.Analyze(request));

        // Results arrive in arbitrary order; only the latest analysis may touch the UI.
        if (version != _analysisVersion) return;

        // Only a current analysis replaces the request, and it clears any result, since the result
        // was built from older inputs.
        _request = request;
        _analysis = analysis;
        _result = null;
        Publish();
    }

    // ------------------------------------------------------------------ publishing

    private void Reanalyze() => _ = ReanalyzeAsync();

    private void Publish()
    {
        PreChecks.Clear();
        MappingFindings.Clear();

        if (_analysis is not null)
        {
            foreach (MigrationFinding f in _analysis.PreChecks) PreChecks.Add(MessageItem.From(f));
            foreach (MigrationFinding f in _analysis.MappingFindings) MappingFindings.Add(MessageItem.From(f));

            // Findings with code MIG-020 carry a source port name as their first argument; those
            // rows are flagged as blocking.
            HashSet<string> blocked = _analysis.MappingFindings
                .Where(f => f.Code == "MIG-020")
                .Select(f => f.Arguments[0])
                .ToHashSet(StringComparer.Ordinal);
            foreach (SourcePortItem row in SourcePorts) row.IsBlocking = blocked.Contains(row.Name);

            foreach (TargetPortItem port in TargetPorts)
                port.AssignedFrom = SourcePorts.FirstOrDefault(s => s.Target == port.Name)?.Name;
        }

        OnPropertyChanged(nameof(HasBlockingMapping));
        OnPropertyChanged(nameof(TargetChoices));
        RaiseCommands();
    }

    // ------------------------------------------------------------------ steps 3 and 4

    private async Task GoNextAsync()
    {
        if (!CanGoNext) return;

        // Leaving Mapping runs the migration first; if no result comes back, the wizard stays on
        // Mapping.
        if (Step == WizardStep.Mapping)
        {
            await RunMigrationAsync();
            if (_result is null) return;
        }

        Step = (WizardStep)((int)Step + 1);
    }

    public async Task RunMigrationAsync()
    {
        // Covers Next being pressed before any analysis has set _request; if the inputs are still
        // incomplete, nothing runs.
        if (_request is null) await ReanalyzeAsync();
        if (_request is null) return;

        IsBusy = true;
        try
        {
            // The run uses the rows' current mapping, not the one captured by the last analysis,
            // in case a newer analysis has not finished yet.
            MigrationRequest request = _request with { Mapping = CurrentMapping() };
            MigrationResult result = await Task.Run(() => MigrationEngine.Run(request));
            _request = request;
            _result = result;

            Changes.Clear();
            Validation.Clear();
            Checklist.Clear();
            foreach (MigrationFinding f in result.Changes) Changes.Add(MessageItem.From(f));
            foreach (MigrationFinding f in result.Validation) Validation.Add(MessageItem.From(f));
            foreach (MigrationFinding f in result.Checklist) Checklist.Add(MessageItem.From(f));

            // A new output has not been saved yet, which also disables OpenFolderCommand.
            SavedPath = null;
            await RefreshDiffAsync();
        }
        finally { IsBusy = false; }
    }

    private async Task RefreshDiffAsync()
    {
        // As with the analysis, only the newest refresh may fill the rows.
        int version = ++_diffVersion;
        DiffRows.Clear();
        string? output = _result?.OutputText;
        if (output is null) return;

        string before = _result!.SourceText;
        // When ShowAllDiff is set, -1 is passed as the context; otherwise 3 is passed.
        int context = _showAllDiff ? -1 : 3;
        IReadOnlyList<SideBySideRow> rows = await Task.Run(
            () => ConfigDiff.SideBySideRows(before, output, context));
        if (version != _diffVersion) return;
        foreach (SideBySideRow row in rows) DiffRows.Add(row);
    }

    /// <summary>
    /// TargetName is the saved config's file name when one exists, otherwise the target label;
    /// GeneratedAt is taken at call time.
    /// </summary>
    private ReportContext ReportContext(string? outputPath) => new(
        SourceName: Path.GetFileName(_sourcePath ?? ""),
        TargetName: outputPath is not null ? Path.GetFileName(outputPath) : Target.Label,
        AppVersion: AppVersion,
        GeneratedAt: DateTimeOffset.Now,
        Culture: Culture);

    /// <summary>
    /// Drops any "+..." suffix, so "1.4.2+abc123" becomes "1.4.2"; without the attribute the text
    /// is "0.0.0".
    /// </summary>
    public static string AppVersion =>
        typeof(MigrationWizardViewModel).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion.Split('+')[0] ?? "0.0.0";

    // ------------------------------------------------------------------ step 5

    private void SaveConfig()
    {
        if (_result?.OutputBytes is null || _sourcePath is null) return;

        string suggestion = SafeOutput.SuggestName(_sourcePath, Target.Label);
        string? path = _dialogs.SaveFile(Loc.T("Wizard.Report.SaveConfig"), ConfigFilter, suggestion);
        if (path is null) return;

        try
        {
            // The source path and the target backup path, or the source path again when there is
            // no backup, are passed to SafeOutput.Write; an UnsafeOutputException is reported with
            // the would-overwrite-original message and leaves SavedPath unchanged.
            SafeOutput.Write(path, _result.OutputBytes, [_sourcePath, Target.BackupPath ?? _sourcePath]);
            SavedPath = path;
            _dialogs.ShowInfo(Loc.F("Wizard.Report.Saved", Path.GetFileName(path)));
        }
        catch (UnsafeOutputException)
        {
            _dialogs.ShowError(Loc.T("Error.WouldOverwriteOriginal"));
        }
    }

    private void ExportHtml()
    {
        if (_result is null || _request is null) return;
        // Suggests the config name from SuggestName with ".report.html" swapped in for its
        // extension, falling back to "migration.conf" when no source path is set.
        string suggestion = Path.ChangeExtension(SafeOutput.SuggestName(_sourcePath ?? "migration.conf", Target.Label), ".report.html");
        string? path = _dialogs.SaveFile(Loc.T("Wizard.Report.ExportHtml"), "HTML (*.html)|*.html", suggestion);
        if (path is null) return;

        string html = HtmlReport.Build(_request, _result, ReportContext(_savedPath));
        try { SafeOutput.Write(path, Encoding.UTF8.GetBytes(html), [_sourcePath ?? path]); }
        catch (UnsafeOutputException) { _dialogs.ShowError(Loc.T("Error.WouldOverwriteOriginal")); }
    }

    private void PrintPdf()
    {
        if (_result is null || _request is null) return;
        // Same context as the HTML export, but with IncludeDiff turned off for the printed report.
        _printer.Print(_request, _result, ReportContext(_savedPath) with { IncludeDiff = false });
    }

    private void Reset()
    {
        // Backing fields are cleared directly, so the matching change notifications are raised by
        // hand further down.
        _sourcePath = null;
        _sourceInspection = null;
        _source = null;
        _analysis = null;
        _result = null;
        _request = null;
        SavedPath = null;
        SourceDiagnostics.Clear();
        _diffVersion++;
        DiffRows.Clear();
        Changes.Clear();
        Validation.Clear();
        Checklist.Clear();
        OnPropertyChanged(nameof(SourcePath));
        OnPropertyChanged(nameof(SourceSummary));
        OnPropertyChanged(nameof(IsSourceReady));
        // With _source null this empties both port lists and, through Reanalyze, clears the
        // analysis and published findings.
        OnInputsChanged();
        Step = WizardStep.Load;
    }

    private void RaiseCommands()
    {
        // CanGoNext is computed, so the view only re-reads it when told here.
        OnPropertyChanged(nameof(CanGoNext));
        NextCommand.RaiseCanExecuteChanged();
        BackCommand.RaiseCanExecuteChanged();
        AutoMapCommand.RaiseCanExecuteChanged();
        ClearMappingCommand.RaiseCanExecuteChanged();
        SaveTemplateCommand.RaiseCanExecuteChanged();
        LoadTemplateCommand.RaiseCanExecuteChanged();
        SaveConfigCommand.RaiseCanExecuteChanged();
        ExportHtmlCommand.RaiseCanExecuteChanged();
        PrintPdfCommand.RaiseCanExecuteChanged();
        OpenFolderCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Read on each access, so reports use whatever culture localization holds at that moment.
    /// </summary>
    internal static CultureInfo Culture => Loc.Instance.Culture;
}

/// <summary>The wizard's steps, in order.</summary>
public enum WizardStep
{
    /// <summary>
    /// Order matters: Next and Back move by casting to int and adding or subtracting one, and
    /// StepIndex exposes the same int.
    /// </summary>
    Load,
    PreChecks,
    Mapping,
    Transform,
    Report,
}
