/*
 * Shows the view models' file pickers, folder picker and message boxes as Windows dialogs, each
 * owned by the application's main window. A picker returns the chosen path, or null when the user
 * cancels (an empty list for the multi-select picker). Every message box uses the fixed caption
 * "Dorveto".
 */
using System.IO;
using System.Windows;
using Dorveto.Presentation.Services;
using Microsoft.Win32;

namespace Dorveto.App.Services;

/// <summary>The view models' file pickers and message boxes, as Windows shows them.</summary>
public sealed class WpfDialogService : IDialogService
{
	public string? OpenFile(string title, string filter)
	{
		var dialog = new OpenFileDialog { Title = title, Filter = filter };
		return dialog.ShowDialog(Application.Current.MainWindow) == true ? dialog.FileName : null;
	}

	public IReadOnlyList<string> OpenFiles(string title, string filter)
	{
		var dialog = new OpenFileDialog { Title = title, Filter = filter, Multiselect = true };
		return dialog.ShowDialog(Application.Current.MainWindow) == true ? dialog.FileNames : [];
	}

	public string? SaveFile(string title, string filter, string? suggested = null)
	{
		// The suggested path is split in two: its file name fills the name box, and its folder
		// becomes the start folder only if that folder exists. A null suggestion, or one with no
		// folder, leaves the dialog's own start folder.
		var dialog = new SaveFileDialog { Title = title, Filter = filter, FileName = Path.GetFileName(suggested ?? "") };
		if (Path.GetDirectoryName(suggested) is { Length: > 0 } folder && Directory.Exists(folder))
			dialog.InitialDirectory = folder;
		return dialog.ShowDialog(Application.Current.MainWindow) == true ? dialog.FileName : null;
	}

	public string? PickFolder(string title)
	{
		var dialog = new OpenFolderDialog { Title = title };
		return dialog.ShowDialog(Application.Current.MainWindow) == true ? dialog.FolderName : null;
	}

	public void ShowInfo(string message) =>
		MessageBox.Show(Application.Current.MainWindow, message, "Dorveto", MessageBoxButton.OK, MessageBoxImage.Information);

	public void ShowError(string message) =>
		MessageBox.Show(Application.Current.MainWindow, message, "Dorveto", MessageBoxButton.OK, MessageBoxImage.Error);

	/// <summary>
	/// Returns true only for Yes; any other answer gives false.
	/// </summary>
	public bool Confirm(string message) =>
		MessageBox.Show(Application.Current.MainWindow, message, "Dorveto", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
}
