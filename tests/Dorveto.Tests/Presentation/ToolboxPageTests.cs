/*
 * End-to-end tests that drive the toolbox pages through an AppHarness. Each test gets a page view
 * model from the harness and queues a path on app.Dialogs.Answers before the browse, save or
 * export command that takes it. It then runs the command and checks the view model state, the
 * files written under app.Folder and what the harness recorded in Shell.Opened, Shell.Copied,
 * Dialogs.Errors and Failures. Pages that work in the background are awaited with AppHarness.Until
 * or a short delay before assertions run. An answer must be queued before its command runs, so the
 * order of steps in each test matters.
 */
using System.IO.Compression;
using Dorveto.Features.Toolbox.Import;
using Dorveto.Features.Toolbox.Snippets;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.ViewModels;
using Dorveto.Presentation.ViewModels.Toolbox;
using Dorveto.Tests.Features;

namespace Dorveto.Tests.Presentation;

public class ToolboxPageTests
{
    /// <summary>
    /// Every sample config below starts with this header line. The notes.conf and notes.txt inputs,
    /// which lack it, are the ones later reported as failed or unusable.
    /// </summary>
    private const string Header = "#config-version=FG60F-7.4.3-FW-build2573-240201:opmode=0:vdom=0:user=admin\n";

    /// <summary>
    /// There are four addresses. A policy references used-net, and the group old-grp references
    /// grouped. Nothing in this text references old-net or ref-net, and no rule or group uses
    /// old-grp itself. The cleanup and compare tests depend on these exact references.
    /// </summary>
    private const string Objects = Header +
        "config firewall address\n" +
        "    edit \"used-net\"\n        set subnet 10.1.0.0 255.255.0.0\n    next\n" +
        "    edit \"old-net\"\n        set subnet 10.2.0.0 255.255.0.0\n    next\n" +
        "    edit \"grouped\"\n        set subnet 10.3.0.0 255.255.0.0\n    next\n" +
        "    edit \"ref-net\"\n        set subnet 10.4.0.0 255.255.0.0\n    next\nend\n" +
        "config firewall addrgrp\n    edit \"old-grp\"\n        set member \"grouped\"\n    next\nend\n" +
        "config firewall policy\n    edit 1\n        set name \"web\"\n        set srcaddr \"used-net\"\n        set dstaddr \"all\"\n" +
        "        set action accept\n        set service \"HTTPS\"\n    next\nend\n";

    /// <summary>
    /// Builds a one-tunnel config: wan1 at ip with a /24 mask, phase1 name pointing at peer, and
    /// phase2 name-p2 with /16 source and destination selectors. The keylifeseconds line is written
    /// only when p2life is not null, so a pair can differ by an absent setting.
    /// </summary>
    private static string Tunnel(string ip, string peer, string name, string keylife, string src, string dst, string? p2life) => Header +
        $"config system interface\n    edit \"wan1\"\n        set ip {ip} 255.255.255.0\n    next\nend\n" +
        $"config vpn ipsec phase1-interface\n    edit \"{name}\"\n        set interface \"wan1\"\n        set ike-version 2\n" +
        $"        set remote-gw {peer}\n        set proposal aes256-sha256\n        set dhgrp 14\n        set keylife {keylife}\n    next\nend\n" +
        $"config vpn ipsec phase2-interface\n    edit \"{name}-p2\"\n        set phase1name \"{name}\"\n        set proposal aes256-sha256\n" +
        $"        set src-subnet {src} 255.255.0.0\n        set dst-subnet {dst} 255.255.0.0\n" +
        (p2life is null ? "" : $"        set keylifeseconds {p2life}\n") + "    next\nend\n";

    /// <summary>
    /// Writes text to a file in the harness folder and queues that path as the next dialog answer.
    /// The slot's browse command then consumes it, so the two steps must stay in this order.
    /// </summary>
    private static async Task Load(AppHarness app, ConfigSlotViewModel slot, string name, string text)
    {
        app.Dialogs.Answers.Enqueue(app.Write(name, text));
        await slot.BrowseCommand.ExecuteAsync();
    }

