using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class AuditView : UserControl { public AuditView() { InitializeComponent(); } }
