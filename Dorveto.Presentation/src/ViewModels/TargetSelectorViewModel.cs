using System.Collections.ObjectModel;
using Dorveto.Core.Config;
using Dorveto.Core.Data;
using Dorveto.Features.Migration;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;

namespace Dorveto.Presentation.ViewModels;

/// <summary>
/// Target selection. The two sources (a default configuration backup from the
/// new unit, or the board catalogue) are alternative tabs; building migrate onto
/// an empty target is ONE operation with TWO inputs - it must not become two
/// parallel screens with duplicated logic and drift.
/// </summary>
/// <remarks>
/// The warnings shown here are not decoration: the research proved the shipped
/// dataset holds a confident network INVENTION for the 60K line (Interfaces) and
/// a file-NAME error (HasDisk) where GUI and file disagree. A user selecting the
/// target must see that, at the selection, not in a log after the fact.
/// </remarks>
public sealed class TargetSelectorViewModel : ObservableObject
{
    private ModelDatabase _db;

    /// <summary>Raised whenever the chosen target changes, so the page can re-plan.</summary>
    public event EventHandler Changed;

    public TargetSelectorViewModel(ModelDatabase db)
    {
        _db = db;
        Models = new ObservableCollection<FortiGateModel>(db.Models.OrderBy(m => m.Id, StringComparer.Ordinal));
    }

    public ObservableCollection<FortiGateModel> Models { get; }

    public ObservableCollection<string> Versions { get; } = new();
    public ObservableCollection<MessageItem> Diagnostics { get; } = new();

    private TargetSource _mode = TargetSource.Backup;
    public TargetSource Mode
    {
        get => _mode;
        set
        {
            // Set returns false when the value is unchanged, so re-selecting the same radio raises
            // nothing.
            if (!Set(ref _mode, value)) return;
            OnPropertyChanged(nameof(IsBackupMode));
            OnPropertyChanged(nameof(IsDatabaseMode));
            Raise();
        }
    }

    public bool IsBackupMode
    {
        get => _mode == TargetSource.Backup;
        // Only a true value acts; the radio binding also writes false to the deselected button,
        // which must not flip the mode back.
        set { if (value) Mode = TargetSource.Backup; }
    }

    public bool IsDatabaseMode
    {
        get => _mode == TargetSource.Database;
        set { if (value) Mode = TargetSource.Database; }
    }

    private string _backupPath;
    public string BackupPath { get => _backupPath; private set => Set(ref _backupPath, value); }
    public ConfigInspection Backup => _backup;

    private ConfigInspection _backup;

    private FortiGateModel _model;
    public FortiGateModel SelectedModel
    {
        get => _model;
        set
        {
            if (!Set(ref _model, value)) return;
            // Versions are rebuilt for every board change and the newest-first order picks the
            // first entry as default; a null board leaves the list empty and the version null.
            Versions.Clear();
            if (value is not null)
                foreach (var r in Enumerable.Reverse(_db.ReleasesSupporting(value.Id)))
                    Versions.Add(r.Version);
            // Setting the version here raises on its own when it changes, then Raise runs again
            // below for the board change itself.
            SelectedVersion = Versions.FirstOrDefault();
            OnPropertyChanged(nameof(ModelWarnings));
            Raise();
        }
    }

    private string _version;
    public string SelectedVersion
    {
        get => _version;
        set { if (Set(ref _version, value)) Raise(); }
    }

    /// <summary>
    /// Why this selection may be wrong. Shown BEFORE the operator commits, because
    /// a wrong target here writes a config to the device that migrate then has to
    /// undo - and on an unverified line there is no captured back-out to undo it.
    /// </summary>
    public IReadOnlyList<string> ModelWarnings
    {
        get
        {
            if (_model is null) return Array.Empty<string>();
            var warnings = new List<string>();
            if (!_model.Interfaces.IsVerified)
                warnings.Add(Loc.F("Target.Unverified.Interfaces", _model.Interfaces.Note ?? ""));
            if (!_model.HasDisk.IsVerified)
                warnings.Add(Loc.F("Target.Unverified.Disk", _model.HasDisk.Note ?? ""));
            if (!_model.DefaultSwitches.IsVerified)
                warnings.Add(Loc.T("Target.Unverified.Switch"));
            return warnings;
        }
    }

