/*
 * Checks how ConfigInspector sorts raw bytes into a file kind, reads the header and raises
 * diagnostics, using one small backup text that the other cases edit rather than repeat.
 */
using System.Text;
using Dorveto.Core.Config;

namespace Dorveto.Tests.Core;

public class ConfigInspectionTests
{
    internal const string Backup =
        "#config-version=FG100F-7.4.3-FW-build2573-240201:opmode=0:vdom=0:user=admin\n" +
        "#conf_file_ver=1\n" +
        "config system global\n" +
        "    set hostname \"edge-01\"\n" +
        "end\n" +
        "config system interface\n" +
        "    edit \"port1\"\n" +
        "        set ip 192.168.1.99 255.255.255.0\n" +
        "    next\n" +
        "end\n" +
        "config system admin\n" +
        "    edit \"admin\"\n" +
        "        set password FortinetPasswordMask\n" +
        "    next\n" +
        "end\n";

    [Fact]
    public void Backup_text_is_FortiOs_with_header_and_masked_password_warning()
    {
        var inspection = ConfigInspector.Inspect(Encoding.UTF8.GetBytes(Backup));

        Assert.Equal(ConfigFileKind.FortiOsText, inspection.Kind);
        // The platform code and the version are the first two dash-separated fields after
        // "#config-version=", here FG100F and 7.4.3.
        Assert.Equal("FG100F", inspection.Header!.PlatformCode);
        Assert.Equal("7.4.3", inspection.Header.Version);
        Assert.False(inspection.IsPartial);
        var masked = Assert.Single(inspection.Diagnostics, d => d.Code == "SW-D007");
        Assert.Equal(DiagnosticSeverity.Warning, masked.Severity);
        Assert.Equal(13, masked.Line);
        Assert.Equal(["1"], masked.Arguments);
    }

    [Theory]
    [InlineData("", ConfigFileKind.Empty, "SW-D010")]
    [InlineData("name: edge\nid: 4\n", ConfigFileKind.Yaml, "SW-D002")]
    public void Non_config_text_is_classified_without_a_document(string text, ConfigFileKind kind, string code)
    {
        var inspection = ConfigInspector.Inspect(Encoding.UTF8.GetBytes(text));

        Assert.Equal(kind, inspection.Kind);
        Assert.Null(inspection.Document);
        Assert.Equal(code, Assert.Single(inspection.Diagnostics).Code);
    }

    [Fact]
    public void Quoted_verb_and_quoted_ENC_are_not_read_as_keywords()
    {
        // The quoted "set" line goes into the interface block; of the two ENC lines added, only
        // the unquoted one counts, so exactly one encrypted value is expected.
        var text = Backup.Replace("end\nconfig system admin", "\"set\" x 1\nend\nconfig system admin")
            + "config user local\n    edit \"u\"\n        set passwd \"ENC\" x\n        set x ENC abc\n    next\nend\n";
        var inspection = ConfigInspector.Inspect(Encoding.UTF8.GetBytes(text));

        Assert.Equal(1, inspection.EncryptedValueCount);
        Assert.Contains(ConfigLexer.Lex("\"set\" x 1\n"), s => s.Kind == StatementKind.Other);
    }
}
