namespace Dorveto.Core.Config;

/// <summary>One declared interface.</summary>
/// <param name="Name">The interface name (the edit key).</param>
/// <param name="Type">The declared type; <see cref="InterfaceInventory.DefaultType"/> when not set.</param>
/// <param name="Vdom">The containing VDOM, if declared.</param>
/// <param name="Line">One-based line of the edit.</param>
public sealed record DeclaredInterface(string Name, string Type, string? Vdom, int Line);

/// <summary>One declared virtual switch.</summary>
/// <param name="Name">The virtual switch name.</param>
/// <param name="Members">The physical interface members, in file order.</param>
/// <param name="Line">One-based line of the edit.</param>
public sealed record VirtualSwitch(string Name, IReadOnlyList<string> Members, int Line);

/// <summary>The declared interface inventory of a config.</summary>
public static class InterfaceInventory
{
    /// <summary>FortiOS type when an entry declares none.</summary>
    public const string DefaultType = "vlan";

    /// <summary>All declared interfaces, in file order, across VDOMs.</summary>
    public static IReadOnlyList<DeclaredInterface> Declared(ConfigDocument doc)
    {
        ArgumentNullException.ThrowIfNull(doc);
        // Only global scope is searched; blocks nested in a VDOM section are not looked at by this
        // call.
        ConfigBlock? block = doc.GlobalScope.Block("system interface");
        if (block == null) return [];

        return [.. block.Entries.Select(e =>
        {
            FieldNode? typeField = e.Field("type");
            // A type is taken only from a set with at least one value; an unset or empty type
            // falls back to DefaultType.
            string type = typeField is { Verb: "set", Values.Count: > 0 }
                ? typeField.Values[0]
                : DefaultType;
            // The VDOM follows the same rule as the type but is null when not declared.
            FieldNode? vdom = e.Field("vdom");
            return new DeclaredInterface(
                e.Key,
                type,
                vdom is { Verb: "set", Values.Count: > 0 } ? vdom.Values[0] : null,
                e.Statement.Line);
        })];
    }

    /// <summary>The declared interfaces whose type is <c>physical</c>, in file order.</summary>
    public static IReadOnlyList<DeclaredInterface> Physical(ConfigDocument doc)
    {
        // The match is ordinal and case-sensitive, so "Physical" is not included.
        return [.. Declared(doc).Where(i => i.Type == "physical")];
    }

    /// <summary>All virtual switches, with their members, in file order.</summary>
    public static IReadOnlyList<VirtualSwitch> VirtualSwitches(ConfigDocument doc)
    {
        ArgumentNullException.ThrowIfNull(doc);
        ConfigBlock? block = doc.GlobalScope.Block("system virtual-switch");
        if (block == null) return [];

        // A switch without a port block gets an empty member list; members are the keys of the
        // port entries.
        return [.. block.Entries.Select(e =>
            new VirtualSwitch(e.Key, [.. e.Block("port")?.Entries.Select(p => p.Key) ?? []], e.Statement.Line))];
    }
}
