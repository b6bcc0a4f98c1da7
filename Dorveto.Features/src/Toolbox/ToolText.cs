using System.Collections;
using System.Globalization;
using System.Resources;

namespace Dorveto.Features.Toolbox;

public static class ToolText
{
    private static readonly ResourceManager Resources = new("Dorveto.Features.Resources.ToolboxMessages", typeof(ToolText).Assembly);

    /// <summary>
    ///   Returns the localized message for <paramref name="key"/>.
    ///   Falls back to the key itself when the resource is missing.
    /// </summary>
    public static string Get(string key, CultureInfo? culture = null) =>
        Resources.GetString(key, culture ?? CultureInfo.CurrentUICulture) ?? key;

    /// <summary>
    ///   Returns the localized message for <paramref name="key"/> with the specified arguments.
    ///   Uses string.Format after resolving the template.
    /// </summary>
    public static string Format(string key, IReadOnlyList<string> args, CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentUICulture;
        var template = Get(key, culture);
        // With no arguments the template comes back unformatted, so literal braces in it need no
        // escaping.
        return args.Count == 0 ? template : string.Format(culture, template, [.. args.Cast<object?>()]);
    }

    internal static IEnumerable<string> Keys()
    {
        // Only the invariant (neutral) resource set is read, without parent fallback, so the keys
        // listed are the ones defined in the base resources.
        var rs = Resources.GetResourceSet(CultureInfo.InvariantCulture, createIfNotExists: true, tryParents: false)!;
        foreach (DictionaryEntry e in rs)
            yield return (string)e.Key;
    }
}