    [Fact]
    public async Task Batch_writes_outputs_and_reports_reports_the_bad_file_and_simulates()
    {
        var app = new AppHarness();
        var batch = app.Main.Batch;
        string output = Directory.CreateDirectory(Path.Combine(app.Folder, "out")).FullName;
        // One AddFilesCommand adds all three queued files: two valid configs and one non-config
        // text file.
        app.Dialogs.Answers.Enqueue(app.Write("a.conf", MigrationEngineTests.Source));
        app.Dialogs.Answers.Enqueue(app.Write("b.conf", MigrationEngineTests.Source.Replace("edge", "branch")));
        app.Dialogs.Answers.Enqueue(app.Write("notes.conf", "hostname: edge\nmodel: 60F\n"));
        batch.AddFilesCommand.Execute();
        // Clearing makes sure target.conf is the next answer, whatever AddFilesCommand left
        // unconsumed.
        app.Dialogs.Answers.Clear();
        app.Dialogs.Answers.Enqueue(app.Write("target.conf", MigrationEngineTests.TargetBackup));
        await batch.BrowseTargetCommand.ExecuteAsync();
        // The template's target_label, FG60F, becomes the suffix of every output file name checked
        // below.
        app.Dialogs.Answers.Enqueue(app.Write("map.swmap.json",
            """{ "name": "map", "source_platform": "FG100F", "target_label": "FG60F", "map": { "port1": "internal1", "port2": "wan1" } }"""));
        batch.LoadTemplateCommand.Execute();
        app.Dialogs.Answers.Enqueue(output);
        batch.PickOutputCommand.Execute();

        // Simulate is on by default. The run reports a result per file (a and b succeed, notes
        // fails) but writes nothing to the output folder.
        Assert.True(batch.Simulate);
        await batch.RunCommand.ExecuteAsync();
        Assert.Equal([true, true, false], batch.Results.Select(r => r.Succeeded));
        Assert.Empty(Directory.GetFiles(output));

        batch.Simulate = false;
        await batch.RunCommand.ExecuteAsync();

        // A real run writes a config and an HTML report for each successful source, named source
        // name plus "_FG60F". The failed notes.conf produces neither file.
        Assert.Equal(["a_FG60F.conf", "a_FG60F.report.html", "b_FG60F.conf", "b_FG60F.report.html"],
            Directory.GetFiles(output).Select(Path.GetFileName).Order());
        // The "edge" to "branch" replacement made when writing b.conf has to survive migration
        // into b's output.
        Assert.Contains("set hostname \"branch\"", File.ReadAllText(Path.Combine(output, "b_FG60F.conf")));
        var bad = batch.Results[2];
        Assert.Equal("notes.conf", bad.File);
        // The failed file's summary is the localized MIG-014 message with no arguments, formatted
        // in the current culture.
        Assert.Equal(Dorveto.Features.Migration.MigrationText.Format("MIG-014", [], null, Loc.Instance.Culture), bad.Summary);
        Assert.Empty(app.Failures);
    }

    [Fact]
    public async Task Compare_lists_filters_and_exports_the_differences()
    {
        var app = new AppHarness();
        var compare = app.Page<CompareViewModel>("compare");
        await Load(app, compare.Left, "left.conf", Objects);
        Assert.Equal(Loc.T("Compare.LoadBoth"), compare.Summary);
        await Load(app, compare.Right, "right.conf", Objects.Replace("10.2.0.0", "10.9.0.0").Replace("    edit \"ref-net\"\n        set subnet 10.4.0.0 255.255.0.0\n    next\n", ""));
        await AppHarness.Until(() => compare.Rows.Count == 2);

        Assert.Equal(Loc.F("Compare.Summary", 0, 1, 1, 1), compare.Summary);
        // The filter "OLD-NET" still matches old-net, so matching ignores case and runs on the row
        // location.
        compare.Filter = "OLD-NET";
        Assert.Equal("firewall address › old-net", Assert.Single(compare.Rows).Location);
        Assert.Contains("10.9.0.0", compare.Rows[0].Details);

        string csv = Path.Combine(app.Folder, "compare.csv");
        app.Dialogs.Answers.Enqueue(csv);
        compare.ExportCsvCommand.Execute();
        Assert.Equal(3, File.ReadAllLines(csv).Length);
        Assert.Empty(app.Failures);
    }

