/*
 * Turns a parse diagnostic or a migration finding into one display row with a severity, a code and
 * a text function. Text calls that function on every read. Each item listens to
 * Loc.Instance.PropertyChanged and announces Text as changed, so bound views read it again in the
 * current culture. It listens through a weak reference, so a list that is rebuilt lets its old
 * items go.
 */
using Dorveto.Core.Config;
using Dorveto.Features.Migration;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;

namespace Dorveto.Presentation.ViewModels;

/// <summary>
/// One row of a findings list. The text is resolved on each access so a language switch
/// re-reads the live culture.
/// </summary>
public sealed class MessageItem : ObservableObject
{
    readonly Func<string> _text;

    public MessageItem(ItemSeverity severity, string code, Func<string> text)
    {
        Severity = severity;
        Code = code;
        _text = text;

        // Any property change on Loc.Instance re-announces Text, not only a change of culture. Once
        // the item is collected, the handler removes itself.
        var item = new WeakReference<MessageItem>(this);
        System.ComponentModel.PropertyChangedEventHandler? handler = null;
        handler = (_, _) =>
        {
            if (item.TryGetTarget(out MessageItem? live)) live.OnPropertyChanged(nameof(Text));
            else Loc.Instance.PropertyChanged -= handler;
        };
        Loc.Instance.PropertyChanged += handler;
    }

    public ItemSeverity Severity { get; }
    public string Code { get; }
    public string Text => _text();

    /// <summary>
    /// Error and Warning map one to one. Every other severity is shown as Info.
    /// </summary>
    public static MessageItem From(ConfigDiagnostic d) => new(
        d.Severity switch { DiagnosticSeverity.Error => ItemSeverity.Error, DiagnosticSeverity.Warning => ItemSeverity.Warning, _ => ItemSeverity.Info },
        d.Code, () => DiagnosticFormatter.Format(d, Loc.Instance.Culture));

    public static MessageItem From(MigrationFinding f) => new(
        f.Severity switch { FindingSeverity.Error => ItemSeverity.Error, FindingSeverity.Warning => ItemSeverity.Warning, _ => ItemSeverity.Info },
        f.Code, () => f.Format(Loc.Instance.Culture));
}

public enum ItemSeverity
{
    Info,
    Warning,
    Error,
    Passed,
    Failed,
}
