/*
 * Hosts the About page; its only code loads the layout declared in XAML.
 */
using System.Windows.Controls;

namespace Dorveto.App.Views;

public partial class AboutView : UserControl
{
	public AboutView()
	{
		InitializeComponent();
	}
}
