/*
 * Reviews a parsed device configuration against a fixed rule list and produces an AuditReport with
 * findings, notes and a score. Run computes the internet-facing interface set once from global
 * scope, runs the global checks, then runs the policy, IPsec and SSL-VPN checks once per VDOM.
 * Each check method only appends to the shared findings list, and F looks up each finding's
 * severity from Rules by id. The score is derived last, after every check has run.
 */
using System.Net;
using Dorveto.Core.Config;
using Dorveto.Core.Data;

namespace Dorveto.Features.Toolbox.Audit;

/// <summary>
/// AUDIT-001 — the rule-based configuration review. A pure function over the config tree:
/// every rule is expressed as checks against one or more of the shipped content sources,
/// and cites them. The severity weight lives once, in <see cref="AuditReport.Weight"/>.
/// </summary>
public static class AuditEngine
{
    // FortiOS 7.4.0 changed several global defaults (TLS floor and the 7.4.4 cipher change among
    // them). Below that the `show` output omits the defaulted keys outright rather than showing
    // them at their older value, so a missing key there proves nothing about the configuration.
    private static readonly FortiOsVersion DefaultsVerifiedFrom = FortiOsVersion.Parse("7.4.0");

    /// <summary>The ruleset, in report order. Severity weights are taken from this list only.</summary>
    public static readonly IReadOnlyList<AuditRule> Rules =
    [
        new("AUD-001", AuditSeverity.High,   [AuditSources.BpAdministrativeSettings, AuditSources.BpExternalAdminPorts]),
        new("AUD-002", AuditSeverity.Medium, [AuditSources.BpAdministrativeSettings, AuditSources.BpEncryptedProtocols]),
        new("AUD-003", AuditSeverity.Medium, [AuditSources.BpExternalAdminPorts, AuditSources.BpUserAccess]),
        new("AUD-010", AuditSeverity.High,   [AuditSources.BpSecurityPolicies]),
        new("AUD-011", AuditSeverity.Medium, [AuditSources.BpSecurityPolicies]),
        new("AUD-012", AuditSeverity.Medium, [AuditSources.BpSecurityPolicies]),
        new("AUD-013", AuditSeverity.Medium, [AuditSources.BpSecurityPolicies]),
        new("AUD-014", AuditSeverity.Low,    [AuditSources.BpSecurityPolicies]),
        new("AUD-020", AuditSeverity.Medium, [AuditSources.BpLogging, AuditSources.CliPolicy]),
        new("AUD-021", AuditSeverity.Medium, [AuditSources.BpSecurityProfiles]),
        new("AUD-030", AuditSeverity.Medium, [AuditSources.BpAdminPortsAndNames]),
        new("AUD-031", AuditSeverity.Low,    [AuditSources.BpUserAccess]),
        new("AUD-032", AuditSeverity.Low,    [AuditSources.BpUserAccess]),
        new("AUD-033", AuditSeverity.Low,    [AuditSources.BpAdministrativeSettings, AuditSources.CliGlobal]),
        new("AUD-034", AuditSeverity.Low,    [AuditSources.BpAdministrativeSettings, AuditSources.BpAdminPortsAndNames]),
        new("AUD-040", AuditSeverity.High,   [AuditSources.Rfc8221, AuditSources.Rfc8247, AuditSources.BpStrongCiphers]),
        new("AUD-041", AuditSeverity.Medium, [AuditSources.Rfc8221, AuditSources.Rfc8247]),
        new("AUD-042", AuditSeverity.High,   [AuditSources.Rfc8247]),
        new("AUD-043", AuditSeverity.Medium, [AuditSources.Rfc8247]),
        new("AUD-044", AuditSeverity.High,   [AuditSources.BpStrongCiphers, AuditSources.CliGlobal]),
        new("AUD-045", AuditSeverity.Medium, [AuditSources.Rfc8996, AuditSources.BpAdministrativeSettings, AuditSources.CliGlobal, AuditSources.CliSslVpn]),
        new("AUD-050", AuditSeverity.Medium, [AuditSources.BpSystemTime, AuditSources.CliNtp]),
        new("AUD-051", AuditSeverity.Low,    [AuditSources.CliDns]),
    ];

