using System.Windows;
using System.Windows.Controls;
using Dorveto.Presentation.ViewModels;

namespace Dorveto.App.Views;

/// <summary>
/// The Batch page's only code-behind: drag-drop onto the queue area, the one
/// thing XAML data binding cannot express.
/// </summary>
public partial class BatchView : UserControl
{
	public BatchView()
	{
		InitializeComponent();
	}

	private void OnDragOver(object sender, DragEventArgs e)
	{
		// Only file drops are accepted; any other payload shows the no-drop cursor.
		e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		e.Handled = true;
	}

	private void OnFilesDrop(object sender, DragEventArgs e)
	{
		// A drop with no file list, or with a different DataContext, is ignored silently.
		if (DataContext is BatchViewModel vm && e.Data.GetData(DataFormats.FileDrop) is string[] paths)
		{
			vm.AddDroppedFiles(paths);
		}
	}
}
