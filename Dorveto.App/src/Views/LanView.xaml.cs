using System.Windows;
using System.Windows.Controls;
using Dorveto.Presentation.ViewModels.Toolbox;

namespace Dorveto.App.Views;

public partial class LanView : UserControl
{
	private LanViewModel? _vm;

	public LanView()
	{
		InitializeComponent();
		DataContextChanged += (_, _) =>
		{
			if (_vm is not null) _vm.SecretsCleared -= OnSecretsCleared;
			_vm = DataContext as LanViewModel;
			if (_vm is not null) _vm.SecretsCleared += OnSecretsCleared;
		};
	}

	/// <summary>The secrets are never bound; they are handed to the view model on each change.</summary>
	private void OnSecretChanged(object sender, RoutedEventArgs e) => _vm?.SetSecrets(Token.Password, BackupPassword.Password);

	/// <summary>The view model dropped the secrets after an attempt or on disable, so the boxes are emptied too.</summary>
	private void OnSecretsCleared(object? sender, EventArgs e)
	{
		Token.Clear();
		BackupPassword.Clear();
	}
}
