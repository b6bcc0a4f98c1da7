using Dorveto.Core.Config;

namespace Dorveto.Features.Migration;

/// <summary>
/// Locates every interface-name reference in a parsed config using the explicit
/// rules in <see cref="InterfaceReferenceRules"/> (never a sweep of every field).
/// Read-only: the document is not modified.
/// </summary>
public static class InterfaceReferenceFinder
{
    /// <summary>
    /// Finds references to any name in <paramref name="names"/> (the old names of a
    /// mapping), grouped by <see cref="ReferenceKind"/>.
    /// </summary>
    public static IReadOnlyList<InterfaceReference> Find(ConfigDocument doc, IReadOnlySet<string> names)
    {
        ArgumentNullException.ThrowIfNull(doc);
        ArgumentNullException.ThrowIfNull(names);
        var result = new List<InterfaceReference>();

        // The lists are shared and mutated by Walk as it descends, so the callback must read chain
        // and keys during the call and never keep them.
        Walk(doc, new List<string>(), new List<string>(), null, (node, chain, keys, vdom) =>
        {
            if (node is EditEntry edit)
            {
                // Edit keys count only when the innermost blocks match a keyed rule; a key under
                // an anonymous or unrelated block is never a reference.
                if (chain.Count > 0 && InterfaceReferenceRules.IsInterfaceKeyedBlock(chain)
                    && names.Contains(edit.Key))
                {
                    // An entry directly under system interface defines the port; under the other
                    // keyed blocks it only points at one.
                    ReferenceKind k = InterfaceReferenceRules.IsDefinitionBlock(chain)
                        ? ReferenceKind.Definition : ReferenceKind.BlockKey;
                    result.Add(new InterfaceReference(edit.Key, k, edit.Statement.Line,
                        Describe(chain, keys, null), vdom));
                }
                return;
            }

            if (node is not FieldNode field)
                return;

            // A field named in the rules wins over the free-text list, so a name on both lists is
            // still read as a reference.
            bool iface = InterfaceReferenceRules.IsInterfaceField(chain, field.Name);
            // A free-text scalar may legitimately contain a quoted value byte-identical to
            // an interface name; it is not a reference, so skip it.
            if (!iface && InterfaceReferenceRules.IsFreeText(field.Name))
            {
                return;
            }

            // Every token is checked, so one field listing several ports yields one reference per
            // matching token.
            foreach (ConfigToken t in InterfaceTokens(field))
            {
                if (names.Contains(t.Value))
                    result.Add(new InterfaceReference(t.Value,
                        iface ? ReferenceKind.Interface : ReferenceKind.Scoped,
                        field.Statement.Line, Describe(chain, keys, field.Name), vdom));
            }
        });

        return result;
    }

    /// <summary>
    /// The value tokens of a field, with a leading <c>ENC</c> keyword skipped. ENC is a
    /// marker of a sealed value, never a value itself; indexing would shift every scoped
    /// lookup off its real values.
    /// </summary>
    internal static IEnumerable<(int Index, ConfigToken Token)> ValueTokens(FieldNode field)
    {
        IReadOnlyList<ConfigToken> tokens = field.Statement.Tokens;
        // Tokens 0 and 1 are the command word and the field name; values start at index 2.
        for (int i = 2; i < tokens.Count; i++)
        {
            // A quoted "ENC" is an ordinary value; only the bare keyword marks sealed data.
            if (!tokens[i].IsQuoted && tokens[i].Value == "ENC")
            {
                i++; // skip the ciphertext after the keyword
                continue;
            }
            yield return (i, tokens[i]);
        }
    }

    private static IEnumerable<ConfigToken> InterfaceTokens(FieldNode field)
        => ValueTokens(field).Select(t => t.Token);

    /// <summary>Renders the breadcrumb path to a reference.</summary>
    internal static string Describe(IReadOnlyList<string> chain, IReadOnlyList<string> keys, string? field)
    {
        var parts = new List<string>();
        for (int i = 0; i < chain.Count; i++)
        {
            parts.Add(chain[i]);
            // Keys may be shorter than chain or hold an empty string; both print no bracket, so an
            // anonymous block shows only its path.
            if (i < keys.Count && keys[i].Length > 0)
                parts.Add("[" + keys[i] + "]");
        }
        if (field is not null)
            parts.Add(field);
        return string.Join(' ', parts);
    }

    /// <summary>
    /// Walks nested blocks and edit entries, supplying each child with its breadcrumb
    /// chain, its quoted key path (one entry per block level; empty string when the
    /// block is anonymous), and (inside <c>config vdom</c>) its enclosing VDOM name.
    /// </summary>
    internal static void Walk(
        ConfigContainer container,
        List<string> chain,
        List<string> keys,
        string? vdom,
        Action<ConfigNode, IReadOnlyList<string>, IReadOnlyList<string>, string?> visit)
    {
        foreach (ConfigNode child in container.Children)
        {
            switch (child)
            {
                // Global and vdom are treated specially only at the top level; a block of the same
                // name deeper down is walked like any other.
                case ConfigBlock block when container is ConfigDocument && block.Path == "global":
                    // `config global` is transparent: it adds no chain entry and
                    // belongs to no VDOM.
                    Walk(block, chain, keys, null, visit);
                    break;
                case ConfigBlock block when container is ConfigDocument && block.Path == "vdom":
                    // Every VDOM is an `edit` entry whose key IS the VDOM name, so each
                    // VDOM is its own scope.
                    foreach (EditEntry entry in block.Entries)
                        Walk(entry, chain, keys, entry.Key, visit);
                    break;
                case ConfigBlock block:
                    visit(block, chain, keys, vdom);
                    // Chain and keys grow and shrink together, so keys[i] always belongs to
                    // chain[i] and is empty until an edit entry fills it.
                    chain.Add(block.Path);
                    keys.Add("");
                    Walk(block, chain, keys, vdom, visit);
                    chain.RemoveAt(chain.Count - 1);
                    keys.RemoveAt(keys.Count - 1);
                    break;
                case EditEntry entry:
                    if (keys.Count == 0)
                    {
                        // Not inside any named block: a stray edit entry. Descend
                        // transparently so it cannot shift the key paths of real
                        // nested blocks.
                        visit(entry, chain, keys, vdom);
                        Walk(entry, chain, keys, vdom, visit);
                        break;
                    }
                    // The entry is visited with the parent's key still in place, so its own key
                    // reaches the callback only through the entry itself.
                    visit(entry, chain, keys, vdom);
                    // Saving and restoring the slot keeps sibling entries from seeing each other's
                    // key; for example after edit "port1" the next edit "port2" starts from the
                    // empty key.
                    string saved = keys[^1];
                    keys[^1] = entry.Key;
                    Walk(entry, chain, keys, vdom, visit);
                    keys[^1] = saved;
                    break;
                default:
                    visit(child, chain, keys, vdom);
                    break;
            }
        }
    }
}
