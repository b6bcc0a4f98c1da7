using System.Globalization;
using System.Text.RegularExpressions;
using Dorveto.Core.Config;

namespace Dorveto.Features.Migration;

/// <summary>
/// Analyses a migration request and, when it is safe to do so, produces the
/// migrated configuration together with a checklist. Everything here is pure:
/// no file access, no reporting.
/// </summary>
public static partial class MigrationEngine
{
    private const string LogDiskBlock = "log disk setting";

    private const string StorageBlock = "system storage";

    /// <summary>
    /// A value that can be written without quotes.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9._-]+$")]
    private static partial Regex BareToken();

    /// <summary>
    /// Runs every applicable check without producing a result. Unmapped,
    /// unreferenced interfaces surface as notes here, because the experienced
    /// engineer may well keep them unchanged and let the target keep its own.
    /// </summary>
    public static MigrationAnalysis Analyze(MigrationRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        List<MigrationFinding> preChecks = [];
        List<MigrationFinding> mapping = [];

        var source = request.Source;
        var target = request.Target;
        var sourceInspection = source.Inspection;

        // Errors and partial reading are exclusive here: a source with errors gets only MIG-010.
        if (sourceInspection.HasErrors)
        {
            preChecks.Add(MigrationFinding.Error("MIG-010"));
        }
        else if (sourceInspection.IsPartial)
        {
            // The part that could not be read is kept and cannot be renamed;
            // surfaced as a warning, never as a silent gap.
            preChecks.Add(MigrationFinding.Warning("MIG-012"));
        }

        if (sourceInspection.PrivateDataEncryption)
        {
            preChecks.Add(MigrationFinding.Warning("MIG-008"));
        }

        if (sourceInspection.MaskedPasswordCount > 0)
        {
            preChecks.Add(MigrationFinding.Warning(
                "MIG-013", sourceInspection.MaskedPasswordCount.ToString(CultureInfo.InvariantCulture)));
        }

        if (sourceInspection.IsMultiVdom)
        {
            preChecks.Add(MigrationFinding.Info("MIG-009", string.Join(", ", sourceInspection.Vdoms)));
        }

        // A missing version on either side cannot be compared, so it gets its own warning with "?"
        // in place of the absent value.
        if (source.Version is null || target.Version is null)
        {
            preChecks.Add(MigrationFinding.Warning("MIG-002", source.Version ?? "?", target.Version ?? "?"));
        }
        else if (source.Version != target.Version)
        {
            preChecks.Add(MigrationFinding.Warning("MIG-001", source.Version, target.Version));
        }

        if (target.HeaderLines.Count == 0)
        {
            preChecks.Add(MigrationFinding.Warning("MIG-003"));
        }

        // Without verified target interfaces no destination can be checked, so this blocks rather
        // than warns.
        if (!target.InterfacesVerified || target.PhysicalInterfaces.Count == 0)
        {
            preChecks.Add(MigrationFinding.Error("MIG-004", target.ModelId ?? "?"));
        }
        else if (target.Source == TargetSource.Database)
        {
            // A plugged transceiver can add interfaces; the note explains it.
            if (!string.IsNullOrEmpty(target.InterfacesNote))
            {
                preChecks.Add(MigrationFinding.Info("MIG-005", target.InterfacesNote));
            }
        }

        var sourceHasDisk = HasDiskSections(source.Document);
        // An unknown or unverified disk only warns when the source has disk sections; a verified
        // diskless target reports MIG-007 only if removal is enabled.
        if (target.HasDisk is null || !target.HasDiskVerified)
        {
            if (sourceHasDisk)
            {
                preChecks.Add(MigrationFinding.Warning("MIG-006"));
            }
        }
        else if (target.HasDisk == false && sourceHasDisk)
        {
            if (request.EffectiveOptions.RemoveDiskSectionsWhenTargetHasNoDisk)
            {
                preChecks.Add(MigrationFinding.Info("MIG-007"));
            }
        }

        if (source.VirtualSwitches.Count > 0 || target.VirtualSwitches.Count > 0)
        {
            preChecks.Add(MigrationFinding.Warning(
                "MIG-011",
                string.Join(", ", source.VirtualSwitches.Select(s => s.Name)),
                string.Join(", ", target.VirtualSwitches.Select(s => s.Name))));
        }

        var sourcePhysical = source.PhysicalInterfaces.Select(i => i.Name)
            .ToHashSet(StringComparer.Ordinal);
        var targetPhysical = target.PhysicalInterfaces.ToHashSet(StringComparer.Ordinal);

        var references = InterfaceReferenceFinder.Find(source.Document, sourcePhysical);
        var referenceCounts = sourcePhysical.ToDictionary(
            n => n, n => references.Count(r => r.Interface == n && r.Kind is ReferenceKind.BlockKey or ReferenceKind.Interface),
            StringComparer.Ordinal);

        var unmapped = new List<string>();
        foreach (var name in source.PhysicalInterfaces.Select(i => i.Name))
        {
            var destination = request.Mapping[name];
            switch (destination)
            {
                // Only block keys and interface fields count here, not the port's own definition;
                // possible references are reported separately as MIG-034.
                case null when referenceCounts[name] > 0:
                    // Leaving a referenced interface untouched still renames
                    // the matching settings on the target, so configuration
                    // that points at it would be silently rewritten.
                    mapping.Add(MigrationFinding.Error(
                        "MIG-020", name, referenceCounts[name].ToString(CultureInfo.InvariantCulture)));
                    break;
                case null:
                    unmapped.Add(name);
                    mapping.Add(MigrationFinding.Info("MIG-021", name));
                    break;
                default:
                    // An empty target interface list already raised MIG-004, so the destination is
                    // not checked against it again.
                    if (targetPhysical.Count > 0 && !targetPhysical.Contains(destination))
                    {
                        mapping.Add(MigrationFinding.Error("MIG-023", name, destination));
                    }

                    break;
            }
        }

        // Two source interfaces mapped to one target would merge their settings on the device.
        foreach (var duplicate in request.Mapping.DuplicateTargets())
        {
            mapping.Add(MigrationFinding.Error("MIG-022", duplicate));
        }

        // Target interfaces nobody maps to but the unmapped source interfaces
        // keep their own settings are reported as available.
        var mappedTargets = request.Mapping.Entries.Values.Where(v => v is not null)
            .ToHashSet(StringComparer.Ordinal);
        var free = target.PhysicalInterfaces.Where(t => !mappedTargets.Contains(t)).ToList();
        if (free.Count > 0)
        {
            mapping.Add(MigrationFinding.Info("MIG-024", string.Join(", ", free)));
        }

        // Possible references to interfaces that keep their name need no manual edit and are
        // skipped.
        foreach (var possible in references.Where(r =>
            r.Kind == ReferenceKind.Scoped && request.Mapping[r.Interface] != r.Interface))
        {
            // The line is what lets the rename fall back to a manual edit.
            mapping.Add(new MigrationFinding("MIG-034", FindingSeverity.Warning, [possible.Interface, possible.Path], possible.Line));
        }

        return new MigrationAnalysis(preChecks, mapping, references, referenceCounts, unmapped);
    }

