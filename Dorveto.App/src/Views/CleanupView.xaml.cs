using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class CleanupView : UserControl { public CleanupView() { InitializeComponent(); } }
