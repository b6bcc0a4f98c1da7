using System.Globalization;
using System.Resources;
using Dorveto.Presentation.Mvvm;

namespace Dorveto.Presentation.Localization;

/// <summary>The program's texts in the current culture (Italian by default, English the other).</summary>
public sealed class Loc : ObservableObject
{
    private static readonly ResourceManager Resources =
        new("Dorveto.Presentation.Localization.Strings", typeof(Loc).Assembly);

    private CultureInfo _culture = CultureInfo.GetCultureInfo("it-IT");

    public static Loc Instance { get; } = new();

    private Loc() { }

    /// <summary>A change raises PropertyChanged for the culture and for the indexer the views bind.</summary>
    public CultureInfo Culture
    {
        get => _culture;
        set
        {
            if (!Set(ref _culture, value)) return;
            OnPropertyChanged("Item[]");
        }
    }

    /// <summary>The view binding: <c>{Binding [Nav.About], Source={x:Static loc:Loc.Instance}}</c>.</summary>
    public string this[string key] => T(key);

    /// <summary>The text for <paramref name="key"/>; a missing key gives the key itself.</summary>
    public static string T(string key) => Resources.GetString(key, Instance._culture) ?? key;

    public static string F(string key, params object?[] args) => string.Format(Instance._culture, T(key), args);
}
