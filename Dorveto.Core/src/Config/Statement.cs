namespace Dorveto.Core.Config;

/// <summary>One physical line (logical, when continued with a backslash).</summary>
public sealed class Statement
{
    /// <summary>
    /// Order does not matter here; only membership is tested when classifying the first token.
    /// </summary>
    private static readonly string[] FieldVerbs = ["set", "unset", "append", "select", "unselect", "clear"];

    internal Statement(string raw, int line, IReadOnlyList<ConfigToken> tokens, bool unterminatedQuote = false)
    {
        Raw = raw;
        Line = line;
        Tokens = tokens;
        UnterminatedQuote = unterminatedQuote;
        // Classification runs last because it reads the raw text and the tokens assigned just
        // above.
        Kind = Classify(raw, tokens);
    }

    public string Raw { get; }

    public int Line { get; }

    public IReadOnlyList<ConfigToken> Tokens { get; }

    public StatementKind Kind { get; }

    public bool UnterminatedQuote { get; }

    /// <summary>The leading verb for a standard statement, e.g. "config", "edit", "set".</summary>
    public string Verb => Tokens.Count > 0 && Kind is not StatementKind.Blank and not StatementKind.Comment
        ? Tokens[0].Value
        : "";

    /// <summary>The field name for a set/append/... statement.</summary>
    public string? FieldName => Kind == StatementKind.Field && Tokens.Count > 1 ? Tokens[1].Value : null;

    /// <summary>Arguments of a field statement.</summary>
    public IEnumerable<ConfigToken> FieldValues => Kind == StatementKind.Field ? Tokens.Skip(2) : [];

    /// <summary>Number of physical lines this statement spans (continuation lines).</summary>
    public int LineCount => Raw.Take(Raw.Length - 1).Count(c => c == '\n') + 1;

    /// <summary>Returns a copy with token <paramref name="index"/> replaced by new raw text.</summary>
    public Statement WithTokenReplaced(int index, string newRaw)
    {
        // Valid indexes run from 0 to Tokens.Count - 1; an empty token list always throws.
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, Tokens.Count);

        var token = Tokens[index];
        string prefix = Raw[..token.Start];
        string suffix = Raw[token.End..];
        // The whole line is re-lexed, so the copy gets fresh token offsets and may change Kind,
        // e.g. replacing token 0 "set" with "edit" turns a Field into an Edit.
        return ConfigLexer.LexSingle(prefix + newRaw + suffix, Line);
    }

    /// <summary>
    /// Only trailing line breaks are trimmed; leading indentation stays.
    /// </summary>
    public override string ToString() => Raw.TrimEnd('\n', '\r');

    /// <summary>
    /// Comment detection uses the raw text, not the tokens, so leading whitespace before "#" still
    /// counts.
    /// </summary>
    private static StatementKind Classify(string raw, IReadOnlyList<ConfigToken> tokens)
    {
        if (tokens.Count == 0)
        {
            return raw.TrimStart().StartsWith('#') ? StatementKind.Comment : StatementKind.Blank;
        }

        // A statement starting with "#" is a comment even
        // if it still produced a token (e.g. "#set field").
        if (raw.TrimStart().StartsWith('#'))
        {
            return StatementKind.Comment;
        }

        var first = tokens[0];
        // A quoted first token such as "\"set\"" is never treated as a verb, even when its value
        // matches one.
        if (first.IsQuoted)
        {
            return StatementKind.Other;
        }

        return first.Value switch
        {
            "config" => StatementKind.Config,
            "edit" => StatementKind.Edit,
            "next" => StatementKind.Next,
            "end" => StatementKind.End,
            var verb when FieldVerbs.Contains(verb) => StatementKind.Field,
            _ => StatementKind.Other,
        };
    }
}
