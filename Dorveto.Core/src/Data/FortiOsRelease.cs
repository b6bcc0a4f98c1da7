namespace Dorveto.Core.Data;

/// <summary>One FortiOS release, in this app's canonical shape.</summary>
public sealed record FortiOsRelease(
    string Version,                                // "7.4.10"
    Sourced<string> Build,                        // "b2024"
    Sourced<DateOnly?> ReleaseDate,               // GA date; may be null
    Sourced<IReadOnlyList<string>> SupportedModels);
