namespace Dorveto.Features.Toolbox.Vpn;

/// <summary>One setting compared across the two gateways.</summary>
public sealed record VpnCheck(string Parameter, string Local, string Remote, VpnCheckResult Result);
