/*
 * Models a parsed configuration as a tree of containers, namely blocks and edit entries, that hold
 * fields, with every node keeping the statements it came from. Serialization writes each node's
 * raw opening text, then its children in order, then its closing statement, so the output equals
 * the source until the tree is changed. The mutators keep each child's Parent in step with the
 * list that holds it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dorveto.Core.Config;

public abstract class ConfigNode
{
    public ConfigContainer? Parent { get; internal set; }
    public abstract void WriteTo(StringBuilder sb);
    public string ToText()
    {
        var sb = new StringBuilder();
        WriteTo(sb);
        return sb.ToString();
    }
}

/// <summary>An ordered node list. Children keep their original Statement nodes, so a tree
/// that is never mutated serializes byte-identically to its source.</summary>
public abstract class ConfigContainer : ConfigNode
{
    private readonly List<ConfigNode> _children = new();
    public IReadOnlyList<ConfigNode> Children => _children;

    internal void Add(ConfigNode node)
    {
        node.Parent = this;
        _children.Add(node);
    }

    /// <summary>
    /// Throws when oldNode is not a direct child; the new node takes the same position, and the old
    /// one is detached.
    /// </summary>
    public void Replace(ConfigNode oldNode, ConfigNode newNode)
    {
        var i = _children.IndexOf(oldNode);
        if (i < 0) throw new System.ArgumentException("Node is not a child of this container.", nameof(oldNode));
        newNode.Parent = this;
        _children[i] = newNode;
        oldNode.Parent = null;
    }

    public void Insert(int index, ConfigNode node)
    {
        System.ArgumentNullException.ThrowIfNull(node);
        node.Parent = this;
        _children.Insert(index, node);
    }

    public int IndexOf(ConfigNode node) => _children.IndexOf(node);

    public bool Remove(ConfigNode node)
    {
        if (!_children.Remove(node)) return false;
        node.Parent = null;
        return true;
    }

    public IEnumerable<ConfigBlock> Blocks => _children.OfType<ConfigBlock>();
    public IEnumerable<EditEntry> Entries => _children.OfType<EditEntry>();
    public IEnumerable<FieldNode> Fields => _children.OfType<FieldNode>();

    public ConfigBlock? Block(string path) => Blocks.FirstOrDefault(b => b.Path == path);
    public FieldNode? Field(string name) => Fields.FirstOrDefault(f => f.Name == name);

    /// <summary>
    /// Traverses pre-order, depth-first and lazily, yielding each container before its own
    /// descendants.
    /// </summary>
    public IEnumerable<ConfigNode> Descendants()
    {
        foreach (var child in _children)
        {
            yield return child;
            if (child is ConfigContainer c)
                foreach (var d in c.Descendants()) yield return d;
        }
    }

    protected void WriteChildren(StringBuilder sb)
    {
        foreach (var child in _children) child.WriteTo(sb);
    }
}

/// <summary>A <c>config A B</c> ... <c>end</c> block.</summary>
public sealed class ConfigBlock : ConfigContainer
{
    internal ConfigBlock(Statement open)
    {
        Statement = open;
        // Path joins the token values after the first, so "config firewall policy" gives "firewall
        // policy"; quotes are dropped because Value is unquoted.
        Path = string.Join(' ', open.Tokens.Skip(1).Select(t => t.Value));
    }

    public Statement Statement { get; }
    public string Path { get; }
    public Statement? End { get; internal set; }

    public override void WriteTo(StringBuilder sb)
    {
        sb.Append(Statement.Raw);
        WriteChildren(sb);
        // End is null for a block that was never closed, so nothing is written and the source is
        // still reproduced.
        if (End != null) sb.Append(End.Raw);
    }
}

/// <summary>An <c>edit</c> ... <c>next</c> entry, keyed by the edit name as written.</summary>
public sealed class EditEntry : ConfigContainer
{
    internal EditEntry(Statement open)
    {
        Statement = open;
    }

    public Statement Statement { get; private set; }
    /// <summary>
    /// The key is the unquoted second token, or empty when the edit has no name.
    /// </summary>
    public string Key => Statement.Tokens.Count > 1 ? Statement.Tokens[1].Value : "";
    public Statement? Next { get; internal set; }

    public void SetStatement(Statement statement)
    {
        // Only the opening statement is replaced: the children and Next stay, and Key follows the
        // new statement.
        if (statement.Kind != StatementKind.Edit)
            throw new System.ArgumentException("Not an edit statement.", nameof(statement));
        Statement = statement;
    }

    public override void WriteTo(StringBuilder sb)
    {
        sb.Append(Statement.Raw);
        WriteChildren(sb);
        if (Next != null) sb.Append(Next.Raw);
    }
}

/// <summary><c>set name value...</c> / <c>unset name</c>.</summary>
public sealed class FieldNode : ConfigNode
{
    public FieldNode(Statement statement)
    {
        Statement = statement;
    }

    public Statement Statement { get; }
    public string Verb => Statement.Verb;
    public string Name => Statement.FieldName ?? "";
    /// <summary>
    /// Builds a fresh read-only copy on every call, so callers cannot change the statement through
    /// it.
    /// </summary>
    public IReadOnlyList<string> Values
    {
        get
        {
            return Statement.FieldValues.Select(t => t.Value).ToList().AsReadOnly();
        }
    }

    public override void WriteTo(StringBuilder sb) => sb.Append(Statement.Raw);
}
