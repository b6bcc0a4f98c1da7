namespace Dorveto.Features.Migration;

/// <summary>A write that would land on a protected file, or on an existing one that may not be replaced.</summary>
public sealed class UnsafeOutputException(string message) : IOException(message);

/// <summary>Output naming and writing that never replaces an input.</summary>
public static class SafeOutput
{
    /// <summary>"core.conf" for target "FG-60F" gives "core_FG-60F.conf", beside the source or in <paramref name="directory"/>; no label gives "target".</summary>
    public static string SuggestName(string source, string? label, string? directory = null)
    {
        string safeLabel = string.Concat((label ?? "target").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        string extension = Path.GetExtension(source) is { Length: > 0 } e ? e : ".conf";
        return Path.Combine(directory ?? Path.GetDirectoryName(source) ?? "",
            $"{Path.GetFileNameWithoutExtension(source)}_{safeLabel}{extension}");
    }

    /// <summary>Writes <paramref name="bytes"/>; refuses any of <paramref name="protectedPaths"/>, and an existing file unless <paramref name="overwrite"/>.</summary>
    public static void Write(string path, byte[] bytes, IEnumerable<string> protectedPaths, bool overwrite = true)
    {
        string full = Path.GetFullPath(path);
        if (protectedPaths.Any(p => string.Equals(Path.GetFullPath(p), full, StringComparison.OrdinalIgnoreCase)))
            throw new UnsafeOutputException($"{full} is an input of this run and is never overwritten.");
        if (!overwrite && File.Exists(full))
            throw new UnsafeOutputException($"{full} already exists.");
        File.WriteAllBytes(full, bytes);
    }
}
