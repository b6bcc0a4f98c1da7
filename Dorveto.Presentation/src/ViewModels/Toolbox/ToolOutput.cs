/*
 * Collects the save, naming, script-header and fire-and-forget helpers shared by the tool view
 * models. Save asks for a target path, writes the bytes through SafeOutput with the non-null
 * protected paths, reports success or refusal in a dialog, and returns whether the file was
 * written. Suggest and ScriptHeader build default file names and a localized header with the tool,
 * app version, local time and source file name.
 */
using Dorveto.Core;
using Dorveto.Features.Migration;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Services;
using System.Globalization;
using System.Text;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>
/// Shared persistence paths for tool outputs. Saves are refused when the target is a
/// protected (loaded source) file.
/// </summary>
internal static class ToolOutput
{
    public const string ScriptFilter = "CLI script (*.txt)|*.txt|All files (*.*)|*.*";

    public static bool Save(IDialogService dialogs, string titleKey, string filter,
                            string? suggestedName, byte[] bytes, params IEnumerable<string?> protectedPaths)
    {
        var path = dialogs.SaveFile(Loc.T(titleKey), filter, suggestedName);
        // Cancelling the dialog returns false without any message.
        if (path is null) return false;
        try
        {
            // Null entries are filtered so callers can pass the paths of slots that hold no file.
            SafeOutput.Write(path, bytes, protectedPaths.Where(p => p is not null)!, true);
            dialogs.ShowInfo(Loc.F("Tool.Saved", Path.GetFileName(path)));
            return true;
        }
        catch (UnsafeOutputException)
        {
            // Only this refusal is caught; other write failures propagate to the caller.
            dialogs.ShowError(Loc.T("Error.WouldOverwriteOriginal"));
            return false;
        }
    }

    /// <summary>
    /// GetBytes emits no byte-order mark, so saved scripts start directly with their text.
    /// </summary>
    public static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);

    /// <summary>Report/script sidecar: "&lt;dir&gt;/&lt;name&gt;.&lt;suffix&gt;&lt;ext&gt;".</summary>
    public static string Suggest(string? source, string suffix, string extension) =>
        source is null ? $"dorveto-{suffix}{extension}"
                       : Path.Combine(Path.GetDirectoryName(source) ?? "",
                             $"{Path.GetFileNameWithoutExtension(source)}.{suffix}{extension}");

    /// <summary>Script header lines as commented text.</summary>
    public static string ScriptHeaderLines(string toolKey, string? source) =>
        string.Concat(ScriptHeader(toolKey, source).Split('\n').Select(l => "# " + l + "\n"));

    /// <summary>
    /// Async void so it can be started from event handlers. Exceptions go to
    /// AsyncRelayCommand.ErrorHandler when one is set; otherwise the filter fails and the exception
    /// escapes the async void method onto the synchronization context.
    /// </summary>
    public static async void Run(Func<Task> work)
    {
        try { await work(); }
        catch (Exception ex) when (Mvvm.AsyncRelayCommand.ErrorHandler is not null)
        { Mvvm.AsyncRelayCommand.ErrorHandler(ex); }
    }

    /// <summary>
    /// The header has up to three lines joined by "\n", the source line left out when there is no
    /// source. The time is local, in invariant "yyyy-MM-dd HH:mm" form, and ScriptHeaderLines
    /// prefixes each line with "# ".
    /// </summary>
    public static string ScriptHeader(string toolKey, string? source) =>
        Loc.F("Tool.Script.Header", Loc.T(toolKey), MigrationWizardViewModel.AppVersion,
            DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)) + "\n" +
        (source is null ? "" : Loc.F("Tool.Script.Source", Path.GetFileName(source)) + "\n") +
        Loc.T("Tool.Script.Review");
}
