using System.Globalization;
using System.Windows.Data;
using Dorveto.Presentation.Localization;

namespace Dorveto.App;

/// <summary>
/// Shows a text key bound from a view model in the current language. The second value is
/// Loc.Instance.Culture, bound only so that a language switch renders the text again.
/// </summary>
public sealed class LocKeyConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		=> values.Length > 0 && values[0] is string key ? Loc.T(key) : "";

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		=> throw new NotSupportedException();
}
