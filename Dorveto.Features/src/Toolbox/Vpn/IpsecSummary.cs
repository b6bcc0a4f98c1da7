using System.Linq;
using System.Net;
using Dorveto.Core.Config;

namespace Dorveto.Features.Toolbox.Vpn;

/// <summary>
/// The IPsec logic that has no place in the GUI: a selector is rebuilt from the firewall's named
/// address objects (the config names them rather than inlining the networks), a tunnel on one side
/// is matched to its counterpart on the other by their gateway addresses, and the two sides'
/// parameters are checked for overlap rather than for equality.
/// </summary>
public static class IpsecSummary
{
    /// <summary>
    /// Every found VPN interface in a configuration, with the phase-2 entries that name it.
    /// </summary>
    public static IReadOnlyList<TunnelInfo> Tunnels(ConfigDocument doc)
    {
        List<TunnelInfo> tunnels = [];
        foreach ((string? vdom, ConfigContainer scope) in ConfigTables.VdomScopes(doc))
        {
            IReadOnlyDictionary<string, string> addresses = AddressMap(scope);
            IReadOnlyList<EditEntry> phase2 = [.. ConfigTables.Entries(scope, "vpn ipsec phase2-interface")];
            foreach (EditEntry p1 in ConfigTables.Entries(scope, "vpn ipsec phase1-interface"))
            {
                // Phase-2 entries join their phase 1 by the phase1name value within the same VDOM
                // only.
                IReadOnlyList<Phase2Info> children =
                [
                    .. phase2.Where(e => ConfigTables.Value(e, "phase1name") == p1.Key)
                        .Select(e => new Phase2Info(e.Key,
                            ConfigTables.Joined(e, "proposal"), ConfigTables.Joined(e, "dhgrp"), ConfigTables.Value(e, "pfs"),
                            ConfigTables.Value(e, "keylifeseconds"),
                            Selector(e, "src", addresses), Selector(e, "dst", addresses)))
                ];
                tunnels.Add(new TunnelInfo(vdom, p1.Key, ConfigTables.Value(p1, "interface"),
                    ConfigTables.Value(p1, "type"), ConfigTables.Value(p1, "remote-gw"), ConfigTables.Value(p1, "ike-version"),
                    ConfigTables.Joined(p1, "proposal"), ConfigTables.Joined(p1, "dhgrp"), ConfigTables.Value(p1, "keylife"),
                    ConfigTables.Value(p1, "authmethod"), children));
            }
        }
        return tunnels;
    }

    /// <summary>Address-object name to the network it describes, so a selector can be shown as a
    /// subnet rather than the name whatever that object happens to call it in this configuration.</summary>
    private static Dictionary<string, string> AddressMap(ConfigContainer scope)
    {
        Dictionary<string, string> map = new(StringComparer.Ordinal);
        foreach (EditEntry entry in ConfigTables.Entries(scope, "firewall address"))
        {
            // An address entry with no type counts as ipmask; types other than ipmask and iprange
            // are left out of the map.
            string? type = ConfigTables.Value(entry, "type") ?? "ipmask";
            if (type == "ipmask" && ConfigTables.Values(entry, "subnet") is { } subnet
                && IpAddressRules.TryParseSubnet(string.Join(' ', subnet), out IPAddress? address, out int length))
                map[entry.Key] = $"{IpAddressRules.Network(address!, length)}/{length}";
            else if (type == "iprange")
                map[entry.Key] = $"{ConfigTables.Value(entry, "start-ip")}-{ConfigTables.Value(entry, "end-ip")}";
        }
        return map;
    }

    private static string Selector(EditEntry e, string side, IReadOnlyDictionary<string, string> addresses)
    {
        string kind = ConfigTables.Value(e, $"{side}-addr-type") ?? "subnet";
        switch (kind)
        {
            case "subnet":
                IReadOnlyList<string>? parts = ConfigTables.Values(e, $"{side}-subnet");
                // A subnet selector with no value reads as the whole address space; a value that
                // does not parse is shown as written rather than dropped.
                return parts is null ? "0.0.0.0/0"
                    : IpAddressRules.TryParseSubnet(string.Join(' ', parts), out IPAddress? a, out int len)
                        ? $"{IpAddressRules.Network(a!, len)}/{len}"
                        : string.Join(' ', parts);
            case "ip":
                // A single-host selector reads as a /32 so it compares equal to the same host
                // written as a subnet.
                return $"{ConfigTables.Value(e, $"{side}-start-ip")}/32";
            case "range":
                return $"{ConfigTables.Value(e, $"{side}-start-ip")}-{ConfigTables.Value(e, $"{side}-end-ip")}";
            case "name":
                string name = ConfigTables.Value(e, $"{side}-name") ?? "";
                // A name with no ipmask or iprange object in this VDOM is shown as the bare name,
                // so groups and other types stay readable.
                return addresses.TryGetValue(name, out string? network) ? network : name;
            default:
                // Unknown selector kinds are shown by their kind name, so they only match a
                // counterpart of the same kind.
                return kind;
        }
    }

