namespace Dorveto.Core.Data;

/// <summary>Whatever the fortiguard.com upgrade-path tool itself says, kept verbatim.</summary>
public sealed record UpgradePathInfo(
    string OfficialToolUrl,
    IReadOnlyList<UpgradePath> Paths,
    Sourced<bool?> PublishedInConsultableForm);
