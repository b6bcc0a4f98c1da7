using System.Globalization;

namespace Dorveto.Features.Migration;

/// <summary>The presentation context threaded through rendering: the labels, version, timestamp and culture
/// that belong to the run rather than to the migration itself.</summary>
public sealed record ReportContext(
    string SourceName,
    string TargetName,
    string AppVersion,
    DateTimeOffset GeneratedAt,
    CultureInfo Culture,
    bool IncludeDiff = true);
