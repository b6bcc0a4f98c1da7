namespace Dorveto.Features.Migration;

/// <summary>
/// The authoritative, explicit description of where a FortiOS config names an
/// interface, never by renaming every field that happens to look related.
/// </summary>
public static class InterfaceReferenceRules
{
    /// <summary>
    /// Interface-bearing field names that are recognised anywhere in the
    /// configuration (block-dependent fields live in <see cref="ScopedFields"/>).
    /// </summary>
    private static readonly HashSet<string> AnywhereFields = new(StringComparer.Ordinal)
    {
        "srcintf", "dstintf", "interface", "intf", "extintf", "srcintf-filter",
        "associated-interface", "input-device", "output-device", "passive-interface",
        "source-interface", "source-ip-interface", "dhcp-relay-interface",
        "ip6-upstream-interface", "upstream-interface", "fail-alert-interfaces",
        "span-source-port",
    };

    /// <summary>
    /// Interface-bearing field names whose meaning depends on the enclosing
    /// block, so these only count inside the right block.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> ScopedFields =
        new(StringComparer.Ordinal)
        {
            ["router static"] = new(StringComparer.Ordinal) { "device" },
            ["router static6"] = new(StringComparer.Ordinal) { "device" },
            ["system interface"] = new(StringComparer.Ordinal) { "member" },
            ["system switch-interface"] = new(StringComparer.Ordinal) { "member" },
            ["system ha"] = new(StringComparer.Ordinal)
            {
                "monitor", "hbdev", "backup-hbdev", "pingserver-monitor-interface",
                "session-sync-dev", "auto-virtual-mac-interface",
            },
            ["vcluster"] = new(StringComparer.Ordinal)
            {
                "monitor", "pingserver-monitor-interface",
            },
        };

    /// <summary>
    /// Block paths whose <c>edit</c> keys are interface names in themselves, not
    /// merely values inside quoted attributes.
    /// </summary>
    private static readonly string[][] KeyedBlocks =
    [
        ["system interface"],
        ["system virtual-switch", "port"],
        ["router rip", "interface"],
        ["router multicast", "interface"],
    ];

    /// <summary>Free-text fields that may legitimately contain an interface name.</summary>
    private static readonly HashSet<string> FreeTextFields = new(StringComparer.Ordinal)
    {
        "comment", "comments", "description", "alias", "buffer",
        "certificate", "private-key", "csr",
        "password", "passwd", "psksecret", "psksecret-remote", "key", "secret",
        "uuid",
    };

    /// <summary>True when <paramref name="field"/> is an interface reference here.</summary>
    public static bool IsInterfaceField(IReadOnlyList<string> blockChain, string field)
    {
        if (AnywhereFields.Contains(field))
            return true;
        // Only the innermost block counts, so a device field in a block nested under router static
        // is not matched.
        return blockChain.Count > 0
               && ScopedFields.TryGetValue(blockChain[^1], out HashSet<string>? allowed)
               && allowed.Contains(field);
    }

    /// <summary>True when <paramref name="blockChain"/> ends inside an interface-keyed block.</summary>
    public static bool IsInterfaceKeyedBlock(IReadOnlyList<string> blockChain)
    {
        // The rule must match the tail of the chain, so a deeper block such as router rip
        // interface still matches inside a VDOM or further nesting.
        return KeyedBlocks.Any(k => blockChain.Count >= k.Length
            && blockChain.Skip(blockChain.Count - k.Length).SequenceEqual(k, StringComparer.Ordinal));
    }

    /// <summary>True when the enclosing block is <c>system interface</c> itself (a definition).</summary>
    public static bool IsDefinitionBlock(IReadOnlyList<string> blockChain)
        => blockChain.Count > 0 && blockChain[^1] == "system interface";

    /// <summary>True for a free-text field that should never be rewritten even if it matches a name.</summary>
    public static bool IsFreeText(string field) => FreeTextFields.Contains(field);
}
