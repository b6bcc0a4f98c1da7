using System.Net;
using System.Text.RegularExpressions;
using Dorveto.Core.Config;

namespace Dorveto.Features.Toolbox.Anonymize;

/// <summary>
/// Deterministic, per-run anonymization of a Fortinet configuration and its exact
/// restoration. One <c>Anonymizer</c> run = one full pass over a document. Secrets are
/// aliased without their contents being analyzed, and every remaining token is aliased
/// through a bijective map. The same input value always gets the same alias within a run,
/// so object references still line up afterwards. The map file holds the key.
/// </summary>
public static partial class Anonymizer
{
    /// <summary>Comment-bearing parameters; replaced entirely when configured.</summary>
    private static readonly HashSet<string> CommentFields = new()
    {
        "comment", "comments", "description", "alias", "replacemsg-group-comment",
    };

    /// <summary>Hostname-bearing parameters; the whole value becomes one alias unless it is an IP address.</summary>
    private static readonly HashSet<string> HostFields = new()
    {
        "hostname", "fqdn", "domain", "ddns-domain", "server-name", "sni", "common-name",
    };

    /// <summary>User-bearing parameters.</summary>
    private static readonly HashSet<string> UserFields = new()
    {
        "username", "user", "users", "ldap-username", "auth-user", "admin-user",
    };

    /// <summary>Tables whose entry names are themselves user names.</summary>
    private static readonly HashSet<string> UserTables = new()
    {
        "user local", "system admin", "system api-user",
    };

    /// <summary>
    /// Parameters whose plaintext value is a credential on FortiOS. Their contents are
    /// never analyzed; each value is replaced by an <c>anon-secret-N</c> alias.
    /// </summary>
    private static readonly HashSet<string> PlainSecretFields = new()
    {
        "passwd", "password", "psksecret", "psksecret-remote", "secret", "key", "api-key",
        "auth-pwd", "private-key", "passphrase",
    };

    /// <summary>
    /// The lookarounds reject digits and dots on either side, so a longer dotted run such as a
    /// version string with five parts yields no partial match.
    /// </summary>
    [GeneratedRegex(@"(?<![\d.])(?:(?:25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(?:25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)(?![\d.])")]
    private static partial Regex Ipv4();

    [GeneratedRegex(@"[A-Za-z0-9._%+-]+@[A-Za-z0-9-]+(?:\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}")]
    private static partial Regex Email();

    [GeneratedRegex(@"^(\*\.)?([A-Za-z0-9-]{1,63}\.)+[A-Za-z]{2,63}\.?$")]
    private static partial Regex Fqdn();

    [GeneratedRegex(@"(user=)([^:\r\n]+)")]
    private static partial Regex HeaderUser();

    /// <summary>
    /// Matches every alias shape NextAlias can produce, so Restore can find aliases embedded inside
    /// longer values, not only whole tokens.
    /// </summary>
    [GeneratedRegex(@"anon-[a-z]+-\d+(?:@example\.com|\.example)?|2001:db8::[0-9a-f]+")]
    private static partial Regex AnonToken();

    /// <summary>
    /// Per-run aliasing state. No generated alias occurs anywhere in the original text,
    /// so every alias in the output maps back to exactly one original value.
    /// </summary>
    private sealed class State
    {
        /// <summary>
        /// Keyed by category as well as value, so one string used as both a user and a hostname
        /// gets two separate aliases.
        /// </summary>
        private readonly Dictionary<(AnonCategory, string), string> _aliases = new();
        /// <summary>
        /// Whole-value lookup for names collected in pass 1, so Anonymize returns the name alias
        /// before any regex can split the value.
        /// </summary>
        private readonly Dictionary<string, MapEntry> _names = new(StringComparer.Ordinal);
        private readonly Dictionary<AnonCategory, int> _counters = new();
        /// <summary>
        /// Counters are per run, so aliases depend only on first-use order; 0xC6120001 unpacks to
        /// 198.18.0.1.
        /// </summary>
        private uint _publicNext = 0xC6120001;    // 198.18.0.1 (benchmarking range, RFC 2544)
        private uint _privateNext = 0x64400001;   // 100.64.0.1 (RFC 6598)
        private int _ipv6Next = 1;
        private readonly string _original;

        public State(string original, AnonymizeOptions options)
        {
            _original = original;
            Options = options;
        }

        public AnonymizeOptions Options { get; }

        /// <summary>Retained entries, in first-use order.</summary>
        public List<MapEntry> Entries { get; } = new();