    [Fact]
    public async Task Audit_scores_lists_rules_and_notes_exports_and_opens_sources()
    {
        var app = new AppHarness();
        var audit = app.Page<AuditViewModel>("audit");
        await Load(app, audit.Config, "audit.conf", TextTableTests.AuditConfig);
        // Audit results arrive asynchronously, so the test waits for the 16 rules that are not
        // passed to appear.
        await AppHarness.Until(() => audit.Rules.Count == 16);

        Assert.Equal(0, audit.Score);
        Assert.Equal(16, audit.Rules.Count);
        Assert.Equal("AUD-001", audit.Rules[0].Id);
        Assert.Equal(ItemSeverity.Failed, audit.Rules[0].ItemSeverity);
        Assert.NotEmpty(audit.Notes);
        // Showing passed rules raises the list from 16 to 23, so seven passing rules are hidden by
        // default.
        audit.ShowPassed = true;
        Assert.Equal(23, audit.Rules.Count);
        Assert.Contains(audit.Rules, r => r.Passed);

        string csv = Path.Combine(app.Folder, "audit.csv");
        app.Dialogs.Answers.Enqueue(csv);
        audit.ExportCsvCommand.Execute();
        // The CSV has more than 23 lines, so the export holds more than one line per listed rule.
        Assert.True(File.ReadAllLines(csv).Length > 23);
        // Opening a source is routed through the shell, which records the URL instead of launching
        // it.
        audit.OpenSourceCommand.Execute(audit.Rules[0].Sources[0].Url);
        Assert.Equal([audit.Rules[0].Sources[0].Url], app.Shell.Opened);
    }

    [Fact]
    public async Task Cleanup_finds_unused_objects_honours_the_reference_and_the_selection()
    {
        var app = new AppHarness();
        var cleanup = app.Page<CleanupViewModel>("cleanup");
        // ref-net is defined in the reference config, so cleanup does not treat it as unused even
        // though nothing in Objects refers to it.
        await Load(app, cleanup.Reference, "reference.conf", Header +
            "config firewall address\n    edit \"ref-net\"\n        set subnet 10.4.0.0 255.255.0.0\n    next\nend\n");
        await Load(app, cleanup.Config, "objects.conf", Objects);
        await AppHarness.Until(() => cleanup.Script.Length > 0);

        // used-net stays out because the policy uses it. grouped is listed only because its one
        // user, old-grp, is itself unused, which is why it is marked ViaGroup.
        Assert.Equal(["old-grp", "old-net", "grouped"], cleanup.Items.Select(i => i.Name));
        Assert.True(cleanup.Items[2].ViaGroup);
        // Deselecting old-net leaves 3 found and 2 selected. It removes old-net from the script
        // without removing the dependent delete of grouped.
        cleanup.Items[1].IsSelected = false;
        Assert.Equal(Loc.F("Cleanup.Summary", 3, 2), cleanup.Summary);
        Assert.DoesNotContain("old-net", cleanup.Script);
        Assert.Contains("delete \"grouped\"", cleanup.Script);

        // Copy puts exactly the current script on the clipboard once, and save writes the same
        // text unchanged.
        cleanup.CopyCommand.Execute();
        Assert.Equal(cleanup.Script, Assert.Single(app.Shell.Copied));
        string script = Path.Combine(app.Folder, "cleanup.txt");
        app.Dialogs.Answers.Enqueue(script);
        cleanup.SaveCommand.Execute();
        Assert.Equal(cleanup.Script, File.ReadAllText(script));
    }

