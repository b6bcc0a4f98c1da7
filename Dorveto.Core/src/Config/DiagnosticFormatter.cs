using System.Linq;
using System.Resources;

namespace Dorveto.Core.Config;

/// <summary>
/// Renders a <see cref="ConfigDiagnostic"/> to a culture-resolved message via the
/// compiled string table.
/// </summary>
public static class DiagnosticFormatter
{
    /// <summary>
    /// The string table is looked up by culture, with the resource manager's usual fallback to
    /// parent cultures.
    /// </summary>
    private static readonly ResourceManager Resources = new(
        "Dorveto.Core.Resources.DiagnosticMessages",
        typeof(DiagnosticFormatter).Assembly);

    /// <summary>Formats the diagnostic; line-less diagnostics show <c>?</c> for <c>{line}</c>.</summary>
    public static string Format(
        ConfigDiagnostic diagnostic,
        System.Globalization.CultureInfo? culture = null)
    {
        ArgumentNullException.ThrowIfNull(diagnostic);
        culture ??= System.Globalization.CultureInfo.CurrentUICulture;

        // An unknown code uses the code itself as the pattern, so a missing string degrades to the
        // bare code.
        string pattern = Resources.GetString(diagnostic.Code, culture) ?? diagnostic.Code;

        // SW-D004's arguments are keys: localize each through its Partial.*
        // entry, then join them into a single argument.
        System.Collections.Generic.IEnumerable<string> args = diagnostic.Arguments;
        // Each key falls back to itself when its Partial entry is missing.
        if (diagnostic.Code == DiagnosticCodes.PartialConfig)
            args = [string.Join(
                ", ",
                diagnostic.Arguments.Select(a => Resources.GetString($"Partial.{a}", culture) ?? a))];
        else if (diagnostic.Code == DiagnosticCodes.MultiVdom)
            args = [string.Join(", ", diagnostic.Arguments)];

        // {line} is substituted textually before formatting.
        string message = pattern.Replace("{line}", diagnostic.Line?.ToString(culture) ?? "?", StringComparison.Ordinal);

        object[] arr = [.. args];
        // With no arguments the pattern is not formatted, so literal braces in it stay valid.
        return arr.Length == 0 ? message : string.Format(culture, message, arr);
    }
}
