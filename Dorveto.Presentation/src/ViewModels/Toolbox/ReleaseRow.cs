namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>
/// One row of the release-notes changelog.
/// </summary>
public sealed record ReleaseRow(
    string Version,
    string? Build,
    string? Date,
    bool SupportsModel,
    string? SourceUrl);
