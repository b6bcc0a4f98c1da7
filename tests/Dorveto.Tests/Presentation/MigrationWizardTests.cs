/*
 * Drives the migration wizard view model through a test harness whose dialog service answers file
 * prompts from a queue, so a path is enqueued before each command that asks for one. A shared
 * loader sets up a source file and a backup target, and a shared helper walks the steps from
 * pre-checks through mapping and transform to the report. The tests cover blocking mappings,
 * saving and overwrite refusal, database-mode targets, mapping templates, diff expansion, HTML
 * export and printing.
 */
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.ViewModels;
using Dorveto.Tests.Features;

namespace Dorveto.Tests.Presentation;

public class MigrationWizardTests
{
    /// <summary>
    /// The source name contains an ampersand so the report test can check HTML escaping, and its
    /// path is returned so a test can try saving over it.
    /// </summary>
    private static async Task<(AppHarness App, MigrationWizardViewModel Wizard, string Source)> Loaded()
    {
        var app = new AppHarness();
        var wizard = app.Main.Wizard;
        string source = app.Write("edge&core.conf", MigrationEngineTests.Source);
        app.Dialogs.Answers.Enqueue(source);
        await wizard.BrowseSourceCommand.ExecuteAsync();
        app.Dialogs.Answers.Enqueue(app.Write("fg60f-default.conf", MigrationEngineTests.TargetBackup));
        await wizard.BrowseTargetCommand.ExecuteAsync();
        await wizard.ReanalyzeAsync();
        return (app, wizard, source);
    }

    /// <summary>
    /// The port mapping is reanalysed before Next leaves the Mapping step, so the findings reflect
    /// port1 to internal1 and port2 to wan1.
    /// </summary>
    private static async Task MapAndMigrate(MigrationWizardViewModel wizard)
    {
        await wizard.NextCommand.ExecuteAsync();
        Assert.Equal(WizardStep.PreChecks, wizard.Step);
        await wizard.NextCommand.ExecuteAsync();
        Assert.Equal(WizardStep.Mapping, wizard.Step);
        wizard.Map("port1", "internal1");
        wizard.Map("port2", "wan1");
        await wizard.ReanalyzeAsync();
        await wizard.NextCommand.ExecuteAsync();
        Assert.Equal(WizardStep.Transform, wizard.Step);
        await wizard.NextCommand.ExecuteAsync();
        Assert.Equal(WizardStep.Report, wizard.Step);
    }

    [Fact]
    public async Task Backup_target_migration_is_mapped_transformed_and_saved()
    {
        var (app, wizard, source) = await Loaded();
        Assert.True(wizard.IsSourceReady);
        Assert.True(wizard.CanGoNext);
        // Auto-mapping this pair of configs still leaves port1 and port2 blocking, which the next
        // asserts expect.
        wizard.AutoMapCommand.Execute();
        await wizard.ReanalyzeAsync();
        Assert.True(wizard.HasBlockingMapping);
        Assert.Equal(["port1", "port2"], wizard.SourcePorts.Where(p => p.IsBlocking).Select(p => p.Name));
        Assert.Contains(wizard.MappingFindings, m => m.Code == "MIG-021");
        // The weak reference shows that reanalysis replaces the findings list and nothing keeps
        // the old finding alive after a collection.
        var replaced = new WeakReference(wizard.MappingFindings[0]);
        await wizard.ReanalyzeAsync();
        GC.Collect();
        Assert.False(replaced.IsAlive);

        await MapAndMigrate(wizard);

        Assert.Contains(wizard.Validation, v => v.Code == "MIG-045");
        string output = Path.Combine(app.Folder, "migrated.conf");
        app.Dialogs.Answers.Enqueue(output);
        wizard.SaveConfigCommand.Execute();
        string saved = File.ReadAllText(output);
        Assert.Contains("set dstintf \"wan1\"", saved);
        // With port2 mapped to wan1, no reference to the source port name should survive in the
        // saved config.
        Assert.DoesNotContain("port2", saved);
        Assert.Equal(output, wizard.SavedPath);

        // Choosing the original source as the save path must raise the overwrite error and leave
        // the source file's text unchanged.
        app.Dialogs.Answers.Enqueue(source);
        wizard.SaveConfigCommand.Execute();
        Assert.Equal([Loc.T("Error.WouldOverwriteOriginal")], app.Dialogs.Errors);
        Assert.Equal(MigrationEngineTests.Source, File.ReadAllText(source));
    }

