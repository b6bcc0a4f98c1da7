using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class CompareView : UserControl { public CompareView() { InitializeComponent(); } }
