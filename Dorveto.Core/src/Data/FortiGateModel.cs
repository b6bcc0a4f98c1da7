namespace Dorveto.Core.Data;

public sealed record InterfaceInfo(
    string Name,                 // e.g. "wan1", "wan2", "port1" - FortiOS interface name
    string Media,                // Fiber | RJ-45 | Combo | SFP | USB | Console
    string? Speed = null,        // documented speed, if any
    string? Note = null);

public sealed record HardwareSwitchInfo(
    string Name,                          // e.g. "internal"
    IReadOnlyList<string> Members);       // interface names that form the switch

/// <summary>
/// Each hardware fact carries its own verification status and sources, so one model can mix
/// verified and unverified data.
/// </summary>
public sealed record FortiGateModel(
    string Id,                   // internal key, e.g. "FG-60F"
    string DisplayName,          // e.g. "FortiGate 60F"
    string Family,               // e.g. "FortiGate"
    string Platform,
    Sourced<IReadOnlyList<InterfaceInfo>> Interfaces,
    Sourced<bool?> HasDisk,
    Sourced<IReadOnlyList<HardwareSwitchInfo>> DefaultSwitches,
    IReadOnlyList<string>? Aliases = null,   // alternate lookups resolved by the registry
    string? Note = null);
