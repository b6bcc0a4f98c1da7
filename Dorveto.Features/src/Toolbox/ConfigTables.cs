using Dorveto.Core.Config;

namespace Dorveto.Features.Toolbox;

/// <summary>Table-style reads over a parsed configuration: scopes, the entries of a table and their set values.</summary>
public static class ConfigTables
{
    /// <summary>Each VDOM's scope; a single-VDOM document is one scope named null.</summary>
    public static IEnumerable<(string? Vdom, ConfigContainer Container)> VdomScopes(ConfigDocument doc) => doc.VdomScopes();

    /// <summary>The VDOM scopes, preceded in a multi-VDOM document by the global scope named "global".</summary>
    public static IEnumerable<(string? Scope, ConfigContainer Container)> Scopes(ConfigDocument doc) =>
        doc.IsMultiVdom ? VdomScopes(doc).Prepend(("global", doc.GlobalScope)) : VdomScopes(doc);

    /// <summary>The edit entries of the table at <paramref name="path"/>; none when the table or container is absent.</summary>
    public static IEnumerable<EditEntry> Entries(ConfigContainer? container, string path) =>
        container?.Block(path)?.Entries ?? [];

    /// <summary>The values of a field that is set; null when it is absent or unset.</summary>
    public static IReadOnlyList<string>? Values(ConfigContainer? container, string field) =>
        container?.Fields.LastOrDefault(f => f.Name == field) is { Verb: "set" } set ? set.Values : null;

    /// <summary>The first value of a set field, or null.</summary>
    public static string? Value(ConfigContainer? container, string field) => Values(container, field)?.FirstOrDefault();

    /// <summary>All values of a set field joined by spaces, or null.</summary>
    public static string? Joined(ConfigContainer? container, string field) =>
        Values(container, field) is { } values ? string.Join(' ', values) : null;

    /// <summary>Values for display: space-separated, a value that holds a space or is empty shown quoted.</summary>
    public static string Display(IReadOnlyList<string>? values) => values is null ? "" : string.Join(' ',
        values.Select(v => v.Length == 0 || v.Any(char.IsWhiteSpace) ? ConfigToken.Render(v) : v));

    /// <summary>The value tokens of every field anywhere below <paramref name="container"/>.</summary>
    public static IEnumerable<string> ValueTokens(ConfigContainer container) =>
        container.Descendants().OfType<FieldNode>().SelectMany(f => f.Values);
}
