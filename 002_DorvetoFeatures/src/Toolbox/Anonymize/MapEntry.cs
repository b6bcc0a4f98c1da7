namespace Dorveto.Features.Toolbox.Anonymize;

/// <summary>One (original -> alias) pair within a category.</summary>
public sealed record MapEntry(AnonCategory Category, string Original, string Alias);
