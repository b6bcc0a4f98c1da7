namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>Input for the logical-interface (VLAN) snippet.</summary>
/// <param name="Name">Interface name.</param>
/// <param name="ParentInterface">Parent physical interface.</param>
/// <param name="Vdom">VDOM.</param>
/// <param name="VlanId">VLAN id (1–4094).</param>
/// <param name="IpCidr">IP address in CIDR form (a host address).</param>
/// <param name="AllowAccess">Permitted management protocols (e.g. ping https ssh).</param>
/// <param name="Role">Interface role.</param>
/// <param name="Alias">Optional alias.</param>
public sealed record VlanInput(
    string Name, string ParentInterface, string Vdom, int VlanId, string IpCidr,
    string AllowAccess, string Role, string? Alias = null);
