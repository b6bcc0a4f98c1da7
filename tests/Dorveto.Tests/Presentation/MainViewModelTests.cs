using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Services;
using Dorveto.Presentation.ViewModels;
using Dorveto.Tests.Core;

namespace Dorveto.Tests.Presentation;

public class MainViewModelTests
{
    [Fact]
    public void Starts_with_thirteen_pages_and_the_migration_selected()
    {
        var app = new AppHarness();

        Assert.Equal(["migration", "batch", "compare", "audit", "cleanup", "export", "import", "vpn", "anonymize", "snippets", "upgrade", "lan", "about"],
            app.Main.Pages.Select(p => p.Key));
        Assert.Same(app.Main.Wizard, app.Main.CurrentContent);
        Assert.All(app.Main.Pages, p => Assert.NotEqual(p.TitleKey, Loc.T(p.TitleKey)));
    }

    [Fact]
    public void Language_toggle_switches_texts_and_is_saved()
    {
        var app = new AppHarness();
        Assert.Equal("it-IT", Loc.Instance.Culture.Name);
        string italian = app.Main.Wizard.SourceSummary;

        app.Main.ToggleLanguageCommand.Execute();

        Assert.Equal("en", Loc.Instance.Culture.Name);
        Assert.NotEqual(italian, app.Main.Wizard.SourceSummary);
        Assert.Equal("en", new SettingsStore(app.SettingsPath).Load().Language);
        app.Main.ToggleLanguageCommand.Execute();
        Assert.Equal(italian, app.Main.Wizard.SourceSummary);
    }

    [Fact]
    public void Theme_is_saved_and_announced_once()
    {
        var app = new AppHarness();
        int changes = 0;
        app.Main.ThemeChanged += (_, _) => changes++;

        app.Main.Theme = ThemeChoice.Dark;
        app.Main.Theme = ThemeChoice.Dark;

        Assert.Equal(1, changes);
        Assert.Equal(ThemeChoice.Dark, new SettingsStore(app.SettingsPath).Load().Theme);
    }

    [Fact]
    public void About_imports_a_database_refuses_a_broken_one_and_resets()
    {
        var app = new AppHarness();
        var about = app.Main.About;
        string embedded = about.DatabaseSummary;
        Assert.False(about.ResetDatabaseCommand.CanExecute());
        string good = Directory.CreateDirectory(Path.Combine(app.Folder, "good")).FullName;
        File.WriteAllText(Path.Combine(good, "models.json"), ModelDatabaseTests.Models());
        File.WriteAllText(Path.Combine(good, "fortios-releases.json"), ModelDatabaseTests.Releases);
        File.WriteAllText(Path.Combine(good, "upgrade-paths.json"), ModelDatabaseTests.Paths);

        app.Dialogs.Answers.Enqueue(Path.Combine(good, "models.json"));
        about.ImportDatabaseCommand.Execute();

        Assert.Equal(Loc.F("About.Database.Imported", 1, 1, "7.4.3"), about.DatabaseSummary);
        Assert.True(about.ResetDatabaseCommand.CanExecute());
        Assert.Equal(["FG-60F"], app.Main.Upgrade.Models.Select(m => m.Id));

        File.WriteAllText(Path.Combine(good, "models.json"), ModelDatabaseTests.Models().Replace("\"FG-60F\"", "\"XX-1\""));
        app.Dialogs.Answers.Enqueue(Path.Combine(good, "models.json"));
        about.ImportDatabaseCommand.Execute();
        Assert.Contains("invalid model id", Assert.Single(app.Dialogs.Errors));

        Assert.True(app.Databases.UsingImported);
        about.ResetDatabaseCommand.Execute();
        Assert.Equal(embedded, about.DatabaseSummary);
        Assert.False(about.ResetDatabaseCommand.CanExecute());
    }

    [Fact]
    public void A_broken_imported_copy_falls_back_to_the_embedded_database()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        foreach (var name in new[] { "models.json", "fortios-releases.json", "upgrade-paths.json" })
            File.WriteAllText(Path.Combine(dir, name), "{ broken");
        var provider = new DatabaseProvider(dir);

        var db = provider.Load();

        Assert.False(provider.UsingImported);
        Assert.NotNull(db.FindModel("FG-60F"));
    }
}
