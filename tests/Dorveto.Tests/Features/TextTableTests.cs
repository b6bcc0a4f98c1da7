using System.Globalization;
using Dorveto.Features.Migration;
using Dorveto.Features.Toolbox;
using Dorveto.Features.Toolbox.Audit;
using Dorveto.Features.Toolbox.Export;
using Dorveto.Features.Toolbox.Import;
using Dorveto.Features.Toolbox.Snippets;

namespace Dorveto.Tests.Features;

public class TextTableTests
{
    public static TheoryData<string> Cultures => new() { "it-IT", "en" };

    internal const string AuditConfig =
        "#config-version=FG60F-7.4.3-FW-build2573-240201:opmode=0:vdom=0:user=admin\n" +
        "config system global\n    set admintimeout 30\nend\n" +
        "config system interface\n    edit \"wan1\"\n        set role wan\n        set allowaccess ping http\n    next\nend\n" +
        "config system admin\n    edit \"admin\"\n    next\nend\n" +
        "config firewall policy\n" +
        "    edit 1\n        set srcintf \"any\"\n        set dstintf \"internal\"\n        set srcaddr \"all\"\n        set dstaddr \"all\"\n" +
        "        set service \"ALL\"\n        set action accept\n    next\n" +
        "    edit 2\n        set status disable\n    next\nend\n" +
        "config vpn ipsec phase1-interface\n    edit \"t1\"\n        set proposal des-md5 3des-sha1\n        set dhgrp 1 5\n    next\nend\n";

    private static void Filled(string text, string key)
    {
        Assert.False(string.IsNullOrWhiteSpace(text));
        Assert.DoesNotContain(key, text);
        Assert.DoesNotContain("{", text);
    }

    [Theory, MemberData(nameof(Cultures))]
    public void Audit_cards_are_filled_in_both_cultures(string name)
    {
        var c = new CultureInfo(name);
        var report = AuditEngine.Run(MigrationEngineTests.Inspect(AuditConfig).Document!);

        Assert.Equal(["AUD-001", "AUD-003", "AUD-010", "AUD-011", "AUD-014", "AUD-030", "AUD-031", "AUD-032", "AUD-033", "AUD-034", "AUD-040", "AUD-041", "AUD-042", "AUD-043", "AUD-050", "AUD-051"],
            report.FailedRules.Select(r => r.Id).Order());
        foreach (var f in report.Findings)
            Filled(f.Detail(c), f.RuleId);
        foreach (var rule in AuditEngine.Rules)
        {
            Filled(rule.Title(c), rule.Id); Filled(rule.Why(c), rule.Id); Filled(rule.Fix(c), rule.Id);
            Filled(ToolText.Get("Severity." + rule.Severity, c), "Severity.");
        }
        Assert.All(report.Notes, n => Filled(ToolText.Get(n, c), n));
        Assert.Contains("t1", report.Findings.First(f => f.RuleId == "AUD-040").Detail(c));
    }

    [Theory, MemberData(nameof(Cultures))]
    public void Migration_findings_format_with_their_arguments(string name)
    {
        var c = new CultureInfo(name);
        var request = new MigrationRequest(
            SourceProfile.From(MigrationEngineTests.Inspect(MigrationEngineTests.Source)),
            TargetProfile.FromDefaultBackup(MigrationEngineTests.Inspect(MigrationEngineTests.TargetBackup), null),
            new InterfaceMapping { ["port1"] = "internal1", ["port2"] = "wan1" });
        var result = MigrationEngine.Run(request);

        var all = result.Analysis.PreChecks.Concat(result.Analysis.MappingFindings).Concat(result.Changes)
            .Concat(result.Validation).Concat(result.Checklist).ToList();
        Assert.All(all, f => Filled(f.Format(c), f.Code));
        Assert.Contains("internal1", result.Changes.First(f => f.Code == "MIG-031").Format(c));
        Assert.DoesNotContain("Report.", HtmlReport.Build(request, result, new ReportContext("a.conf", "b.conf", "1.0", DateTimeOffset.Now, c)));
    }

    [Theory, MemberData(nameof(Cultures))]
    public void Export_import_and_snippet_texts_exist(string name)
    {
        var c = new CultureInfo(name);
        foreach (var table in ConfigExport.Build(MigrationEngineTests.Inspect(AuditConfig).Document!, c))
            Assert.All(table.Headers.Append(table.Name), h => Filled(h, "Export."));

        var import = CsvImport.Convert(ImportKind.Address, "name,value\n,10.0.0.0/8\nhost,10.0.0.1/24\nx,999.1.1.1/8\n");
        Assert.Equal(["NameMissing", "HostBits", "BadSubnet"], import.Errors.Select(e => e.Code));
        Assert.All(import.Errors, e => Filled(e.Format(c), "Import."));
        Assert.All(CsvImport.Convert(ImportKind.Service, "name\n").Errors, e => Filled(e.Format(c), "Import."));

        var snippet = SnippetGenerator.Vlan(new VlanInput("", "", 5000, "x"));
        Assert.Equal(4, snippet.Errors.Count);
        Assert.All(snippet.FormatErrors(c), e => Filled(e, "Snippet."));
    }
}
