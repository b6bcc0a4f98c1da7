namespace Dorveto.Core.Data;

/// <summary>On-disk shape of data/fortios-releases.json.</summary>
public sealed record ReleasesDocument(int SchemaVersion, IReadOnlyList<FortiOsRelease> Releases);