    /// <summary>Analyses and, when permitted, builds the migrated configuration.</summary>
    public static MigrationResult Run(MigrationRequest request)
    {
        var analysis = Analyze(request);
        var sourceText = request.Source.Inspection.Text.Text;
        var checklist = BuildChecklist(request, analysis);

        // A blocked analysis still returns its findings and checklist, but with no output,
        // encoding or validation.
        if (analysis.IsBlocked)
        {
            return new MigrationResult(
                analysis, sourceText, null, null, [], [], checklist);
        }

        var notes = new List<MigrationFinding>();
        // The source is parsed again so the edits below never change the analysis document held by
        // the request.
        var document = ConfigParser.Parse(sourceText);

        // Identity mappings and unmapped interfaces are dropped, so only real renames touch the
        // document.
        var renames = request.Mapping.Entries
            .Where(kv => kv.Value is not null && kv.Value != kv.Key)
            .ToDictionary(kv => kv.Key, kv => kv.Value!, StringComparer.Ordinal);

        // Unused definitions are removed before the renames, so a port renamed to the name of an
        // unused one is never the entry that goes.
        var removed = analysis.UnusedUnmapped.Where(name => RemoveDefinition(document, name)).ToList();
        var changed = RenameInterfaces(document, renames);
        foreach (var (from, to) in renames)
        {
            notes.Add(MigrationFinding.Info("MIG-031", from, to, changed.GetValueOrDefault(from).ToString(CultureInfo.InvariantCulture)));
        }

        foreach (var name in removed)
        {
            notes.Add(MigrationFinding.Info("MIG-032", name));
        }

        // Sections are removed only when the missing disk is verified, not merely reported; an
        // unverified target only raised MIG-006 in Analyze.
        if (request.Target is not null
            && request.Target.HasDisk == false
            && request.Target.HasDiskVerified
            && request.EffectiveOptions.RemoveDiskSectionsWhenTargetHasNoDisk)
        {
            foreach (var path in new[] { StorageBlock, LogDiskBlock })
            {
                foreach (var block in DiskBlocks(document, path))
                {
                    // Removal is safe inside the loop only because DiskBlocks returns a copied
                    // list.
                    block.Parent!.Remove(block);
                    notes.Add(MigrationFinding.Info("MIG-033", path));
                }
            }
        }

        if (request.Target.HeaderLines.Count > 0)
        {
            if (ReplaceConfigVersion(document, request.Target.HeaderLines))
            {
                notes.Add(MigrationFinding.Info("MIG-030", request.Target.PlatformCode ?? "?", request.Target.Version ?? "?"));
            }
            else
            {
                notes.Add(MigrationFinding.Warning("MIG-035"));
                // CHK-004 may already be present from MIG-003, so it is added only once.
                if (!checklist.Any(c => c.Code == "CHK-004"))
                {
                    checklist.Add(MigrationFinding.Info("CHK-004"));
                }
            }
        }

        var output = document.ToText(sourceText.Length);
        var encoded = request.Source.Inspection.Text.Encode(output);
        var validation = Validate(request, sourceText, output);

        return new MigrationResult(analysis, sourceText, output, encoded, notes, validation, checklist);
    }

