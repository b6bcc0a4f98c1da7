/*
 * Turns the configuration document's firewall objects into eight flat tables, and writes any one
 * of them as CSV text or as UTF-8 bytes with a byte-order mark. Build walks every VDOM scope from
 * ConfigTables and maps each entry under a config path to a row of strings. When the document is
 * multi-VDOM, it puts a VDOM column first in both the headers and the rows, so their widths stay
 * aligned. Sheet names and header texts come from ToolText for the given culture. CsvWriter.Write
 * takes one ExportTable, and ToBytes encodes the resulting text for saving.
 */
using System.Text;
using Dorveto.Core.Config;

namespace Dorveto.Features.Toolbox.Export;

/// <summary>Einfache Exporttabelle mit Name, Kopfzeile und Zeilen.</summary>
public sealed record ExportTable(
    string Name,
    IReadOnlyList<string> Headers,
    IReadOnlyList<IReadOnlyList<string>> Rows);

/// <summary>
///     Baut tabellarische Exporte von Policies, Adressen, Adressgruppen, Services, Servicegruppen, VIPs und
///     Schedules aus dem Editmodell.
/// </summary>
public static class ConfigExport
{
    /// <summary>
    /// Settings read from each policy. Every key that has a value appears in the Profiles column as
    /// key=value, in this array's order.
    /// </summary>
    private static readonly string[] Profiles =
    {
        "av-profile", "webfilter-profile", "dnsfilter-profile", "emailfilter-profile",
        "dlp-profile", "file-filter-profile", "ips-sensor", "application-list", "voip-profile",
        "waf-profile", "ssh-filter-profile", "videofilter-profile", "casb-profile",
        "icap-profile", "virtual-patch-profile", "profile-group", "ssl-ssh-profile"
    };

