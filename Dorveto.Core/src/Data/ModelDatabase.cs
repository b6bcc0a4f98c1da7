using System.Collections.Frozen;
using System.Reflection;
using System.Text.Json;

namespace Dorveto.Core.Data;

/// <summary>
/// Load, validate, and serve the assistant database: model capabilities,
/// FortiOS releases, and the upgrade-path table.
/// </summary>
public sealed class ModelDatabase
{
    /// <summary>Schema version this build understands; refused otherwise.</summary>
    public const int SupportedSchemaVersion = 1;

    private ModelDatabase(ModelsDocument models, ReleasesDocument releases,
                         UpgradePathsDocument upgradePaths)
    {
        Models = models.Models;
        // Releases are kept in numeric version order, so 7.2.10 sorts after 7.2.9 rather than by
        // text.
        Releases = releases.Releases.OrderBy(r => FortiOsVersion.Parse(r.Version)).ToList().AsReadOnly();
        UpgradePaths = upgradePaths.UpgradePaths;

        // ToDictionary throws on a duplicate key, so the constructor relies on Load having
        // rejected duplicate ids and versions first.
        _models = models.Models.ToDictionary(m => m.Id, StringComparer.OrdinalIgnoreCase);
        // Release lookup is exact and case-sensitive, matching the validator's duplicate check.
        _releases = releases.Releases.ToDictionary(r => r.Version, StringComparer.Ordinal);
    }

    public IReadOnlyList<FortiGateModel> Models { get; }
    public IReadOnlyList<FortiOsRelease> Releases { get; }
    public UpgradePathInfo UpgradePaths { get; }

    private readonly Dictionary<string, FortiGateModel> _models;
    private readonly Dictionary<string, FortiOsRelease> _releases;

    /// <summary>The canonical model for an id or alias, or null.</summary>
    public FortiGateModel? FindModel(string id) =>
        _models.TryGetValue(id, out var m) ? m
        : Models.FirstOrDefault(x => x.Aliases?.Contains(id, StringComparer.OrdinalIgnoreCase) == true);

    /// <summary>
    /// Versions match by exact text; "7.6.0" and "07.6.0" are different keys.
    /// </summary>
    public FortiOsRelease? FindRelease(string version) =>
        _releases.GetValueOrDefault(version);

    /// <summary>All releases whose supported-model set lists a model.</summary>
    public IEnumerable<FortiOsRelease> ReleasesSupporting(string modelId) =>
        Releases.Where(r => r.SupportedModels.Value?.Contains(modelId, StringComparer.OrdinalIgnoreCase) == true);

    /// <summary>Loads the database embedded in this assembly, validated.</summary>
    public static ModelDatabase LoadEmbedded()
    {
        Assembly asm = typeof(ModelDatabase).Assembly;
        return Load(
            ReadResource(asm, "Dorveto.Data.models.json"),
            ReadResource(asm, "Dorveto.Data.fortios-releases.json"),
            ReadResource(asm, "Dorveto.Data.upgrade-paths.json"));
    }

    /// <summary>Loads a database from a directory containing the three
    /// JSON documents, validated.</summary>
    public static ModelDatabase LoadFromDirectory(string directory) =>
        Load(
            File.ReadAllText(Path.Combine(directory, "models.json")),
            File.ReadAllText(Path.Combine(directory, "fortios-releases.json")),
            File.ReadAllText(Path.Combine(directory, "upgrade-paths.json")));

    /// <summary>Deserializes and validates raw JSON documents; throws
    /// <see cref="DatabaseException"/> with every problem on invalid
    /// input.</summary>
    public static ModelDatabase Load(string modelsJson, string releasesJson, string upgradePathsJson)
    {
        var models = Deserialize(modelsJson, DatabaseJsonContext.Default.ModelsDocument, "models.json");
        var releases = Deserialize(releasesJson, DatabaseJsonContext.Default.ReleasesDocument, "fortios-releases.json");
        var paths = Deserialize(
            upgradePathsJson, DatabaseJsonContext.Default.UpgradePathsDocument, "upgrade-paths.json");

        // Every file's schema version is checked before validation, and the first mismatch throws
        // without a list of errors.
        foreach ((string file, int version) in new[]
        {
            ("models.json", models.SchemaVersion),
            ("fortios-releases.json", releases.SchemaVersion),
            ("upgrade-paths.json", paths.SchemaVersion),
        })
        {
            if (version != SupportedSchemaVersion)
                throw new DatabaseException($"{file}: schema_version {version} is not supported (expected {SupportedSchemaVersion}).", []);
        }

        // All validation problems are gathered and thrown together so one load reports every
        // fault.
        IReadOnlyList<string> errors = DatabaseValidator.Validate(models, releases, paths);
        if (errors.Count > 0)
            throw new DatabaseException("The database failed validation.", errors);

        return new ModelDatabase(models, releases, paths);
    }

    private static T Deserialize<T>(
        string json, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> typeInfo, string name)
    {
        try
        {
            // JSON text "null" deserializes to null and is reported as an empty document.
            return JsonSerializer.Deserialize(json, typeInfo)
                ?? throw new DatabaseException($"{name}: document is empty.", []);
        }
        catch (JsonException ex)
        {
            // Location only — the exception message can echo the file's own
            // text, which may carry bytes outside the allowed character set.
            throw new DatabaseException($"{name}: invalid JSON at {ex.Path} (line {ex.LineNumber + 1}).", []);
        }
    }

    private static string ReadResource(Assembly asm, string name)
    {
        using Stream s = asm.GetManifestResourceStream(name)
            ?? throw new DatabaseException($"Embedded resource '{name}' is missing.", []);
        using var reader = new StreamReader(s);
        return reader.ReadToEnd();
    }
}

/// <summary>A database load or validation failure, with every problem
/// found.</summary>
public sealed class DatabaseException(string message, IReadOnlyList<string> errors)
    : Exception(message)
{
    public IReadOnlyList<string> Errors { get; } = errors;
}
