namespace Dorveto.Core.Data;

/// <summary>On-disk shape of data/upgrade-paths.json.</summary>
public sealed record UpgradePathsDocument(int SchemaVersion, UpgradePathInfo UpgradePaths);
