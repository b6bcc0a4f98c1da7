/*
 * Checks that ModelDatabase loads its three JSON documents and refuses bad ones, and that
 * DatabaseValidator flags data whose verification status does not fit its value, sources or note.
 * The first class builds minimal documents as strings; the second reuses them and also reads the
 * database embedded in the program.
 */
using Dorveto.Core.Data;

namespace Dorveto.Tests.Core;

public class ModelDatabaseTests
{
    /// <summary>
    /// One source entry, spliced into every verified field so that each one carries a source.
    /// </summary>
    private const string Source =
        """[{ "url": "https://docs.fortinet.com/document/fortigate/hardware", "title": "Guide", "verified_on": "2024-05-01" }]""";

    /// <summary>
    /// The schema number is a parameter so the refusal test can ask for version 2; has_disk is
    /// unverified, with a null value and a note, which is the shape the validator test later
    /// breaks.
    /// </summary>
    internal static string Models(int schema = 1) => $$"""
        { "schema_version": {{schema}}, "models": [ {
            "id": "FG-60F", "display_name": "FortiGate 60F", "family": "FortiGate", "platform": "hardware",
            "aliases": ["FG-60F-B"],
            "interfaces": { "value": [ { "name": "wan1", "media": "RJ-45" }, { "name": "internal1", "media": "RJ-45" } ],
                            "status": "verified", "sources": {{Source}} },
            "has_disk": { "value": null, "status": "unverified", "sources": [], "note": "not documented" },
            "default_switches": { "value": [ { "name": "internal", "members": ["internal1"] } ],
                                  "status": "verified", "sources": {{Source}} } } ] }
        """;

    internal const string Releases = $$"""
        { "schema_version": 1, "releases": [ {
            "version": "7.4.3",
            "build": { "value": "2573", "status": "verified", "sources": {{Source}} },
            "release_date": { "value": null, "status": "unverified", "sources": [], "note": "not recorded" },
            "supported_models": { "value": ["FG-60F"], "status": "verified", "sources": {{Source}} } } ] }
        """;

    internal const string Paths = """
        { "schema_version": 1, "upgrade_paths": {
            "official_tool_url": "https://docs.fortinet.com/upgrade-tool", "paths": [],
            "published_in_consultable_form": { "value": null, "status": "unverified", "sources": [], "note": "tool only" } } }
        """;

    [Fact]
    public void Load_reads_the_three_documents_through_the_context()
    {
        var db = ModelDatabase.Load(Models(), Releases, Paths);

        // The lowercase alias "fg-60f-b" finds the model whose id is FG-60F, so lookup goes
        // through aliases and ignores case.
        var model = db.FindModel("fg-60f-b");
        Assert.Equal("FG-60F", model!.Id);
        Assert.Equal(["wan1", "internal1"], model.Interfaces.Value.Select(i => i.Name));
        Assert.Equal(VerificationStatus.Unverified, model.HasDisk.Status);
        Assert.Equal("2573", db.FindRelease("7.4.3")!.Build.Value);
        Assert.Equal("https://docs.fortinet.com/upgrade-tool", db.UpgradePaths.OfficialToolUrl);
    }

    [Fact]
    public void Load_refuses_an_unsupported_schema_version_and_unknown_members()
    {
        var version = Assert.Throws<DatabaseException>(() => ModelDatabase.Load(Models(2), Releases, Paths));
        Assert.Contains("schema_version 2", version.Message);

        // An unknown member, "extra" inserted before "family", makes the parse fail rather than
        // being skipped.
        var unknown = Assert.Throws<DatabaseException>(
            () => ModelDatabase.Load(Models().Replace("\"family\"", "\"extra\": 1, \"family\""), Releases, Paths));
        Assert.StartsWith("models.json: invalid JSON", unknown.Message);
    }
}

public class EmbeddedDatabaseTests
{
    [Fact]
    public void LoadEmbedded_serves_models_and_their_releases_in_version_order()
    {
        var db = ModelDatabase.LoadEmbedded();

        Assert.Equal("FortiGate 60F", db.FindModel("fg-60f")!.DisplayName);
        var versions = db.ReleasesSupporting("FG-60F").Select(r => r.Version).ToList();
        // Comparing the list with itself sorted by FortiOsVersion.Parse checks the order; at least
        // two versions are required so the check actually compares something.
        Assert.Equal(versions.OrderBy(FortiOsVersion.Parse), versions);
        Assert.True(versions.Count >= 2);
    }

    [Fact]
    public void Validator_reports_verified_without_source_and_unverified_with_value()
    {
        // The two replacements drop the has_disk note and give it the value true, breaking both
        // unverified rules at once.
        var models = Parse<ModelsDocument>(ModelDatabaseTests.Models()
            .Replace("\"status\": \"unverified\", \"sources\": [], \"note\": \"not documented\"", "\"status\": \"unverified\", \"sources\": []")
            .Replace("\"value\": null, \"status\": \"unverified\"", "\"value\": true, \"status\": \"unverified\""));
        // Empties the sources of the verified build.
        var releases = Parse<ReleasesDocument>(ModelDatabaseTests.Releases.Replace(
            "\"value\": \"2573\", \"status\": \"verified\", \"sources\": [{ \"url\": \"https://docs.fortinet.com/document/fortigate/hardware\", \"title\": \"Guide\", \"verified_on\": \"2024-05-01\" }]",
            "\"value\": \"2573\", \"status\": \"verified\", \"sources\": []"));
        var paths = Parse<UpgradePathsDocument>(ModelDatabaseTests.Paths);

        // The date is fixed rather than taken from the clock.
        var errors = DatabaseValidator.Validate(models, releases, paths, new DateOnly(2025, 1, 1));

        Assert.Contains("fortios-releases.json [7.4.3].build: verified but no source.", errors);
        Assert.Contains("models.json [FG-60F].has_disk: unverified datum must not carry a value (no guessing).", errors);
        Assert.Contains("models.json [FG-60F].has_disk: unverified without an explanatory note.", errors);
    }

    /// <summary>
    /// Deserializes through DatabaseJsonContext.Default, so the validator gets documents built
    /// without ModelDatabase.Load.
    /// </summary>
    private static T Parse<T>(string json) =>
        (T)System.Text.Json.JsonSerializer.Deserialize(json, typeof(T), DatabaseJsonContext.Default)!;
}
