using System.Text.Json.Serialization;
using Dorveto.Features.Migration;

namespace Dorveto.Presentation.Services;

/// <summary>The file pickers and message boxes the view models ask for; the program hands in the real ones.</summary>
public interface IDialogService
{
    string? OpenFile(string title, string filter);

    /// <summary>The chosen files; none when the dialog is cancelled.</summary>
    IReadOnlyList<string> OpenFiles(string title, string filter);

    string? SaveFile(string title, string filter, string? suggested = null);

    string? PickFolder(string title);

    void ShowInfo(string message);

    void ShowError(string message);

    bool Confirm(string message);
}

/// <summary>What the operating system's shell does for the view models.</summary>
public interface IShell
{
    void OpenUrl(string url);

    void OpenFolder(string? path);

    void CopyText(string text);
}

/// <summary>Prints a migration report.</summary>
public interface IReportPrinter
{
    void Print(MigrationRequest request, MigrationResult result, ReportContext context);
}

public enum ThemeChoice
{
    System,
    Light,
    Dark,
}

[JsonSerializable(typeof(AppSettings))]
internal sealed partial class SettingsJson : JsonSerializerContext;
