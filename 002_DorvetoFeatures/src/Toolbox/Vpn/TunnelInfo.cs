namespace Dorveto.Features.Toolbox.Vpn;

/// <summary>One gateway's settings for a tunnel: the Phase 1 proposal plus its Phase 2 selectors.</summary>
public sealed record TunnelInfo(string Vdom, string Name, string Interface, string Type,
    string RemoteGateway, string IkeVersion, string Proposal, string DhGroups, string KeyLife, string AuthMethod,
    IReadOnlyList<Phase2Info> Phase2);
