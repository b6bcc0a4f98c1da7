/*
 * Lex calls LexOne repeatedly, each call starting where the previous one ended and carrying the
 * running line number, so the raw slices tile the input with no gaps or overlaps. LexOne returns
 * one of three things: a comment statement, a statement ended by an unquoted, unescaped newline,
 * or, at end of text, the remainder flagged when a quote is still open. LexSingle reuses LexOne to
 * re-lex one edited statement and rejects text that would split into more than one.
 */
using System.Collections.Generic;
using System.Text;

namespace Dorveto.Core.Config;

/// <summary>
/// Splits FortiOS CLI text into statements that concatenate back to the exact source text.
/// One token per word; quoting vs escaping is tracked on the token while its Value holds the
/// unquoted, un-backslashed content (<c>\x</c> means the literal <c>x</c>).
/// </summary>
public static class ConfigLexer
{
    public static IReadOnlyList<Statement> Lex(string text)
    {
        System.ArgumentNullException.ThrowIfNull(text);
        // The initial capacity guesses one statement per 24 characters, with a minimum of 16.
        var result = new List<Statement>(System.Math.Max(16, text.Length / 24));
        var i = 0;
        var line = 1;
        while (i < text.Length)
        {
            var (stmt, next, nextLine) = LexOne(text, i, line);
            result.Add(stmt);
            i = next;
            line = nextLine;
        }
        return result;
    }

    /// <summary>Lexes a piece of text that is expected to be exactly one statement (used by the editor).</summary>
    internal static Statement LexSingle(string raw, int line)
    {
        var (stmt, end, _) = LexOne(raw, 0, line);
        // "set a 1\nset b 2" stops after the first newline at 8 of 15 characters and throws; a
        // single line, with or without a trailing newline, passes.
        if (end != raw.Length)
            throw new System.ArgumentException("The edited text does not form a single statement.", nameof(raw));
        return stmt;
    }

    private static (Statement Stmt, int End, int NextLine) LexOne(string text, int start, int line)
    {
        var stmtLine = line;
        var n = text.Length;

        // Skip leading horizontal whitespace to find the first character.
        var pos = start;
        while (pos < n && (text[pos] == ' ' || text[pos] == '\t')) pos++;

        // Comment statement: "# ..." through end of line.
        if (pos < n && text[pos] == '#')
        {
            // Leading blanks stay in Raw, and comments get no tokens. A comment with no trailing
            // newline runs to the end of the text.
            var eol = text.IndexOf('\n', pos);
            var end = eol < 0 ? n : eol + 1;
            return (new Statement(text[start..end], stmtLine, System.Array.Empty<ConfigToken>()), end, line + 1);
        }

        var tokens = new List<ConfigToken>();
        var value = new StringBuilder();
        var tokenStart = -1;
        char? quote = null;
        char firstQuote = '\0';
        var quotedSections = 0;
        var bareChars = 0;

        void Finish(int endExclusive)
        {
            if (tokenStart < 0) return;
            // The quote char is recorded only for a token made of exactly one quoted section and
            // nothing else: "abc" keeps '"', while ab"c" or "a""b" record none. Offsets are
            // relative to the statement start.
            char? o = quotedSections == 1 && bareChars == 0 ? firstQuote : null;
            tokens.Add(new ConfigToken(tokenStart - start, text[tokenStart..endExclusive], value.ToString(), o));
            value.Clear();
            tokenStart = -1;
            quotedSections = 0;
            bareChars = 0;
            firstQuote = '\0';
        }

        void Begin(int at) { if (tokenStart < 0) tokenStart = at; }

        var i = start;
        while (i < n)
        {
            var c = text[i];
            // Inside quotes only the matching quote char closes, so the other kind is literal. A
            // backslash takes the next char literally, and newlines are kept in the value and
            // counted without ending the statement.
            if (quote is { } q)
            {
                if (c == '\\' && i + 1 < n)
                {
                    if (text[i + 1] == '\n') line++;
                    value.Append(text[i + 1]);
                    i += 2;
                }
                else if (c == q)
                {
                    quote = null;
                    i++;
                }
                else
                {
                    if (c == '\n') line++;
                    value.Append(c);
                    i++;
                }
                continue;
            }

            if (c == '\n')
            {
                Finish(i);
                i++;
                line++;
                return (new Statement(text[start..i], stmtLine, tokens), i, line);
            }

            // Treating '\r' as a separator lets CRLF lines end at the following '\n', and the '\r'
            // survives only in Raw.
            if (c == ' ' || c == '\t' || c == '\r')
            {
                Finish(i);
                i++;
            }
            else if (c == '\\')
            {
                // A backslash followed by a newline or CRLF is a line continuation: it ends the
                // current token but not the statement, and the line count still advances.
                if (i + 1 < n && text[i + 1] == '\n')
                {
                    Finish(i);
                    i += 2;
                    line++;
                }
                else if (i + 2 < n && text[i + 1] == '\r' && text[i + 2] == '\n')
                {
                    Finish(i);
                    i += 3;
                    line++;
                }
                else
                {
                    Begin(i);
                    bareChars++;
                    // Any other backslash escapes the next char as a bare char, and a lone
                    // backslash at the very end of the text is kept literally.
                    if (i + 1 < n)
                    {
                        value.Append(text[i + 1]);
                        i += 2;
                    }
                    else
                    {
                        value.Append(c);
                        i++;
                    }
                }
            }
            else if (c == '"' || c == '\'')
            {
                Begin(i);
                if (quotedSections == 0 && bareChars == 0) firstQuote = c;
                quotedSections++;
                quote = c;
                i++;
            }
            else
            {
                Begin(i);
                bareChars++;
                value.Append(c);
                i++;
            }
        }

        // Reached only when the text ends without a closing newline. The open-quote state is
        // captured before Finish emits the last token.
        var unclosed = quote != null;
        Finish(n);
        return (new Statement(text[start..n], stmtLine, tokens, unclosed), n, line);
    }
}
