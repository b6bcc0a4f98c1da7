namespace Dorveto.Core.Data;

/// <summary>On-disk shape of data/models.json.</summary>
public sealed record ModelsDocument(int SchemaVersion, IReadOnlyList<FortiGateModel> Models);
