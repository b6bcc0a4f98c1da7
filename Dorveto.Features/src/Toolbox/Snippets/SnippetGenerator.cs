using System.Globalization;
using System.Text;

namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>
/// Configuration snippet generator — an interface, route, policy, VIP or user the lightest
/// way. Numbered tables (policy, static route) get <c>edit 0</c>: creating something new, so
/// nothing prescribed is ever overwritten.
/// </summary>
/// <remarks>
/// The values pass through ConfigToken: a space, quote or <c>$(</c> in a name becomes the only
/// form that is read literally. A generator that escaped nothing would be more convenient and
/// would produce a faithful-looking snippet that quietly means something else.
/// </remarks>
public static class SnippetGenerator
{
    /// <summary>
    /// Every free-text value goes through this helper so that spaces, quotes and "$(" end up in the
    /// form that is read literally.
    /// </summary>
    private static string Q(string v) => Dorveto.Core.Config.ConfigToken.Render(v, '"');

    /// <summary>A value headed into a CSV: quoted only when its content needs it, quote doubled.</summary>
    private static string Csv(string v) =>
        v.IndexOfAny(['"', ',', '\n', '\r']) < 0
            ? v
            : "\"" + v.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";

    // ---------- logical interface ----------

    /// <summary>Generates the logical (VLAN) interface snippet.</summary>
    public static SnippetResult Vlan(VlanInput i)
    {
        var errors = new List<(string, string[])>();
        Name(i.Name, 15, errors);
        if (string.IsNullOrWhiteSpace(i.ParentInterface))
            errors.Add(("Required", ["interface"]));
        // The 802.1Q tag range here is 1 to 4094, because 0 and 4095 are reserved.
        if (i.VlanId is < 1 or > 4094)
            errors.Add(("VlanId", []));
        if (i.Alias != null && i.Alias.Length > 25)
            errors.Add(("NameTooLong", ["25"]));
        if (!IpAddressRules.TryParseSubnet(i.IpCidr, out var address, out var prefix)
            || prefix is 0 or 32)
            errors.Add(("BadIp", [i.IpCidr]));
        // Every check runs before this return, so the caller gets all problems at once rather than
        // only the first; on failure the script is empty.
        if (errors.Count > 0) return new SnippetResult("", errors);

        var s = new StringBuilder("config system interface\n");
        s.Append("    edit ").Append(Q(i.Name)).Append('\n')
         .Append("        set vdom ").Append(Q(i.Vdom)).Append('\n')
         .Append("        set ip ").Append(address).Append(' ')
         .Append(IpAddressRules.Netmask(prefix)).Append('\n');
        // AllowAccess is trimmed and written unquoted, because it is a space-separated list of
        // protocol words that would be read as a single value if quoted.
        if (!string.IsNullOrWhiteSpace(i.AllowAccess))
            s.Append("        set allowaccess ").Append(i.AllowAccess.Trim()).Append('\n');
        if (!string.IsNullOrWhiteSpace(i.Alias))
            s.Append("        set alias ").Append(Q(i.Alias)).Append('\n');
        s.Append("        set role ").Append(i.Role).Append('\n')
         .Append("        set interface ").Append(Q(i.ParentInterface)).Append('\n')
         .Append("        set vlanid ").Append(i.VlanId.ToString(CultureInfo.InvariantCulture)).Append('\n')
         .Append("    next\nend\n");
        return new SnippetResult(s.ToString(), errors);
    }

    // ---------- policy ----------

