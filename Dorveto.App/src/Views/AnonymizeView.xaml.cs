using System.Windows;
using System.Windows.Controls;
using Dorveto.Presentation.ViewModels.Toolbox;

namespace Dorveto.App.Views;

public partial class AnonymizeView : UserControl
{
	public AnonymizeView()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Neither passphrase is bindable (never a string property, anywhere) — they
	/// are handed to the VM here, by direct call, only ever local and transient.
	/// </summary>
	private void OnPasswordChanged(object sender, RoutedEventArgs e)
	{
		if (DataContext is AnonymizeViewModel vm)
		{
			// Both boxes are read on every change, so the view model always sees the current pair
			// whichever box changed.
			vm.SetPassword(Password.Password, PasswordConfirm.Password);
		}
	}

	private void OnRestorePasswordChanged(object sender, RoutedEventArgs e)
	{
		if (DataContext is AnonymizeViewModel vm)
		{
			// Restoring takes a single passphrase, so it is passed as both values; this way a
			// confirmation check cannot fail on restore.
			vm.SetPassword(RestorePassword.Password, RestorePassword.Password);
		}
	}
}
