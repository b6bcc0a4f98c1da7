using Dorveto.Features.Migration;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;
using Dorveto.Presentation.ViewModels;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorveto.Tests.Presentation;

/// <summary>The program as App.OnStartup builds it, with test answers for the dialogs, the shell and the printer.</summary>
internal sealed class AppHarness
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("dorveto-").FullName;
    public TestDialogs Dialogs { get; } = new();
    public TestShell Shell { get; } = new();
    public TestPrinter Printer { get; } = new();
    public List<Exception> Failures { get; } = [];
    public DatabaseProvider Databases { get; }
    public MainViewModel Main { get; }

    public AppHarness()
    {
        AsyncRelayCommand.ErrorHandler = Failures.Add;
        Databases = new DatabaseProvider(Path.Combine(Folder, "database"));
        Main = new MainViewModel(Databases.Load(), Databases, new SettingsStore(SettingsPath), Dialogs, Printer, Shell);
    }

    public string SettingsPath => Path.Combine(Folder, "settings.json");

    public T Page<T>(string key) => (T)Main.Pages.Single(p => p.Key == key).Content;

    public string Write(string name, string text)
    {
        string path = Path.Combine(Folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>Waits for work a view model started without awaiting (a slot's reload, a reanalysis).</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++) await Task.Delay(10);
        Assert.True(condition());
    }
}

internal sealed class TestDialogs : IDialogService
{
    public Queue<string?> Answers { get; } = new();
    public Queue<bool> Confirms { get; } = new();
    public List<string> Infos { get; } = [];
    public List<string> Errors { get; } = [];
    public List<string?> Suggested { get; } = [];
    public List<string> Asked { get; } = [];

    public string? OpenFile(string title, string filter) => Answers.TryDequeue(out var a) ? a : null;
    public IReadOnlyList<string> OpenFiles(string title, string filter) => [.. Answers.Where(a => a is not null).Select(a => a!)];
    public string? SaveFile(string title, string filter, string? suggested = null) { Suggested.Add(suggested); return OpenFile(title, filter); }
    public string? PickFolder(string title) => OpenFile(title, "");
    public void ShowInfo(string message) => Infos.Add(message);
    public void ShowError(string message) => Errors.Add(message);
    public bool Confirm(string message)
    {
        Asked.Add(message);
        return Confirms.TryDequeue(out var c) && c;
    }
}

internal sealed class TestShell : IShell
{
    public List<string?> Opened { get; } = [];
    public List<string> Copied { get; } = [];
    public void OpenUrl(string url) => Opened.Add(url);
    public void OpenFolder(string? path) => Opened.Add(path);
    public void CopyText(string text) => Copied.Add(text);
}

internal sealed class TestPrinter : IReportPrinter
{
    public List<ReportContext> Printed { get; } = [];
    public void Print(MigrationRequest request, MigrationResult result, ReportContext context) => Printed.Add(context);
}
