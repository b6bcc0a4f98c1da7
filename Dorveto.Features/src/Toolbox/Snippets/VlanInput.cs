namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>Input for the logical-interface (VLAN) snippet.</summary>
/// <param name="Name">Interface name.</param>
/// <param name="ParentInterface">Parent physical interface.</param>
/// <param name="VlanId">VLAN id (1–4094).</param>
/// <param name="IpCidr">IP address in CIDR form (a host address).</param>
/// <param name="Vdom">VDOM.</param>
/// <param name="AllowAccess">Permitted management protocols (e.g. ping https ssh).</param>
/// <param name="Alias">Optional alias.</param>
/// <param name="Role">Interface role.</param>
/// <remarks>
/// Vdom, AllowAccess and Role fall back to root, ping and lan when the caller gives none.
/// </remarks>
public sealed record VlanInput(string Name, string ParentInterface, int VlanId, string IpCidr, string Vdom = "root", string AllowAccess = "ping", string? Alias = null, string Role = "lan");
