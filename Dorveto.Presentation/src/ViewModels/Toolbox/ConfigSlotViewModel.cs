/*
 * Holds one configuration file for a tool: it reads the file, inspects it on a background thread,
 * and treats it as loaded only when the inspection reports the FortiOsText kind and carries a
 * document. LoadAsync and Clear both replace the stored inspection and path and refill or empty
 * the diagnostics. Raise then announces the derived properties and fires Changed, which the owning
 * tool uses to rerun. Summary is re-announced on culture changes so its text follows the language.
 */
using Dorveto.Core.Config;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;
using System.Collections.ObjectModel;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>
/// One configuration slot of a tool (every tool has at least one). UI-agnostic: it owns a
/// loaded file, the file picker, and a once-per-load inspection. Tools read <see cref="Document"/>;
/// views own the layout.
/// </summary>
public sealed class ConfigSlotViewModel : ObservableObject
{
    private readonly IDialogService _dialogs;
    private readonly string _titleKey;
    private ConfigInspection? _inspection;
    private string? _path;

    public ConfigSlotViewModel(IDialogService dialogs, string titleKey)
    {
        _dialogs = dialogs;
        _titleKey = titleKey;

        BrowseCommand = new AsyncRelayCommand(async () =>
        {
            // A null path means the dialog was cancelled; the current contents of the slot stay as
            // they were.
            var path = _dialogs.OpenFile(Loc.T(_titleKey), MigrationWizardViewModel.ConfigFilter);
            if (path is not null) await LoadAsync(path);
        });
        ClearCommand = new RelayCommand(Clear, () => IsLoaded);

        Loc.Instance.PropertyChanged += (_, _) => OnPropertyChanged(nameof(Summary));
    }

    public ObservableCollection<MessageItem> Diagnostics { get; } = [];

    public string TitleKey => _titleKey;
    public AsyncRelayCommand BrowseCommand { get; }
    public RelayCommand ClearCommand { get; }

    public string? Path
    {
        get => _path;
        private set => Set(ref _path, value);
    }

    public string? FileName => _path is null ? null : System.IO.Path.GetFileName(_path);
    public ConfigInspection? Inspection => _inspection;

    /// <summary>The complete document, or null if not loaded / not usable.</summary>
    public ConfigDocument? Document => _inspection?.Document;

    /// <summary>
    /// Both conditions are required; an inspection of another kind or without a document leaves
    /// IsLoaded false and Summary reporting the file as unusable.
    /// </summary>
    public bool IsLoaded => _inspection is { Kind: ConfigFileKind.FortiOsText, Document: not null };

    public string Summary
    {
        get
        {
            if (_inspection is null) return Loc.T("Tool.Slot.None");
            if (!IsLoaded) return Loc.T("Tool.Slot.Unusable");
            var h = _inspection.Header;
            // Missing header fields show as "?".
            return Loc.F("Tool.Slot.Summary", h?.PlatformCode ?? "?", h?.Version ?? "?",
                _inspection.Document!.LineCount);
        }
    }

    /// <summary>Re-parses a fresh copy of the loaded text.</summary>
    public ConfigDocument ParseFresh() => ConfigParser.Parse(_inspection!.Text.Text);

    public async Task LoadAsync(string path)
    {
        // Nothing is assigned until reading and inspection both finish, so if either throws, the
        // previous inspection and path stay in place.
        var bytes = await InputFile.ReadAllBytesAsync(path, InputFile.MaxConfigBytes, CancellationToken.None);
        var inspection = await Task.Run(() => ConfigInspector.Inspect(bytes));
        _inspection = inspection;
        Path = path;
        Diagnostics.Clear();
        // Info-level diagnostics are dropped; only other severities are listed.
        foreach (var d in inspection.Diagnostics)
            if (d.Severity != DiagnosticSeverity.Info)
                Diagnostics.Add(MessageItem.From(d));
        Raise();
    }

    public void Clear()
    {
        _inspection = null;
        Path = null;
        Diagnostics.Clear();
        Raise();
    }

    private void Raise()
    {
        OnPropertyChanged(nameof(IsLoaded));
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(FileName));
        OnPropertyChanged(nameof(Document));
        ClearCommand.RaiseCanExecuteChanged();
        // Changed fires last, after the notifications, so handlers see the new state; it also
        // fires on Clear, letting tools reset.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The slot was loaded or cleared; its tool may regenerate.</summary>
    public event EventHandler? Changed;
}
