namespace Dorveto.Features.Toolbox.Vpn;

/// <summary>Comparison of both sides of a tunnel; <see cref="HasMismatch"/> is true when any check is a <see cref="VpnCheckResult.Mismatch"/>.</summary>
public sealed record TunnelComparison(TunnelInfo Local, TunnelInfo Remote, IReadOnlyList<VpnCheck> Checks)
{
    /// <summary>
    /// Any one Mismatch flags the tunnel; an empty Checks list yields false.
    /// </summary>
    public bool HasMismatch => Checks.Any(c => c.Result == VpnCheckResult.Mismatch);
}
