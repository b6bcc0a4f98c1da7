namespace Dorveto.Features.Toolbox.Vpn;

/// <summary>One Phase 2 selector under a tunnel: its proposal, lifetime, PFS, and traffic-selector networks.</summary>
public sealed record Phase2Info(
    string Name,
    string? Proposal,
    string? DhGroups,
    string? Pfs,
    string? KeyLifeSeconds,
    string Source,
    string Destination);
