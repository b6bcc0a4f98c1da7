using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class MigrationView : UserControl { public MigrationView() { InitializeComponent(); } }
