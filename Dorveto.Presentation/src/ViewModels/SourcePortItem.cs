/*
 * Rows for the port-mapping screen. A source port carries its use count, an optional target and a
 * blocking flag. A target port records which source is assigned to it. Each derived flag, IsMapped
 * and IsFree, is announced whenever the field it depends on changes.
 */
using Dorveto.Presentation.Mvvm;

namespace Dorveto.Presentation.ViewModels;

public sealed class SourcePortItem : ObservableObject
{
    string? _target;
    bool _blocking;

    public SourcePortItem(string name, int uses)
    {
        Name = name;
        Uses = uses;
    }

    public string Name { get; }
    public int Uses { get; }
    public bool IsUsed => Uses > 0;

    public string? Target
    {
        get => _target;
        // An empty string is stored as null, so clearing the choice unmaps the port. Going from
        // null to empty and back raises nothing.
        set { if (Set(ref _target, string.IsNullOrEmpty(value) ? null : value)) OnPropertyChanged(nameof(IsMapped)); }
    }

    public bool IsMapped => _target != null;

    public bool IsBlocking
    {
        get => _blocking;
        set => Set(ref _blocking, value);
    }
}

public sealed class TargetPortItem : ObservableObject
{
    string? _assignedFrom;

    public TargetPortItem(string name) => Name = name;

    public string Name { get; }

    public string? AssignedFrom
    {
        get => _assignedFrom;
        // Only null makes IsFree true. An empty string counts as assigned here, because this
        // setter does not normalise it.
        set { if (Set(ref _assignedFrom, value)) OnPropertyChanged(nameof(IsFree)); }
    }

    public bool IsFree => _assignedFrom == null;
}
