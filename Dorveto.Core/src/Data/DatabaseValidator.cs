/*
 * Checks the three deserialized database documents and returns one readable message per problem
 * found, without throwing. Validate runs the model, release and upgrade-path checks in that order
 * into one shared list, so messages are grouped by file. Each section checks ids, names and
 * formats with the regexes below, then passes every provenance-bearing value through CheckSourced,
 * which sends each of its sources to CheckSource and, where a URL is present, to CheckUrl. Date
 * checks compare against a single "now" fixed once per call.
 */
using System.Collections.Frozen;
using System.Text.RegularExpressions;

namespace Dorveto.Core.Data;

/// <summary>
/// Structural and provenance validation of the bundled database. A verified
/// <see cref="Sourced{T}"/> must carry a value and at least one source; an
/// unverified one carries no value and an explanatory note.
/// </summary>
public static partial class DatabaseValidator
{
    /// <summary>Hosts that may appear in database provenance URLs.</summary>
    public static readonly IReadOnlyList<string> OfficialHosts = ["docs.fortinet.com", "www.fortinet.com", "community.fortinet.com", "fortinetweb.s3.amazonaws.com"];

    /// <summary>
    /// Accepts one of five uppercase prefixes, then one or more dash-separated uppercase
    /// alphanumeric groups; lowercase ids fail.
    /// </summary>
    [GeneratedRegex("^(FG|FWF|FGR|FFW|FOS)-[A-Z0-9]+(-[A-Z0-9]+)*$")]
    private static partial Regex ModelIdRegex();

    /// <summary>
    /// Starts with a lowercase letter or digit and allows 15 further characters at most, so names
    /// run 1 to 16 characters.
    /// </summary>
    [GeneratedRegex("^[a-z0-9][a-z0-9._-]{0,14}$")]
    private static partial Regex InterfaceNameRegex();

    /// <summary>
    /// Matches only one to five ASCII digits: "2702" passes, "b2702" or "123456" fail.
    /// </summary>
    [GeneratedRegex("^[0-9]{1,5}$")]
    private static partial Regex BuildRegex();

    /// <summary>
    /// Validates all three documents; returns problems, empty when the
    /// database is deliverable.
    /// </summary>
    public static IReadOnlyList<string> Validate(
        ModelsDocument models, ReleasesDocument releases, UpgradePathsDocument paths,
        DateOnly? today = null)
    {
        var errors = new List<string>();
        // When a date is passed in, it replaces the current UTC date as the upper bound for every
        // date check.
        var now = today ?? DateOnly.FromDateTime(DateTime.UtcNow);

        ValidateModels(models, errors, now);
        ValidateReleases(releases, errors, now);
        ValidateUpgradePaths(paths.UpgradePaths, errors, now);
        return errors;
    }

    // --- models.json --------------------------------------------------------

    private static void ValidateModels(ModelsDocument doc, List<string> errors, DateOnly now)
    {
        // Ids and aliases share this case-insensitive set across all models, so an alias repeating
        // any model's id, including its own, is reported.
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (FortiGateModel m in doc.Models)
        {
            string where = $"models.json [{m.Id}]";
            if (!ModelIdRegex().IsMatch(m.Id))
                errors.Add($"{where}: invalid model id.");
            if (!ids.Add(m.Id))
                errors.Add($"{where}: duplicate model id.");
            // A null alias list is treated as empty.
            foreach (string alias in m.Aliases ?? [])
            {
                if (!ModelIdRegex().IsMatch(alias))
                    errors.Add($"{where}: invalid alias '{alias}'.");
                if (!ids.Add(alias))
                    errors.Add($"{where}: alias '{alias}' duplicates another id.");
            }
            if (string.IsNullOrWhiteSpace(m.DisplayName))
                errors.Add($"{where}: display_name is empty.");
            if (m.Platform is not ("hardware" or "vm"))
                errors.Add($"{where}: platform must be 'hardware' or 'vm'.");

            CheckSourced(m.Interfaces, $"{where}.interfaces", errors, now);
            CheckSourced(m.HasDisk, $"{where}.has_disk", errors, now);
            CheckSourced(m.DefaultSwitches, $"{where}.default_switches", errors, now);

            // Collected here so the switch-member check below can resolve against this model's own
            // interfaces; a null interface list leaves it empty and makes every switch member
            // fail.
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (InterfaceInfo i in m.Interfaces.Value ?? [])
            {
                if (!InterfaceNameRegex().IsMatch(i.Name))
                    errors.Add($"{where}: invalid interface name '{i.Name}'.");
                if (!names.Add(i.Name))
                    errors.Add($"{where}: duplicate interface '{i.Name}'.");
                if (string.IsNullOrWhiteSpace(i.Media))
                    errors.Add($"{where}: interface '{i.Name}' has no media.");
            }
            // Only a verified list must be non-empty; an unverified one carries no value by rule,
            // so an empty set is expected then.
            if (m.Interfaces.IsVerified && names.Count == 0)
                errors.Add($"{where}: verified interface list is empty.");

            foreach (HardwareSwitchInfo sw in m.DefaultSwitches.Value ?? [])
                foreach (string member in sw.Members.Where(x => !names.Contains(x)))
                    errors.Add($"{where}: switch '{sw.Name}' member '{member}' is not a listed interface.");
        }
    }

    // --- fortios-releases.json ----------------------------------------------