    [Fact]
    public async Task Database_target_migrates_without_a_backup()
    {
        var app = new AppHarness();
        var wizard = app.Main.Wizard;
        app.Dialogs.Answers.Enqueue(app.Write("edge.conf", MigrationEngineTests.Source));
        await wizard.BrowseSourceCommand.ExecuteAsync();
        // No target file is browsed. Choosing the FG-60F model fills in version 7.6.0, and target
        // ports such as internal5 come from the model data.
        wizard.Target.IsDatabaseMode = true;
        wizard.Target.SelectedModel = wizard.Target.Models.Single(m => m.Id == "FG-60F");
        Assert.Equal("7.6.0", wizard.Target.SelectedVersion);
        await wizard.ReanalyzeAsync();
        Assert.Contains("internal5", wizard.TargetChoices);

        await MapAndMigrate(wizard);

        Assert.True(wizard.Result!.IsValid);
        Assert.Contains(wizard.Checklist, c => c.Code == "CHK-009");
        Assert.Contains(wizard.PreChecks, c => c.Code == "MIG-003");
    }

    [Fact]
    public async Task Mapping_template_is_saved_and_loaded_in_a_new_run_and_a_bad_one_refused()
    {
        var (app, wizard, source) = await Loaded();
        wizard.Map("port1", "internal1");
        wizard.Map("port2", "wan1");
        string template = Path.Combine(app.Folder, "edge.swmap.json");
        app.Dialogs.Answers.Enqueue(template);
        wizard.SaveTemplateCommand.Execute();
        // Unmapping after the save shows the template keeps the mapping as it stood when it was
        // saved.
        wizard.UnmapCommand.Execute(wizard.SourcePorts[0]);
        wizard.NewCommand.Execute();
        Assert.Empty(wizard.SourcePorts);
        // The pause gives any late analysis from the cleared run time to appear before the lists
        // are checked to be empty.
        await Task.Delay(300);
        Assert.Empty(wizard.PreChecks.Concat(wizard.MappingFindings));
        app.Dialogs.Answers.Enqueue(source);
        await wizard.BrowseSourceCommand.ExecuteAsync();
        app.Dialogs.Answers.Enqueue(template);
        wizard.LoadTemplateCommand.Execute();
        // The template restores the first two of the three source ports, and the third stays
        // unmapped.
        Assert.Equal(["internal1", "wan1", null], wizard.SourcePorts.Select(p => p.Target));

        // Truncated JSON must be refused with the template-invalid error.
        app.Dialogs.Answers.Enqueue(app.Write("bad.swmap.json", "{ \"name\": "));
        wizard.LoadTemplateCommand.Execute();
        Assert.Equal([Loc.T("Error.TemplateInvalid")], app.Dialogs.Errors);

        // In this backup wan1 is renamed port2. Reloading the same target afterwards keeps port1
        // mapped to port2, and the other ports stay unmapped.
        string port2 = app.Write("port2.conf", MigrationEngineTests.TargetBackup.Replace("wan1", "port2"));
        app.Dialogs.Answers.Enqueue(port2);
        await wizard.BrowseTargetCommand.ExecuteAsync();
        wizard.UnmapCommand.Execute(wizard.SourcePorts[1]);
        wizard.Map("port1", "port2");
        app.Dialogs.Answers.Enqueue(port2);
        await wizard.BrowseTargetCommand.ExecuteAsync();
        Assert.Equal(["port2", null, null], wizard.SourcePorts.Select(p => p.Target));
    }

    [Fact]
    public async Task Diff_report_and_print_follow_the_result()
    {
        var (app, wizard, _) = await Loaded();
        await MapAndMigrate(wizard);
        int collapsed = wizard.DiffRows.Count;
        Assert.Contains(wizard.DiffRows, r => r.IsGap);

        // Showing the whole diff may rebuild the rows later, so the test polls until the count
        // grows and no gap rows remain.
        wizard.ShowAllDiff = true;
        await AppHarness.Until(() => wizard.DiffRows.Count > collapsed && !wizard.DiffRows.Any(r => r.IsGap));

        string report = Path.Combine(app.Folder, "report.html");
        app.Dialogs.Answers.Enqueue(report);
        wizard.ExportHtmlCommand.Execute();
        string html = File.ReadAllText(report);
        // The ampersand in the source file name must appear escaped in the HTML.
        Assert.Contains("edge&amp;core.conf", html);
        Assert.Contains("MIG-031", html);
        Assert.Contains("class=\"add\"", html);

        wizard.PrintPdfCommand.Execute();
        // Exactly one print job is expected, and it excludes the diff.
        Assert.False(Assert.Single(app.Printer.Printed).IncludeDiff);
    }
}
