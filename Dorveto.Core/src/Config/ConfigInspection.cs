/*
 * Classifies a configuration file and gathers diagnostics about it. Inspect checks, in order, for
 * empty text, binary content and YAML-looking text, and for each it returns early with no
 * document. Otherwise it parses the text and adds warnings for a decoding fallback, partial
 * content, multiple virtual domains, private-data encryption, encrypted values and masked
 * passwords after the parser's own diagnostics. The returned record carries the kind, the parsed
 * document and the counts.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dorveto.Core.Config;

/// <summary>
/// Document is non-null only for FortiOsText; the early-return kinds carry an empty vdom list,
/// false flags and zero counts.
/// </summary>
public sealed record ConfigInspection(
    ConfigFileKind Kind,
    ConfigText Text,
    ConfigDocument? Document,
    IReadOnlyList<ConfigDiagnostic> Diagnostics,
    bool IsMultiVdom,
    IReadOnlyList<string> Vdoms,
    bool PrivateDataEncryption,
    int EncryptedValueCount,
    int MaskedPasswordCount,
    bool IsPartial)
{
    public ConfigHeader? Header => Document?.Header;
    public bool HasErrors => Diagnostics.Any(d => d.Severity == DiagnosticSeverity.Error);
}

public static partial class ConfigInspector
{
    public const string PasswordMaskToken = "FortinetPasswordMask";

    /// <summary>
    /// Matches lines that start with an optional "- " marker and a key followed by ':' and then
    /// whitespace or the line end, such as "name: x" or "- id:"; "config system global" never
    /// matches.
    /// </summary>
    [GeneratedRegex(@"^\s*(-\s+)?[A-Za-z0-9_.-]+:(\s|$)", RegexOptions.Multiline)]
    private static partial Regex YamlLine();

    public static ConfigInspection Inspect(System.ReadOnlySpan<byte> bytes) =>
        Inspect(ConfigText.Decode(bytes));

    public static ConfigInspection Inspect(ConfigText text)
    {
        var diagnostics = new List<ConfigDiagnostic>();
        // Whitespace-only text counts as empty only when it is not flagged binary, so binary input
        // falls through to the next check.
        if (string.IsNullOrWhiteSpace(text.Text) && !text.LooksBinary)
        {
            diagnostics.Add(ConfigDiagnostic.Error(DiagnosticCodes.EmptyFile));
            return new ConfigInspection(ConfigFileKind.Empty, text, null, diagnostics, false,
                System.Array.Empty<string>(), false, 0, 0, false);
        }

        if (text.LooksBinary)
        {
            diagnostics.Add(ConfigDiagnostic.Error(DiagnosticCodes.NotText));
            return new ConfigInspection(ConfigFileKind.BinaryOrEncrypted, text, null, diagnostics, false,
                System.Array.Empty<string>(), false, 0, 0, false);
        }

        var doc = ConfigParser.Parse(text.Text);

        // YAML guard: no FortiOS blocks, no header, line-leading YAML keys -> reject.
        if (!doc.Descendants().Any(n => n is ConfigBlock) &&
            !doc.Header.HasConfigVersion &&
            YamlLine().Matches(text.Text).Count >= 2)
        {
            diagnostics.Add(ConfigDiagnostic.Error(DiagnosticCodes.YamlFormat));
            return new ConfigInspection(ConfigFileKind.Yaml, text, null, diagnostics, false,
                System.Array.Empty<string>(), false, 0, 0, false);
        }

        if (text.Encoding == ConfigTextEncoding.Latin1Fallback)
            diagnostics.Add(ConfigDiagnostic.Warning(DiagnosticCodes.NonUtf8));

        diagnostics.AddRange(doc.Diagnostics);

        var partialCauses = new List<string>();
        // Any cause marks the inspection partial, and all causes are reported together in one
        // warning. Unclosed blocks are detected only through the parser's SW-P002 diagnostic.
        if (!doc.Header.HasConfigVersion)
        {
            diagnostics.Add(ConfigDiagnostic.Warning(DiagnosticCodes.MissingHeader, 1));
            partialCauses.Add("no-header");
        }
        if (doc.GlobalScope.Block("system global") == null)
            partialCauses.Add("no-system-global");
        if (doc.Diagnostics.Any(d => d.Code == DiagnosticCodes.UnclosedBlock))
            partialCauses.Add("unclosed-blocks");
        if (partialCauses.Count > 0)
            diagnostics.Add(ConfigDiagnostic.Warning(DiagnosticCodes.PartialConfig, null, partialCauses.ToArray()));

        // The header flag alone can make a file multi-vdom, and then vdoms stays empty because
        // names come only from parsed vdom scopes. Names are de-duplicated ordinally, in
        // first-seen order.
        var isMultiVdom = doc.IsMultiVdom || doc.Header.VdomFlag == "1";
        var vdoms = doc.IsMultiVdom
            ? doc.VdomScopes().Select(v => v.Name).Distinct(System.StringComparer.Ordinal).ToList()
            : new List<string>();
        if (isMultiVdom)
            diagnostics.Add(ConfigDiagnostic.Info(DiagnosticCodes.MultiVdom, null, vdoms.ToArray()));

        var priv = doc.GlobalScope.Block("system global")?.Field("private-data-encryption");
        // Only an explicit set whose first value is "enable" counts; an unset field or any other
        // value leaves this false.
        var privateEnc = priv is { Verb: "set" } && priv.Values.FirstOrDefault() == "enable";
        if (privateEnc)
            diagnostics.Add(ConfigDiagnostic.Warning(DiagnosticCodes.PrivateDataEncryption,
                priv!.Statement.Line));

        // Count encrypted scalars (ENC <payload>) and masked passwords.
        var encCount = 0;
        var maskCount = 0;
        int? firstMaskLine = null;
        foreach (var field in doc.Descendants().OfType<FieldNode>())
        {
            var tokens = field.Statement.Tokens;
            // Starting at index 2 skips the verb and the field name. An unquoted ENC counts only
            // when another token follows it, and that payload is skipped so it is never tested
            // itself; "set password ENC abc" counts one. Mask tokens count whether quoted or not,
            // and the first line seen is reported.
            for (var i = 2; i < tokens.Count; i++)
            {
                var t = tokens[i];
                if (!t.IsQuoted && t.Value == "ENC" && i + 1 < tokens.Count)
                {
                    encCount++;
                    i++; // skip the payload
                }
                else if (t.Value == PasswordMaskToken)
                {
                    maskCount++;
                    firstMaskLine ??= field.Statement.Line;
                }
            }
        }
        if (encCount > 0)
            diagnostics.Add(ConfigDiagnostic.Info(DiagnosticCodes.EncryptedValues, null,
                encCount.ToString(CultureInfo.InvariantCulture)));
        if (maskCount > 0)
            diagnostics.Add(ConfigDiagnostic.Warning(DiagnosticCodes.PasswordMasked, firstMaskLine,
                maskCount.ToString(CultureInfo.InvariantCulture)));

        return new ConfigInspection(ConfigFileKind.FortiOsText, text, doc, diagnostics, isMultiVdom, vdoms,
            privateEnc, encCount, maskCount, partialCauses.Count > 0);
    }
}
