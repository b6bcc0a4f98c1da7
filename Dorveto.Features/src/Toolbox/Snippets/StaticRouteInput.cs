namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>Input for a static route snippet.</summary>
/// <param name="DestinationCidr">Destination subnet in CIDR form.</param>
/// <param name="Gateway">Gateway address.</param>
/// <param name="Device">Outgoing interface.</param>
/// <param name="Distance">Administrative distance.</param>
/// <param name="Comment">Optional comment.</param>
public sealed record StaticRouteInput(
    string DestinationCidr, string Gateway, string Device,
    int Distance = 10, string? Comment = null);