    /// <summary>
    /// Only these two allowaccess values count toward AUD-001/AUD-002; they are also in
    /// AdminProtocols, so one interface can raise both AUD-001 and AUD-003.
    /// </summary>
    private static readonly HashSet<string> AdminProtocolsInsecure = ["http", "telnet"];
    /// <summary>
    /// Any of these on an external interface counts toward AUD-003; other allowaccess values such
    /// as ping are ignored.
    /// </summary>
    private static readonly HashSet<string> AdminProtocols = ["https", "ssh", "http", "telnet", "snmp", "fgfm"];
    /// <summary>
    /// The fields compared in the duplicate and shadow checks; Policy fills every one of them, so
    /// indexing Match by these names never misses a key.
    /// </summary>
    private static readonly string[] MatchFields =
        ["srcintf", "dstintf", "srcaddr", "dstaddr", "srcaddr6", "dstaddr6", "service", "schedule", "users", "groups"];
    /// <summary>
    /// The presence of any of these keys on an accept policy counts as an attached security profile
    /// for AUD-021, whatever its value.
    /// </summary>
    private static readonly string[] ProfileFields =
        [
            "av-profile", "webfilter-profile", "dnsfilter-profile", "emailfilter-profile", "dlp-profile",
            "file-filter-profile", "ips-sensor", "application-list", "voip-profile", "waf-profile",
            "ssh-filter-profile", "casb-profile", "videofilter-profile", "icap-profile", "virtual-patch-profile",
            "profile-group",
        ];

    /// <summary>
    /// The global checks run once, and the policy, IPsec and SSL-VPN checks run once per VDOM
    /// scope. Their findings go into one list that is scored at the end.
    /// </summary>
    public static AuditReport Run(ConfigDocument doc)
    {
        var findings = new List<AuditFinding>();
        var notes = new List<string>();
        var global = doc.GlobalScope;
        // This set is computed once for the whole device and reused by both the interface checks
        // and every VDOM's WAN set.
        var internet = InternetFacingInterfaces(doc);

        AuditInterfaces(doc, global, internet, findings);
        AuditAdmins(global, findings);
        AuditGlobal(global, findings);
        AuditTimeAndDns(doc, global, findings, notes);

        foreach (var (vdom, scope) in ConfigTables.VdomScopes(doc))
        {
            var wan = WanNames(scope, internet);
            AuditPolicies(vdom, scope, wan, findings);
            AuditIpsec(vdom, scope, findings);
            AuditSslVpn(vdom, scope, findings);
        }

        // Inputs this code does not evaluate, disclosed once. Without this an
        // auditor cannot tell "checked and compliant" from "not checked".
        notes.Add("AUDN-001");

        // Each rule with at least one finding subtracts its weight once, however often it fired.
        // For example, AUD-045 raised by the global block and by two VDOMs' SSL-VPN settings costs
        // a single weight. The result is clamped so it never drops below zero.
        var score = Math.Max(0, 100 - Rules
            .Where(r => findings.Any(f => f.RuleId == r.Id))
            .Sum(r => AuditReport.Weight(r.Severity)));
        return new(Rules, findings, score, notes);
    }

    // ---- plumbing ---------------------------------------------------------------------------

    private static AuditFinding F(string rule, string location, params string[] args)
    {
        // First throws if the id is not in Rules, so every id passed here must appear in the
        // ruleset.
        var severity = Rules.First(r => r.Id == rule).Severity;
        return new(rule, severity, location, args);
    }

