/*
 * Shows the app version and a summary of the model database in use, and lets the user import a
 * models.json file or go back to the embedded database. Import and reset both end in Changed.
 * Changed stores the new database, passes it to the callback supplied by the owner, refreshes the
 * summary and re-evaluates whether reset is allowed. The summary is also recomputed whenever the
 * localization singleton raises a property change, so the counts text follows language switches.
 */
using Dorveto.Core.Data;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels;

/// <summary>"Informazioni": versione, aggiornamento database (import/ripristino), link al repository.</summary>
public sealed class AboutViewModel : ObservableObject
{
    /// <summary>URL del repository (apribile dalla view).</summary>
    public const string RepositoryUrl = "https://github.com/MimeVan/dorveto";

    /// <summary>Tool ufficiale Fortinet per l'upgrade multi-step — fonte autoritativa di path e hop (Fonti.md).</summary>
    public const string UpgradeToolUrl = "https://docs.fortinet.com/upgrade-tool/fortigate";

    private readonly DatabaseProvider _provider;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Receives every database produced by import or reset, so the owner can push it into other
    /// view models. It runs before this view model refreshes its own summary.
    /// </summary>
    private readonly Action<ModelDatabase> _onDatabaseChanged;
    private ModelDatabase _db;

    public AboutViewModel(ModelDatabase db, DatabaseProvider provider, IDialogService dialogs, IShell shell,
        Action<ModelDatabase> onDatabaseChanged)
    {
        _db = db;
        _provider = provider;
        _dialogs = dialogs;
        _onDatabaseChanged = onDatabaseChanged;

        OpenRepositoryCommand = new RelayCommand(() => shell.OpenUrl(RepositoryUrl));
        ImportDatabaseCommand = new RelayCommand(ImportDatabase);
        // Reset is enabled only while the provider reports an imported database. Changed calls
        // RaiseCanExecuteChanged, so the button state follows after each import or reset.
        ResetDatabaseCommand = new RelayCommand(() => Changed(_provider.Reset()), () => _provider.UsingImported);

        // Ricalcola il riepilogo al cambio lingua (attivo per tutta la vita dell'app).
        Loc.Instance.PropertyChanged += (_, _) => OnPropertyChanged(nameof(DatabaseSummary));
    }

    public string Version => MigrationWizardViewModel.AppVersion;

    public RelayCommand OpenRepositoryCommand { get; }

    public RelayCommand ImportDatabaseCommand { get; }

    public RelayCommand ResetDatabaseCommand { get; }

    /// <summary>Conteggi + ultima release del database attualmente in uso.</summary>
    public string DatabaseSummary =>
        Loc.F(_provider.UsingImported ? "About.Database.Imported" : "About.Database.Embedded",
            _db.Models.Count, _db.Releases.Count, _db.Releases.Count > 0 ? _db.Releases[^1].Version : "-");

    private void ImportDatabase()
    {
        // The filter only offers files named models.json. A null result means the picker was
        // cancelled, and nothing changes.
        var file = _dialogs.OpenFile(Loc.T("About.Database.Pick"), "models.json|models.json");
        if (file is null) return;

        try
        {
            // Changed runs only if Import returns. If Import throws DatabaseException, the current
            // database, the callback and the summary stay as they were.
            Changed(_provider.Import(file));
            _dialogs.ShowInfo(Loc.T("About.Database.ImportOk"));
        }
        catch (DatabaseException ex)
        {
            // At most five errors are shown. For example, with 12 errors the first 5 follow a
            // blank line, one per line; with none, only the headline message appears.
            var shown = ex.Errors.Take(5).ToList();
            _dialogs.ShowError(Loc.T("About.Database.ImportFailed")
                + (shown.Count > 0 ? "\n\n" + string.Join("\n", shown) : ""));
        }
    }

    private void Changed(ModelDatabase db)
    {
        // _db must be replaced before the summary notification, because DatabaseSummary reads
        // counts from _db.
        _db = db;
        _onDatabaseChanged(db);
        OnPropertyChanged(nameof(DatabaseSummary));
        ResetDatabaseCommand.RaiseCanExecuteChanged();
    }
}