    private static void ValidateReleases(ReleasesDocument doc, List<string> errors, DateOnly now)
    {
        var versions = new HashSet<string>(StringComparer.Ordinal);
        foreach (FortiOsRelease r in doc.Releases)
        {
            string where = $"fortios-releases.json [{r.Version}]";
            if (!FortiOsVersion.TryParse(r.Version, out _))
                errors.Add($"{where}: invalid version.");
            // Duplicates are compared ordinally and checked even when the version failed to parse.
            if (!versions.Add(r.Version))
                errors.Add($"{where}: duplicate version.");

            CheckSourced(r.Build, $"{where}.build", errors, now);
            CheckSourced(r.ReleaseDate, $"{where}.release_date", errors, now);
            CheckSourced(r.SupportedModels, $"{where}.supported_models", errors, now);

            // Format checks apply only when a value is present; a missing value is judged by
            // CheckSourced alone.
            if (r.Build.Value is { } build && !BuildRegex().IsMatch(build))
                errors.Add($"{where}: invalid build '{build}'.");
            // The date must fall between a fixed lower bound and "now", both inclusive.
            if (r.ReleaseDate.Value is { } d
                && (d < new DateOnly(2000, 1, 1) || d > now))
                errors.Add($"{where}: release_date {d:yyyy-MM-dd} out of range.");
            foreach (string id in (r.SupportedModels.Value ?? []).Where(id => !ModelIdRegex().IsMatch(id)))
                errors.Add($"{where}: invalid supported model id '{id}'.");
        }
    }

    // --- upgrade-paths.json -------------------------------------------------

    private static void ValidateUpgradePaths(UpgradePathInfo info, List<string> errors, DateOnly now)
    {
        const string file = "upgrade-paths.json";
        CheckUrl(info.OfficialToolUrl, $"{file}.official_tool_url", errors);
        CheckSourced(info.PublishedInConsultableForm, $"{file}.published_in_consultable_form",
            errors, now);
        // "Not true" covers both false and a null value, so any listed path needs the flag
        // verified as true.
        if (info.PublishedInConsultableForm.Value != true && info.Paths.Count > 0)
            errors.Add($"{file}: paths are listed but no official consultable source is recorded.");
        foreach (UpgradePath p in info.Paths)
        {
            // A path with no sources gets this one message; the loop below then adds nothing for
            // it.
            if (p.Sources.Count == 0)
                errors.Add($"{file} [{p.Model} {p.From}->{p.To}]: path without source.");
            foreach (SourceRef s in p.Sources)
                CheckSource(s, $"{file} [{p.Model} {p.From}->{p.To}]", errors, now);
        }
    }

    private static void CheckSourced<T>(
        Sourced<T> s, string where, List<string> errors, DateOnly now)
    {
        // Only the two listed statuses get value and note checks; the sources are checked below
        // whatever the status.
        switch (s.Status)
        {
            case VerificationStatus.Verified:
                if (s.Value is null)
                    errors.Add($"{where}: verified but value is null.");
                if (s.Sources.Count == 0)
                    errors.Add($"{where}: verified but no source.");
                break;
            case VerificationStatus.Unverified:
                if (string.IsNullOrWhiteSpace(s.Note))
                    errors.Add($"{where}: unverified without an explanatory note.");
                if (s.Value is not null)
                    errors.Add($"{where}: unverified datum must not carry a value (no guessing).");
                break;
        }
        // Sources are validated even for unverified data, so any attached provenance must still be
        // well formed.
        foreach (SourceRef src in s.Sources)
            CheckSource(src, where, errors, now);
    }

    private static void CheckSource(SourceRef src, string where, List<string> errors, DateOnly now)
    {
        // Backup sources and document sources have opposite URL rules: the first must have none,
        // the second must have one that passes CheckUrl.
        if (src.EffectiveKind == SourceKind.FactoryDefaultBackup)
        {
            if (src.Url is not null)
                errors.Add($"{where}: a factory-default backup source must not have a URL (backups are never published).");
        }
        else if (src.Url is null)
        {
            errors.Add($"{where}: document source without URL.");
        }
        else CheckUrl(src.Url, where, errors);
        // The message includes the URL, which is empty for a backup source.
        if (string.IsNullOrWhiteSpace(src.Title))
            errors.Add($"{where}: source without title ({src.Url}).");
        // Both bounds are inclusive; the lower one is MinVerifiedOn and the upper one is the same
        // "now" used for release dates.
        if (src.VerifiedOn < MinVerifiedOn || src.VerifiedOn > now)
            errors.Add($"{where}: verified_on {src.VerifiedOn:yyyy-MM-dd} out of range.");
    }

    private static void CheckUrl(string url, string where, List<string> errors)
    {
        // A relative URL or any scheme other than https, such as an http link, stops here with one
        // message.
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? u) || u.Scheme != Uri.UriSchemeHttps)
        {
            errors.Add($"{where}: source URL must be absolute https ({url}).");
            return;
        }
        // Host comparison ignores case; each failing URL yields exactly one message because of the
        // early returns.
        if (!OfficialHosts.Contains(u.Host, StringComparer.OrdinalIgnoreCase))
        {
            errors.Add($"{where}: '{u.Host}' is not an official Fortinet source host.");
            return;
        }

        // S3 is not blanket-official: only the Fortinet-owned published
        // document-attachment prefix is an official source.
        if (u.Host.Equals("fortinetweb.s3.amazonaws.com", StringComparison.OrdinalIgnoreCase)
            && !u.AbsolutePath.StartsWith("/docs.fortinet.com/", StringComparison.Ordinal))
            errors.Add($"{where}: S3 URLs are accepted only for docs.fortinet.com attachments ({url}).");
    }

    /// <summary>
    /// Static readonly fields initialize in textual order, but this one is read only inside
    /// methods, so its position after the methods does not matter.
    /// </summary>
    private static readonly DateOnly MinVerifiedOn = new(2020, 1, 1);
}