    /// <summary>
    /// Null or empty parts are dropped before joining. For example, Loc("root", "firewall policy",
    /// "5") gives "root › firewall policy › 5", and Loc(null, "system global") gives just "system
    /// global".
    /// </summary>
    private static string Loc(string? vdom, string section, string? entry = null)
        => string.Join(" › ", new[] { vdom, section, entry }.Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>
    /// A string that does not parse as an IP address returns false rather than throwing.
    /// </summary>
    internal static bool IsInternetFacing(string ip)
        => IPAddress.TryParse(ip, out var a) && IpAddressRules.IsInternetFacingIPv4(a);

    // ---- internet-facing interfaces ---------------------------------------------------------

    /// <summary>
    /// Interfaces treated as exposed to the internet. Three affirmative indicators: the WAN
    /// role, PPPoE mode, or an internet-facing IPv4 address. Returns every such name on the
    /// device, not just those on the selected VDOM: interfaces live at global scope and a
    /// zone spanning VDOMs turns in-VDOM membership into a false negative otherwise.
    /// </summary>
    internal static HashSet<string> InternetFacingInterfaces(ConfigDocument doc)
    {
        // Interface names are matched case-sensitively here and everywhere this set is consulted.
        var set = new HashSet<string>(StringComparer.Ordinal);
        foreach (var e in ConfigTables.Entries(doc.GlobalScope, "system interface"))
        {
            // A WAN role or PPPoE mode is enough on its own, so the address check is skipped for
            // such interfaces.
            if (ConfigTables.Value(e, "role") == "wan" || ConfigTables.Value(e, "mode") == "pppoe")
            {
                set.Add(e.Key);
                continue;
            }
            // The ip values are joined with spaces and parsed as a single subnet. Only the parsed
            // address is tested and the mask is discarded. An interface with no ip, or one that
            // does not parse, is not added.
            var ip = ConfigTables.Values(e, "ip");
            if (ip is { Count: > 0 }
                && IpAddressRules.TryParseSubnet(string.Join(' ', ip), out var addr, out _)
                && IpAddressRules.IsInternetFacingIPv4(addr))
            {
                set.Add(e.Key);
            }
        }
        return set;
    }

    /// <summary>
    /// Interface names that count as a WAN for rule matching: every interface in a zone that
    /// includes a WAN interface, plus SD-WAN zone/member names and the virtual WAN link.
    /// </summary>
    private static HashSet<string> WanNames(ConfigContainer scope, HashSet<string> internet)
    {
        // The set starts as a copy of the device-wide internet set, so the caller's set is left
        // unchanged.
        var set = new HashSet<string>(internet, StringComparer.Ordinal);
        foreach (var z in ConfigTables.Entries(scope, "system zone"))
        {
            // A zone counts as WAN when at least one of its members is internet-facing, not only
            // when all of them are.
            var members = ConfigTables.Values(z, "interface");
            if (members is not null && members.Any(internet.Contains))
                set.Add(z.Key);
        }
        // Every SD-WAN zone is added unconditionally, whether or not its members appear in the
        // internet set.
        if (scope.Block("system sdwan") is { } sdwan)
            foreach (var z in ConfigTables.Entries(sdwan, "zone"))
                set.Add(z.Key);
        // The legacy virtual WAN link is named by this fixed string, which policies use as an
        // interface name.
        if (scope.Block("system virtual-wan-link") is not null)
            set.Add("virtual-wan-link");
        return set;
    }

    // ---- administrative interfaces (AUD-001/002/003) ----------------------------------------

    private static void AuditInterfaces(ConfigDocument doc, ConfigContainer global,
        HashSet<string> internet, List<AuditFinding> findings)
    {
        // This is computed across all admin accounts. One unrestricted admin is enough to make
        // every external admin-enabled interface eligible for AUD-003.
        bool hasAdminWithoutTrustedHosts = ConfigTables.Entries(global, "system admin").Any(a => !HasTrustedHosts(a));
        // Local-in policies are per-VDOM; one in any VDOM counts as a compensating control
        // for any external-interface finding.
        bool hasLocalInPolicy = ConfigTables.VdomScopes(doc)
            .Any(s => ConfigTables.Entries(s.Container, "firewall local-in-policy").Any());

        foreach (var e in ConfigTables.Entries(global, "system interface"))
        {
            // A missing allowaccess key is treated as an empty list, so the interface produces no
            // findings.
            var allowAccess = ConfigTables.Values(e, "allowaccess") ?? Array.Empty<string>();
            var insecure = allowAccess.Where(AdminProtocolsInsecure.Contains).ToList();
            bool external = internet.Contains(e.Key);
            var loc = Loc(null, "system interface", e.Key);
            // AUD-001 and AUD-002 are mutually exclusive per interface: external interfaces get
            // the high-severity rule, and all others get the medium one.
            if (insecure.Count > 0)
                findings.Add(F(external ? "AUD-001" : "AUD-002", loc, e.Key, string.Join(", ", insecure)));

            var broad = allowAccess.Where(AdminProtocols.Contains).ToList();
            // AUD-003 needs all three conditions: the interface is external, at least one admin
            // has no trusted-host restriction, and no VDOM has any local-in policy.
            if (external && broad.Count > 0 && hasAdminWithoutTrustedHosts && !hasLocalInPolicy)
                findings.Add(F("AUD-003", loc, e.Key, string.Join(", ", broad)));
        }
    }

    private static bool HasTrustedHosts(EditEntry admin)
    {
        // Trusted-host slots 1 to 10 are scanned for both IPv4 and IPv6, and the first restrictive
        // entry found ends the search.
        for (int i = 1; i <= 10; i++)
        {
            foreach (var field in new[] { $"trusthost{i}", $"ip6-trusthost{i}" })
            {
                var v = ConfigTables.Joined(admin, field);
                // A missing slot, or one set to the match-everything value for its family, does
                // not count as a restriction.
                if (v is not null && v != "0.0.0.0 0.0.0.0" && v != "::/0") return true;
            }
        }
        return false;
    }

    // ---- admin accounts (AUD-030/031/032) ---------------------------------------------------

    private static void AuditAdmins(ConfigContainer global, List<AuditFinding> findings)
    {
        // Each account is checked on its own, so one account can raise all three rules.
        foreach (var e in ConfigTables.Entries(global, "system admin"))
        {
            var loc = Loc(null, "system admin", e.Key);
            // Only an account named exactly "admin" raises AUD-030; the comparison is
            // case-sensitive.
            if (e.Key == "admin") findings.Add(F("AUD-030", loc));
            if (!HasTrustedHosts(e)) findings.Add(F("AUD-031", loc, e.Key));
            var twoFactor = ConfigTables.Value(e, "two-factor");
            // An absent two-factor key is treated the same as an explicit "disable".
            if (twoFactor is null or "disable") findings.Add(F("AUD-032", loc, e.Key));
        }
    }

    // ---- global crypto / admin hardening (AUD-033/034/044/045) ------------------------------

    private static void AuditGlobal(ConfigContainer global, List<AuditFinding> findings)
    {
        var block = global.Block("system global");
        const string loc = "system global";

        // Only an explicit "disable" raises AUD-044; an absent key raises nothing.
        if (ConfigTables.Value(block, "strong-crypto") == "disable")
            findings.Add(F("AUD-044", loc));

        var versions = ConfigTables.Values(block, "admin-https-ssl-versions");
        // Any TLS 1.0 or 1.1 entry in the list raises the finding, and the whole list is quoted in
        // it.
        if (versions is not null && versions.Any(v => v is "tlsv1-0" or "tlsv1-1"))
            findings.Add(F("AUD-045", loc, "admin-https-ssl-versions", string.Join(' ', versions)));

        var proto = ConfigTables.Value(block, "ssl-min-proto-version");
        // The global minimum uses its own value spelling, which differs from the SSL-VPN key
        // checked in AuditSslVpn. Each check matches only its own spelling.
        if (proto is "SSLv3" or "TLSv1" or "TLSv1-1")
            findings.Add(F("AUD-045", loc, "ssl-min-proto-version", proto));

        // A missing or non-integer admintimeout raises nothing. Values above 10 raise AUD-033, so
        // 10 passes and 11 fails.
        if (int.TryParse(ConfigTables.Value(block, "admintimeout"), out int timeout) && timeout > 10)
            findings.Add(F("AUD-033", loc, timeout.ToString(System.Globalization.CultureInfo.InvariantCulture)));

        // A missing port key is read as the default port. This means a configuration that never
        // sets either port reports both "HTTPS 443" and "SSH 22".
        string sport = ConfigTables.Value(block, "admin-sport") ?? "443";
        string stport = ConfigTables.Value(block, "admin-ssh-port") ?? "22";
        var defaults = new List<string>();
        if (sport == "443") defaults.Add("HTTPS 443");
        if (stport == "22") defaults.Add("SSH 22");
        if (defaults.Count > 0)
            findings.Add(F("AUD-034", loc, string.Join(", ", defaults)));
    }

    // ---- system time / DNS (AUD-050/051) ----------------------------------------------------

    private static void AuditTimeAndDns(ConfigDocument doc, ConfigContainer global,
        List<AuditFinding> findings, List<string> notes)
    {
        var ntp = global.Block("system ntp");
        var dns = global.Block("system dns");

        FortiOsVersion ver = default;
        // docVersion stays null when the header has no version or the version does not parse. In
        // that case verified is false.
        FortiOsVersion? docVersion = doc.Header.Version is { } v && FortiOsVersion.TryParse(v, out ver) ? ver : null;
        bool verified = docVersion.HasValue && docVersion.Value.CompareTo(DefaultsVerifiedFrom) >= 0;

        string? ntpsync = ConfigTables.Value(ntp, "ntpsync");
        // An explicit disable always raises the finding. A missing key raises it only when the
        // header version is at or above DefaultsVerifiedFrom, where an omitted key can be trusted.
        if (ntpsync == "disable" || (ntpsync is null && verified))
            findings.Add(F("AUD-050", "system ntp"));

        string? primary = ConfigTables.Value(dns, "primary");
        // The same rule applies to DNS: an explicit all-zero primary is a finding, and a missing
        // primary is a finding only in verified versions.
        if (primary == "0.0.0.0" || (primary is null && verified))
            findings.Add(F("AUD-051", "system dns"));

        // When the version is unverified and a key is missing, the rule is neither passed nor
        // failed. Instead the note records that it was not evaluated. For example, an older header
        // with no ntpsync key gives no AUD-050 but does add AUDN-002.
        if (!verified && (ntpsync is null || primary is null))
            notes.Add("AUDN-002");
    }

    // ---- policies (AUD-010..014, AUD-020, AUD-021) ------------------------------------------

    private sealed record PolicyInfo(EditEntry Entry, string Id, bool Enabled, string Action,
        Dictionary<string, HashSet<string>> Match, bool Analysable);

    private static PolicyInfo Policy(EditEntry e)
    {
        var match = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        foreach (var f in MatchFields)
            match[f] = new(ConfigTables.Values(e, f) ?? Array.Empty<string>(), StringComparer.Ordinal);
        // An unset schedule is stored as "always", so it compares equal to a policy that names
        // "always" explicitly.
        if (match["schedule"].Count == 0) match["schedule"].Add("always");

        // Negated matches, internet-service matching and ZTNA cannot be modelled by comparing name
        // sets. Such policies are excluded from the duplicate and shadow checks, both as the later
        // policy and as the earlier one.
        bool analysable = ConfigTables.Value(e, "srcaddr-negate") != "enable"
            && ConfigTables.Value(e, "dstaddr-negate") != "enable"
            && ConfigTables.Value(e, "service-negate") != "enable"
            && ConfigTables.Value(e, "internet-service") != "enable"
            && ConfigTables.Value(e, "internet-service-src") != "enable"
            && ConfigTables.Value(e, "ztna-status") != "enable";

        // A policy is enabled unless status is exactly "disable", and a missing action is read as
        // "deny".
        return new(e, e.Key, ConfigTables.Value(e, "status") != "disable",
            ConfigTables.Value(e, "action") ?? "deny", match, analysable);
    }

    /// <summary>
    /// Whether an earlier criterion set covers a later one in every field. "all" in an address
    /// list is treated as any address; "any" in an interface list as any interface; "ALL" as
    /// any service; "always" as any schedule.
    /// </summary>
    private static bool Covers(string field, HashSet<string> earlier, HashSet<string> later)
    {
        // The wildcard is looked up by field. Users and groups have none and take their own branch
        // below.
        string? wildcard = field switch
        {
            "srcintf" or "dstintf" => "any",
            "srcaddr" or "dstaddr" or "srcaddr6" or "dstaddr6" => "all",
            "service" => "ALL",
            "schedule" => "always",
            _ => null,
        };
        // An earlier policy with no user or group restriction covers any later one. Otherwise only
        // an identical set counts, because a superset of users is not treated as covering.
        if (field is "users" or "groups")
            return earlier.Count == 0 || earlier.SetEquals(later);
        // A wildcard in the earlier set covers anything in the later set, including an empty one.
        if (wildcard is not null && earlier.Contains(wildcard))
            return true;
        // Sets are compared by object name only; names are not resolved to addresses. For example,
        // earlier srcaddr {lan, dmz} covers later {lan}, but earlier {lan} does not cover later
        // {all}. An empty later set is covered only by an empty earlier set.
        return later.Count == 0 ? earlier.Count == 0 : earlier.IsSupersetOf(later);
    }

    private static void AuditPolicies(string vdom, ConfigContainer scope, HashSet<string> wan,
        List<AuditFinding> findings)
    {
        // Policies are examined in the order ConfigTables.Entries returns them, and that order is
        // treated as the evaluation order for shadowing.
        var policies = ConfigTables.Entries(scope, "firewall policy").Select(Policy).ToList();

        for (int p = 0; p < policies.Count; p++)
        {
            var cur = policies[p];
            var loc = Loc(vdom, "firewall policy", cur.Id);
            // A disabled policy is reported and then skipped for every other check. It is also
            // skipped as a prior, so it never shadows anything.
            if (!cur.Enabled)
            {
                findings.Add(F("AUD-014", loc, cur.Id));
                continue;
            }

            if (cur.Action == "accept")
            {
                // An any-source, any-destination, all-services accept raises AUD-010 unless every
                // destination interface is a WAN name. A WAN-only rule of that shape is left to
                // the AUD-021 profile check instead.
                bool anyAny = cur.Match["srcaddr"].Contains("all") && cur.Match["dstaddr"].Contains("all")
                    && cur.Match["service"].Contains("ALL")
                    && !(cur.Match["dstintf"].Count > 0 && cur.Match["dstintf"].All(wan.Contains));
                if (anyAny) findings.Add(F("AUD-010", loc, cur.Id));

                if (cur.Match["srcintf"].Contains("any") || cur.Match["dstintf"].Contains("any"))
                    findings.Add(F("AUD-011", loc, cur.Id));

                if (ConfigTables.Value(cur.Entry, "logtraffic") == "disable")
                    findings.Add(F("AUD-020", loc, cur.Id));

                bool hasProfile = ProfileFields.Any(f => ConfigTables.Value(cur.Entry, f) is not null)
                    || ConfigTables.Value(cur.Entry, "utm-status") == "enable";
                // An accept policy whose destinations are all WAN names needs at least one profile
                // field or utm-status enable. An empty dstintf never qualifies.
                if (cur.Match["dstintf"].Count > 0 && cur.Match["dstintf"].All(wan.Contains) && !hasProfile)
                    findings.Add(F("AUD-021", loc, cur.Id));
            }

            if (!cur.Analysable) continue;
            // Each analysable policy is compared with every earlier enabled, analysable policy of
            // any action. Only the first match is reported, because of the break.
            for (int i = 0; i < p; i++)
            {
                var prior = policies[i];
                if (!prior.Enabled || !prior.Analysable) continue;

                // The exact-duplicate test must run before the coverage test, because identical
                // sets also satisfy Covers and would otherwise be reported as AUD-013.
                bool identical = MatchFields.All(f => prior.Match[f].SetEquals(cur.Match[f]));
                if (identical) { findings.Add(F("AUD-012", loc, cur.Id, prior.Id)); break; }

                bool shadowed = MatchFields.All(f => Covers(f, prior.Match[f], cur.Match[f]));
                if (shadowed) { findings.Add(F("AUD-013", loc, cur.Id, prior.Id, prior.Action)); break; }
            }
        }
    }

    // ---- IPsec (AUD-040/041/042/043) --------------------------------------------------------

    internal static (string Cipher, string Digest) SplitProposal(string proposal)
    {
        // The proposal is split at the first dash only. For example, "aes128-sha256" gives
        // ("aes128", "sha256"), "aes256gcm-prfsha384" gives ("aes256gcm", "prfsha384"), and a
        // value with no dash gives an empty digest.
        int dash = proposal.IndexOf('-', StringComparison.Ordinal);
        return dash < 0
            ? (proposal, "")
            : (proposal[..dash], proposal[(dash + 1)..]);
    }

    private static void AuditIpsec(string vdom, ConfigContainer scope, List<AuditFinding> findings)
    {
        // Interface-mode and policy-mode sections are scanned alike, and a tunnel's location names
        // the section it came from.
        foreach (var section in new[] { "vpn ipsec phase1-interface", "vpn ipsec phase2-interface",
                                        "vpn ipsec phase1", "vpn ipsec phase2" })
        {
            foreach (var tun in ConfigTables.Entries(scope, section))
            {
                var loc = Loc(vdom, section, tun.Key);

                var brokenProp = new List<string>();
                var deprecatedProp = new List<string>();
                foreach (var p in ConfigTables.Values(tun, "proposal") ?? Array.Empty<string>())
                {
                    var (c, d) = SplitProposal(p);
                    // Each proposal lands in at most one list, and the broken test wins. For
                    // example, "3des-md5" is counted as broken, not as deprecated.
                    if (c is "des" or "null" || d is "md5" or "null" or "prfmd5") brokenProp.Add(p);
                    else if (c == "3des" || d is "sha1" or "prfsha1") deprecatedProp.Add(p);
                }
                if (brokenProp.Count > 0) findings.Add(F("AUD-040", loc, tun.Key, string.Join(' ', brokenProp)));
                if (deprecatedProp.Count > 0) findings.Add(F("AUD-041", loc, tun.Key, string.Join(' ', deprecatedProp)));

                var groups = ConfigTables.Values(tun, "dhgrp") ?? Array.Empty<string>();
                // Groups are matched as literal strings against two fixed lists, and a group in
                // neither list raises nothing.
                var brokenDh = groups.Where(g => g is "1" or "22").ToList();
                var weakDh = groups.Where(g => g is "2" or "5" or "23" or "24").ToList();
                if (brokenDh.Count > 0) findings.Add(F("AUD-042", loc, tun.Key, string.Join(' ', brokenDh)));
                if (weakDh.Count > 0) findings.Add(F("AUD-043", loc, tun.Key, string.Join(' ', weakDh)));
            }
        }
    }

    // ---- SSL-VPN (AUD-045) ------------------------------------------------------------------

    private static void AuditSslVpn(string vdom, ConfigContainer scope, List<AuditFinding> findings)
    {
        // This runs once per VDOM, so each VDOM with a low minimum adds its own AUD-045 finding at
        // a VDOM-qualified location.
        var min = ConfigTables.Value(scope.Block("vpn ssl settings"), "ssl-min-proto-ver");
        if (min is "tls1-0" or "tls1-1")
            findings.Add(F("AUD-045", Loc(vdom, "vpn ssl settings"), "ssl-min-proto-ver", min));
    }
}