    public string Summary =>
        IsBackupMode
            ? _backup?.Header is { } h
                ? Loc.F("Target.Summary.Backup", h.PlatformCode ?? "?", h.Version ?? "?",
                    h.Build ?? "?", InterfaceInventory.Physical(_backup.Document).Count)
                : Loc.T("Target.Summary.None")
            : _model is not null
                ? Loc.F("Target.Summary.Database", _model.DisplayName, _version ?? "?",
                    _model.Interfaces.Value?.Count ?? 0)
                : Loc.T("Target.Summary.None");

    /// <summary>
    /// Readiness per source: the backup tab becomes ready
    /// when a DEFAULT FortiGate backup is loaded - a board is inferred afterwards -
    /// while database mode still needs BOTH a board and a version.
    /// </summary>
    public bool IsReady => IsBackupMode
        ? _backup is { Kind: ConfigFileKind.FortiOsText, HasErrors: false }
        : _model is not null && _version is not null;
    /// <summary>
    /// In backup mode a board chosen on the other tab still takes precedence over the backup's
    /// platform code; "target" is the last fallback.
    /// </summary>
    public string Label => IsDatabaseMode ? _model?.Id ?? "target" : _model?.Id ?? _backup?.Header?.PlatformCode ?? "target";

    private void Raise()
    {
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(IsReady));
        OnPropertyChanged(nameof(Label));
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Swap in a new model database for the board/version picker while keeping
    /// the current board and release selection when
    /// they still exist - selection must not be thrown away just because the
    /// catalogue was revised.
    /// </summary>
    public void UpdateDatabase(ModelDatabase db)
    {
        _db = db;
        var keepId = _model?.Id;
        Models.Clear();
        foreach (var m in db.Models.OrderBy(m => m.Id, StringComparer.Ordinal))
            Models.Add(m);
        // Restores the board by id in the new catalogue; if it no longer exists the selection
        // becomes null, which also clears the versions and re-raises.
        SelectedModel = keepId is null ? null : db.FindModel(keepId);
    }

    /// <summary>
    /// Load a FortiGate default backup as the target (TargetSource.Backup):
    /// header, board BY NAME with its link speeds and the geometry proof, and a
    /// firmware version only where the backup states one.
    /// </summary>
    public async Task LoadBackupAsync(string path)
    {
        // The 256 MiB cap makes a linked oversized or pseudo-file abort here too.
        var bytes = await InputFile.ReadAllBytesAsync(path, InputFile.MaxConfigBytes);
        var inspection = await Task.Run(() => ConfigInspector.Inspect(bytes));

        // The inspection is kept even when it has errors or is not a default backup; IsReady
        // decides whether it can be used.
        _backup = inspection;
        BackupPath = path;

        Diagnostics.Clear();
        // Info-level diagnostics are dropped so the list shows only what needs the operator's
        // attention.
        foreach (var d in inspection.Diagnostics.Where(d => d.Severity != DiagnosticSeverity.Info))
            Diagnostics.Add(MessageItem.From(d));

        // A freshly loaded backup wins the radio - loading it is an explicit act.
        Mode = TargetSource.Backup;
        Raise();
    }

    /// <summary>
    /// The planning/transform profile of the current target, or null when nothing
    /// valid is selected. From a backup the board and speed map are DERIVED from
    /// the backup itself (the authoritative source); from the database they come
    /// from the board row.
    /// </summary>
    public TargetProfile BuildProfile()
    {
        if (!IsReady) return null;
        // In backup mode the currently selected board (possibly null) is passed along with the
        // backup.
        return IsBackupMode
            ? TargetProfile.FromDefaultBackup(_backup, _model)
            : TargetProfile.FromDatabase(_model, _version);
    }
}