    /// <summary>
    /// Each tunnel in <paramref name="local"/> paired with the tunnel in <paramref name="remote"/>
    /// that matches it. A remote tunnel is matched first by the local tunnel whose remote gateway is
    /// an address of the remote tunnel's interface (and whose own gateway, if set, is an address of
    /// the local tunnel's interface), a tunnel with a gateway before a dialup one; failing that, by
    /// the tunnel of the same name.
    /// </summary>
    public static IReadOnlyList<(TunnelInfo Local, TunnelInfo Remote)> Pair(ConfigDocument local, ConfigDocument remote)
    {
        IReadOnlyList<TunnelInfo> localTunnels = Tunnels(local), remoteTunnels = Tunnels(remote);
        Dictionary<string, string> localIps = InterfaceIps(local), remoteIps = InterfaceIps(remote);
        List<(TunnelInfo, TunnelInfo)> pairs = [];
        HashSet<TunnelInfo> used = [];
        foreach (TunnelInfo l in localTunnels)
        {
            // A remote tunnel is claimed at most once, so two local tunnels with the same gateway
            // or name never pair with the same counterpart; a later local tunnel falls through to
            // the next unclaimed one.
            TunnelInfo? r = remoteTunnels.OrderBy(r => r.RemoteGateway is null).FirstOrDefault(r => !used.Contains(r)
                && l.RemoteGateway is not null && remoteIps.TryGetValue(l.RemoteGateway, out string? at) && at == r.Interface
                && (r.RemoteGateway is null || localIps.TryGetValue(r.RemoteGateway, out at) && at == l.Interface))
                ?? remoteTunnels.FirstOrDefault(r => !used.Contains(r) && r.Name == l.Name);
            if (r is not null)
            {
                used.Add(r);
                pairs.Add((l, r));
            }
        }
        return pairs;
    }

    /// <summary>Each interface address, with the interface that holds it.</summary>
    private static Dictionary<string, string> InterfaceIps(ConfigDocument doc)
    {
        Dictionary<string, string> ips = new(StringComparer.Ordinal);
        foreach (EditEntry entry in ConfigTables.Entries(doc.GlobalScope, "system interface"))
        {
            if (ConfigTables.Values(entry, "ip") is { Count: > 0 } ip
                && IpAddressRules.TryParseSubnet(string.Join(' ', ip), out IPAddress? address, out _))
                ips[address!.ToString()] = entry.Key;
            // Secondary addresses count too, since a peer's gateway may point at one of them.
            foreach (var secondary in ConfigTables.Entries(entry, "secondaryip"))
            {
                if (ConfigTables.Values(secondary, "ip") is { Count: > 0 } secondaryIp
                    && IpAddressRules.TryParseSubnet(string.Join(' ', secondaryIp), out IPAddress? secondaryAddress, out _))
                    ips[secondaryAddress!.ToString()] = entry.Key;
            }
        }
        return ips;
    }

    /// <summary>The non-secret IKE and selector parameters of the two sides, checked the way a tunnel
    /// negotiates them: proposals overlap rather than match pair for pair.</summary>
    public static TunnelComparison Compare(TunnelInfo local, TunnelInfo remote)
    {
        List<VpnCheck> checks =
        [
            Same("ike-version", local.IkeVersion, remote.IkeVersion),
            Overlap("phase1 proposal", local.Proposal, remote.Proposal),
            Overlap("phase1 dhgrp", local.DhGroups, remote.DhGroups),
            Same("phase1 keylife", local.KeyLife, remote.KeyLife),
        ];
        foreach (Phase2Info lp in local.Phase2)
        {
            // Each side names its own selectors, so they pair on its counterpart *reversed* rather than
            // on name — the right subnet meeting the wrong one would otherwise read as a match.
            Phase2Info? remoteMatch = remote.Phase2.FirstOrDefault(r => r.Source == lp.Destination && r.Destination == lp.Source);
            string label = $"phase2 {lp.Name}";
            if (remoteMatch is null)
            {
                checks.Add(new VpnCheck(label + " selectors", lp.Source + " → " + lp.Destination, null, VpnCheckResult.Mismatch));
                continue;
            }
            checks.Add(new VpnCheck(label + " selectors", lp.Source + " → " + lp.Destination,
                remoteMatch.Source + " → " + remoteMatch.Destination, VpnCheckResult.Match));
            checks.Add(Overlap(label + " proposal", lp.Proposal, remoteMatch.Proposal));
            checks.Add(Same(label + " pfs", lp.Pfs, remoteMatch.Pfs));
            // The DH groups of phase 2 only matter when both sides use PFS, so the check is
            // dropped when either side disables it.
            if (lp.Pfs != "disable" && remoteMatch.Pfs != "disable")
                checks.Add(Overlap(label + " dhgrp", lp.DhGroups, remoteMatch.DhGroups));
            checks.Add(Same(label + " keylifeseconds", lp.KeyLifeSeconds, remoteMatch.KeyLifeSeconds));
        }
        // Remote selectors that no local selector mirrors would otherwise never appear, since the
        // loop above only walks the local side.
        foreach (Phase2Info rp in remote.Phase2.Where(r => !local.Phase2.Any(l => l.Source == r.Destination && l.Destination == r.Source)))
            checks.Add(new VpnCheck("phase2 " + rp.Name + " selectors", null, rp.Source + " → " + rp.Destination, VpnCheckResult.Mismatch));
        return new TunnelComparison(local, remote, checks);
    }

    /// <summary>
    /// A missing value on either side is Unknown rather than a mismatch, since the setting may be
    /// left at its default.
    /// </summary>
    private static VpnCheck Same(string parameter, string? a, string? b) => new(parameter, a, b,
        a is null || b is null ? VpnCheckResult.Unknown : a == b ? VpnCheckResult.Match : VpnCheckResult.Mismatch);

    private static VpnCheck Overlap(string parameter, string? a, string? b)
    {
        if (a is null || b is null) return new VpnCheck(parameter, a, b, VpnCheckResult.Unknown);
        string[] x = a.Split(' ', StringSplitOptions.RemoveEmptyEntries), y = b.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // One shared token is enough: "aes128-sha256 aes256-sha256" against "aes256-sha256" is a
        // match.
        return new VpnCheck(parameter, a, b, x.Intersect(y, StringComparer.Ordinal).Any() ? VpnCheckResult.Match : VpnCheckResult.Mismatch);
    }
}
