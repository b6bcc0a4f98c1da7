using System.Windows;

namespace Dorveto.App;

/// <summary>
/// The main window; its content is bound to the main view model.
/// </summary>
public partial class MainWindow : Window
{
	public MainWindow()
	{
		InitializeComponent();
		// Runs after InitializeComponent so the sizes declared in XAML are already set when they
		// are clamped.
		FitToWorkArea();
	}

	/// <summary>
	/// The window's declared size can exceed the monitor's work area.
	/// Bounding the minimum and current size to the work area keeps the
	/// whole window visible.
	/// </summary>
	private void FitToWorkArea()
	{
		var work = SystemParameters.WorkArea;
		// The minimum is clamped too; otherwise a MinWidth wider than the work area would force
		// the window past the screen edge.
		MinWidth = Math.Min(MinWidth, work.Width);
		MinHeight = Math.Min(MinHeight, work.Height);
		Width = Math.Min(Width, work.Width);
		Height = Math.Min(Height, work.Height);
	}
}
