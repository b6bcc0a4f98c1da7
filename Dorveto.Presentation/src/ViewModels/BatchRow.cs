/*
 * A fixed snapshot of one BatchItemResult plus a summary that was formatted beforehand. The values
 * are copied once in the constructor and never change, so the row raises no notifications.
 */
using Dorveto.Features.Migration;
using Dorveto.Presentation.Mvvm;

namespace Dorveto.Presentation.ViewModels;

/// <summary>
/// One backup's row in a batch: the outcome, its one-line counts, and where its artefacts are.
/// </summary>
public sealed class BatchRow : ObservableObject
{
    public BatchRow(BatchItemResult result, string summary)
    {
        // Only the file name is kept. Two backups with the same name in different folders
        // therefore show the same File value.
        File = Path.GetFileName(result.SourcePath);
        Succeeded = result.Succeeded;
        Summary = summary;
        OutputPath = result.OutputPath;
        ReportPath = result.ReportPath;
    }

    public string File { get; }
    public bool Succeeded { get; }
    public string Summary { get; }
    /// <summary>
    /// Either path can be null when the result carries none.
    /// </summary>
    public string? OutputPath { get; }
    public string? ReportPath { get; }
}
