using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class VpnView : UserControl { public VpnView() { InitializeComponent(); } }
