/*
 * Toggles for which kinds of data get masked; only PrivateIps defaults off.
 */
namespace Dorveto.Features.Toolbox.Anonymize;

public sealed record AnonymizeOptions(
    bool PrivateIps = false,
    bool Hostnames = true,
    bool Users = true,
    bool Comments = true,
    bool Emails = true);