    [Fact]
    public async Task Export_builds_tables_preview_workbook_and_csv()
    {
        var app = new AppHarness();
        var export = app.Page<ExportViewModel>("export");
        await Load(app, export.Config, "objects.conf", Objects);
        await AppHarness.Until(() => export.SelectedTable is not null);

        // Loading Objects yields eight tables. The first selected table previews a single item,
        // matching the one policy in Objects.
        Assert.Equal(8, export.Tables.Count);
        Assert.Single(export.Preview!);
        string xlsx = Path.Combine(app.Folder, "export.xlsx");
        app.Dialogs.Answers.Enqueue(xlsx);
        export.SaveXlsxCommand.Execute();
        // The xlsx is a zip package. One worksheet entry per table, and the table name inside
        // workbook.xml, show that every table was written.
        using (var zip = ZipFile.OpenRead(xlsx))
        {
            Assert.Equal(8, zip.Entries.Count(e => e.FullName.StartsWith("xl/worksheets/sheet")));
            using var reader = new StreamReader(zip.GetEntry("xl/workbook.xml")!.Open());
            Assert.Contains(export.Tables[1].Name, reader.ReadToEnd());
        }

        export.SelectedTable = export.Tables[1];
        string csv = Path.Combine(app.Folder, "addresses.csv");
        app.Dialogs.Answers.Enqueue(csv);
        export.SaveCsvCommand.Execute();
        // Five lines matches a header plus the four firewall addresses in Objects, assuming
        // Tables[1] is the address table, as the file name suggests.
        Assert.Equal(5, File.ReadAllLines(csv).Length);
    }

    [Fact]
    public async Task Import_shows_columns_saves_the_template_converts_and_reports_bad_rows()
    {
        var app = new AppHarness();
        var import = app.Page<ImportViewModel>("import");
        foreach (var kind in import.Kinds)
        {
            import.Kind = kind;
            // For each import kind, the columns hint is the kind's column names joined with a
            // comma and a space.
            Assert.Equal(string.Join(", ", CsvImport.Columns(kind)), import.Columns);
        }
        import.Kind = ImportKind.Address;
        string template = Path.Combine(app.Folder, "template.csv");
        app.Dialogs.Answers.Enqueue(template);
        import.SaveTemplateCommand.Execute();
        Assert.Contains("srv-web", File.ReadAllText(template));

        // The saved template is imported back unchanged. Its four sample rows convert, and the
        // script defines srv-web.
        app.Dialogs.Answers.Enqueue(template);
        await import.BrowseCommand.ExecuteAsync();
        Assert.Equal(Loc.F("Import.Ok", 4), import.Summary);
        Assert.Contains("edit \"srv-web\"", import.Script);

        app.Dialogs.Answers.Enqueue(app.Write("bad.csv", "name,type,value\nweb,ipmask,10.0.0.1/24\n"));
        await import.BrowseCommand.ExecuteAsync();
        Assert.Equal("HostBits", Assert.Single(import.Errors).Code);
        Assert.Equal("", import.Script);
        Assert.False(import.SaveCommand.CanExecute());
    }

    [Fact]
    public async Task Vpn_tables_tunnels_and_checks_the_pair()
    {
        var app = new AppHarness();
        var vpn = app.Page<VpnViewModel>("vpn");
        // The local side alone produces two rows and a count of one tunnel.
        await Load(app, vpn.Local, "a.conf", Tunnel("198.51.100.1", "203.0.113.2", "to-b", "86400", "10.1.0.0", "10.2.0.0", "43200"));
        await AppHarness.Until(() => vpn.Rows.Count == 2);
        Assert.Equal(Loc.F("Vpn.TunnelCount", 1), vpn.Summary);

        // The remote side mirrors the local one: swapped addresses and selectors, keylife 28800
        // against 86400, and no phase2 keylifeseconds against 43200.
        await Load(app, vpn.Remote, "b.conf", Tunnel("203.0.113.2", "198.51.100.1", "to-a", "28800", "10.2.0.0", "10.1.0.0", null));
        await AppHarness.Until(() => vpn.Summary != Loc.F("Vpn.TunnelCount", 1));

        // The differing phase1 keylife is an error, the mirrored selectors are only info, and the
        // phase2 lifetime set on one side only is a warning.
        Assert.Equal(Loc.F("Vpn.PairSummary", 1, 1, 3), vpn.Summary);
        Assert.Equal(ItemSeverity.Error, vpn.Checks.Single(c => c.Parameter == "phase1 keylife").Severity);
        Assert.Equal(ItemSeverity.Info, vpn.Checks.Single(c => c.Parameter == "phase2 to-b-p2 selectors").Severity);
        Assert.Equal(ItemSeverity.Warning, vpn.Checks.Single(c => c.Parameter == "phase2 to-b-p2 keylifeseconds").Severity);

        // Adding a dynamic dial-up phase1 to the remote config must not create a second pairing;
        // every check still compares to-b with to-a.
        await Load(app, vpn.Remote, "b.conf", Tunnel("203.0.113.2", "198.51.100.1", "to-a", "28800", "10.2.0.0", "10.1.0.0", null)
            .Replace("phase1-interface\n", "phase1-interface\n    edit \"dial\"\n        set interface \"wan1\"\n        set type dynamic\n    next\n"));
        await AppHarness.Until(() => vpn.Checks.Count > 0);
        Assert.All(vpn.Checks, c => Assert.Equal("to-b ↔ to-a", c.Tunnels));
    }

