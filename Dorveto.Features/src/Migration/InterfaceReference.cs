namespace Dorveto.Features.Migration;

public sealed record InterfaceReference(
    string Interface,
    ReferenceKind Kind,
    int Line,
    string Path,
    string Vdom
);

/// <summary>How a reference names an interface.</summary>
public enum ReferenceKind
{
    /// <summary>The port's own entry under <c>system interface</c>.</summary>
    Definition,
    /// <summary>The edit key of another interface-keyed block.</summary>
    BlockKey,
    /// <summary>A value of a field that the rules name as interface-bearing.</summary>
    Interface,
    /// <summary>A value of some other field that merely equals the name: a possible reference.</summary>
    Scoped,
}
