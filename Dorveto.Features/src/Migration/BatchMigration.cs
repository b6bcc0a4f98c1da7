using System.Globalization;
using System.Text;
using Dorveto.Core.Config;

namespace Dorveto.Features.Migration;

/// <summary>Migrates many inputs of the same source → the same target (a project migration run or an Excel
/// batch row), each acceptable on its own terms (F-034). An input that fails to read or write is reported on
/// its own item and the others go on; the run honours cooperative cancellation between inputs. It composes the
/// same <see cref="MigrationEngine"/> and <see cref="SafeOutput"/> the single-config path uses, so a bulk run is
/// exactly N single runs.</summary>
public static class BatchMigration
{
    /// <summary>Migrates <paramref name="sourcePaths"/> with one mapping <paramref name="template"/> against
    /// <paramref name="target"/>, writing each acceptable output and its self-contained report into
    /// <paramref name="outputDirectory"/> — never over a source. <paramref name="simulate"/> stops before any
    /// write (a dry run over the same plan); a per-input failure is reported on its item and the run goes on,
    /// so a partially-failing batch still returns every input's result. <paramref name="progress"/>
    /// reports «Done/Total». <paramref name="reportTemplate"/> supplies the fixed report header (source/target
    /// labels are taken per row).</summary>
    public static IReadOnlyList<BatchItemResult> Run(
        IReadOnlyList<string> sourcePaths,
        TargetProfile target,
        MappingTemplate template,
        string outputDirectory,
        ReportContext reportTemplate,
        bool simulate,
        IProgress<(int Done, int Total)>? progress = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(sourcePaths);
        var items = new List<BatchItemResult>(sourcePaths.Count);
        for (var i = 0; i < sourcePaths.Count; i++)
        {
            // Cancellation is checked only between inputs, so an input already started always
            // finishes, including its writes.
            ct.ThrowIfCancellationRequested();
            items.Add(RunOne(sourcePaths[i], sourcePaths, target, template, outputDirectory, reportTemplate, simulate));
            // Progress counts finished inputs, e.g. (3, 10) after the third.
            progress?.Report((i + 1, sourcePaths.Count));
        }
        return items;
    }

    private static BatchItemResult RunOne(
        string path,
        IReadOnlyList<string> allSources,
        TargetProfile target,
        MappingTemplate template,
        string outDir,
        ReportContext ctx,
        bool simulate)
    {
        try
        {
            // The read is capped at 256 MiB, so an oversized input fails on this item instead of
            // loading in full.
            var inspection = ConfigInspector.Inspect(InputFile.ReadAllBytes(path, InputFile.MaxConfigBytes));
            // Only FortiOS text inputs are migrated; anything else gets the MIG-014 message as its
            // error and no request or result.
            if (inspection.Kind != ConfigFileKind.FortiOsText)
            {
                return new BatchItemResult(path, null, null, null, null,
                    MigrationText.Format("MIG-014", Array.Empty<string>(), null, ctx.Culture));
            }

            var source = SourceProfile.From(inspection);
            var mapping = InterfaceMapping.FromTemplate(template,
                source.PhysicalInterfaces.Select(p => p.Name));
            var request = new MigrationRequest(source, target, mapping);
            var result = MigrationEngine.Run(request);

            // A dry run, an invalid result or missing output bytes all stop here with nothing
            // written; the caller reads the findings from the result.
            if (simulate || !result.IsValid || result.OutputBytes is null)
            {
                return new BatchItemResult(path, request, result, null, null, null);
            }

            var modelLabel = target.ModelId ?? target.PlatformCode;
            var outPath = SafeOutput.SuggestName(path, modelLabel, outDir);
            // Every source path in the batch is passed, not just this one, so an output name can
            // never land on any input of the run.
            SafeOutput.Write(outPath, result.OutputBytes, allSources, overwrite: false);

            // The report sits beside its output, e.g. "core.cfg" gives "core.report.html".
            var reportPath = Path.ChangeExtension(outPath, ".report.html");
            // Labels come per row, so each report names its own source file and output file while
            // the fixed header is shared.
            var rowContext = ctx with { SourceName = Path.GetFileName(path), TargetName = Path.GetFileName(outPath) };
            var html = HtmlReport.Build(request, result, rowContext);
            SafeOutput.Write(reportPath, Encoding.UTF8.GetBytes(html), allSources, overwrite: false);
            return new BatchItemResult(path, request, result, outPath, reportPath, null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new BatchItemResult(path, null, null, null, null, ex.Message);
        }
    }

    /// <summary>A one-line summary of a batch item for the queue UI: its blocking/error findings, or the
    /// «OK» line — or the per-input error text.</summary>
    public static string Summary(BatchItemResult item, CultureInfo culture)
    {
        if (item.Error is not null)
        {
            return item.Error;
        }
        if (item.Result is null)
        {
            // An item with neither error nor result is an unsupported input whose error was null,
            // or should be; an empty line keeps the queue row blank.
            return "";
        }
        // Blocking analysis findings come first, then validation errors; warnings are left out of
        // the line.
        var findings = item.Result.Analysis.Blocking
            .Concat(item.Result.Validation.Where(v => v.Severity == FindingSeverity.Error))
            .ToList();
        return findings.Count > 0 ? string.Join(" ", findings.Select(e => e.Format(culture))) : MigrationText.Format("MIG-045", Array.Empty<string>(), null, culture);
    }
}
