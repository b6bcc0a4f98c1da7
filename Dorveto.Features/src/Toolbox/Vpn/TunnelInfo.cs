namespace Dorveto.Features.Toolbox.Vpn;

/// <summary>One gateway's settings for a tunnel: the Phase 1 proposal plus its Phase 2 selectors.</summary>
/// <remarks>One VPN interface — an authored tunnel, a <c>dialup</c> server template, or an SD-WAN
/// <c>overlay</c> — with its IKE identity and its child phase-2 selectors.</remarks>
public sealed record TunnelInfo(
    string? Vdom,
    string Name,
    string? Interface,
    string? Type,
    string? RemoteGateway,
    string? IkeVersion,
    string? Proposal,
    string? DhGroups,
    string? KeyLife,
    string? AuthMethod,
    IReadOnlyList<Phase2Info> Phase2);
