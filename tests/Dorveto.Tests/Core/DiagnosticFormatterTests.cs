/*
 * Checks that DiagnosticFormatter renders each diagnostic code as readable text in both Italian
 * and English.
 */
using System.Globalization;
using Dorveto.Core.Config;

namespace Dorveto.Tests.Core;

public class DiagnosticFormatterTests
{
    private static readonly CultureInfo It = new("it-IT"), En = new("en");

    [Fact]
    public void Same_diagnostic_reads_in_Italian_and_English_with_line_and_arguments()
    {
        var d = ConfigDiagnostic.Warning("SW-D007", 13, "2");

        string it = DiagnosticFormatter.Format(d, It), en = DiagnosticFormatter.Format(d, En);

        Assert.NotEqual(it, en);
        // No "{" left in either text means every placeholder was filled from the line number and
        // the argument.
        Assert.All(new[] { it, en }, s => { Assert.Contains("13", s); Assert.Contains("2", s); Assert.DoesNotContain("{", s); });
    }

    [Fact]
    public void Partial_causes_are_localized_and_every_code_has_text()
    {
        var partial = ConfigDiagnostic.Warning("SW-D004", null, "no-header", "unclosed-blocks");
        Assert.Contains("#config-version", DiagnosticFormatter.Format(partial, En));
        Assert.DoesNotContain("no-header", DiagnosticFormatter.Format(partial, It));

        // Every public field of DiagnosticCodes is read as a code; a rendering that still shows
        // the code itself fails the loop.
        var codes = typeof(DiagnosticCodes).GetFields().Select(f => (string)f.GetValue(null)!);
        foreach (var culture in new[] { It, En })
            foreach (var code in codes)
                Assert.DoesNotContain(code, DiagnosticFormatter.Format(ConfigDiagnostic.Error(code, 1, "x"), culture));
    }
}