        public string Alias(AnonCategory category, string value)
        {
            // A repeat of the same value returns the first alias, which is what keeps object
            // references consistent.
            if (_aliases.TryGetValue((category, value), out var hit)) return hit;
            string alias;
            // Regenerates until the alias is absent from the input text; without this, Restore
            // could not tell an alias from an identical original string.
            do alias = NextAlias(category, value);
            while (_original.Contains(alias, StringComparison.Ordinal));
            _aliases[(category, value)] = alias;
            var entry = new MapEntry(category, value, alias);
            Entries.Add(entry);
            // Only whole-value names are indexed; the first entry for a value wins if it appears
            // under both categories.
            if (category is AnonCategory.Email or AnonCategory.Hostname or AnonCategory.User)
                _names.TryAdd(value, entry);
            return alias;
        }

        /// <summary>Per-run alias for a secret value.</summary>
        public string Secret(string value) => Alias(AnonCategory.Secret, value);

        private string NextAlias(AnonCategory category, string value)
        {
            int n;
            // Counters advance even for IP categories, which use their own address counters
            // instead of n.
            _counters[category] = n = _counters.GetValueOrDefault(category) + 1;
            switch (category)
            {
                // An IPv6 value in either IP category shares one counter, so public and private
                // IPv6 aliases never collide.
                case AnonCategory.PublicIp when value.Contains(':', StringComparison.Ordinal):
                case AnonCategory.PrivateIp when value.Contains(':', StringComparison.Ordinal):
                    return $"2001:db8::{_ipv6Next++:x}"; // documentation prefix (RFC 3849)
                case AnonCategory.PublicIp: return Ip(ref _publicNext);
                case AnonCategory.PrivateIp: return Ip(ref _privateNext);
                case AnonCategory.Email: return $"anon-user-{n}@example.com";
                case AnonCategory.Hostname: return $"anon-host-{n}.example";
                default: return $"anon-{category.ToString().ToLowerInvariant()}-{n}";
            }
        }

        /// <summary>
        /// Next unused host address (.0/.255 skipped).
        /// </summary>
        private static string Ip(ref uint next)
        {
            while ((next & 0xFF) is 0 or 0xFF) next++;
            var v = next++;
            return $"{v >> 24}.{(v >> 16) & 0xFF}.{(v >> 8) & 0xFF}.{v & 0xFF}";
        }

        /// <summary>Aliases the network-bearing parts of a plain value.</summary>
        public string Anonymize(string value, string? field, bool isKey)
        {
            // A value collected in pass 1 is replaced whole, even if it contains something shaped
            // like an address.
            if (_names.TryGetValue(value, out var known)) return known.Alias;

            string text = value;
            if (Options.Emails)
                text = Email().Replace(text, m => Alias(AnonCategory.Email, m.Value));
            // Runs after e-mail replacement, so addresses in the output are never rewritten a
            // second time by this step.
            text = Ipv4().Replace(text, m => MaskIpv4(m.Value));
            text = MaskIpv6(text);
            // Shape-based hostname aliasing only for non-key fields whose name mentions server or
            // host, and never for literal IPs.
            if (Options.Hostnames && !isKey && field is not null
                && (field.Contains("server", StringComparison.Ordinal)
                    || field.Contains("host", StringComparison.Ordinal))
                && Fqdn().IsMatch(text) && !IPAddress.TryParse(text, out _))
            {
                text = Alias(AnonCategory.Hostname, text);
            }
            return text;
        }

        private string MaskIpv4(string text)
        {
            if (!IPAddress.TryParse(text, out var ip)) return text;
            if (IpAddressRules.IsNetmask(ip)) return text;
            if (IpAddressRules.IsPrivate(ip))
                return Options.PrivateIps ? Alias(AnonCategory.PrivateIp, text) : text;
            // Addresses that are neither private nor internet-facing, such as loopback, are left
            // unchanged.
            return IpAddressRules.IsInternetFacingIPv4(ip)
                ? Alias(AnonCategory.PublicIp, text)
                : text;
        }

