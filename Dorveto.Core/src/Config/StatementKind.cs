/*
 * Category Statement.Classify assigns each line; Field covers set-style verbs.
 */
namespace Dorveto.Core.Config;

public enum StatementKind
{
    Blank,
    Comment,
    Config,
    Edit,
    Next,
    End,
    Field,
    Other,
}
