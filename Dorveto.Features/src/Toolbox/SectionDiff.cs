/*
 * Compares two parsed configurations section by section. Flatten turns each document into a map
 * from (scope, section path) to entries: one entry holds the section's own settings, and one entry
 * holds each edited object. Each entry maps a field path to its value list, and repeated blocks
 * merge into one map. Compare walks the union of sections and entries, classifies each entry as
 * added, removed or changed with the per-field differences from Fields, and then counts the
 * changes per section for the summaries.
 */
using Dorveto.Core.Config;

namespace Dorveto.Features.Toolbox;

public static class SectionDiff
{
    /// <summary>
    /// Entry key for a section's own settings, as opposed to its named objects; Compare reports
    /// this entry with a null Name.
    /// </summary>
    private const string SettingsEntry = "";

    /// <summary>
    ///   Compares two saved configurations at the level of each section's settings and named objects.
    ///   Everything printed between one "config X" line and the terminating "end" belongs to section X.
    /// </summary>
    public static SectionDiffResult Compare(ConfigDocument before, ConfigDocument after)
    {
        var left = Flatten(before);
        var right = Flatten(after);
        var changes = new List<SectionChange>();

        // Sorting ordinally by scope and then section path gives a report order that does not
        // depend on document order; a null scope sorts as an empty string, ahead of any named
        // scope.
        var sections = left.Keys.Union(right.Keys)
            .OrderBy(static k => k.Scope ?? "", StringComparer.Ordinal)
            .ThenBy(static k => k.Section, StringComparer.Ordinal);

        foreach (var section in sections)
        {
            left.TryGetValue(section, out var a);
            right.TryGetValue(section, out var b);
            // A section missing on one side is treated as empty, so every entry on the other side
            // becomes Added or Removed.
            a ??= new Dictionary<string, Dictionary<string, IReadOnlyList<string>>>();
            b ??= new Dictionary<string, Dictionary<string, IReadOnlyList<string>>>();

            // Left-side entries come first, then those found only on the right, so each entry key
            // is visited exactly once.
            var keys = a.Keys.Concat(b.Keys.Where(k => !a.ContainsKey(k)));
            foreach (var key in keys)
            {
                a.TryGetValue(key, out var oldFields);
                b.TryGetValue(key, out var newFields);
                string? name = key == SettingsEntry ? null : key;
                // The key always comes from one side, so at least one of the two maps is non-null,
                // and the final branch has both.
                if (oldFields is not null && newFields is null)
                    changes.Add(new SectionChange(section.Scope, section.Section, name, SectionChangeKind.Removed, Fields(oldFields, null)));
                else if (oldFields is null && newFields is not null)
                    changes.Add(new SectionChange(section.Scope, section.Section, name, SectionChangeKind.Added, Fields(null, newFields)));
                else
                {
                    // An entry present on both sides is reported only when at least one of its
                    // fields differs.
                    var fields = Fields(oldFields, newFields);
                    if (fields.Count > 0)
                        changes.Add(new SectionChange(section.Scope, section.Section, name, SectionChangeKind.Changed, fields));
                }
            }
        }

        // Builds one summary for each section that has changes, in order of first appearance; a
        // section with no changes gets no summary.
        var summaries = changes
            .GroupBy(c => (c.Scope, c.Section))
            .Select(g => new SectionSummary(g.Key.Scope, g.Key.Section,
                g.Count(c => c.Kind == SectionChangeKind.Added),
                g.Count(c => c.Kind == SectionChangeKind.Removed),
                g.Count(c => c.Kind == SectionChangeKind.Changed)))
            .ToList();

        return new SectionDiffResult(changes, summaries);
    }

    /// <summary>
    /// A null map stands for an absent entry, which makes every field on the other side a one-sided
    /// change. Otherwise a field is reported when one side lacks it, or when the value lists differ
    /// in order or in ordinal content; for example, [ping, https] against [https, ping] counts as
    /// changed.
    /// </summary>
    private static List<FieldChange> Fields(Dictionary<string, IReadOnlyList<string>>? a, Dictionary<string, IReadOnlyList<string>>? b)
    {
        var fields = new List<FieldChange>();
        foreach (var name in (a?.Keys ?? Enumerable.Empty<string>()).Concat((b?.Keys ?? Enumerable.Empty<string>()).Where(k => a is null || !a.ContainsKey(k))))
        {
            IReadOnlyList<string>? oldValues = null, newValues = null;
            a?.TryGetValue(name, out oldValues);
            b?.TryGetValue(name, out newValues);
            if (oldValues is null || newValues is null || !oldValues.SequenceEqual(newValues, StringComparer.Ordinal))
                fields.Add(new FieldChange(name, oldValues is null ? null : ConfigTables.Display(oldValues), newValues is null ? null : ConfigTables.Display(newValues)));
        }
        return fields;
    }

    // A config document's sections are addressed by "section", and - where a table has
    // named objects - by "section › name". Scopes (global / vdom "x") keep like-for-like.
    // Each section maps to an unnamed entry for its settings plus one entry per object.
    private readonly record struct SectionKey(string? Scope, string Section);