    /// <summary>
    /// Returns policies, IPv4 addresses, IPv6 addresses, address groups, services, service groups,
    /// VIPs and schedules, always in that order. A null culture is passed on to ToolText unchanged.
    /// </summary>
    public static IReadOnlyList<ExportTable> Build(ConfigDocument doc, System.Globalization.CultureInfo? culture = null)
    {
        // ===== Policies ===================================================================
        var scopes = ConfigTables.VdomScopes(doc).ToList();
        // Decides for every table whether a leading Vdom column is added. Cols and Collect both
        // read it, so header and row widths match.
        var multi = doc.IsMultiVdom;
        // Sequence counter captured by the policy mapper and never reset, so numbering runs on
        // across VDOMs: two scopes with 2 and 3 policies give 1 to 5.
        var seq = 0;
        // Looks up header text under the key "Export.Col." plus the column key, so "Name" reads
        // "Export.Col.Name".
        string Col(string key) => ToolText.Get("Export.Col." + key, culture);
        string[] Cols(params string[] keys) => multi
            ? new[] { Col("Vdom") }.Concat(keys.Select(Col)).ToArray()
            : keys.Select(Col).ToArray();
        // Runs the mapper eagerly over every scope in ConfigTables order. This eagerness is what
        // fixes the order in which the policy counter advances.
        List<IReadOnlyList<string>> Collect(string path, Func<EditEntry, string[]> map)
        {
            var result = new List<IReadOnlyList<string>>();
            foreach (var (vdom, scope) in scopes)
                foreach (var entry in ConfigTables.Entries(scope, path))
                {
                    var cells = map(entry);
                    // In multi-VDOM mode the scope name goes first, or an empty cell when the name
                    // is null.
                    result.Add(multi ? new[] { vdom ?? "" }.Concat(cells).ToArray() : cells);
                }
            return result;
        }
        var policies = new ExportTable(ToolText.Get("Export.Sheet.Policies", culture), Cols(
                "Seq",
                "Id", "Name", "Status", "SrcIntf", "DstIntf", "SrcAddr", "DstAddr", "Service", "Schedule",
                "Action", "Nat", "Users", "Profiles", "Log", "Comments"),
            Collect("firewall policy", e =>
            {
                // Users and groups share one cell, and empty parts are dropped so no stray space
                // is left.
                var users = string.Join(' ', new[] { Field(e, "users"), Field(e, "groups") }.Where(s => s.Length > 0));
                // Example: a policy with av-profile "default" and ips-sensor "x" yields
                // "av-profile=default; ips-sensor=x".
                var profiles = string.Join("; ", Profiles
                    .Where(p => ConfigTables.Value(e, p) is not null).Select(p => p + "=" + ConfigTables.Value(e, p)));
                // When Value yields null, a cell falls back to fixed text: status enable, action
                // deny, nat disable, logtraffic utm. IPv4 and IPv6 addresses share one cell per
                // direction.
                return new[]
                {
                    (++seq).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    e.Key, Field(e, "name"), ConfigTables.Value(e, "status") ?? "enable", Field(e, "srcintf"), Field(e, "dstintf"),
                    string.Join(' ', new[] { Field(e, "srcaddr"), Field(e, "srcaddr6") }.Where(s => s.Length > 0)),
                    string.Join(' ', new[] { Field(e, "dstaddr"), Field(e, "dstaddr6") }.Where(s => s.Length > 0)),
                    Field(e, "service"), Field(e, "schedule"), ConfigTables.Value(e, "action") ?? "deny",
                    ConfigTables.Value(e, "nat") ?? "disable", users, profiles,
                    ConfigTables.Value(e, "logtraffic") ?? "utm", Field(e, "comments")
                };
            }));

        // ===== Adressen ===================================================================
        static string Cidr(IReadOnlyList<string>? subnet)
        {
            // A missing subnet gives an empty cell.
            if (subnet == null) return "";
            var raw = string.Join(' ', subnet);
            // If IpAddressRules parses the joined text, the cell becomes network/length. Otherwise
            // the raw space-joined values are exported unchanged.
            return IpAddressRules.TryParseSubnet(raw, out var nw, out var len) ? $"{nw}/{len}" : raw;
        }
        var addresses = new ExportTable(ToolText.Get("Export.Sheet.Addresses", culture), Cols("Name", "Type", "Value", "Interface", "Comment"),
            Collect("firewall address", e =>
            {
                // A missing type counts as ipmask, and the type picks how the Value cell is built
                // below.
                var type = ConfigTables.Value(e, "type") ?? "ipmask";
                // Unknown types leave Value empty. For iprange, a missing start or end leaves that
                // side of the dash empty.
                var value = type switch
                {
                    "ipmask" => Cidr(ConfigTables.Values(e, "subnet")),
                    "iprange" => ConfigTables.Value(e, "start-ip") + "-" + ConfigTables.Value(e, "end-ip"),
                    "fqdn" => ConfigTables.Value(e, "fqdn") ?? "",
                    "geography" => ConfigTables.Value(e, "country") ?? "",
                    "wildcard" => Field(e, "wildcard"),
                    "interface-subnet" => Field(e, "interface"),
                    _ => ""
                };
                // Column order here must match the Cols call above: name, type, value, interface,
                // comment.
                return new[] { e.Key, type, value, Field(e, "associated-interface"), Field(e, "comment") };
            }));

        // ===== IPv6-Adressen ===============================================================
        var addresses6 = new ExportTable(ToolText.Get("Export.Sheet.Addresses6", culture), Cols("Name", "Type", "Value", "Comment"),
            Collect("firewall address6", e => new[]
            {
                e.Key,
                ConfigTables.Value(e, "type") ?? "",
                Field(e, "ip6") is { Length: > 0 } ip ? ip : Field(e, "fqdn"),
                Field(e, "comment"),
            }));

        // Address groups and service groups share one shape: name, member list and comment.
        var addrGroups = new ExportTable(ToolText.Get("Export.Sheet.AddressGroups", culture), Cols("Name", "Members", "Comment"),
            Collect("firewall addrgrp", e => new[] { e.Key, Field(e, "member"), Field(e, "comment") }));

        // ===== Services ===================================================================
        var services = new ExportTable(ToolText.Get("Export.Sheet.Services", culture), Cols("Name", "Protocol", "Tcp", "Udp", "Sctp", "Icmp", "Category", "Comment"),
            Collect("firewall service custom", e => new[]
            {
                e.Key,
                ConfigTables.Value(e, "protocol") ?? "TCP/UDP/UDP-Lite/SCTP",
                Field(e, "tcp-portrange"), Field(e, "udp-portrange"), Field(e, "sctp-portrange"),
                string.Join('/', new[] { ConfigTables.Value(e, "icmptype"), ConfigTables.Value(e, "icmpcode") }
                    .Where(s => s != null)),
                Field(e, "category"), Field(e, "comment")
            }));

        var serviceGroups = new ExportTable(ToolText.Get("Export.Sheet.ServiceGroups", culture), Cols("Name", "Members", "Comment"),
            Collect("firewall service group", e => new[] { e.Key, Field(e, "member"), Field(e, "comment") }));

        // Protocol is filled only when portforward is "enable", and then defaults to tcp. The
        // recurring schedules below come before the one-time ones, which get an empty Days cell.
        var vips = new ExportTable(ToolText.Get("Export.Sheet.Vips", culture), Cols("Name", "ExtIntf", "ExtIp", "MappedIp", "PortForward", "Protocol", "ExtPort", "MappedPort", "Comment"),
            Collect("firewall vip", e => new[]
            {
                e.Key,
                Field(e, "extintf"), Field(e, "extip"), Field(e, "mappedip"),
                ConfigTables.Value(e, "portforward") ?? "disable",
                ConfigTables.Value(e, "portforward") == "enable" ? (ConfigTables.Value(e, "protocol") ?? "tcp") : "",
                Field(e, "extport"), Field(e, "mappedport"), Field(e, "comment")
            }));

        // ===== Schedules ==================================================================
        var schedules = new ExportTable(
            ToolText.Get("Export.Sheet.Schedules", culture), Cols("Name", "Type", "Days", "Start", "End"),
            Collect("firewall schedule recurring", e => new[] { e.Key, "recurring", Field(e, "day"), Field(e, "start"), Field(e, "end") })
            .Concat(Collect("firewall schedule onetime", e => new[] { e.Key, "onetime", "", Field(e, "start"), Field(e, "end") }))
            .ToList());

        // ICMP type and code in the services table join with a slash, skipping nulls: type 8 with
        // code 0 gives "8/0", type 8 alone gives "8".
        return new[] { policies, addresses, addresses6, addrGroups, services, serviceGroups, vips, schedules };
    }

