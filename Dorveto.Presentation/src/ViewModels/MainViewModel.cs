/*
 * Builds the application shell. It loads settings, applies the saved language, and creates the
 * page view models, which share the same dialog, shell and printer services. It then lists them as
 * navigation items in a fixed order. The About page gets a callback that pushes a newly imported
 * or reset database into the wizard target, batch target and upgrade page. The other toolbox pages
 * built here receive no database. Selecting a page switches CurrentContent. The theme and language
 * setters write the settings to the store on each change.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Dorveto.Core.Data;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;
using Dorveto.Presentation.ViewModels.Toolbox;

namespace Dorveto.Presentation.ViewModels;

/// <summary>
/// Key and TitleKey are plain strings. Content is the object exposed as CurrentContent when this
/// item is selected. IsToolbox defaults to false for the migration, batch and about pages.
/// </summary>
public sealed record NavItem(string Key, string TitleKey, string Glyph, object Content, bool IsToolbox = false);

public sealed class MainViewModel : ObservableObject
{
    private readonly SettingsStore _settingsStore;
    private readonly AppSettings _settings;
    private NavItem _selected;

    public IReadOnlyList<ThemeChoice> Themes { get; } =
        [ThemeChoice.System, ThemeChoice.Light, ThemeChoice.Dark];

    public MainViewModel(ModelDatabase db, DatabaseProvider dbProvider, SettingsStore settingsStore, IDialogService dialogs,
        IReportPrinter printer, IShell shell)
    {
        _settingsStore = settingsStore;
        _settings = settingsStore.Load();
        // Any saved language other than "en", including null or empty, falls back to Italian. The
        // culture is set before any page view model is created.
        Loc.Instance.Culture = CultureInfo.GetCultureInfo(_settings.Language == "en" ? "en" : "it-IT");

        Wizard = new MigrationWizardViewModel(db, dialogs, printer, shell);
        Batch = new BatchViewModel(db, dialogs, shell);
        Upgrade = new UpgradeViewModel(db, shell);
        Lan = new LanViewModel(dialogs, settingsStore, _settings);
        // The callback updates only these three consumers, so the other pages keep whatever they
        // were built with.
        About = new AboutViewModel(db, dbProvider, dialogs, shell, newDb =>
        {
            Wizard.Target.UpdateDatabase(newDb);
            Batch.Target.UpdateDatabase(newDb);
            Upgrade.UpdateDatabase(newDb);
        });

        Pages = new ObservableCollection<NavItem>
        {
            new("migration", "Nav.Migration", "\uE8AB", Wizard),
            new("batch", "Nav.Batch", "\uE8B7", Batch),
            new("compare", "Nav.Compare", "\uE89A", new CompareViewModel(dialogs), IsToolbox: true),
            new("audit", "Nav.Audit", "\uE9F9", new AuditViewModel(dialogs, shell), IsToolbox: true),
            new("cleanup", "Nav.Cleanup", "\uE74D", new CleanupViewModel(dialogs, shell), IsToolbox: true),
            new("export", "Nav.Export", "\uE9D2", new ExportViewModel(dialogs), IsToolbox: true),
            new("import", "Nav.Import", "\uE8B5", new ImportViewModel(dialogs, shell), IsToolbox: true),
            new("vpn", "Nav.Vpn", "\uE705", new VpnViewModel(dialogs), IsToolbox: true),
            new("anonymize", "Nav.Anonymize", "\uE72E", new AnonymizeViewModel(dialogs), IsToolbox: true),
            new("snippets", "Nav.Snippets", "\uE943", new SnippetsViewModel(dialogs, shell), IsToolbox: true),
            new("upgrade", "Nav.Upgrade", "\uE895", Upgrade, IsToolbox: true),
            new("lan", "Nav.Lan", "\uE968", Lan, IsToolbox: true),
            new("about", "Nav.About", "\uE946", About),
        };
        // The first page (migration) starts selected. It is assigned to the field directly, so no
        // change notification is raised during construction.
        _selected = Pages[0];

        // Toggles through the normalized getter. For example, a stored "fr" reads as "it-IT", so
        // the first toggle sets "en".
        ToggleLanguageCommand = new RelayCommand(() => Language = Language == "it-IT" ? "en" : "it-IT");
    }

    public event EventHandler? ThemeChanged;

    public MigrationWizardViewModel Wizard { get; }

    public BatchViewModel Batch { get; }

    public AboutViewModel About { get; }

    public UpgradeViewModel Upgrade { get; }

    public LanViewModel Lan { get; }

    public ObservableCollection<NavItem> Pages { get; }

    public RelayCommand ToggleLanguageCommand { get; }

    public NavItem SelectedPage
    {
        get => _selected;
        set
        {
            // Null is ignored, for instance when a list clears its selection. This keeps
            // _selected, and therefore CurrentContent, always set.
            if (value is null) return;
            Set(ref _selected, value);
            // CurrentContent is computed from _selected, so its change must be raised explicitly.
            OnPropertyChanged(nameof(CurrentContent));
        }
    }

    public object CurrentContent => _selected.Content;

    public ThemeChoice Theme
    {
        get => _settings.Theme;
        set
        {
            // Assigning the same theme returns early, with no save and no ThemeChanged event.
            if (_settings.Theme == value) return;
            _settings.Theme = value;
            _settingsStore.Save(_settings);
            OnPropertyChanged();
            // Raised only after the settings are saved and the property notification is sent.
            ThemeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>"it-IT" / "en" — riflette anche le stringhe già costruite (ricalcolate al cambio).</summary>
    public string Language
    {
        get => _settings.Language == "en" ? "en" : "it-IT";
        set
        {
            // Unlike Theme, there is no equality check here. Every assignment saves the settings
            // and resets the culture.
            _settings.Language = value;
            _settingsStore.Save(_settings);
            // GetCultureInfo needs a valid culture name. The toggle only ever produces "en" or
            // "it-IT".
            Loc.Instance.Culture = CultureInfo.GetCultureInfo(value);
            OnPropertyChanged();
        }
    }
}
