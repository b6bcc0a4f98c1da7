namespace Dorveto.Core.Config;

/// <summary>
/// A statement that carries no structure, rendered verbatim as
/// <see cref="Statement.Raw"/>.
/// </summary>
public sealed class TriviaNode : ConfigNode
{
    /// <summary>A trivia node for the statement.</summary>
    public TriviaNode(Statement statement) => Statement = statement;

    /// <summary>The statement rendered verbatim.</summary>
    public Statement Statement { get; }

    /// <summary>A standalone trivia node lexed from a single line of raw text.</summary>
    public static TriviaNode FromText(string raw) =>
        new(ConfigLexer.LexSingle(raw, 1));

    /// <inheritdoc />
    public override void WriteTo(System.Text.StringBuilder sb) => sb.Append(Statement.Raw);
}