        private string MaskIpv6(string token)
        {
            // CIDR address part on its own; leave the prefix length intact.
            int slash = token.IndexOf('/');
            string addr = slash >= 0 ? token[..slash] : token;
            if (!addr.Contains(':', StringComparison.Ordinal) || !IPAddress.TryParse(addr, out var ip)
                || !IpAddressRules.IsV6(ip))
                return token;
            // Loopback, link-local, unspecified and multicast addresses are generic and left as
            // they are.
            if (IPAddress.IsLoopback(ip) || ip.IsIPv6LinkLocal || ip.Equals(IPAddress.IPv6Any)
                || ip.IsIPv6Multicast)
                return token;
            var bytes = ip.GetAddressBytes();
            // Already inside our own documentation prefix: keep it stable, mapping is idempotent.
            if (bytes[0] == 0x20 && bytes[1] == 0x01 && bytes[2] == 0x0D && bytes[3] == 0xB8)
                return token;
            // Only the address part is aliased; the original prefix length, e.g. /64, is appended
            // back unchanged.
            var category = IpAddressRules.IsPrivate(ip) ? AnonCategory.PrivateIp : AnonCategory.PublicIp;
            if (category == AnonCategory.PrivateIp && !Options.PrivateIps) return token;
            return Alias(category, addr) + (slash >= 0 ? token[slash..] : "");
        }
    }

    /// <summary>Anonymized document plus the map needed to reverse it.</summary>
    public static AnonymizeResult Anonymize(ConfigDocument doc, AnonymizeOptions options)
    {
        // The unmodified text is captured before any rewrite so State can check aliases against
        // the original input.
        string original = doc.ToText();
        var state = new State(original, options);

        // Pass 1 — seed the map with every name whose aliasing is decided by where it
        // appears rather than by its shape: user names (table entries + username fields)
        // and hostnames (non-IP hostname fields).
        CollectNames(doc, state);

        // Pass 2 — rewrite tokens in place.
        Rewrite(doc, (token, field, isKey, verb) => state.Anonymize(token, field, isKey), state);

        // The 1 is the map format number written with the entries.
        return new AnonymizeResult(doc.ToText(), new AnonymizationMap(1, state.Entries));
    }

