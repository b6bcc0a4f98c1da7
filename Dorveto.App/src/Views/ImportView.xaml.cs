using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class ImportView : UserControl { public ImportView() { InitializeComponent(); } }
