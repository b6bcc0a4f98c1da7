namespace Dorveto.Core.Data;

/// <summary>One validated firmware-upgrade leg for a specific model.</summary>
public sealed record UpgradePath(
    string Model,
    string From,
    string To,
    IReadOnlyList<string> Steps,
    IReadOnlyList<SourceRef> Sources);
