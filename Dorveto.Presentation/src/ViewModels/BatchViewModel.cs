/*
 * Collects the inputs for a batch conversion (backup paths, a target profile from the target
 * selector, a mapping template and an output folder) and runs every backup against that one
 * target. CanRun decides whether a run may start. Every input change ends in Raise, which
 * refreshes CanRun and the command states. RunAsync copies the inputs, runs BatchMigration.Run on
 * a worker thread while progress updates come back to the UI, and then turns each result into a
 * BatchRow on the UI thread.
 */
using System.Collections.ObjectModel;
using Dorveto.Core.Config;
using Dorveto.Core.Data;
using Dorveto.Features.Migration;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels;

/// <summary>Batch over many backups against one target, with a per-file outcome.</summary>
public sealed class BatchViewModel : ObservableObject
{
    readonly IDialogService _dialogs;
    readonly IShell _shell;

    string? _templatePath;
    MappingTemplate? _template;
    string? _outputFolder;
    bool _busy;
    /// <summary>
    /// Starts as true, so CanRun can become true before any output folder is picked.
    /// </summary>
    bool _simulate = true;
    string _progress = "";

    public BatchViewModel(ModelDatabase db, IDialogService dialogs, IShell shell)
    {
        _dialogs = dialogs;
        _shell = shell;

        Target = new TargetSelectorViewModel(db);
        // A target change can flip Target.IsReady, which CanRun reads, so the command state is
        // refreshed.
        Target.Changed += (_, _) => Raise();

        AddFilesCommand = new RelayCommand(() =>
        {
            // Paths are compared without regard to case, so "A.conf" and "a.conf" are added only
            // once. Raise is called after the loop because adding to Files does not refresh CanRun
            // by itself.
            foreach (var path in _dialogs.OpenFiles(Loc.T("Batch.AddFiles"), MigrationWizardViewModel.ConfigFilter))
                if (!Files.Contains(path, StringComparer.OrdinalIgnoreCase))
                    Files.Add(path);
            Raise();
        });
        // The path comes in as the command parameter. A parameter that is not a string removes
        // nothing but still refreshes the state.
        RemoveFileCommand = new RelayCommand(p => { if (p is string path) Files.Remove(path); Raise(); });
        ClearFilesCommand = new RelayCommand(() => { Files.Clear(); Raise(); });

        BrowseTargetCommand = new AsyncRelayCommand(async () =>
        {
            var path = _dialogs.OpenFile(Loc.T("Wizard.Load.PickTarget"), MigrationWizardViewModel.ConfigFilter);
            // A cancelled dialog returns null, and the target is left unchanged.
            if (path != null) await Target.LoadBackupAsync(path);
        });
        LoadTemplateCommand = new RelayCommand(LoadTemplate);
        PickOutputCommand = new RelayCommand(() =>
        {
            var folder = _dialogs.PickFolder(Loc.T("Batch.PickOutput"));
            if (folder != null) OutputFolder = folder;
        });

        // The can-execute check reads CanRun, which is why every input setter must call Raise.
        RunCommand = new AsyncRelayCommand(RunAsync, () => CanRun);
        // Enabled whenever a folder has been picked, whether or not the run is a simulation.
        OpenOutputCommand = new RelayCommand(() => { if (_outputFolder != null) _shell.OpenFolder(_outputFolder); },
            () => _outputFolder != null);
    }

    /// <summary>
    /// The backups to convert, added by picking or dropping them. The file names only
    /// identify each row, so nothing is loaded here.
    /// </summary>
    public ObservableCollection<string> Files { get; } = [];

    /// <summary>What the run did, one row per file. Built on the UI thread.</summary>
    public ObservableCollection<BatchRow> Results { get; } = [];

    public TargetSelectorViewModel Target { get; }

    /// <summary>The source mapping.</summary>
    public string? TemplatePath
    {
        get => _templatePath;
        private set => Set(ref _templatePath, value);
    }

    /// <summary>Where the converted backups go. Ignored when simulating.</summary>
    public string? OutputFolder
    {
        get => _outputFolder;
        // Raise runs only when Set reports that the value actually changed.
        set { if (Set(ref _outputFolder, value)) Raise(); }
    }

    /// <summary>
    /// A dry run: the same conversion and reports, no file written. On by default, because
    /// "convert this" answered by a file with no way to say "show me what would happen first"
    /// is a poor first interaction.
    /// </summary>
    public bool Simulate
    {
        get => _simulate;
        set { if (Set(ref _simulate, value)) Raise(); }
    }

