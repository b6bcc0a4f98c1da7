namespace Dorveto.Core.Config;

/// <summary>A lexed atom: its text, and whether and how it was quoted.</summary>
/// <param name="Start">Zero-based offset of the token's first character in the statement.</param>
/// <param name="Raw">The token's text exactly as written, quotes and escapes included.</param>
/// <param name="Value">The token's content with quotes removed and escapes decoded.</param>
/// <param name="Quote">The quote character (' or ") that wrapped the token; null when bare.</param>
public sealed record ConfigToken(int Start, string Raw, string Value, char? Quote)
{
    /// <summary>Zero-based offset just past the token's last character.</summary>
    public int End => Start + Raw.Length;

    /// <summary>True when the token was wrapped in a quote.</summary>
    public bool IsQuoted => Quote is not null;

    /// <summary>Quotes a logical value with " ' \ escapes - the writer half of <see cref="Value"/>.</summary>
    public static string Render(string value, char quote = '"')
    {
        ArgumentNullException.ThrowIfNull(value);
        // Only the two characters escaped below may delimit the value.
        if (quote is not ('"' or '\''))
            throw new ArgumentOutOfRangeException(nameof(quote), "Quote must be \" or '.");

        var sb = new System.Text.StringBuilder(value.Length + 2);
        sb.Append(quote);
        foreach (char c in value)
        {
            // Both quote characters are escaped whichever one wraps the value, so the output reads
            // back the same under either quote.
            if (c is '\\' or '"' or '\'') sb.Append('\\');
            sb.Append(c);
        }
        sb.Append(quote);
        return sb.ToString();
    }
}
