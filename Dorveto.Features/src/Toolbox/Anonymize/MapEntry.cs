namespace Dorveto.Features.Toolbox.Anonymize;

/// <summary>One (original -> alias) pair within a category.</summary>
public sealed record MapEntry(AnonCategory Category, string Original, string Alias);

/// <summary>What kind of value an alias stands for.</summary>
public enum AnonCategory
{
    PublicIp,
    PrivateIp,
    Hostname,
    User,
    Email,
    Comment,
    Secret,
}
