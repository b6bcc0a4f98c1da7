using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class UpgradeView : UserControl { public UpgradeView() { InitializeComponent(); } }