    /// <summary>
    /// Formats all values of a setting through ConfigTables.Display, giving the single-cell text
    /// used by most columns.
    /// </summary>
    internal static string Field(EditEntry e, string field) => ConfigTables.Display(ConfigTables.Values(e, field));
}

/// <summary>Schreibt einen Exporttable als RFC-4180-CSV.</summary>
public static class CsvWriter
{
    /// <summary>
    /// Writes the header line, then one line per row. Rows are not padded or cut to the header
    /// width.
    /// </summary>
    public static string Write(ExportTable table, char separator = ',')
    {
        var sb = new StringBuilder();
        // The headers go through the same escaping as data cells.
        Line(sb, table.Headers, separator);
        foreach (var row in table.Rows) Line(sb, row, separator);
        return sb.ToString();
    }

    /// <summary>CSV als Datei mit Byte-Order-Mark, damit Excel die Umlaute korrekt liest.</summary>
    public static byte[] ToBytes(string csv)
    {
        // The result is the preamble bytes followed directly by the encoded text, in one new
        // array.
        var bom = Encoding.UTF8.GetPreamble();
        var body = Encoding.UTF8.GetBytes(csv);
        var result = new byte[bom.Length + body.Length];
        bom.CopyTo(result, 0);
        body.CopyTo(result, bom.Length);
        return result;
    }

    private static void Line(StringBuilder sb, IReadOnlyList<string> cells, char separator)
    {
        // A separator goes before every cell but the first, so three cells give two separators.
        for (var i = 0; i < cells.Count; i++)
        {
            if (i > 0) sb.Append(separator);
            // Null cells are written as empty.
            sb.Append(Cell(cells[i] ?? "", separator));
        }
        // Every line, including the last, ends in CRLF.
        sb.Append("\r\n");
    }

    internal static string Cell(string value, char separator)
    {
        // A cell that starts with = + - @ is read as a formula by Excel/Sheets: a rule name of
        // `=HYPERLINK("https://evil/x","click")` is live when the exported list is opened. Neutralise it.
        if (value.Length > 0 && value[0] is '=' or '+' or '-' or '@' or '\t' or '\r')
            value = "'" + value;
        // The apostrophe prefix is added before this check, so it ends up inside the quotes.
        // Example: a"b,c becomes "a""b,c".
        bool quote = value.Contains(separator) || value.Contains('"') || value.Contains('\n') || value.Contains('\r');
        return quote ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"" : value;
    }
}
