/*
 * Citation pairing a display title with the URL of its document.
 */
namespace Dorveto.Features.Toolbox.Audit;

public sealed record AuditSource(string Title, string Url);
