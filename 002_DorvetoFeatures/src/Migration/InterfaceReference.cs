namespace Dorveto.Features.Migration;

// ═════════════════════════════════════════════════════════════════════════════
// PART 1: DOMAIN MODELS
public sealed record InterfaceReference(
    string Interface,
    ReferenceKind Kind,
    int Line,
    string Path,
    string Vdom
);
