using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Dorveto.App.Services;
using Dorveto.App.Views;
using Dorveto.Features.Migration;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;
using Dorveto.Presentation.ViewModels;
using Dorveto.Presentation.ViewModels.Toolbox;

namespace Dorveto.App;

/// <summary>
/// The composition root.  Everything is constructed here and injected into
/// the main view model.
/// </summary>
public partial class App : Application
{
	private MainViewModel _main = null!;

	protected override void OnStartup(StartupEventArgs e)
	{
		base.OnStartup(e);
		DispatcherUnhandledException += OnUnhandled;
		// This handler cannot prevent termination; it only records the exception, and the object
		// is logged only when it is an Exception.
		AppDomain.CurrentDomain.UnhandledException += (_, args) =>
		{
			if (args.ExceptionObject is Exception ex)
			{
				LocalLog.Error(ex, "domain");
			}
		};
		TaskScheduler.UnobservedTaskException += (_, args) =>
		{
			LocalLog.Error(args.Exception, "task");
			// Marking the exception observed keeps a faulted, never-awaited task from escalating
			// once the finalizer reports it; it is only logged, with no message box, since this
			// can fire off the UI thread.
			args.SetObserved();
		};
		// Async command failures reuse the same log-and-message path as dispatcher exceptions, so
		// a failing command never escapes unreported.
		AsyncRelayCommand.ErrorHandler = ex => Report(ex, "command");

		var dialogs = new WpfDialogService();
		var databases = new DatabaseProvider(DatabaseProvider.DefaultDirectory);
		// The database is loaded before the view model exists, because the view model receives it
		// in its constructor.
		var db = databases.Load();
		_main = new MainViewModel(
			db,
			databases,
			new SettingsStore(SettingsStore.DefaultPath),
			dialogs,
			new FlowDocumentReportPrinter(),
			new WpfShell());

		// The theme is applied once at startup and again on every change, so the persisted choice
		// takes effect before the window is shown.
		ApplyTheme(_main.Theme);
		_main.ThemeChanged += (_, _) => ApplyTheme(_main.Theme);

		// --page <Key> on the command line selects that page at startup.
		var pageArg = Array.IndexOf(e.Args, "--page");
		// The flag must be followed by a value; a trailing "--page" or an unknown key is ignored
		// and the default page stays selected.
		if (pageArg >= 0 && pageArg + 1 < e.Args.Length)
		{
			var page = _main.Pages.FirstOrDefault(p => p.Key == e.Args[pageArg + 1]);
			if (page is not null)
			{
				// Setting the page before the window exists means the first render already shows
				// it.
				_main.SelectedPage = page;
			}
		}

		var window = new MainWindow { DataContext = _main };
		MainWindow = window;
		window.Show();
	}

	/// <summary>
	/// Applies the chosen theme app-wide; anything other than Light or Dark
	/// follows the system theme.
	/// </summary>
	private static void ApplyTheme(ThemeChoice theme)
	{
		Application.Current.ThemeMode = theme switch
		{
			ThemeChoice.Light => ThemeMode.Light,
			ThemeChoice.Dark => ThemeMode.Dark,
			_ => ThemeMode.System,
		};
	}

	/// <summary>
	/// Last-resort capture: nothing may crash silently.  The full exception
	/// goes to the local log; the user gets the fixed friendly message.
	/// </summary>
	private void OnUnhandled(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
	{
		Report(e.Exception, "dispatcher");
		// Marking the exception handled keeps the application running after the friendly message
		// is shown; a failure before the main window exists ends the start, which has no window to
		// go on with.
		e.Handled = true;
		if (MainWindow is null) Shutdown(1);
	}

	private static void Report(Exception ex, string where)
	{
		LocalLog.Error(ex, where);
		// Before the main window exists the message has no owner.
		if (Current.MainWindow is { } owner)
			MessageBox.Show(owner, LocalLog.FriendlyMessage(ex), "Dorveto", MessageBoxButton.OK, MessageBoxImage.Warning);
		else
			MessageBox.Show(LocalLog.FriendlyMessage(ex), "Dorveto", MessageBoxButton.OK, MessageBoxImage.Warning);
	}
}

/// <summary>
/// Collapses an element whose bound value is null or an empty string;
/// <see cref="Invert"/> flips the result.
/// </summary>
public sealed class NullToVisibilityConverter : IValueConverter
{
	public bool Invert { get; set; }

	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		// An empty string counts as null, so a blank text collapses the element just like a
		// missing value.
		var isNull = value is null || value is "";
		// With Invert set, null gives Visible and any other value gives Collapsed.
		return isNull ^ Invert ? Visibility.Collapsed : Visibility.Visible;
	}

	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		=> throw new NotSupportedException();
}

/// <summary>
/// Shared severity colouring (error/warning/info).  One place, so panels and
/// detail panes never re-declare it.
/// </summary>
public sealed class SeverityToBrushConverter : IValueConverter
{
	/// <summary>
	/// Frozen brushes are immutable and shareable across threads and bindings, so one static
	/// instance serves every element.
	/// </summary>
	private static readonly Brush Error = Freeze(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xD1, 0x34, 0x38)));
	private static readonly Brush Warning = Freeze(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC2, 0x7C, 0x0E)));
	private static readonly Brush Info = Freeze(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x0F, 0x8A, 0x9A)));

	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		=> value is ItemSeverity severity
			? severity switch
			{
				ItemSeverity.Error or ItemSeverity.Failed => Error,
				ItemSeverity.Warning => Warning,
				_ => Info,
			}
			: Info;

	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		=> throw new NotSupportedException();

	internal static Brush Freeze(Brush b) { b.Freeze(); return b; }
}

/// <summary>
/// Backs a diff line's background tint.  Added/Removed keep the severity
/// hues at low alpha; Gap reads as a neutral summary row.  Anything else
/// stays transparent.
/// </summary>
public sealed class DiffKindToBrushConverter : IValueConverter
{
	/// <summary>
	/// Added and Removed use alpha 0x40 (about 25%) so the line text stays readable; Gap uses 0x18
	/// (about 9%) grey.
	/// </summary>
	private static readonly Brush Added = SeverityToBrushConverter.Freeze(new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x40, 0x22, 0xA0, 0x6B)));
	private static readonly Brush Removed = SeverityToBrushConverter.Freeze(new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x40, 0xD1, 0x34, 0x38)));
	private static readonly Brush Gap = SeverityToBrushConverter.Freeze(new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x18, 0x80, 0x80, 0x80)));

	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		=> value is not DiffLineKind kind
			? Brushes.Transparent
			: kind switch
			{
				DiffLineKind.Added => Added,
				DiffLineKind.Removed => Removed,
				DiffLineKind.Gap => Gap,
				_ => Brushes.Transparent,
			};

	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		=> throw new NotSupportedException();
}
