/*
 * Turns CSV text describing one kind of object into a FortiGate config script. CsvReader.Parse
 * splits the text into rows and picks the separator from the first line. CsvImport.Convert then
 * checks the header for the kind's required columns and walks each data row. For each row it
 * checks the name and gives a column lookup to the kind's builder (Address, Group, Service or
 * Vip), which appends "set" lines and row-tagged ImportError entries to lists shared with Convert.
 * A row becomes an edit block only if it added no errors, and the script is returned only when the
 * whole file produced none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Dorveto.Core.Config;

namespace Dorveto.Features.Toolbox.Import;

/// <summary>The object table a CSV import fills.</summary>
public enum ImportKind
{
    Address,
    AddressGroup,
    Service,
    ServiceGroup,
    Vip,
}

/// <summary>
/// A row-level problem. The number is 1-based and counts the header row, so it matches what the user
/// sees when they open the file in a spreadsheet.
/// </summary>
public sealed record ImportError(int Row, string Code, IReadOnlyList<string> Arguments)
{
    /// <summary>
    /// The lookup key is "Import." plus Code, and the row number goes in front of Arguments in
    /// invariant form: row 3 with NameDuplicate and ["web"] becomes key Import.NameDuplicate with
    /// ["3", "web"].
    /// </summary>
    public string Format(CultureInfo? c = null) => ToolText.Format(
        $"Import.{Code}", [Row.ToString(CultureInfo.InvariantCulture), .. Arguments], c);
}

/// <summary>
/// Objects counts the rows written as edit blocks; Script is empty whenever Errors is not.
/// </summary>
public sealed record ImportResult(ImportKind Kind, string Script, int Objects, IReadOnlyList<ImportError> Errors)
{
    public bool Ok => Errors.Count == 0;
}

/// <summary>
/// CSV in, FortiGate objects out. Every cell goes through the same rendering the rest of the app uses
/// for names and values, so an imported row cannot write anything that would not be accepted by hand.
/// </summary>
/// <remarks>
/// One file holds one kind. Columns are found by their header name. Names are rendered with double quotes.
/// </remarks>
public static partial class CsvImport
{
    /// <summary>
    /// Applies both to object names and to each member name of a group.
    /// </summary>
    public const int MaxNameLength = 79;
    /// <summary>
    /// Cap on port ranges in one service; Service counts each tcp/udp range twice.
    /// </summary>
    public const int MaxPortRanges = 16;

    /// <summary>
    /// Columns that must appear in the header; the other columns listed in Columns are optional and
    /// read as "" when absent.
    /// </summary>
    private static readonly IReadOnlyDictionary<ImportKind, string[]> Required = new Dictionary<ImportKind, string[]>
    {
        [ImportKind.Address] = ["name", "value"],
        [ImportKind.AddressGroup] = ["name", "members"],
        [ImportKind.Service] = ["name", "protocol"],
        [ImportKind.ServiceGroup] = ["name", "members"],
        [ImportKind.Vip] = ["name", "extintf", "extip", "mappedip"],
    };

    /// <summary>
    /// The full column set for each kind, matching Template's header line; Convert finds columns by
    /// name, so their order in a file does not matter.
    /// </summary>
    public static IReadOnlyList<string> Columns(ImportKind kind) => kind switch
    {
        ImportKind.Address => ["name", "type", "value", "interface", "comment"],
        ImportKind.AddressGroup => ["name", "members", "comment"],
        ImportKind.Service => ["name", "protocol", "ports", "icmptype", "icmpcode", "protocol-number", "category", "comment"],
        ImportKind.ServiceGroup => ["name", "members", "comment"],
        ImportKind.Vip => ["name", "extintf", "extip", "mappedip", "protocol", "extport", "mappedport", "comment"],
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    /// <summary>
    /// Sample files with CRLF endings, which CsvReader trims back to clean fields; group members
    /// are joined with '|'.
    /// </summary>
    public static string Template(ImportKind kind) => kind switch
    {
        ImportKind.Address =>
            "name,type,value,interface,comment\r\n" +
            "srv-web,ipmask,192.0.2.10/32,,Web server\r\n" +
            "net-lab,ipmask,198.51.100.0/24,,\r\n" +
            "pool-a,iprange,192.0.2.20-192.0.2.29,,\r\n" +
            "updates,fqdn,update.example.com,,\r\n",
        ImportKind.AddressGroup =>
            "name,members,comment\r\n" + "grp-servers,srv-web|pool-a,Servers\r\n",
        ImportKind.Service =>
            "name,protocol,ports,icmptype,icmpcode,protocol-number,category,comment\r\n" +
            "app-8443,tcp,8443,,,,,\r\n" +
            "dns-alt,tcp/udp,5353,,,,,\r\n" +
            "ping-echo,icmp,,8,0,,,\r\n" +
            "gre,ip,,,,47,,\r\n",
        ImportKind.ServiceGroup =>
            "name,members,comment\r\n" + "grp-app,app-8443|dns-alt,\r\n",
        ImportKind.Vip =>
            "name,extintf,extip,mappedip,protocol,extport,mappedport,comment\r\n" +
            "vip-web,wan1,203.0.113.10,192.0.2.10,tcp,443,8443,Web\r\n",
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    public static ImportResult Convert(ImportKind kind, string csv)
    {
        var errors = new List<ImportError>();
        // The separator found here also decides which characters may split member lists further
        // down.
        List<List<string>> rows = CsvReader.Parse(csv, out char sep);
        if (rows.Count == 0)
        {
            // Only empty text, or text that is just a BOM, gives no rows at all.
            errors.Add(new ImportError(1, "Empty", []));
            return new ImportResult(kind, "", 0, errors);
        }

        // Header names are trimmed and lowercased so " Name " matches "name"; data cells keep
        // their case.
        List<string> header = [.. rows[0].Select(h => h.Trim().ToLowerInvariant())];
        foreach (string col in Required[kind])
        {
            if (!header.Contains(col))
                errors.Add(new ImportError(1, "MissingColumn", [col]));
        }
        // Every missing column is reported at once, on row 1, before any data row is read.
        if (errors.Count > 0) return new ImportResult(kind, "", 0, errors);

        // Member and port lists are separated by '|' because ',' is ours. A ','-separated file also
        // accepts ';' between members; a ';'-separated file uses '|' only.
        char[] inner = sep == ';' ? ['|'] : ['|', ';'];

        var body = new StringBuilder();
        // Ordinal, so "Web" and "web" count as different names.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        int count = 0;

        body.Append("config ").Append(Table(kind)).Append('\n');
        for (int i = 1; i < rows.Count; i++)
        {
            List<string> row = rows[i];
            if (row.All(string.IsNullOrWhiteSpace)) continue;
            // rows[0] is the header and is row 1, so rows[1] is row 2; skipped blank rows still
            // advance i, keeping numbers aligned with the spreadsheet.
            int line = i + 1;
            // Comparing against this count later tells whether the current row added any error.
            int errorsBefore = errors.Count;

            // Captures the current row; an absent column or a row shorter than the header yields
            // "" instead of throwing.
            string Get(string col)
            {
                int index = header.IndexOf(col);
                return index < 0 || index >= row.Count ? "" : row[index].Trim();
            }

            string name = Get("name");
            // Only the first failing check is reported. A name enters seen even if the row later
            // fails in its builder, so a later row with the same name is still reported as a
            // duplicate.
            if (name.Length == 0)
                errors.Add(new ImportError(line, "NameMissing", []));
            else if (name.Length > MaxNameLength)
                errors.Add(new ImportError(line, "NameTooLong", [name, MaxNameLength.ToString(CultureInfo.InvariantCulture)]));
            else if (!seen.Add(name))
                errors.Add(new ImportError(line, "NameDuplicate", [name]));

            // Builders may add lines before they fail; those lines are dropped when the row turns
            // out to have errors.
            var lines = new List<string>();
            switch (kind)
            {
                case ImportKind.Address: Address(Get, line, lines, errors); break;
                case ImportKind.AddressGroup: case ImportKind.ServiceGroup:
                    Group(Get("members"), inner, line, lines, errors); break;
                case ImportKind.Service: Service(Get, line, lines, errors); break;
                case ImportKind.Vip: Vip(Get, line, lines, errors); break;
            }

            string comment = Get("comment");
            if (comment.Length > 0)
                lines.Add("set comment " + ConfigToken.Render(comment, '"'));

            // Failing rows are skipped but the loop goes on, so one pass reports the errors of
            // every row.
            if (errors.Count != errorsBefore) continue;

            // Edit blocks are indented four spaces and their settings eight, inside the config
            // block opened above.
            body.Append("    edit ").Append(ConfigToken.Render(name, '"')).Append('\n');
            foreach (string l in lines) body.Append("        ").Append(l).Append('\n');
            body.Append("    next\n");
            count++;
        }
        body.Append("end\n");

        // count still reports the rows that passed even when errors empty the script.
        return new ImportResult(kind, errors.Count == 0 ? body.ToString() : "", count, errors);
    }

    private static string Table(ImportKind kind) => kind switch
    {
        ImportKind.Address => "firewall address",
        ImportKind.AddressGroup => "firewall addrgrp",
        ImportKind.Service => "firewall service custom",
        ImportKind.ServiceGroup => "firewall service group",
        ImportKind.Vip => "firewall vip",
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    /// <summary>
    /// A blank type means ipmask; the type is lowercased but the value is not.
    /// </summary>
    private static void Address(Func<string, string> Get, int line, List<string> body, List<ImportError> errors)
    {
        string type = Get("type").ToLowerInvariant();
        if (type.Length == 0) type = "ipmask";
        string value = Get("value");

        switch (type)
        {
            case "ipmask":
                if (!IpAddressRules.TryParseSubnet(value, out IPAddress? ip, out int prefix))
                {
                    errors.Add(new ImportError(line, "BadSubnet", [value]));
                    return;
                }
                if (!IpAddressRules.Network(ip, prefix).Equals(ip))
                {
                    errors.Add(new ImportError(line, "HostBits", [value]));
                    return;
                }
                body.Add($"set subnet {ip} {IpAddressRules.Netmask(prefix)}");
                break;
            case "iprange":
                string[] span = value.Split('-', StringSplitOptions.TrimEntries);
                if (span.Length != 2 || !IpAddressRules.TryParseIPv4(span[0], out IPAddress? a) ||
                    !IpAddressRules.TryParseIPv4(span[1], out IPAddress? b) || Compare(a, b) > 0)
                {
                    errors.Add(new ImportError(line, "BadRange", [value]));
                    return;
                }
                body.Add("set type iprange");
                body.Add($"set start-ip {a}");
                body.Add($"set end-ip {b}");
                break;
            case "fqdn":
                // '*.' is allowed at the start so wildcard FQDNs work.
                if (!Fqdn().IsMatch(value))
                {
                    errors.Add(new ImportError(line, "BadFqdn", [value]));
                    return;
                }
                body.Add("set type fqdn");
                body.Add("set fqdn " + ConfigToken.Render(value, '"'));
                break;
            default:
                errors.Add(new ImportError(line, "BadAddressType", [type]));
                return;
        }

        // Reached only by the three accepted types, since every failure returns earlier.
        string iface = Get("interface");
        if (iface.Length > 0) body.Add("set associated-interface " + ConfigToken.Render(iface, '"'));
    }

    private static int Compare(IPAddress a, IPAddress b)
    {
        byte[] x = a.GetAddressBytes(), y = b.GetAddressBytes();
        for (int i = 0; i < 4; i++)
            if (x[i] != y[i]) return x[i].CompareTo(y[i]);
        return 0;
    }

    /// <summary>
    /// Empty pieces are dropped, so "a||b|" yields a and b; a list of only separators reports
    /// NoMembers.
    /// </summary>
    private static void Group(string members, char[] separators, int line, List<string> body, List<ImportError> errors)
    {
        string[] named = members.Split(separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (named.Length == 0)
        {
            errors.Add(new ImportError(line, "NoMembers", []));
            return;
        }
        string? tooLong = named.FirstOrDefault(m => m.Length > MaxNameLength);
        if (tooLong is not null)
        {
            errors.Add(new ImportError(line, "NameTooLong", [tooLong, MaxNameLength.ToString(CultureInfo.InvariantCulture)]));
            return;
        }
        // All members go on one "set member" line, each rendered quoted and separated by single
        // spaces.
        body.Add("set member " + string.Join(' ', named.Select(m => ConfigToken.Render(m, '"'))));
    }

    private static void Service(Func<string, string> Get, int line, List<string> body, List<ImportError> errors)
    {
        string protocol = Get("protocol").ToLowerInvariant();

        switch (protocol)
        {
            case "tcp" or "udp" or "sctp" or "tcp/udp":
                // Ranges inside the cell are split on spaces or commas, e.g. "80 443"; a comma
                // needs a quoted cell in a comma-separated file.
                string[] ranges = Get("ports").Split([' ', ','], StringSplitOptions.RemoveEmptyEntries);
                if (ranges.Length == 0)
                {
                    errors.Add(new ImportError(line, "NoPorts", []));
                    return;
                }
                // Only the first invalid range is reported.
                string? badRange = ranges.FirstOrDefault(p => !PortRange(p));
                if (badRange is not null)
                {
                    errors.Add(new ImportError(line, "BadPort", [badRange]));
                    return;
                }
                // At most sixteen ranges; for tcp/udp each range counts once per protocol.
                if (ranges.Length * (protocol == "tcp/udp" ? 2 : 1) > MaxPortRanges)
                {
                    errors.Add(new ImportError(line, "TooManyPorts", [MaxPortRanges.ToString(CultureInfo.InvariantCulture)]));
                    return;
                }
                // One protocol setting covers TCP, UDP and SCTP; which portrange lines follow
                // decides the protocols actually used.
                body.Add("set protocol TCP/UDP/UDP-Lite/SCTP");
                string joined = string.Join(' ', ranges);
                if (protocol is "tcp" or "tcp/udp") body.Add("set tcp-portrange " + joined);
                if (protocol is "udp" or "tcp/udp") body.Add("set udp-portrange " + joined);
                if (protocol == "sctp") body.Add("set sctp-portrange " + joined);
                break;
            case "icmp":
                body.Add("set protocol ICMP");
                // A bad icmptype stops here, so icmpcode is not checked and only one error is
                // added for the row.
                if (!OptionalByte(Get("icmptype"), "icmptype", line, body, errors)) return;
                OptionalByte(Get("icmpcode"), "icmpcode", line, body, errors);
                break;
            case "ip":
                string number = Get("protocol-number");
                // NumberStyles.None rejects signs and spaces, so "-1", "+47" and an empty cell all
                // fail; 0 to 255 passes.
                if (!int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out int proto) || proto > 255)
                {
                    errors.Add(new ImportError(line, "BadProtocolNumber", [number]));
                    return;
                }
                body.Add("set protocol IP");
                body.Add($"set protocol-number {proto}");
                break;
            default:
                errors.Add(new ImportError(line, "BadProtocol", [protocol]));
                return;
        }

        string category = Get("category");
        if (category.Length > 0) body.Add("set category " + ConfigToken.Render(category, '"'));
    }

    /// <summary>
    /// An empty cell means not set and returns true with no line; otherwise 0 to 255 is written
    /// under the field name, which also serves as the error argument.
    /// </summary>
    private static bool OptionalByte(string v, string field, int line, List<string> body, List<ImportError> errors)
    {
        if (v.Length == 0) return true;
        if (!int.TryParse(v, NumberStyles.None, CultureInfo.InvariantCulture, out int n) || n > 255)
        {
            errors.Add(new ImportError(line, "BadNumber", [field, v]));
            return false;
        }
        body.Add($"set {field} {n}");
        return true;
    }

    private static void Vip(Func<string, string> Get, int line, List<string> body, List<ImportError> errors)
    {
        string extintf = Get("extintf"), extip = Get("extip"), mappedip = Get("mappedip");
        // Each address check stops at its first failure, so a row reports at most one bad address.
        if (!IpOrRange(extip)) { errors.Add(new ImportError(line, "BadIp", ["extip", extip])); return; }
        if (!IpOrRange(mappedip)) { errors.Add(new ImportError(line, "BadIp", ["mappedip", mappedip])); return; }
        body.Add("set extintf " + ConfigToken.Render(extintf, '"'));
        // extip is written without quoting; IpOrRange passing is what keeps it to addresses and
        // '-', and the spaces it allows around the '-' are dropped.
        body.Add("set extip " + string.Join('-', extip.Split('-', StringSplitOptions.TrimEntries)));
        body.Add("set mappedip " + ConfigToken.Render(mappedip, '"'));

        // Port forwarding is separate from the 1:1 mapping: 'portforward enable' switches it on, and a
        // row with only extip/mappedip has no port mapping.
        string extPort = Get("extport"), mappedPort = Get("mappedport");
        // Without any port column the VIP is a plain address mapping and nothing more is written.
        if (extPort.Length == 0 && mappedPort.Length == 0) return;
        string proto = Get("protocol").ToLowerInvariant();
        // A blank protocol means tcp; unlike Service, tcp/udp and other protocols are refused
        // here.
        if (proto.Length == 0) proto = "tcp";
        if (proto is not ("tcp" or "udp" or "sctp"))
        {
            errors.Add(new ImportError(line, "BadProtocol", [proto]));
            return;
        }
        // Once any port column is filled, extport is required: an empty extport fails SimplePorts
        // and is reported as BadPort with an empty value.
        if (!SimplePorts(extPort))
        {
            errors.Add(new ImportError(line, "BadPort", [extPort]));
            return;
        }
        // mappedport stays optional and is written only when present.
        if (mappedPort.Length > 0 && !SimplePorts(mappedPort))
        {
            errors.Add(new ImportError(line, "BadPort", [mappedPort]));
            return;
        }
        body.Add("set portforward enable");
        body.Add("set protocol " + proto);
        body.Add("set extport " + extPort);
        if (mappedPort.Length > 0) body.Add("set mappedport " + mappedPort);
    }

    /// <summary>
    /// Accepts one IPv4 address or two separated by '-', with spaces around the '-' allowed.
    /// </summary>
    private static bool IpOrRange(string v)
    {
        string[] span = v.Split('-', StringSplitOptions.TrimEntries);
        return span.Length is 1 or 2 && span.All(p => IpAddressRules.TryParseIPv4(p, out _));
    }

    /// <summary>
    /// The five-character cap also rejects zero-padded forms such as "000080", which parse within
    /// range.
    /// </summary>
    private static bool Port(string p) => int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out int n)
        && n is >= 1 and <= 65535 && p.Length <= 5;

    /// <summary>
    /// One port, or low-high with low not above high: "80-80" passes, "90-80" fails. int.Parse runs
    /// only after every part passed Port, so it cannot throw.
    /// </summary>
    private static bool SimplePorts(string v)
    {
        string[] parts = v.Split('-');
        return parts.Length is 1 or 2 && parts.All(Port)
            && (parts.Length == 1 || int.Parse(parts[0], CultureInfo.InvariantCulture) <= int.Parse(parts[1], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// A destination part with an optional source part after ':', each checked by SimplePorts, e.g.
    /// "1000-2000:1024".
    /// </summary>
    private static bool PortRange(string v)
    {
        string[] parts = v.Split(':');
        return parts.Length is 1 or 2 && parts.All(SimplePorts);
    }

    /// <summary>
    /// Total length 1 to 253, labels of up to 63 letters, digits or hyphens with no hyphen at
    /// either end, and a final label of 2 to 63 letters; "host" with no dot fails.
    /// </summary>
    [GeneratedRegex(@"^(?=.{1,253}$)(\*\.)?([A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?\.)+[A-Za-z]{2,63}$")]
    private static partial Regex Fqdn();
}

public static class CsvReader
{
    public static List<List<string>> Parse(string text, out char separator)
    {
        if (text.Length > 0 && text[0] == '\uFEFF') text = text[1..];

        // Excel writes ';' where the list separator is a comma. Whichever of the two the first record
        // uses decides the whole file; sniffing per row would mix the two.
        string firstLine = text.Split('\n', 2)[0];
        // The most frequent candidate in the first line wins; the sort is stable, so ties,
        // including a line with none of them, fall to ',' first.
        separator = new[] { ',', ';', '\t' }.OrderByDescending(c => firstLine.Count(ch => ch == c)).First();

        var rows = new List<List<string>>();
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;

        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            if (quoted)
            {
                // Inside quotes, a doubled quote adds one literal quote and a single quote ends
                // quoting; separators and newlines stay in the field, so one record may span
                // several lines.
                if (ch == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else field.Append(ch);
                continue;
            }

            // A quote opens quoting only at the start of a field; a later quote such as in ab"c is
            // kept as text, and text after a closing quote joins the same field.
            if (ch == '"' && field.Length == 0) quoted = true;
            else if (ch == separator) { fields.Add(field.ToString()); field.Clear(); }
            else if (ch == '\n')
            {
                // The '\r' of a CRLF ending is trimmed only from the last field, where it sits.
                fields.Add(field.ToString().TrimEnd('\r'));
                field.Clear();
                rows.Add(fields);
                fields = [];
            }
            else field.Append(ch);
        }
        // Keeps a final record that has no trailing newline; text ending in '\n' adds no extra
        // empty row.
        if (field.Length > 0 || fields.Count > 0)
        {
            fields.Add(field.ToString().TrimEnd('\r'));
            rows.Add(fields);
        }
        return rows;
    }
}
