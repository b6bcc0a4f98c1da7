using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class ExportView : UserControl { public ExportView() { InitializeComponent(); } }
