/*
 * Builds a printed report of a migration run and hands it to the Windows print dialog. Print asks
 * for a printer first, then fills a FlowDocument with a title, a header block from the report
 * context, and one heading-plus-list section per topic. Section renders each section, and Lines
 * turns findings into "code: text" lines in the report culture.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using Dorveto.Features.Migration;
using Dorveto.Presentation.Services;

namespace Dorveto.App.Services;

/// <summary>Prints the migration report through the print dialog (a PDF printer makes the PDF).</summary>
public sealed class FlowDocumentReportPrinter : IReportPrinter
{
	public void Print(MigrationRequest request, MigrationResult result, ReportContext context)
	{
		var dialog = new PrintDialog();
		// Cancelling the dialog returns before any document is built, so nothing is printed.
		if (dialog.ShowDialog() != true) return;

		string T(string key) => MigrationText.Format(key, [], null, context.Culture);
		// An infinite column width keeps the flow document in one column across the page.
		var doc = new FlowDocument { PagePadding = new System.Windows.Thickness(48), ColumnWidth = double.PositiveInfinity, FontSize = 11 };
		doc.Blocks.Add(new Paragraph(new Run(T("Report.Title"))) { FontSize = 18 });
		doc.Blocks.Add(new Paragraph(new Run(
			$"{T("Report.Source")}: {context.SourceName}\n{T("Report.Target")}: {context.TargetName}\n" +
			$"{T("Report.Generated")}: {context.GeneratedAt.ToString("g", context.Culture)}\n{T("Report.AppVersion")}: {context.AppVersion}")));
		// One line per source physical interface, as "name → mapped name (usage count)"; a null
		// mapping shows a dash, and a name missing from the usage counts shows the default count.
		Section(doc, T("Report.Mapping"), request.Source.PhysicalInterfaces.Select(p =>
			$"{p.Name} → {request.Mapping[p.Name] ?? "—"} ({result.Analysis.UsageCount.GetValueOrDefault(p.Name)})"));
		Section(doc, T("Report.Findings"), Lines(result.Analysis.PreChecks.Concat(result.Analysis.MappingFindings), context));
		Section(doc, T("Report.Changes"), Lines(result.Changes, context));
		Section(doc, T("Report.Validation"), Lines(result.Validation, context));
		Section(doc, T("Report.Checklist"), Lines(result.Checklist, context));
		// The diff section is added only when it was asked for and output text exists; each diff
		// line is prefixed with "+ ", "- " or two spaces, by its kind.
		if (context.IncludeDiff && result.OutputText is not null)
			Section(doc, T("Report.Diff"), ConfigDiff.Unified(result.SourceText, result.OutputText).Select(l => l.Kind switch
			{
				DiffLineKind.Added => "+ ",
				DiffLineKind.Removed => "- ",
				_ => "  ",
			} + l.Text));

		dialog.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, T("Report.Title"));
	}

	private static IEnumerable<string> Lines(IEnumerable<MigrationFinding> findings, ReportContext context) =>
		findings.Select(f => $"{f.Code}: {f.Format(context.Culture)}");

	private static void Section(FlowDocument doc, string heading, IEnumerable<string> lines)
	{
		doc.Blocks.Add(new Paragraph(new Run(heading)) { FontSize = 14 });
		var list = new List();
		foreach (string line in lines) list.ListItems.Add(new ListItem(new Paragraph(new Run(line))));
		doc.Blocks.Add(list);
	}
}
