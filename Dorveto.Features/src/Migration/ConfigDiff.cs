using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;

namespace Dorveto.Features.Migration;

public enum DiffLineKind
{
    Unchanged,
    Added,
    Removed,
    Gap,
}

/// <summary>The content of one unified-diff line: what it is and its line numbers on each side.</summary>
public sealed record DiffLine(DiffLineKind Kind, int? OldLine, int? NewLine, string Text);

/// <summary>One side-by-side row: the source line and the migrated line at the same position.</summary>
public sealed record SideBySideRow(int? OldLine, string? OldText, DiffLineKind OldKind, int? NewLine, string? NewText, DiffLineKind NewKind)
{
    /// <summary>The collapsed seam between two changed regions (<see cref="DiffLineKind.Gap"/> on both sides).</summary>
    public static SideBySideRow Gap { get; } = new(null, "…", DiffLineKind.Gap, null, "…", DiffLineKind.Gap);

    /// <summary>Whether this row is a real change (an added, removed or modified line, or a line present on one
    /// side only) — not context and not a gap.</summary>
    public bool IsChanged => OldKind == DiffLineKind.Removed || NewKind == DiffLineKind.Added || (OldText is null) != (NewText is null);

    /// <summary>Whether this is the collapsed seam.</summary>
    public bool IsGap => ReferenceEquals(this, Gap);
}

/// <summary>Builds a source→migrated line diff. Two views are returned: a unified list
/// (added/removed/context, for compact export) and a paired side-by-side model (source left, migrated right,
/// aligned, for the review screen). Both can collapse long unchanged runs.</summary>
public static class ConfigDiff
{
    /// <summary>The raw paired model — DiffPlex's own side-by-side model, exposed for callers that want the
    /// underlying lines and change sets. Most callers want <see cref="SideBySideRows"/>.</summary>
    public static SideBySideDiffModel SideBySide(string before, string after)
        => new SideBySideDiffBuilder(new Differ()).BuildDiffModel(before, after, false);

    /// <summary>Side-by-side rows, with unchanged runs longer than <paramref name="context"/> lines collapsed
    /// to a single <see cref="SideBySideRow.Gap"/> seam. Pass a negative <paramref name="context"/> to keep
    /// everything.</summary>
    public static IReadOnlyList<SideBySideRow> SideBySideRows(string before, string after, int context = 3)
    {
        var model = SideBySide(before, after);
        var rows = new List<SideBySideRow>(model.NewText.Lines.Count);
        // DiffPlex pads both sides to equal length with imaginary lines, so one index pairs the
        // old and new line at each position.
        for (var i = 0; i < model.NewText.Lines.Count; i++)
        {
            var old = model.OldText.Lines[i];
            var fresh = model.NewText.Lines[i];
            rows.Add(new SideBySideRow(
                old.Position, old.Type == ChangeType.Imaginary ? null : old.Text, Kind(old.Type, removed: true),
                fresh.Position, fresh.Type == ChangeType.Imaginary ? null : fresh.Text, Kind(fresh.Type, removed: false)));
        }
        return context < 0 ? rows : Collapse(rows, r => r.IsChanged, context, SideBySideRow.Gap);
    }

    /// <summary>The unified diff lines, with unchanged runs longer than <paramref name="context"/> collapsed to
    /// a single <see cref="DiffLineKind.Gap"/> seam. Pass a negative <paramref name="context"/> to keep
    /// everything.</summary>
    public static IReadOnlyList<DiffLine> Unified(string before, string after, int context = 3)
    {
        // Whitespace counts, as in the side-by-side view.
        var model = InlineDiffBuilder.Diff(before, after, ignoreWhiteSpace: false);
        var lines = new List<DiffLine>(model.Lines.Count);
        // Counters start at 0 and are pre-incremented, so line numbers are 1-based; each side
        // advances only on the lines it contains.
        var old = 0;
        var @new = 0;
        foreach (var piece in model.Lines)
        {
            switch (piece.Type)
            {
                case ChangeType.Deleted:
                    lines.Add(new DiffLine(DiffLineKind.Removed, ++old, null, piece.Text));
                    break;
                case ChangeType.Inserted:
                    lines.Add(new DiffLine(DiffLineKind.Added, null, ++@new, piece.Text));
                    break;
                // Anything not deleted or inserted is counted on both sides, keeping both numbers
                // in step for context lines.
                default:
                    lines.Add(new DiffLine(DiffLineKind.Unchanged, ++old, ++@new, piece.Text));
                    break;
            }
        }
        // The gap row is created once and the same instance is inserted at every seam.
        return context < 0 ? lines : Collapse(lines, l => l.Kind != DiffLineKind.Unchanged, context,
            new DiffLine(DiffLineKind.Gap, null, null, "…"));
    }

    /// <summary>Maps DiffPlex's per-side piece type to ours. A modified line counts as removed on the old side
    /// and added on the new one.</summary>
    private static DiffLineKind Kind(ChangeType type, bool removed) => type switch
    {
        ChangeType.Deleted => DiffLineKind.Removed,
        ChangeType.Inserted => DiffLineKind.Added,
        ChangeType.Modified => removed ? DiffLineKind.Removed : DiffLineKind.Added,
        ChangeType.Imaginary => DiffLineKind.Gap,
        _ => DiffLineKind.Unchanged,
    };

    /// <summary>Keeps every changed row plus <paramref name="context"/> rows either side; each collapsed run
    /// becomes one <paramref name="gap"/> seam.</summary>
    private static IReadOnlyList<T> Collapse<T>(IReadOnlyList<T> rows, Func<T, bool> isChanged, int context, T gap)
    {
        // A row is kept if it lies within context rows of any change, e.g. a change at 10 with
        // context 3 keeps 7 to 13.
        var keep = new bool[rows.Count];
        for (var i = 0; i < rows.Count; i++)
        {
            if (!isChanged(rows[i]))
            {
                continue;
            }
            // The window is clamped to the list bounds so changes near the start or end do not
            // index out of range.
            for (var k = Math.Max(0, i - context); k <= Math.Min(rows.Count - 1, i + context); k++)
            {
                keep[k] = true;
            }
        }
        var result = new List<T>();
        var elided = false;
        // With no changes at all every row is dropped, leaving a single gap seam for a non-empty
        // input and an empty list for an empty one.
        for (var i = 0; i < rows.Count; i++)
        {
            if (keep[i])
            {
                result.Add(rows[i]);
                // Resetting after a kept row lets a later unchanged run get its own seam, so each
                // run collapses to exactly one gap.
                elided = false;
            }
            else if (!elided)
            {
                result.Add(gap);
                elided = true;
            }
        }
        return result;
    }
}
