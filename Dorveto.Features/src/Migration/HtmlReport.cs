/*
 * Builds one HTML page as a string in a fixed order: a styled head, a table of source and target
 * facts, a port mapping table, four finding sections, and an optional unified diff. Everything
 * goes into one StringBuilder that Row and Findings append to in turn. Labels come from
 * MigrationText in the context's culture, and text taken from the run passes through E before it
 * enters the markup.
 */
using System.Globalization;
using System.Net;
using System.Text;

namespace Dorveto.Features.Migration;

/// <summary>A self-contained HTML report of one migration: every text in it is HTML-encoded.</summary>
public static class HtmlReport
{
    public static string Build(MigrationRequest request, MigrationResult result, ReportContext context)
    {
        CultureInfo c = context.Culture;
        // The key is looked up with no arguments and no line, so an unknown key renders as the key
        // itself.
        string T(string key) => MigrationText.Format(key, [], null, c);
        var sb = new StringBuilder();
        sb.Append("<!DOCTYPE html>\n<html lang=\"").Append(E(c.TwoLetterISOLanguageName)).Append("\">\n<head><meta charset=\"utf-8\"><title>")
          .Append(E(T("Report.Title"))).Append("</title>\n<style>body{font-family:sans-serif}table{border-collapse:collapse}")
          .Append("td,th{border:1px solid #999;padding:2px 6px;text-align:left}.Error{color:#b00}.Warning{color:#a60}")
          .Append("pre .add{background:#dfd}pre .del{background:#fdd}</style></head>\n<body>\n<h1>").Append(E(T("Report.Title"))).Append("</h1>\n<table>\n");
        Row(sb, "th", T("Report.Source"), $"{context.SourceName} ({request.Source.PlatformCode ?? "?"} {request.Source.Version ?? "?"})");
        Row(sb, "th", T("Report.Target"), $"{context.TargetName} ({request.Target.ModelId ?? request.Target.PlatformCode ?? "?"} {request.Target.Version ?? "?"})");
        Row(sb, "th", T("Report.Generated"), context.GeneratedAt.ToString("g", c));
        Row(sb, "th", T("Report.AppVersion"), context.AppVersion);
        sb.Append("</table>\n<h2>").Append(E(T("Report.Mapping"))).Append("</h2>\n<table>\n");
        Row(sb, "th", T("Report.SourcePort"), T("Report.TargetPort"), T("Report.Uses"));
        // Unmapped ports show a dash. A port missing from UsageCount shows 0 through
        // GetValueOrDefault.
        foreach (var port in request.Source.PhysicalInterfaces)
            Row(sb, "td", port.Name, request.Mapping[port.Name] ?? "—",
                result.Analysis.UsageCount.GetValueOrDefault(port.Name).ToString(c));
        sb.Append("</table>\n");
        Findings(sb, T("Report.Findings"), result.Analysis.PreChecks.Concat(result.Analysis.MappingFindings), c);
        Findings(sb, T("Report.Changes"), result.Changes, c);
        Findings(sb, T("Report.Validation"), result.Validation, c);
        Findings(sb, T("Report.Checklist"), result.Checklist, c);
        // The diff needs both the option and output text. A run with no OutputText gets no diff
        // section even when one was asked for.
        if (context.IncludeDiff && result.OutputText is not null)
        {
            sb.Append("<h2>").Append(E(T("Report.Diff"))).Append("</h2>\n<pre>");
            foreach (var line in ConfigDiff.Unified(result.SourceText, result.OutputText))
                sb.Append(line.Kind switch
                {
                    DiffLineKind.Added => "<span class=\"add\">+ ",
                    DiffLineKind.Removed => "<span class=\"del\">- ",
                    _ => "<span>  ",
                }).Append(E(line.Text)).Append("</span>\n");
            sb.Append("</pre>\n");
        }
        return sb.Append("</body>\n</html>\n").ToString();
    }

    /// <summary>
    /// Encodes the characters that could close a tag or an attribute, so config text such as
    /// "&lt;b&gt;" shows as text and is not read as markup.
    /// </summary>
    private static string E(string text) => WebUtility.HtmlEncode(text);

    /// <summary>
    /// The cell is "th" or "td". Every value in the row gets that same tag and is encoded.
    /// </summary>
    private static void Row(StringBuilder sb, string cell, params string[] values)
    {
        sb.Append("<tr>");
        foreach (string v in values) sb.Append('<').Append(cell).Append('>').Append(E(v)).Append("</").Append(cell).Append('>');
        sb.Append("</tr>\n");
    }

    private static void Findings(StringBuilder sb, string heading, IEnumerable<MigrationFinding> findings, CultureInfo c)
    {
        sb.Append("<h2>").Append(E(heading)).Append("</h2>\n<ul>\n");
        // The class is the severity's enum name, so Error and Warning items match the .Error and
        // .Warning colour rules in the head. Info has no rule and keeps the default colour.
        foreach (var f in findings)
            sb.Append("<li class=\"").Append(f.Severity).Append("\">").Append(E(f.Code)).Append(": ").Append(E(f.Format(c))).Append("</li>\n");
        sb.Append("</ul>\n");
    }
}
