using System.IO;
using Dorveto.Presentation.Localization;

namespace Dorveto.App.Services;

/// <summary>The program's local error log, in %LOCALAPPDATA%\Dorveto\error.log.</summary>
public static class LocalLog
{
	public static string Path => System.IO.Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dorveto", "error.log");

	/// <summary>Appends the whole exception; a log that cannot be written is given up silently.</summary>
	public static void Error(Exception ex, string where)
	{
		try
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
			File.AppendAllText(Path, $"{DateTimeOffset.Now:O} [{where}] {ex}{Environment.NewLine}");
		}
		catch (Exception)
		{
			// Logging must never become the next failure.
		}
	}

	/// <summary>The fixed text the user sees; the details stay in the log.</summary>
	public static string FriendlyMessage(Exception ex) => Loc.F("Error.Unexpected", Path);
}