    /// <summary>Reverses an anonymization using its map and returns the restored text.</summary>
    public static string Restore(ConfigDocument doc, AnonymizationMap map)
    {
        // GroupBy tolerates duplicate aliases in a map by keeping the first entry, rather than
        // throwing on ToDictionary.
        var byAlias = map.Entries
            .GroupBy(e => e.Alias, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        string Lookup(string alias) =>
            byAlias.TryGetValue(alias, out var entry) ? entry.Original : alias;

        string RestoreValue(string value)
        {
            // Whole-value aliases such as comments or secrets are restored first, since their
            // originals may contain spaces.
            if (byAlias.TryGetValue(value, out var whole)) return whole.Original;
            string text = Ipv4().Replace(value, m => Lookup(m.Value));
            return AnonToken().Replace(text, m => Lookup(m.Value));
        }

        // Passing no state disables the secret, comment and header aliasing branches, so every
        // token goes through RestoreValue.
        Rewrite(doc, (value, field, isKey, verb) => RestoreValue(value), null, Lookup);
        return doc.ToText();
    }

    private static void CollectNames(ConfigDocument doc, State state)
    {
        // The login user from the header is aliased first, so it gets the lowest user number.
        if (state.Options.Users && doc.Header.User is { Length: > 0 } headerUser)
            state.Alias(AnonCategory.User, headerUser);

        Walk(doc, new List<string>(), (path, node) =>
        {
            if (node is EditEntry entry && state.Options.Users && path.Count > 0
                && UserTables.Contains(path[^1]))
            {
                state.Alias(AnonCategory.User, entry.Key);
            }
            // Only set statements are treated as value assignments; other verbs are skipped.
            if (node is not FieldNode field || field.Verb != "set") return;

            var values = field.Values;

            if (state.Options.Users && UserFields.Contains(field.Name))
                foreach (string value in values.Where(v => v.Length > 0))
                    state.Alias(AnonCategory.User, value);

            // Only non-IP values become hostname entries: an IP here would take the
            // name lookup ahead of the IP aliasing, minting a second alias for one value.
            if (state.Options.Hostnames && HostFields.Contains(field.Name))
                foreach (string value in values.Where(v => v.Length > 0
                             && !IPAddress.TryParse(v, out _)))
                    state.Alias(AnonCategory.Hostname, value);
        });
    }

    private static void Rewrite(ConfigDocument doc, TokenMap map, State? state,
        Func<string, string>? headerUser = null)
    {
        // Nodes are snapshotted first because Replace swaps children while the loop runs.
        var descendants = new List<(ConfigContainer Parent, ConfigNode Node)>();
        foreach (var node in doc.Descendants())
            descendants.Add((node.Parent, node));

        foreach (var (parent, node) in descendants)
        {
            switch (node)
            {
                case FieldNode { Statement.Kind: StatementKind.Field } field:
                {
                    var tokens = field.Statement.Tokens;
                    var statement = field.Statement;
                    bool hideNext = false;
                    // Tokens 0 and 1 are the verb and field name; values start at index 2.
                    for (int i = 2; i < tokens.Count; i++)
                    {
                        var token = statement.Tokens[i];
                        string result;
                        // The token after a bare ENC is an encrypted blob and is aliased as a
                        // secret; ENC itself stays.
                        if (hideNext)
                        {
                            result = state is null
                                ? map(token.Value, "ENC", false, field.Verb)
                                : state.Secret(token.Value);
                            hideNext = false;
                        }
                        else if (token.Value == "ENC" && !token.IsQuoted)
                        {
                            hideNext = true;
                            continue;
                        }
                        else if (state is not null && PlainSecretFields.Contains(field.Name)
                                 && token.Value != ConfigInspector.PasswordMaskToken && token.Value.Length > 0)
                        {
                            result = state.Secret(token.Value);
                        }
                        else if (state is not null && token.Value.StartsWith("-----BEGIN", StringComparison.Ordinal))
                        {
                            result = state.Secret(token.Value);
                        }
                        else if (state is not null && CommentFields.Contains(field.Name))
                        {
                            // Empty comments are left unaliased so the output does not gain
                            // content where there was none.
                            result = state.Options.Comments && token.Value.Length > 0
                                ? state.Alias(AnonCategory.Comment, token.Value)
                                : map(token.Value, field.Name, false, field.Verb);
                        }
                        else
                        {
                            result = map(token.Value, field.Name, false, field.Verb);
                        }

                        if (result != token.Value)
                            statement = statement.WithTokenReplaced(i, Render(token, result));
                    }
                    // The node is replaced only if a token actually changed, keeping untouched
                    // statements byte-identical.
                    if (!ReferenceEquals(statement, field.Statement))
                        parent.Replace(field, new FieldNode(statement));
                    break;
                }
                case EditEntry entry when entry.Statement.Tokens.Count > 1:
                {
                    var name = entry.Statement.Tokens[1];
                    // Edit keys pass isKey true, which blocks shape-based hostname aliasing for
                    // entry names.
                    string result = map(name.Value, null, true, "edit");
                    if (result != name.Value)
                        entry.SetStatement(entry.Statement.WithTokenReplaced(1, Render(name, result)));
                    break;
                }
                case TriviaNode trivia when trivia.Statement.Kind == StatementKind.Comment
                    && trivia.Statement.Raw.StartsWith("#config-version=", StringComparison.Ordinal):
                {
                    // config-version header carries the build, serial and login user.
                    string raw = trivia.Statement.Raw;
                    string patched = HeaderUser().Replace(raw, m =>
                    {
                        string user = m.Groups[2].Value;
                        // On restore the header user is looked up by alias; on anonymize it is
                        // aliased only when Users is enabled.
                        string replacement = headerUser?.Invoke(user)
                            ?? (state is { Options.Users: true }
                                    ? state.Alias(AnonCategory.User, user)
                                    : user);
                        return m.Groups[1].Value + replacement;
                    });
                    if (patched != raw)
                        parent.Replace(trivia, TriviaNode.FromText(patched));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the token's quoting; bare values are re-quoted only when the replacement
    /// could no longer scan as a single word.
    /// </summary>
    private static string Render(ConfigToken original, string value)
    {
        if (original.Quote is { } quote) return ConfigToken.Render(value, quote);
        // A bare replacement stays bare only if it is non-empty and has no whitespace, quote,
        // comment or bracket characters.
        if (value.Length > 0 && !value.Any(c => char.IsWhiteSpace(c)
            || c is '"' or '#' or '\'' or '(' or ')' or '<' or '>' or '\\'))
            return value;
        return ConfigToken.Render(value, '"');
    }

    private static void Walk(ConfigContainer container, List<string> path,
        Action<List<string>, ConfigNode> visit)
    {
        foreach (var child in container.Children)
        {
            visit(path, child);
            switch (child)
            {
                case ConfigBlock block:
                    // Block paths are pushed and popped around the recursion so path always
                    // reflects the enclosing blocks.
                    path.Add(block.Path);
                    Walk(block, path, visit);
                    path.RemoveAt(path.Count - 1);
                    break;
                case EditEntry entry:
                    Walk(entry, path, visit);
                    break;
            }
        }
    }

    private delegate string TokenMap(string value, string? field, bool isKey, string verb);
}
