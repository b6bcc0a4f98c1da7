namespace Dorveto.Features.Toolbox.Snippets;

/// <summary>Input for a local-user snippet.</summary>
/// <param name="Name">User name.</param>
/// <param name="Enabled">Whether the account is created enabled.</param>
public sealed record LocalUserInput(string Name, bool Enabled = true);
