/*
 * Extracts key/value pairs from the leading "#key=value" comment lines of an export. When a
 * config-version field is present, it also splits that field into platform, version, build, stamp
 * and optional colon-separated flags. Parse builds the field list and passes it, with the raw
 * comment statements, to the private constructor, which decodes the version once so every property
 * is fixed afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dorveto.Core.Config;

public sealed partial class ConfigHeader
{
    private ConfigHeader(IReadOnlyList<KeyValuePair<string, string>> fields, IReadOnlyList<Statement> lines)
    {
        Fields = fields;
        Lines = lines;
        var cv = Get("config-version");
        if (cv != null)
        {
            // The value is trimmed before matching, and on a mismatch every structured property
            // stays null. Example: "X1-7.0.1-FW-build99-123456:vdom=1:user=ops" gives PlatformCode
            // X1, Version 7.0.1, Build 99, BuildStamp 123456, VdomFlag 1 and User ops.
            var m = ConfigVersionRegex().Match(cv.Trim());
            if (m.Success)
            {
                PlatformCode = m.Groups["platform"].Value;
                Version = m.Groups["version"].Value;
                Build = m.Groups["build"].Value;
                BuildStamp = m.Groups["stamp"].Value;
                foreach (var part in m.Groups["rest"].Value.Split(':', System.StringSplitOptions.RemoveEmptyEntries))
                {
                    // The pattern only admits parts shaped key=value with a key free of '=', so eq
                    // is always at least 1, and a value may itself contain '='. Unknown keys are
                    // ignored, and a repeated key keeps its last value.
                    var eq = part.IndexOf('=');
                    var k = part.Substring(0, eq);
                    var v = part.Substring(eq + 1);
                    switch (k)
                    {
                        case "opmode": OpMode = v; break;
                        case "vdom": VdomFlag = v; break;
                        case "user": User = v; break;
                    }
                }
            }
        }
    }

    /// <summary>The <c>#key=value</c> comment lines in file order.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> Fields { get; }

    /// <summary>The leading comment lines.</summary>
    public IReadOnlyList<Statement> Lines { get; }

    // Structured fields from config-version (absent when the header lacks it).
    public string? PlatformCode { get; }
    public string? Version { get; }
    public string? Build { get; }
    public string? BuildStamp { get; }
    public string? OpMode { get; }
    public string? VdomFlag { get; }
    public string? User { get; }
    public bool HasConfigVersion => Get("config-version") != null;

    /// <summary>
    /// Ordinal, case-sensitive lookup: the first field wins on duplicate keys, and a missing key
    /// yields null through the default pair.
    /// </summary>
    public string? Get(string key) => Fields.FirstOrDefault(f => f.Key == key).Value;

    internal static ConfigHeader Parse(IReadOnlyList<Statement> leadingComments)
    {
        var fields = new List<KeyValuePair<string, string>>();
        foreach (var s in leadingComments)
        {
            // Leading blanks and the line ending are stripped, so values never end in \r or \n.
            // "#a=b" gives key a and value b, while "#=b" is dropped because its key would be
            // empty.
            var t = s.Raw.TrimStart(' ', '\t').TrimEnd('\r', '\n');
            if (t.Length < 2 || t[0] != '#') continue;
            var eq = t.IndexOf('=');
            if (eq <= 1) continue; // lone "#" or "# text"
            fields.Add(new KeyValuePair<string, string>(t.Substring(1, eq - 1), t.Substring(eq + 1)));
        }
        return new ConfigHeader(fields, leadingComments);
    }

    // {platform}-{version}-FW-build{build}-{stamp}[:key=value]...
    [GeneratedRegex(@"^(?<platform>[A-Za-z0-9_]+)-(?<version>\d+\.\d+\.\d+)-FW-build(?<build>\d+)-(?<stamp>\d{6})(?<rest>(?::[^:=]+=[^:]*)*)$")]
    private static partial Regex ConfigVersionRegex();
}