    /// <summary>Generates the firewall policy snippet.</summary>
    public static SnippetResult Policy(PolicyInput i)
    {
        var errors = new List<(string, string[])>();
        Name(i.Name, 35, errors);                       // the policy editor caps the name at 35
        foreach (var (field, value) in new[]
                 {
                     ("srcintf", i.SrcIntf), ("dstintf", i.DstIntf), ("srcaddr", i.SrcAddr),
                     ("dstaddr", i.DstAddr), ("service", i.Service),
                 })
            if (string.IsNullOrWhiteSpace(value))
                errors.Add(("Required", [field]));
        // Action must be exactly "accept" or "deny", compared case-sensitively, because it is
        // written unquoted into the snippet.
        if (i.Action is not ("accept" or "deny"))
            errors.Add(("Required", ["action"]));
        if (errors.Count > 0) return new SnippetResult("", errors);

        var s = new StringBuilder("config firewall policy\n    edit 0\n");
        s.Append("        set name ").Append(Q(i.Name)).Append('\n')
         .Append("        set srcintf ").Append(List(i.SrcIntf)).Append('\n')
         .Append("        set dstintf ").Append(List(i.DstIntf)).Append('\n')
         .Append("        set action ").Append(i.Action).Append('\n')
         .Append("        set srcaddr ").Append(List(i.SrcAddr)).Append('\n')
         .Append("        set dstaddr ").Append(List(i.DstAddr)).Append('\n')
         .Append("        set schedule ").Append(Q(i.Schedule)).Append('\n')
         .Append("        set service ").Append(List(i.Service)).Append('\n')
         .Append("        set logtraffic ").Append(i.LogTraffic).Append('\n');
        // NAT is written only for an accepted policy; with deny the Nat flag is ignored even when
        // set.
        if (i.Action == "accept" && i.Nat) s.Append("        set nat enable\n");
        if (!string.IsNullOrWhiteSpace(i.Comment))
            s.Append("        set comments ").Append(Q(i.Comment)).Append('\n');
        s.Append("    next\nend\n");
        return new SnippetResult(s.ToString(), errors);

        // Splits on comma, semicolon or pipe, drops empty pieces and trims each, then quotes every
        // name on its own; "a, b;;c" becomes three quoted tokens joined by spaces.
        string List(string v) => string.Join(' ',
            v.Split([',', ';', '|'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
             .Select(Q));
    }

    // ---------- VIP ----------

    /// <summary>
    /// VIP snippet. FortiOS's <c>edit &lt;name&gt;</c> creates; there is no <c>edit 0</c>, and
    /// writing one would look for a VIP named "0". The guided editor is the way to modify one.
    /// </summary>
    public static SnippetResult Vip(VipInput i)
    {
        // The CSV importer is the only place that knows which fields a VIP requires and how
        // each is validated — so the snippet is derived from it rather than duplicating those
        // rules. What it produces then gets what an imported file gets: the same line.
        var csv = "name,extintf,extip,mappedip,protocol,extport,mappedport,comment\n"
                  + string.Join(',', new[]
                  {
                      i.Name, i.ExtIntf, i.ExtIp, i.MappedIp,
                      i.Protocol ?? "", i.ExtPort ?? "", i.MappedPort ?? "", i.Comment ?? "",
                  }.Select(Csv));
        // The VIP snippet is exactly what the importer builds from a one-row CSV, so a VIP input
        // is checked by the same rules as an imported row, and any change to those rules changes
        // this snippet too.
        var imported = Import.CsvImport.Convert(Import.ImportKind.Vip, csv);
        if (!imported.Ok)
        {
            // One error per importer problem, each carried under the Import key.
            return new SnippetResult("",
                [.. imported.Errors.Select(e => ("Import", new[] { e.Format() }))]);
        }
        // The import's script goes through unchanged.
        return new SnippetResult(imported.Script, []);
    }

    // ---------- static route ----------

    /// <summary>Generates the static route snippet.</summary>
    public static SnippetResult StaticRoute(StaticRouteInput i)
    {
        var errors = new List<(string, string[])>();
        if (!IpAddressRules.TryParseSubnet(i.DestinationCidr, out var dst, out var prefix))
            errors.Add(("BadIp", [i.DestinationCidr]));
        else if (!IpAddressRules.Network(dst, prefix).Equals(dst))
            errors.Add(("HostBits", [i.DestinationCidr]));
        if (!IpAddressRules.TryParseIPv4(i.Gateway, out var gateway))
            errors.Add(("BadIp", [i.Gateway]));
        if (string.IsNullOrWhiteSpace(i.Device)) errors.Add(("Required", ["device"]));
        // Administrative distance must lie between 1 and 255.
        if (i.Distance is < 1 or > 255) errors.Add(("Distance", []));
        if (errors.Count > 0) return new SnippetResult("", errors);

        // Edit 0 makes the firewall create a new numbered entry rather than overwrite an existing
        // one.
        var s = new StringBuilder("config router static\n    edit 0\n");
        s.Append("        set dst ").Append(dst).Append(' ')
         .Append(IpAddressRules.Netmask(prefix)).Append('\n')
         .Append("        set gateway ").Append(gateway).Append('\n')
         .Append("        set device ").Append(Q(i.Device)).Append('\n')
         .Append("        set distance ").Append(i.Distance.ToString(CultureInfo.InvariantCulture)).Append('\n');
        if (!string.IsNullOrWhiteSpace(i.Comment))
            s.Append("        set comment ").Append(Q(i.Comment)).Append('\n');
        s.Append("    next\nend\n");
        return new SnippetResult(s.ToString(), errors);
    }

    // ---------- local user ----------

    /// <summary>
    /// Local user. The password is a placeholder, and says so — there is nothing to encrypt with
    /// offline. A real password reaches the configuration as <c>passwd ENC …</c>, produced by a
    /// FortiGate; writing the plain text here would create an account that does not authenticate.
    /// </summary>
    public static SnippetResult LocalUser(LocalUserInput i)
    {
        var errors = new List<(string, string[])>();
        Name(i.Name, 64, errors);
        if (errors.Count > 0) return new SnippetResult("", errors);

        var s = new StringBuilder("config user local\n");
        s.Append("    edit ").Append(Q(i.Name)).Append('\n')
         .Append("        set type password\n")
         // The placeholder cannot be missed and cannot expose anything.
         .Append("        set passwd <PASSWORD>\n");
        // Status is written only to disable the account, since an enabled account needs no line.
        if (!i.Enabled) s.Append("        set status disable\n");
        s.Append("    next\nend\n");
        return new SnippetResult(s.ToString(), errors);
    }

    /// <summary>The basic name checks every object name shares.</summary>
    private static void Name(string name, int max, List<(string, string[])> errors)
    {
        // An empty or whitespace name adds only Required and stops there, so NameTooLong is never
        // reported together with it.
        if (string.IsNullOrWhiteSpace(name)) { errors.Add(("Required", ["name"])); return; }
        // The limit is compared against the character count, so with max 15 a 16-character name
        // fails.
        if (name.Length > max)
            errors.Add(("NameTooLong", [max.ToString(CultureInfo.InvariantCulture)]));
    }
}
