using System.Globalization;
using System.Resources;

namespace Dorveto.Features.Migration;

public enum FindingSeverity
{
    Info,
    Warning,
    Error,
}

/// <summary>One finding of a migration: a stable code, its severity and the details behind it.</summary>
public sealed record MigrationFinding(string Code, FindingSeverity Severity, IReadOnlyList<string> Arguments, int? Line = null)
{
    public static MigrationFinding Info(string code, params string[] args) => new(code, FindingSeverity.Info, args);

    public static MigrationFinding Warning(string code, params string[] args) => new(code, FindingSeverity.Warning, args);

    public static MigrationFinding Error(string code, params string[] args) => new(code, FindingSeverity.Error, args);

    public string Format(CultureInfo? culture = null) => MigrationText.Format(Code, Arguments, Line, culture);
}

/// <summary>Renders migration findings and report labels from the compiled string table.</summary>
public static class MigrationText
{
    private static readonly ResourceManager Resources =
        new("Dorveto.Features.Resources.MigrationMessages", typeof(MigrationText).Assembly);

    /// <summary>An unknown code renders as the code; line-less findings show <c>?</c> for <c>{line}</c>.</summary>
    public static string Format(string code, IReadOnlyList<string> args, int? line, CultureInfo? culture)
    {
        culture ??= CultureInfo.CurrentUICulture;
        string pattern = (Resources.GetString(code, culture) ?? code)
            .Replace("{line}", line?.ToString(culture) ?? "?", StringComparison.Ordinal);
        return args.Count == 0 ? pattern : string.Format(culture, pattern, [.. args]);
    }
}