    [Fact]
    public async Task Anonymize_saves_map_and_output_and_restores_the_original()
    {
        var app = new AppHarness();
        var anon = app.Page<AnonymizeViewModel>("anonymize");
        string original = Header + "config system global\n    set hostname \"edge-01\"\nend\n" +
            "config system interface\n    edit \"wan1\"\n        set ip 198.51.100.7 255.255.255.0\n        set description \"uplink of ACME\"\n    next\nend\n" +
            "config user local\n    edit \"jdoe\"\n    next\nend\nconfig user group\n    edit \"staff\"\n        set member \"jdoe\"\n    next\nend\n";
        // The sample holds an IP, a hostname, a description naming a company and a local user
        // referenced by a group, so each kind of value gets anonymized.
        await Load(app, anon.Config, "edge.conf", original);
        await AppHarness.Until(() => anon.Preview.Length > 0);
        Assert.DoesNotContain("198.51.100.7", anon.Preview);
        Assert.DoesNotContain("jdoe", anon.Preview);
        Assert.NotEqual(Loc.T("Anonymize.LoadFirst"), anon.Stats);

        // A five-character password is below the twelve-character minimum. Matching length with
        // mismatched confirmation gives a separate hint, and both save commands stay disabled
        // until the pair agrees.
        anon.SetPassword("short", "short");
        Assert.False(anon.SaveMapCommand.CanExecute());
        Assert.Equal(Loc.F("Anonymize.PasswordShort", 12), anon.PasswordHint);
        anon.SetPassword("long enough pass", "long enough past");
        Assert.Equal(Loc.T("Anonymize.PasswordMismatch"), anon.PasswordHint);
        Assert.False(anon.SaveOutputCommand.CanExecute());
        anon.SetPassword("long enough pass", "long enough pass");
        string map = Path.Combine(app.Folder, "edge.swmap"), output = Path.Combine(app.Folder, "anon.conf");
        app.Dialogs.Answers.Enqueue(map);
        anon.SaveMapCommand.Execute();
        app.Dialogs.Answers.Enqueue(output);
        anon.SaveOutputCommand.Execute();
        Assert.DoesNotContain("edge-01", File.ReadAllText(output));
        // Toggling Comments after the first save changes the anonymization settings. After saving
        // the map again, the output save is expected to be disabled.
        anon.Comments = !anon.Comments;
        app.Dialogs.Answers.Enqueue(map);
        anon.SaveMapCommand.Execute();
        // The delay gives the page time to react to the Comments change before CanExecute is
        // checked.
        await Task.Delay(300);
        Assert.False(anon.SaveOutputCommand.CanExecute());

        app.Dialogs.Answers.Enqueue(output);
        await anon.RestoreSource.BrowseCommand.ExecuteAsync();
        app.Dialogs.Answers.Enqueue(map);
        anon.BrowseMapCommand.Execute();
        // "wrong password!" is fifteen characters, above the minimum, so the MapFailed error comes
        // from opening the map rather than from the length rule.
        anon.SetPassword("wrong password!", "");
        anon.RestoreCommand.Execute();
        Assert.Equal([Loc.T("Anonymize.MapFailed")], app.Dialogs.Errors);
        anon.SetPassword("long enough pass", "");
        string restored = Path.Combine(app.Folder, "restored.conf");
        app.Dialogs.Answers.Enqueue(restored);
        anon.RestoreCommand.Execute();
        // Restoring with the right password must give back the original text exactly, character
        // for character.
        Assert.Equal(original, File.ReadAllText(restored));
    }

