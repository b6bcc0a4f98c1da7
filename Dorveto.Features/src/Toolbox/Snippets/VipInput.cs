namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>Input for a VIP snippet.</summary>
/// <param name="Name">VIP name.</param>
/// <param name="ExtIntf">External interface.</param>
/// <param name="ExtIp">External IP address.</param>
/// <param name="MappedIp">Mapped IP address.</param>
/// <param name="Protocol">Protocol (for a port-forwarding VIP).</param>
/// <param name="ExtPort">External port.</param>
/// <param name="MappedPort">Mapped port.</param>
/// <param name="Comment">Optional comment.</param>
public sealed record VipInput(
    string Name, string ExtIntf, string ExtIp, string MappedIp,
    string? Protocol = null, string? ExtPort = null, string? MappedPort = null,
    string? Comment = null);
