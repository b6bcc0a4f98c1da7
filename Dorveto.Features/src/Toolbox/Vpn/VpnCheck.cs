namespace Dorveto.Features.Toolbox.Vpn;

/// <summary>Unknown: a value is missing on one side, so the default may apply.</summary>
public enum VpnCheckResult
{
    Match,
    Mismatch,
    Unknown,
}

/// <summary>One setting compared across the two gateways.</summary>
public sealed record VpnCheck(string Parameter, string Local, string Remote, VpnCheckResult Result);