    [Fact]
    public void Snippets_generate_each_kind_and_report_a_missing_field()
    {
        var app = new AppHarness();
        var snippets = app.Page<SnippetsViewModel>("snippets");
        // All fields are filled once and reused by every snippet kind; each kind is expected to
        // read only the fields it needs.
        snippets.Name = "v10"; snippets.Interface = "internal"; snippets.VlanId = "10"; snippets.IpCidr = "10.10.0.1/24";
        snippets.SrcIntf = "internal"; snippets.DstIntf = "wan1"; snippets.Service = "HTTPS";
        snippets.ExtIntf = "wan1"; snippets.ExtIp = "203.0.113.10"; snippets.MappedIp = "10.10.0.5";
        snippets.ExtPort = "443"; snippets.MappedPort = "443"; snippets.Gateway = "10.10.0.254";
        var expected = new Dictionary<SnippetKind, string>
        {
            [SnippetKind.Vlan] = "set vlanid 10", [SnippetKind.Policy] = "config firewall policy", [SnippetKind.Vip] = "set mappedip",
            [SnippetKind.StaticRoute] = "config router static", [SnippetKind.LocalUser] = "config user local",
        };
        foreach (var (kind, text) in expected)
        {
            snippets.Kind = kind;
            // The static route gets a network address with no host bits, unlike the interface
            // address used by the VLAN snippet.
            if (kind == SnippetKind.StaticRoute) snippets.IpCidr = "10.20.0.0/16";
            snippets.GenerateCommand.Execute();
            Assert.Empty(snippets.Errors);
            Assert.Contains(text, snippets.Script);
        }

        snippets.Kind = SnippetKind.Vlan;
        // With Interface empty, the VLAN snippet produces no script and exactly one error naming
        // the missing field.
        snippets.Interface = "";
        snippets.GenerateCommand.Execute();
        Assert.Equal("", snippets.Script);
        Assert.Contains("interface", Assert.Single(snippets.Errors));
    }

    [Fact]
    public void Upgrade_lists_newer_releases_and_opens_the_official_tool()
    {
        var app = new AppHarness();
        var upgrade = app.Main.Upgrade;
        // Picking FG-60F sets the current version to 7.2.8 and lists the three later releases,
        // each of which supports the model.
        upgrade.SelectedModel = upgrade.Models.Single(m => m.Id == "FG-60F");

        Assert.Equal("7.2.8", upgrade.CurrentVersion);
        Assert.Equal(["7.4.3", "7.4.4", "7.6.0"], upgrade.Newer.Select(r => r.Version));
        Assert.All(upgrade.Newer, r => Assert.True(r.SupportsModel));
        Assert.Equal(Loc.T("Upgrade.NoPaths"), upgrade.PathStatus);
        // Opening the upgrade tool goes through the shell, which records the single URL it was
        // asked to open.
        upgrade.OpenToolCommand.Execute();
        Assert.Equal(["https://docs.fortinet.com/upgrade-tool/fortigate"], app.Shell.Opened);
    }

    [Fact]
    public async Task Wrong_or_cancelled_input_shows_its_message_and_breaks_nothing()
    {
        var app = new AppHarness();
        var audit = app.Page<AuditViewModel>("audit");
        // Nothing is queued, so the browse is treated as cancelled and the slot shows its empty
        // summary.
        await audit.Config.BrowseCommand.ExecuteAsync();
        Assert.Equal(Loc.T("Tool.Slot.None"), audit.Config.Summary);
        await Load(app, audit.Config, "notes.txt", "hostname: edge\nmodel: 60F\n");
        Assert.Equal(Loc.T("Tool.Slot.Unusable"), audit.Config.Summary);
        Assert.False(audit.HasReport);

        var wizard = app.Main.Wizard;
        // The wizard reuses the notes.txt written by Load. It recognises the text as YAML but does
        // not allow moving to the next step, and the harness records no failures.
        app.Dialogs.Answers.Enqueue(Path.Combine(app.Folder, "notes.txt"));
        await wizard.BrowseSourceCommand.ExecuteAsync();
        Assert.Equal(Loc.T("Source.Summary.Kind.Yaml"), wizard.SourceSummary);
        Assert.False(wizard.CanGoNext);
        Assert.Empty(app.Failures);
    }
}