    /// <summary>
    /// Replaces the declared name in its definition and in every structured
    /// reference. Matching is exact, so a "." pattern entry is never touched.
    /// </summary>
    private static Dictionary<string, int> RenameInterfaces(ConfigDocument doc, IReadOnlyDictionary<string, string> renames)
    {
        var count = new Dictionary<string, int>(StringComparer.Ordinal);
        if (renames.Count == 0)
        {
            return count;
        }

        var keyEdits = new List<EditEntry>();
        var fieldEdits = new List<(FieldNode Node, List<int> Positions)>();

        InterfaceReferenceFinder.Walk(doc, new List<string>(), new List<string>(), null, (node, chain, _, _) =>
        {
            if (node is EditEntry entry)
            {
                if (chain.Count > 0
                    && InterfaceReferenceRules.IsInterfaceKeyedBlock(chain)
                    && renames.ContainsKey(entry.Key))
                {
                    keyEdits.Add(entry);
                }

                return;
            }

            if (node is not FieldNode field || !InterfaceReferenceRules.IsInterfaceField(chain, field.Name))
            {
                return;
            }

            var positions = InterfaceReferenceFinder.ValueTokens(field)
                .Where(t => renames.ContainsKey(t.Token.Value)).Select(t => t.Index).ToList();
            if (positions.Count > 0)
            {
                fieldEdits.Add((field, positions));
            }
        });

        // Edits are collected during the walk and applied afterwards, so the tree is never changed
        // while it is being walked.
        foreach (var entry in keyEdits)
        {
            // Token 1 is the entry key after the "edit" keyword; the walk only collected entries
            // whose key is in renames, so the lookup below cannot miss.
            var original = entry.Statement.Tokens[1];
            var value = renames[original.Value];
            entry.SetStatement(entry.Statement.WithTokenReplaced(1, RenderLike(original, value)));
            count[original.Value] = count.GetValueOrDefault(original.Value) + 1;
        }

        foreach (var (field, positions) in fieldEdits)
        {
            var current = field.Statement;
            // Positions are applied from highest to lowest, so each replacement leaves the indexes
            // of the earlier tokens unchanged even when the rendered name has a different length.
            foreach (var i in positions.OrderByDescending(i => i))
            {
                var token = current.Tokens[i];
                // The count is keyed by the old name, so MIG-031 can report per source interface
                // how many places changed; names with no hit report 0 through GetValueOrDefault.
                count[token.Value] = count.GetValueOrDefault(token.Value) + 1;
                current = current.WithTokenReplaced(i, RenderLike(token, renames[token.Value]));
            }

            field.Parent!.Replace(field, new FieldNode(current));
        }

        return count;
    }

