using System.Diagnostics;
using System.IO;
using System.Windows;
using Dorveto.Presentation.Services;

namespace Dorveto.App.Services;

/// <summary>Opens web pages and folders with the Windows shell, and copies text to the clipboard.</summary>
public sealed class WpfShell : IShell
{
	/// <summary>Only http and https addresses are opened; anything else could start a program.</summary>
	public void OpenUrl(string url)
	{
		if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
			Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
	}

	public void OpenFolder(string? path)
	{
		if (path is not null && Directory.Exists(path))
			Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
	}

	public void CopyText(string text) => Clipboard.SetText(text);
}
