/*
 * Lists the database's models and, for a chosen model, the release versions that support it; for a
 * chosen starting version it lists every later release and whether that release supports the
 * model. Choosing a model refills the version list and selects its oldest entry, and choosing a
 * version rebuilds Newer through Refresh. UpdateDatabase swaps in a new database and reselects the
 * previous model by ID, which runs through the same path.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Dorveto.Core.Data;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>Upgrade-path helper: version selection, supporting releases, and a link to the
/// official tool. It does not predict or advise an upgrade result.</summary>
public sealed class UpgradeViewModel : ObservableObject
{
    private readonly IShell _shell;
    /// <summary>
    /// Not readonly, because UpdateDatabase replaces it; the commands and PathStatus read it at
    /// call time, so they follow the swap.
    /// </summary>
    private ModelDatabase _db;
    private FortiGateModel? _model;
    private string? _current;

    public ObservableCollection<FortiGateModel> Models { get; }
    public ObservableCollection<string> CurrentVersions { get; } = new();
    public ObservableCollection<ReleaseRow> Newer { get; } = new();
    public RelayCommand OpenToolCommand { get; }
    public RelayCommand OpenUrlCommand { get; }

    public UpgradeViewModel(ModelDatabase db, IShell shell)
    {
        _db = db;
        _shell = shell;
        Models = new ObservableCollection<FortiGateModel>(
            db.Models.OrderBy(m => m.Id, System.StringComparer.Ordinal));
        OpenToolCommand = new RelayCommand(() => _shell.OpenUrl(_db.UpgradePaths.OfficialToolUrl));
        OpenUrlCommand = new RelayCommand(p => { if (p is string url) _shell.OpenUrl(url); });
        // Re-raises PathStatus on any localization change, so its text follows a language switch.
        Loc.Instance.PropertyChanged += (_, _) => OnPropertyChanged(nameof(PathStatus));
    }

    public string ToolUrl => _db.UpgradePaths.OfficialToolUrl;

    public FortiGateModel? SelectedModel
    {
        get => _model;
        set
        {
            if (!Set(ref _model, value)) return;
            CurrentVersions.Clear();
            if (value != null)
                foreach (var release in _db.ReleasesSupporting(value.Id)
                         .OrderByDescending(r => FortiOsVersion.Parse(r.Version)))
                    CurrentVersions.Add(release.Version);
            // The list is sorted newest first, so LastOrDefault picks the oldest supported
            // version; it is null when the model is cleared or has no releases.
            CurrentVersion = CurrentVersions.LastOrDefault();
            // Called even when CurrentVersion did not change, because Newer also depends on the
            // model.
            Refresh();
        }
    }

    public string? CurrentVersion
    {
        get => _current;
        set { if (Set(ref _current, value)) Refresh(); }
    }

    public string PathStatus => _db.UpgradePaths.Paths.Count == 0 ? Loc.T("Upgrade.NoPaths") : Loc.T("Upgrade.PathsAvailable");

    public void UpdateDatabase(ModelDatabase db)
    {
        _db = db;
        OnPropertyChanged(nameof(PathStatus));
        OnPropertyChanged(nameof(ToolUrl));
        var model = _model?.Id;
        Models.Clear();
        foreach (var m in db.Models.OrderBy(m => m.Id, System.StringComparer.Ordinal)) Models.Add(m);
        // Reselects through FindModel on the new database using the remembered ID; the setter then
        // rebuilds the version list and resets CurrentVersion.
        SelectedModel = model == null ? null : db.FindModel(model);
    }

    private void Refresh()
    {
        Newer.Clear();
        // An unparseable current version leaves Newer empty instead of throwing.
        if (_model == null || _current == null || !FortiOsVersion.TryParse(_current, out var from)) return;
        // Only strictly newer releases are listed: starting from 7.2.5, the 7.2.5 release is
        // skipped and 7.2.6 is listed.
        foreach (var release in _db.Releases.Where(r => FortiOsVersion.TryParse(r.Version, out var v) && v > from)
                                           .OrderBy(r => FortiOsVersion.Parse(r.Version)))
        {
            // The ID match ignores case, and a release with no model list counts as unsupported.
            var supported = release.SupportedModels.Value?.Contains(_model.Id, System.StringComparer.OrdinalIgnoreCase) == true;
            Newer.Add(new ReleaseRow(
                release.Version, release.Build.Value ?? "?",
                release.ReleaseDate.Value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "?",
                supported, release.SupportedModels.Sources.FirstOrDefault()?.Url));
        }
    }
}