    private static Dictionary<SectionKey, Dictionary<string, Dictionary<string, IReadOnlyList<string>>>> Flatten(ConfigDocument doc)
    {
        var result = new Dictionary<SectionKey, Dictionary<string, Dictionary<string, IReadOnlyList<string>>>>();
        // Blocks with the same path in the same scope share one entries map, so a later block's
        // set overrides an earlier value and its unset removes one.
        foreach (var (scope, container) in ConfigTables.Scopes(doc))
            foreach (var block in container.Blocks)
            {
                var key = new SectionKey(scope, block.Path);
                if (!result.TryGetValue(key, out var entries))
                    result[key] = entries = new Dictionary<string, Dictionary<string, IReadOnlyList<string>>>(StringComparer.Ordinal);
                AddBlock(block, entries);
            }
        return result;
    }

    // The section's settings (top-level fields outside any object) - entry SettingsEntry
    // - and each named object's own fields, with nested blocks folded in under key › path.
    private static void AddBlock(ConfigBlock block, Dictionary<string, Dictionary<string, IReadOnlyList<string>>> entries)
    {
        // The settings entry is created when the block has its own fields or nested blocks, or has
        // no objects at all. That last case keeps an empty block visible, so its appearance or
        // disappearance is still reported. A block holding only objects gets no settings entry.
        if (block.Fields.Any() || block.Blocks.Any() || !block.Entries.Any())
        {
            var settings = Get(entries, SettingsEntry);
            AddFields(block, "", settings);
        }
        foreach (var entry in block.Entries)
        {
            // A repeated edit of the same object key merges into the same field map.
            var fields = Get(entries, entry.Key);
            AddFields(entry, "", fields);
        }
    }

    private static Dictionary<string, IReadOnlyList<string>> Get(Dictionary<string, Dictionary<string, IReadOnlyList<string>>> entries, string key)
    {
        if (!entries.TryGetValue(key, out var fields))
            entries[key] = fields = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        return fields;
    }

    /// <summary>
    /// Folds a node's fields, and those of its nested blocks, into one flat map keyed by path, so
    /// nested settings compare as plain fields.
    /// </summary>
    private static void AddFields(ConfigContainer node, string prefix, Dictionary<string, IReadOnlyList<string>> fields)
    {
        foreach (var child in node.Children)
            switch (child)
            {
                // Within the merged map, the last set for a name wins.
                case FieldNode { Verb: "set" } set:
                    fields[prefix + set.Name] = set.Values;
                    break;
                // An unset deletes any value recorded earlier, so the field then counts as not
                // set.
                case FieldNode { Verb: "unset" } unset:
                    fields.Remove(prefix + unset.Name);
                    break;
                // Other verbs are ignored and leave earlier values in place.
                case FieldNode:
                    break;
                case ConfigBlock nested:
                    // At the top level, a nested path ipv6 gives "config ipv6 › ", so its field
                    // mode is stored as "config ipv6 › mode", and the fields of an object a inside
                    // it go under "config ipv6 › a › ".
                    var sub = prefix + "config " + nested.Path + " › ";
                    AddFields(nested, sub, fields);
                    foreach (var entry in nested.Entries)
                        AddFields(entry, sub + entry.Key + " › ", fields);
                    // A nested block with no fields, objects or blocks is still recorded under its
                    // prefix, trimmed of the trailing separator, with an empty value list; for
                    // example, "config ipv6 › " becomes "config ipv6". This makes adding or
                    // removing an empty block visible.
                    if (!nested.Children.Any(c => c is FieldNode or EditEntry or ConfigBlock))
                        fields[sub.TrimEnd(' ', '›')] = [];
                    break;
                // Objects are skipped here because AddBlock or the loop over nested.Entries
                // handles each one under its own prefix.
                case EditEntry:
                    break;
            }
    }
}

public enum SectionChangeKind
{
    Added,
    Removed,
    Changed,
}

/// <summary>One field that differs; a null side means the field is not set there.</summary>
public sealed record FieldChange(string Field, string? Before, string? After);

/// <summary>An object (or, with a null name, a section's own settings) added, removed or changed.</summary>
public sealed record SectionChange(string? Scope, string Section, string? Name, SectionChangeKind Kind, IReadOnlyList<FieldChange> Fields)
{
    /// <summary>"scope › section › name", the parts that exist.</summary>
    public string Location => string.Join(" › ", new[] { Scope, Section, Name }.Where(p => !string.IsNullOrEmpty(p)));
}

/// <summary>
/// Counts of Added, Removed and Changed entries for one scope and section.
/// </summary>
public sealed record SectionSummary(string? Scope, string Section, int Added, int Removed, int Changed);

public sealed record SectionDiffResult(IReadOnlyList<SectionChange> Changes, IReadOnlyList<SectionSummary> Summaries)
{
    /// <summary>
    /// True when no entry differs in any section.
    /// </summary>
    public bool Identical => Changes.Count == 0;
}
