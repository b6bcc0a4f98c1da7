namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>Input for a firewall policy snippet.</summary>
/// <param name="Name">Policy name.</param>
/// <param name="SrcIntf">Source interface.</param>
/// <param name="DstIntf">Destination interface.</param>
/// <param name="SrcAddr">Source addresses.</param>
/// <param name="DstAddr">Destination addresses.</param>
/// <param name="Service">Services.</param>
/// <param name="Action">accept or deny.</param>
/// <param name="Nat">Whether NAT is enabled.</param>
/// <param name="Schedule">Schedule.</param>
/// <param name="LogTraffic">Traffic logging level.</param>
/// <param name="Comment">Optional comment.</param>
/// <remarks>
/// Schedule and LogTraffic fall back to always and all when the caller gives none.
/// </remarks>
public sealed record PolicyInput(string Name, string SrcIntf, string DstIntf, string SrcAddr, string DstAddr,
    string Service, string Action, bool Nat, string Schedule = "always", string LogTraffic = "all", string? Comment = null);
