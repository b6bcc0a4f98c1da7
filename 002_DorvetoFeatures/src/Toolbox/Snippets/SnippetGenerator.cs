namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>
/// Vdom, AllowAccess and Role fall back to root, ping and lan when the caller gives none.
/// </summary>
public sealed record VlanInput(string Name, string ParentInterface, int VlanId, string IpCidr, string Vdom = "root", string AllowAccess = "ping", string? Alias = null, string Role = "lan");

/// <summary>
/// Schedule and LogTraffic fall back to always and all when the caller gives none.
/// </summary>
public sealed record PolicyInput(string Name, string SrcIntf, string DstIntf, string SrcAddr, string DstAddr,
    string Service, string Action, bool Nat, string Schedule = "always", string LogTraffic = "all", string? Comment = null);
