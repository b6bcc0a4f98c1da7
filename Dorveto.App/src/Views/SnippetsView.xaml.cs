using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class SnippetsView : UserControl { public SnippetsView() { InitializeComponent(); } }
