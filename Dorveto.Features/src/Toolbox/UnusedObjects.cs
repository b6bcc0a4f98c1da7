/*
 * Finds deletable objects in each vdom scope and writes a script that deletes them. Find counts
 * how often each name appears as a value token in the scope. It then repeatedly marks
 * candidate-table entries whose remaining count is zero, discounting the members of each group it
 * marks, until a pass marks nothing. Script groups the results by vdom and emits one
 * config/delete/end block per table, in Tables order.
 */
using System.Text;
using Dorveto.Core.Config;

namespace Dorveto.Features.Toolbox;

/// <summary>
/// OnlyUsedByUnusedGroups is true when the object had references, but all of them came from groups
/// that are themselves unused.
/// </summary>
public sealed record UnusedObject(string? Vdom, string Table, string Name, bool OnlyUsedByUnusedGroups);

public static class UnusedObjects
{
    // The tables whose entries are candidates for deletion (these are assumed not to hold FortiOS defaults).
    public static readonly IReadOnlyList<string> Tables =
    [
        "firewall addrgrp", "firewall addrgrp6", "firewall service group", "firewall schedule group",
        "firewall address", "firewall address6", "firewall service custom",
        "firewall schedule recurring", "firewall schedule onetime",
    ];

    /// <summary>
    /// Entries of these tables are groups; when a group is marked unused, its member values are
    /// discounted.
    /// </summary>
    private static readonly HashSet<string> GroupTables =
        ["firewall addrgrp", "firewall addrgrp6", "firewall service group", "firewall schedule group"];

    // A named object that (transitively) nothing else in its vdom references is unused. Settings-only
    // sections (no named objects) have no "config <table>" blocks to be unused, so the same analysis
    // returns nothing for them.
    public static IReadOnlyList<UnusedObject> Find(ConfigDocument doc, ISet<string>? exclude = null)
    {
        var result = new List<UnusedObject>();
        foreach (var (vdom, container) in ConfigTables.VdomScopes(doc))
        {
            // References are counted by name alone, so objects in different tables that share a
            // name share one count.
            var references = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (var token in ConfigTables.ValueTokens(container))
                references[token] = references.GetValueOrDefault(token) + 1;

            // A group whose only references come from unused groups is itself unused, and so on.
            var unused = new HashSet<(string Table, string Name)>();
            var discounted = new Dictionary<string, int>(StringComparer.Ordinal);
            bool changed;
            // Repeats until a full pass marks nothing, which resolves chains of nested unused
            // groups. For example, if address A's only reference is as a member of group G and
            // nothing references G, then G is marked with count 0 and A's discount rises to 1. A's
            // count is then 1 - 1 = 0, so A is marked in the same pass, because group tables come
            // first in Tables.
            do
            {
                changed = false;
                // Names in exclude are never marked, so an excluded group also keeps its members
                // counted.
                foreach (var table in Tables)
                    foreach (var entry in ConfigTables.Entries(container, table))
                        if (!unused.Contains((table, entry.Key)) && (exclude is null || !exclude.Contains(entry.Key))
                            && references.GetValueOrDefault(entry.Key) - discounted.GetValueOrDefault(entry.Key) <= 0)
                        {
                            unused.Add((table, entry.Key));
                            changed = true;
                            if (GroupTables.Contains(table))
                                foreach (var member in ConfigTables.Values(entry, "member") ?? [])
                                    discounted[member] = discounted.GetValueOrDefault(member) + 1;
                        }
            } while (changed);

            // Results follow Tables order and entry order within each scope, not the order in
            // which the passes marked them.
            foreach (var table in Tables)
                foreach (var entry in ConfigTables.Entries(container, table))
                    if (unused.Contains((table, entry.Key)))
                    {
                        // A raw count of zero means nothing referenced the object; otherwise, all
                        // of its references were discounted through unused groups.
                        var directlyUnused = references.GetValueOrDefault(entry.Key) == 0;
                        result.Add(new UnusedObject(vdom, table, entry.Key, OnlyUsedByUnusedGroups: !directlyUnused));
                    }
        }
        return result;
    }

    // Every named object (address, service, schedule, group, ...) defined in the document, across scopes.
    public static HashSet<string> ObjectNames(ConfigDocument doc)
    {
        // Names from all vdom scopes and candidate tables merge into one ordinal set.
        var names = new HashSet<string>(StringComparer.Ordinal);
        foreach (var (_, container) in ConfigTables.VdomScopes(doc))
            foreach (var table in Tables)
                foreach (var entry in ConfigTables.Entries(container, table))
                    names.Add(entry.Key);
        return names;
    }

    public static string Script(IEnumerable<UnusedObject> objects, bool multiVdom, string header)
    {
        var sb = new StringBuilder();
        // Each header line becomes a "#" comment line, with any carriage return from CRLF text
        // dropped.
        foreach (var line in header.Split('\n'))
            sb.Append("# ").Append(line.TrimEnd('\r')).Append('\n');

        foreach (var group in objects.GroupBy(o => o.Vdom))
        {
            var indent = "";
            // Output is wrapped in config vdom/edit and indented only when multiVdom is set and
            // the vdom is named; objects with a null vdom are written at the top level.
            if (multiVdom && group.Key is not null)
            {
                sb.Append("config vdom\n    edit ").Append(ConfigToken.Render(group.Key, '"')).Append('\n');
                indent = "        ";
            }
            // Tables lists the group tables first, so each group is deleted before the addresses,
            // services and schedules it may contain.
            foreach (var table in Tables)
            {
                var names = group.Where(o => o.Table == table).Select(o => o.Name).ToList();
                if (names.Count == 0)
                    continue;
                sb.Append(indent).Append("config ").Append(table).Append('\n');
                foreach (var name in names)
                    sb.Append(indent).Append("    delete ").Append(ConfigToken.Render(name, '"')).Append('\n');
                sb.Append(indent).Append("end\n");
            }
            // Closes the vdom wrapper only when one was opened.
            if (indent.Length > 0)
                sb.Append("    next\nend\n");
        }
        return sb.ToString();
    }
}
