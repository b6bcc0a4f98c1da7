using System.IO;
using System.Windows;
using System.Windows.Controls;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.ViewModels.Toolbox;

namespace Dorveto.App.Views;

/// <summary>
/// A config slot's only code-behind: the slot is a drop zone.  Dropping a file
/// here loads the first dropped path straight into the slot, not via a dialog.
/// I/O and access failures go to the shared command error handler.
/// </summary>
public partial class ConfigSlotView : UserControl
{
	public ConfigSlotView()
	{
		InitializeComponent();
	}

	private void OnDragOver(object sender, DragEventArgs e)
	{
		e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		e.Handled = true;
	}

	/// <summary>
	/// async void is needed for an event handler, so exceptions must be caught here or they would
	/// reach the dispatcher handler.
	/// </summary>
	private async void OnDrop(object sender, DragEventArgs e)
	{
		// Empty file lists are rejected here, so the index below always has an element; any
		// further dropped paths are ignored.
		if (DataContext is not ConfigSlotViewModel vm || e.Data.GetData(DataFormats.FileDrop) is not string[] { Length: > 0 } paths)
		{
			return;
		}

		try
		{
			await vm.LoadAsync(paths[0]);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			// Only I/O and access errors are routed to the shared handler; other exception types
			// propagate to the dispatcher's last-resort handler.
			AsyncRelayCommand.ErrorHandler?.Invoke(ex);
		}
	}
}
