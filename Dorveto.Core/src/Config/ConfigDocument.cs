using System.Text;

namespace Dorveto.Core.Config;

/// <summary>
/// Root of a parsed configuration: the node tree, the diagnostics
/// collected while reading, and VDOM navigation.
/// </summary>
public sealed class ConfigDocument : ConfigContainer
{
    private readonly List<ConfigDiagnostic> _diagnostics = [];

    internal ConfigDocument() { }

    /// <summary>The build banner, or null when the configuration
    /// carries none.</summary>
    public ConfigHeader? Header { get; internal set; }

    public IReadOnlyList<ConfigDiagnostic> Diagnostics => _diagnostics;

    /// <summary>Lines the document occupied in the source.</summary>
    public int LineCount { get; internal set; }

    /// <summary>
    /// Both a vdom block and a global block must exist; a file with only one of them is read as
    /// single-VDOM.
    /// </summary>
    public bool IsMultiVdom => Block("vdom") != null && Block("global") != null;

    /// <summary>Every VDOM scope in document order: one null-named pair
    /// for a single-VDOM file, one pair per named VDOM otherwise.</summary>
    public IEnumerable<(string? Name, ConfigContainer Scope)> VdomScopes()
    {
        // A single-VDOM file yields exactly one pair, the whole document named null, so callers
        // loop the same way in both layouts.
        if (!IsMultiVdom)
        {
            yield return (null, this);
            yield break;
        }
        // Several vdom blocks may appear; each edit entry in every one is its own scope, keyed by
        // the entry key, in document order.
        foreach (ConfigBlock vdoms in Blocks.Where(b => b.Path == "vdom"))
            foreach (EditEntry v in vdoms.Entries)
                yield return (v.Key, v);
    }

    /// <summary>The top-level scope for global (non per-VDOM) sections.</summary>
    public ConfigContainer GlobalScope => IsMultiVdom ? Block("global")! : this;

    internal void AddDiagnostic(ConfigDiagnostic d) => _diagnostics.Add(d);

    /// <summary>Writes the document back from its tree.</summary>
    public override void WriteTo(StringBuilder sb) => WriteChildren(sb);

    /// <summary>Convenience returning the written text; streaming callers use
    /// <see cref="ConfigContainer.WriteTo"/>.</summary>
    public string ToText(int capacityHint = 0)
    {
        // A hint of zero lets the builder pick its own starting size; a good hint avoids regrowth
        // on large files.
        var sb = new StringBuilder(capacityHint);
        WriteTo(sb);
        return sb.ToString();
    }
}
