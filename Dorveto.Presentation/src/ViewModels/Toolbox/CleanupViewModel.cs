/*
 * Finds objects that the loaded configuration defines but does not use, shows each as a checkable
 * row, and keeps a delete script in step with the checked rows. Loading or clearing either slot
 * reruns the search; names taken from an optional reference config are passed as an exclusion set.
 * Each UnusedItem calls back into Regenerate when its check box changes, while the _suppress flag
 * batches bulk changes so the script is built once instead of once per row. Each new script
 * re-evaluates the copy and save commands, which stay enabled only while it is non-empty.
 */
using Dorveto.Core;
using Dorveto.Features.Toolbox;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;
using System.Collections.ObjectModel;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>
/// One unused object, checkable for deletion. Notifies its owner when the selection changes.
/// </summary>
public sealed class UnusedItem : ObservableObject
{
    private readonly Action _changed;
    private bool _selected;

    public UnusedItem(UnusedObject o, Action changed)
    {
        _changed = changed;
        // Rows start checked, so a fresh result immediately yields a script deleting every unused
        // object until the user unchecks some.
        _selected = true;
        Object = o;
    }

    public UnusedObject Object { get; }
    public string Vdom => Object.Vdom;
    public string Table => Object.Table;
    public string Name => Object.Name;
    public bool ViaGroup => Object.OnlyUsedByUnusedGroups;

    public bool IsSelected
    {
        get => _selected;
        // Set returns false when the value is unchanged, so the owner is notified only on a real
        // change.
        set { if (Set(ref _selected, value)) _changed(); }
    }
}

/// <summary>
/// Unused-object cleanup. Rows start checked; the script deletes the selected objects only.
/// </summary>
public sealed class CleanupViewModel : ObservableObject
{
    private readonly IDialogService _dialogs;
    private readonly IShell _shell;
    private int _version;
    /// <summary>
    /// While true, Regenerate returns at once; it brackets adding rows and bulk selection so the
    /// script is regenerated a single time afterwards.
    /// </summary>
    private bool _suppress;
    private string _script = "";

    public CleanupViewModel(IDialogService dialogs, IShell shell)
    {
        _dialogs = dialogs;
        _shell = shell;

        Config = new ConfigSlotViewModel(dialogs, "Cleanup.Pick");
        Reference = new ConfigSlotViewModel(dialogs, "Cleanup.PickReference");
        Config.Changed += (_, _) => ToolOutput.Run(RunAsync);
        Reference.Changed += (_, _) => ToolOutput.Run(RunAsync);

        SelectAllCommand = new RelayCommand(() => SetAll(true), () => Items.Count > 0);
        SelectNoneCommand = new RelayCommand(() => SetAll(false), () => Items.Count > 0);
        CopyCommand = new RelayCommand(() => _shell.CopyText(Script), () => Script.Length > 0);
        SaveCommand = new RelayCommand(() => ToolOutput.Save(_dialogs, "Tool.SaveScript", ToolOutput.ScriptFilter,
            ToolOutput.Suggest(Config.Path, "cleanup", ".txt"), ToolOutput.Utf8(Script), Config.Path, Reference.Path), () => Script.Length > 0);
    }

    public ObservableCollection<UnusedItem> Items { get; } = [];

    public ConfigSlotViewModel Config { get; }
    public ConfigSlotViewModel Reference { get; }
    public RelayCommand SelectAllCommand { get; }
    public RelayCommand SelectNoneCommand { get; }
    public RelayCommand CopyCommand { get; }
    public RelayCommand SaveCommand { get; }

    /// <summary>Generated delete script (selected items only).</summary>
    public string Script
    {
        get => _script;
        private set
        {
            if (Set(ref _script, value))
            {
                CopyCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// For example, 12 rows with 3 unchecked format Cleanup.Summary with (12, 9).
    /// </summary>
    public string Summary => Config.IsLoaded
        ? Items.Count == 0
            ? Loc.T("Cleanup.None")
            : Loc.F("Cleanup.Summary", Items.Count, Items.Count(i => i.IsSelected))
        : Loc.T("Cleanup.LoadFirst");

    public async Task RunAsync()
    {
        // Incremented before the await on every call; if another run starts meanwhile, this one
        // returns without touching Items.
        var version = ++_version;
        IReadOnlyList<UnusedObject> unused = [];
        if (Config.IsLoaded)
        {
            var doc = Config.Document!;
            // Null when no reference is loaded, so nothing is excluded.
            HashSet<string>? exclude = Reference.IsLoaded ? UnusedObjects.ObjectNames(Reference.Document!) : null;
            unused = await Task.Run(() => UnusedObjects.Find(doc, exclude));
        }
        if (version != _version) return;

        // Runs even when no config is loaded: unused stays empty, so unloading empties the list
        // and the script.
        Items.Clear();
        _suppress = true;
        foreach (var u in unused) Items.Add(new UnusedItem(u, Regenerate));
        _suppress = false;
        // Both commands depend on Items.Count, which only changes here.
        SelectAllCommand.RaiseCanExecuteChanged();
        SelectNoneCommand.RaiseCanExecuteChanged();
        Regenerate();
    }

    private void SetAll(bool value)
    {
        _suppress = true;
        foreach (var i in Items) i.IsSelected = value;
        _suppress = false;
        Regenerate();
    }

    private void Regenerate()
    {
        if (_suppress) return;
        var selected = Items.Where(i => i.IsSelected).Select(i => i.Object).ToList();
        // Empty when nothing is checked or no document is present; otherwise the multi-VDOM flag
        // and a header naming the tool and source file go to the script generator.
        Script = selected.Count == 0 || Config.Document is null ? ""
            : UnusedObjects.Script(selected, Config.Document.IsMultiVdom, ToolOutput.ScriptHeader("Nav.Cleanup", Config.Path));
        // The checked count feeds Summary, so it is re-announced after single toggles and bulk
        // changes alike.
        OnPropertyChanged(nameof(Summary));
    }
}