    /// <summary>Keeps the field bare when it was written bare, so nothing else shifts.</summary>
    private static string RenderLike(ConfigToken original, string value) => original.Quote switch
    {
        '"' => ConfigToken.Render(value, '"'),
        '\'' => ConfigToken.Render(value, '\''),
        _ => BareToken().IsMatch(value) ? value : ConfigToken.Render(value, '"'),
    };

    /// <summary>
    /// Removes an interface definition. Only exact names: wildcard and zone
    /// entries are never touched, and referenced interfaces never reach here.
    /// </summary>
    private static bool RemoveDefinition(ConfigDocument doc, string name)
    {
        var section = doc.GlobalScope.Block("system interface");
        var entry = section?.Entries.FirstOrDefault(e => e.Key == name);
        return entry is not null && section!.Remove(entry);
    }

    /// <summary>True when the source carries any of the disk sections.</summary>
    private static bool HasDiskSections(ConfigDocument doc) =>
        DiskBlocks(doc, StorageBlock).Any() || DiskBlocks(doc, LogDiskBlock).Any();

    private static IEnumerable<ConfigBlock> DiskBlocks(ConfigDocument doc, string path) =>
        doc.GlobalScope.Blocks.Where(b => b.Path == path).ToList();

    /// <summary>
    /// Replaces the section of the first "#config-version=" header line with
    /// the one from the target's header.
    /// </summary>
    internal static bool ReplaceConfigVersion(ConfigDocument doc, IReadOnlyList<Statement> targetHeader)
    {
        // The target's own section decides what to write: its companion is
        // tagged for its platform, and the firmware version alone is not enough.
        var section = targetHeader
            .Select(l => ConfigVersionSection().Match(l.Raw))
            .FirstOrDefault(m => m.Success)?.Groups["section"].Value;
        // No usable section in the target header means there is nothing to write, and the caller
        // reports MIG-035 instead.
        if (string.IsNullOrEmpty(section))
        {
            return false;
        }

        foreach (var line in doc.Header.Lines)
        {
            var match = ConfigVersionSection().Match(line.Raw);
            if (!match.Success)
            {
                continue;
            }

            // The header line must map back to its trivia node in the document; without that node
            // nothing can be replaced, so this reports failure.
            var existing = doc.Children.OfType<TriviaNode>().FirstOrDefault(t => ReferenceEquals(t.Statement, line));
            if (existing is null)
            {
                return false;
            }

            // Only the section is taken over from the new firmware; everything
            // else on the line, including the remark, remains as it was.
            var capture = match.Groups["section"];
            // Only the captured section is spliced in; the text before it and everything after the
            // colon are copied unchanged.
            var replacement = string.Concat(line.Raw.AsSpan(0, capture.Index), section.AsSpan(), line.Raw.AsSpan(capture.Index + capture.Length));
            doc.Replace(existing, TriviaNode.FromText(replacement));
            return true;
        }

        return false;
    }

    [GeneratedRegex(@"^\s*#config-version=(?<section>[^:\r\n]+)")]
    private static partial Regex ConfigVersionSection();

