using System.Text;
using Dorveto.Core.Config;
using Dorveto.Features.Migration;

namespace Dorveto.Tests.Features;

public class MigrationEngineTests
{
    internal const string Source =
        "#config-version=FG100F-7.4.3-FW-build2573-240201:opmode=0:vdom=0:user=admin\n" +
        "config system global\n    set hostname \"edge\"\n    set alias \"edge\"\n    set timezone 04\n" +
        "    set admin-sport 8443\n    set admintimeout 5\n    set gui-theme mariner\nend\n" +
        "config system interface\n" +
        "    edit \"port1\"\n        set ip 192.168.1.1 255.255.255.0\n        set type physical\n    next\n" +
        "    edit \"port2\"\n        set ip 10.0.0.1 255.255.255.0\n        set type physical\n    next\n" +
        "    edit \"port9\"\n        set type physical\n    next\n" +
        "end\n" +
        "config firewall policy\n    edit 1\n        set srcintf \"port1\"\n        set dstintf \"port2\"\n        set comments \"port1 to wan\"\n    next\nend\n" +
        "config router static\n    edit 1\n        set device \"port2\"\n    next\nend\n";

    internal const string TargetBackup =
        "#config-version=FG60F-7.4.3-FW-build2573-240201:opmode=0:vdom=0:user=admin\n" +
        "config system global\n    set hostname \"FortiGate-60F\"\nend\n" +
        "config system interface\n" +
        "    edit \"internal1\"\n        set type physical\n    next\n" +
        "    edit \"wan1\"\n        set type physical\n    next\n" +
        "end\n";

    internal static ConfigInspection Inspect(string text) => ConfigInspector.Inspect(Encoding.UTF8.GetBytes(text));

    private static MigrationRequest Request(string? port2 = "wan1")
    {
        var mapping = new InterfaceMapping { ["port1"] = "internal1", ["port2"] = port2 };
        return new MigrationRequest(SourceProfile.From(Inspect(Source)),
            TargetProfile.FromDefaultBackup(Inspect(TargetBackup), null), mapping);
    }

    [Fact]
    public void Mapped_ports_are_renamed_everywhere_and_the_output_validates()
    {
        var request = Request();
        Assert.False(MigrationEngine.Analyze(request).IsBlocked);

        var result = MigrationEngine.Run(request);

        Assert.True(result.IsValid);
        Assert.Equal("MIG-045", Assert.Single(result.Validation).Code);
        Assert.Contains("set srcintf \"internal1\"", result.OutputText);
        Assert.Contains("set dstintf \"wan1\"", result.OutputText);
        Assert.Contains("set device \"wan1\"", result.OutputText);
        Assert.Contains("edit \"internal1\"", result.OutputText);
        Assert.Contains("set comments \"port1 to wan\"", result.OutputText);
        Assert.StartsWith("#config-version=FG60F-7.4.3", result.OutputText);
    }

    [Fact]
    public void Unused_unmapped_port_is_reported_and_dropped()
    {
        var request = Request();

        var analysis = MigrationEngine.Analyze(request);
        var result = MigrationEngine.Run(request);

        Assert.Equal(0, analysis.UsageCount["port9"]);
        Assert.Equal(2, analysis.UsageCount["port2"]);
        Assert.Contains(analysis.MappingFindings, f => f.Code == "MIG-021" && f.Arguments[0] == "port9");
        Assert.Contains(result.Changes, f => f.Code == "MIG-032" && f.Arguments[0] == "port9");
        Assert.DoesNotContain("port9", result.OutputText);

        var onto = new MigrationRequest(request.Source, TargetProfile.FromDefaultBackup(Inspect(TargetBackup.Replace("wan1", "port9")), null),
            new InterfaceMapping { ["port1"] = "port9", ["port2"] = "internal1" });
        Assert.Contains("edit \"port9\"\n        set ip 192.168.1.1", MigrationEngine.Run(onto).OutputText);
    }

    [Fact]
    public void Unmapped_used_port_and_duplicate_target_block_the_run()
    {
        var unmapped = MigrationEngine.Run(Request(port2: null));
        var blocking = Assert.Single(unmapped.Analysis.Blocking);
        Assert.Equal(("MIG-020", "port2", "2"), (blocking.Code, blocking.Arguments[0], blocking.Arguments[1]));
        Assert.Null(unmapped.OutputText);

        var duplicate = MigrationEngine.Analyze(Request(port2: "internal1"));
        Assert.Contains(duplicate.Blocking, f => f.Code == "MIG-022" && f.Arguments[0] == "internal1");
    }
}
