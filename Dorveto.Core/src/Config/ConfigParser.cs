/*
 * Turns config text into a tree by lexing it into statements, reading the leading comments as the
 * header, then walking every statement with a stack of open containers whose bottom is the
 * document itself. `config` opens a block, `edit` opens an entry inside a block, `next` closes an
 * entry and `end` closes a block. Misplaced statements are still kept as trivia nodes, with a
 * warning. Whatever is still open at end of input is popped, and each unclosed block is reported
 * as an error.
 */
using System.Collections.Generic;

namespace Dorveto.Core.Config;

/// <summary>The structure-aware parser: statements in, <see cref="ConfigDocument"/> out.</summary>
/// <remarks>
/// Recovers from malformed input instead of throwing: a stray <c>end</c> or
/// <c>next</c> becomes a diagnostic and trivia, an unterminated open block
/// closes at end of file.
/// </remarks>
public static class ConfigParser
{
    /// <inheritdoc cref="ConfigParser" />
    public static ConfigDocument Parse(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        IReadOnlyList<Statement> statements = ConfigLexer.Lex(text);

        var doc = new ConfigDocument();

        // The leading run of comments is the document header.
        var meta = new List<Statement>();
        // Stops at the first non-comment statement. The main loop below walks all statements again
        // from the start, so these header comments also reach the tree through the default case.
        foreach (Statement s in statements)
        {
            if (s.Kind != StatementKind.Comment) break;
            meta.Add(s);
        }
        doc.Header = ConfigHeader.Parse(meta);

        // The document is never popped: `next` and `end` pop only entries and blocks. That is why
        // the final cleanup loop stops at one remaining item.
        var stack = new Stack<ConfigContainer>();
        stack.Push(doc);
        doc.LineCount = 0;

        foreach (Statement stmt in statements)
        {
            // Adds each statement's own line count, so a statement spanning 2 physical lines adds
            // 2.
            doc.LineCount += stmt.LineCount;

            if (stmt.UnterminatedQuote)
                doc.AddDiagnostic(ConfigDiagnostic.Error(DiagnosticCodes.UnterminatedQuote, stmt.Line));

            ConfigContainer cur = stack.Peek();

            switch (stmt.Kind)
            {
                // A `config` inside an open entry nests the new block under that entry.
                case StatementKind.Config:
                    var block = new ConfigBlock(stmt);
                    cur.Add(block);
                    stack.Push(block);
                    break;

                case StatementKind.Edit:
                    if (cur is ConfigBlock)
                    {
                        var entry = new EditEntry(stmt);
                        cur.Add(entry);
                        stack.Push(entry);
                    }
                    else if (cur is EditEntry openEntry && openEntry.Parent is ConfigBlock parent)
                    {
                        // An edit while the entry is still open (missing next).
                        stack.Pop();
                        // Here `edit 1 / set x / edit 2` makes entry 2 a sibling of entry 1 under
                        // the same block. Entry 1 is closed without a recorded `next`.
                        var entry = new EditEntry(stmt);
                        parent.Add(entry);
                        stack.Push(entry);
                    }
                    else
                    {
                        // Reached when the container is the document, or an entry whose parent is
                        // not a block.
                        doc.AddDiagnostic(ConfigDiagnostic.Warning(DiagnosticCodes.EditOutsideConfig, stmt.Line));
                        cur.Add(new TriviaNode(stmt));
                    }
                    break;

                case StatementKind.Next:
                    if (cur is EditEntry open)
                    {
                        open.Next = stmt;
                        stack.Pop(); // entry closed
                    }
                    else
                    {
                        doc.AddDiagnostic(ConfigDiagnostic.Warning(DiagnosticCodes.UnexpectedNext, stmt.Line));
                        cur.Add(new TriviaNode(stmt));
                    }
                    break;

                case StatementKind.End:
                    // In `config a / edit 1 / end`, the `end` first closes the entry. The same
                    // `end` then closes block `a`.
                    if (cur is EditEntry unclosed)
                    {
                        // `end` while an entry is open implies a missing `next`.
                        stack.Pop();
                        cur = stack.Peek();
                    }

                    if (cur is ConfigBlock blk)
                    {
                        blk.End = stmt;
                        stack.Pop();
                    }
                    else
                    {
                        doc.AddDiagnostic(ConfigDiagnostic.Warning(DiagnosticCodes.UnexpectedEnd, stmt.Line));
                        cur.Add(new TriviaNode(stmt));
                    }
                    break;

                case StatementKind.Field:
                    // A field at top level gets a warning but is still added to the document.
                    if (cur is ConfigDocument)
                        doc.AddDiagnostic(ConfigDiagnostic.Warning(DiagnosticCodes.FieldOutsideBlock, stmt.Line));

                    cur.Add(new FieldNode(stmt));
                    break;

                case StatementKind.Other:
                    doc.AddDiagnostic(ConfigDiagnostic.Warning(DiagnosticCodes.UnknownStatement, stmt.Line, stmt.Verb));
                    cur.Add(new TriviaNode(stmt));
                    break;

                default:
                    cur.Add(new TriviaNode(stmt));
                    break;
            }
        }

        // Unterminated opens at EOF close implicitly.
        while (stack.Count > 1)
        {
            // Entries left open are popped silently. Only blocks report an error, keyed by the
            // line of their opening statement.
            ConfigContainer open = stack.Pop();
            if (open is ConfigBlock b)
                doc.AddDiagnostic(ConfigDiagnostic.Error(DiagnosticCodes.UnclosedBlock, b.Statement.Line, b.Path));
        }

        return doc;
    }
}
