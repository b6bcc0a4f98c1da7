using System.Globalization;

namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>The snippet generators, one per kind.</summary>
public enum SnippetKind
{
    Vlan,
    Policy,
    Vip,
    StaticRoute,
    LocalUser,
}

/// <summary>The result of a configuration snippet generator.</summary>
/// <param name="Script">The generated script (empty on validation failure).</param>
/// <param name="Errors">Validation errors, formatted later with <see cref="FormatErrors"/>.</param>
public sealed record SnippetResult(
    string Script, IReadOnlyList<(string Key, string[] Args)> Errors)
{
    /// <summary>
    /// Whether generation succeeded. The property rather than an empty list: an error also
    /// carries a key, and one with no key behind it is the exception that will be read, with
    /// an empty message box after it.
    /// </summary>
    public bool Ok => Errors.Count == 0;

    /// <summary>Formats the validation errors for display.</summary>
    public IEnumerable<string> FormatErrors(CultureInfo? c = null) =>
        Errors.Select(e => ToolText.Format("Snippet." + e.Key, e.Args, c));
}