    /// <summary>
    /// Parses the output again and checks what could still be verified
    /// offline. A result that does not pass is not presented as ready.
    /// </summary>
    private static List<MigrationFinding> Validate(MigrationRequest request, string sourceText, string output)
    {
        var findings = new List<MigrationFinding>();
        var parsed = ConfigParser.Parse(output);

        foreach (var diagnostic in parsed.Diagnostics.Where(d =>
            d.Severity == DiagnosticSeverity.Error || d.Code is DiagnosticCodes.UnexpectedEnd or DiagnosticCodes.UnexpectedNext))
        {
            findings.Add(new MigrationFinding("MIG-040", FindingSeverity.Error, [diagnostic.Code], diagnostic.Line));
        }

        var targetNames = request.Target.PhysicalInterfaces.ToHashSet(StringComparer.Ordinal);
        foreach (var definition in InterfaceInventory.Physical(parsed))
        {
            if (!targetNames.Contains(definition.Name))
            {
                findings.Add(new MigrationFinding("MIG-042", FindingSeverity.Error, [definition.Name], definition.Line));
            }
        }

        // Source names that also exist on the target are excluded; such references remain valid
        // after migration.
        var sourceNames = request.Source.PhysicalInterfaces.Select(i => i.Name)
            .Where(n => !targetNames.Contains(n)).ToHashSet(StringComparer.Ordinal);
        // Possible references are left out because they were only reported as warnings, for a
        // manual edit; structured ones that still name an old interface mean a rename was missed.
        foreach (var reference in InterfaceReferenceFinder.Find(parsed, sourceNames).Where(r => r.Kind != ReferenceKind.Scoped))
        {
            findings.Add(new MigrationFinding(
                "MIG-041", FindingSeverity.Error, [reference.Interface, reference.Path], reference.Line));
        }

        foreach (var virtualSwitch in InterfaceInventory.VirtualSwitches(parsed))
        {
            foreach (var member in virtualSwitch.Members.Where(m => !targetNames.Contains(m)))
            {
                findings.Add(new MigrationFinding(
                    "MIG-044", FindingSeverity.Error, [virtualSwitch.Name, member], virtualSwitch.Line));
            }
        }

        // The source is parsed again here rather than reusing the edited document, which no longer
        // holds the original payloads.
        var sourceEnc = EncValues(ConfigParser.Parse(sourceText)).ToHashSet(StringComparer.Ordinal);
        // Any encrypted payload in the output that was not already in the source means one was
        // altered, and an altered ciphertext cannot be checked offline.
        if (EncValues(parsed).Any(v => !sourceEnc.Contains(v)))
        {
            findings.Add(MigrationFinding.Error("MIG-043"));
        }

        if (findings.Count == 0)
        {
            findings.Add(MigrationFinding.Info("MIG-045"));
        }

        return findings;
    }

    /// <summary>The raw "ENC" payloads in the order they appear in the source.</summary>
    private static IEnumerable<string> EncValues(ConfigDocument doc)
    {
        return doc.Descendants().OfType<FieldNode>().SelectMany(field =>
        {
            var tokens = field.Statement.Tokens;
            // Candidates start at index 2, after the keyword and field name, and stop one short of
            // the end so "ENC" always has a following payload; fewer than four tokens yields an
            // empty range.
            return Enumerable.Range(2, Math.Max(0, tokens.Count - 3))
                .Where(i => !tokens[i].IsQuoted && tokens[i].Value == "ENC")
                .Select(i => tokens[i + 1].Raw);
        });
    }

    private static List<MigrationFinding> BuildChecklist(MigrationRequest request, MigrationAnalysis analysis)
    {
        // CHK-001, CHK-010 and CHK-011 are always present; the others depend on the findings or
        // the request.
        var checklist = new List<MigrationFinding> { MigrationFinding.Info("CHK-001") };
        var codes = analysis.PreChecks.Concat(analysis.MappingFindings).Select(f => f.Code).ToHashSet(StringComparer.Ordinal);

        if (codes.Contains("MIG-001") || codes.Contains("MIG-002"))
        {
            checklist.Add(MigrationFinding.Info("CHK-002"));
        }

        if (request.Source.Inspection.EncryptedValueCount > 0 || codes.Contains("MIG-008"))
        {
            checklist.Add(MigrationFinding.Info("CHK-003"));
        }

        if (codes.Contains("MIG-003"))
        {
            checklist.Add(MigrationFinding.Info("CHK-004"));
        }

        if (codes.Contains("MIG-007") || codes.Contains("MIG-006"))
        {
            checklist.Add(MigrationFinding.Info("CHK-005"));
        }

        if (codes.Contains("MIG-034"))
        {
            checklist.Add(MigrationFinding.Info("CHK-006"));
        }

        if (codes.Contains("MIG-024"))
        {
            checklist.Add(MigrationFinding.Info("CHK-007"));
        }

        if (codes.Contains("MIG-011"))
        {
            checklist.Add(MigrationFinding.Info("CHK-008"));
        }

        // A database-sourced target always gets CHK-009, even when it carries no interface note.
        if (codes.Contains("MIG-005") || request.Target.Source == TargetSource.Database)
        {
            checklist.Add(MigrationFinding.Info("CHK-009"));
        }

        checklist.Add(MigrationFinding.Info("CHK-010"));
        checklist.Add(MigrationFinding.Info("CHK-011"));
        return checklist;
    }
}
