using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Dorveto.Core.Data;

/// <summary>
/// FortiOS three-part version (MAJOR.MINOR.PATCH). Branch is MAJOR.MINOR.
/// Parsing is deliberately narrow: exactly three dot-separated numeric
/// groups, each 1-3 ASCII digits.
/// </summary>
public readonly record struct FortiOsVersion(int Major, int Minor, int Patch) : IComparable<FortiOsVersion>
{
    /// <summary>The release branch, e.g. 7.6.</summary>
    public string Branch => $"{Major}.{Minor}";

    /// <summary>
    /// Tuple comparison orders by Major, then Minor, then Patch, numerically.
    /// </summary>
    public int CompareTo(FortiOsVersion other) =>
        (Major, Minor, Patch).CompareTo((other.Major, other.Minor, other.Patch));

    public static bool operator <(FortiOsVersion a, FortiOsVersion b) => a.CompareTo(b) < 0;
    public static bool operator >(FortiOsVersion a, FortiOsVersion b) => a.CompareTo(b) > 0;
    public static bool operator <=(FortiOsVersion a, FortiOsVersion b) => a.CompareTo(b) <= 0;
    public static bool operator >=(FortiOsVersion a, FortiOsVersion b) => a.CompareTo(b) >= 0;

    public override string ToString() => $"{Major}.{Minor}.{Patch}";

    public static FortiOsVersion Parse(string text) =>
        TryParse(text, out FortiOsVersion v)
            ? v : throw new FormatException($"'{text}' is not a FortiOS version (expected major.minor.patch).");

    public static bool TryParse([NotNullWhen(true)] string? text, out FortiOsVersion version)
    {
        version = default;
        string[]? parts = text?.Split('.');
        if (parts is not { Length: 3 })
            return false;
        if (!Number(parts[0], out int major)
            || !Number(parts[1], out int minor)
            || !Number(parts[2], out int patch))
            return false;
        version = new FortiOsVersion(major, minor, patch);
        return true;
    }

    /// <summary>
    /// Leading zeros pass, so "007" reads as 7 and "7.06.1" parses equal to 7.6.1. Values range 0
    /// to 999.
    /// </summary>
    internal static bool Number(string s, out int value)
    {
        // ASCII digits only, at most three; NumberStyles.None admits no
        // sign, separators, or whitespace.
        return int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value)
               && s.Length <= 3;
    }
}
