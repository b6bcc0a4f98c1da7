using System.IO;
using System.Windows;
using System.Windows.Controls;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.ViewModels;

namespace Dorveto.App.Views;

/// <summary>
/// The wizard's only code-behind: on the Load step the source part and the target are drop zones.
/// The first dropped path is loaded; I/O and access failures go to the shared command error handler.
/// </summary>
public partial class MigrationView : UserControl
{
	public MigrationView()
	{
		InitializeComponent();
	}

	private void OnDragOver(object sender, DragEventArgs e)
	{
		e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		e.Handled = true;
	}

	private void OnSourceDrop(object sender, DragEventArgs e) => LoadDrop(e, false);

	private void OnTargetDrop(object sender, DragEventArgs e) => LoadDrop(e, true);

	// async void, as an event handler's work: exceptions must be caught here or they reach the dispatcher handler.
	private async void LoadDrop(DragEventArgs e, bool asTarget)
	{
		// A drop with no file list is ignored; any further dropped paths are ignored too.
		if (DataContext is not MigrationWizardViewModel vm || e.Data.GetData(DataFormats.FileDrop) is not string[] { Length: > 0 } paths)
		{
			return;
		}

		try
		{
			await vm.DropFileAsync(paths[0], asTarget);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			AsyncRelayCommand.ErrorHandler?.Invoke(ex);
		}
	}
}