    public bool IsBusy
    {
        get => _busy;
        // Clearing IsBusy through this setter lets RunCommand enable again, and a run cannot start
        // while IsBusy is true.
        private set { if (Set(ref _busy, value)) Raise(); }
    }

    public string Progress
    {
        get => _progress;
        private set => Set(ref _progress, value);
    }

    /// <summary>
    /// With 3 files, a ready target, a loaded template, Simulate off and no folder, the result is
    /// false. Switching Simulate on makes it true.
    /// </summary>
    public bool CanRun => !IsBusy && Files.Count > 0 && Target.IsReady && _template != null
                          && (Simulate || _outputFolder != null);

    public AsyncRelayCommand BrowseTargetCommand { get; }
    public RelayCommand AddFilesCommand { get; }
    public RelayCommand RemoveFileCommand { get; }
    public RelayCommand ClearFilesCommand { get; }
    public RelayCommand LoadTemplateCommand { get; }
    public RelayCommand PickOutputCommand { get; }
    public AsyncRelayCommand RunCommand { get; }
    public RelayCommand OpenOutputCommand { get; }

    public void AddDroppedFiles(IEnumerable<string> paths)
    {
        foreach (var path in paths)
        {
            // Only files; a dropped folder is skipped.
            if (!File.Exists(path)) continue;
            // Uses the same case-insensitive duplicate check as AddFilesCommand.
            if (!Files.Contains(path, StringComparer.OrdinalIgnoreCase)) Files.Add(path);
        }
        Raise();
    }

    /// <summary>
    /// A file that will not parse clears the template rather than leaving a stale one
    /// selected under a new name.
    /// </summary>
    public void SetTemplate(string path)
    {
        try
        {
            // The template is assigned before TemplatePath. If FromJson throws, the catch clears
            // both, so the shown path never refers to a file that failed to load.
            _template = MappingTemplate.FromJson(InputFile.ReadAllText(path, InputFile.MaxSmallFileBytes));
            TemplatePath = path;
        }
        catch (Exception ex) when (ex is InvalidDataException or System.Text.Json.JsonException or IOException)
        {
            _template = null;
            TemplatePath = null;
            _dialogs.ShowError(Loc.T("Error.TemplateInvalid"));
        }
        Raise();
    }

    void LoadTemplate()
    {
        var path = _dialogs.OpenFile(Loc.T("Wizard.Mapping.LoadTemplate"), MigrationWizardViewModel.TemplateFilter);
        if (path != null) SetTemplate(path);
    }

    /// <summary>
    /// The whole run, on a background thread; each file gets its own result row.
    /// </summary>
    public async Task RunAsync()
    {
        var target = Target.BuildProfile();
        // If the target is incomplete or no template is loaded, the method returns before touching
        // Results or IsBusy.
        if (target == null || _template == null) return;

        IsBusy = true;
        // Rows from the previous run are cleared before the new run begins.
        Results.Clear();
        try
        {
            // Files is copied into a list so the worker thread never reads the collection while
            // the UI might change it.
            var files = Files.ToList();
            // "Simulate" writes nothing; the reports still need somewhere to be built.
            var outDir = _outputFolder ?? Path.GetTempPath();
            var ctx = new ReportContext("", "", MigrationWizardViewModel.AppVersion, DateTimeOffset.Now,
                                        Loc.Instance.Culture);

            // This Progress is created on the UI thread, so its callback runs there and can set
            // the bound Progress property.
            var progress = new Progress<(int Done, int Total)>(p =>
                Progress = Loc.F("Batch.Progress", p.Done, p.Total));

            // The worker lambda reads these locals, so it keeps the template and the simulate flag
            // as they were when the run started.
            var template = _template;
            var simulate = Simulate;
            var results = await Task.Run(() =>
                BatchMigration.Run(files, target, template, outDir, ctx, simulate, progress));

            // The await resumes on the UI context, so rows are added to the bound collection on
            // the UI thread.
            foreach (var r in results)
                Results.Add(new BatchRow(r, BatchMigration.Summary(r, Loc.Instance.Culture)));

            var succeeded = results.Count(r => r.Succeeded);
            // For example, if 2 of 3 files succeed, Batch.Done is formatted with 2 and 3.
            Progress = Loc.F("Batch.Done", succeeded, results.Count);
        }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// CanRun is computed from other values, so its change notice and the command states must be
    /// raised by hand.
    /// </summary>
    void Raise()
    {
        OnPropertyChanged(nameof(CanRun));
        RunCommand.RaiseCanExecuteChanged();
        OpenOutputCommand.RaiseCanExecuteChanged();
    }
}
