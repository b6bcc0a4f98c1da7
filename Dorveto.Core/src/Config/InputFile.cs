using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dorveto.Core.Config;

/// <summary>An input file larger than the read limit.</summary>
/// <remarks>
/// An <see cref="System.IO.IOException"/> subtype so callers that catch
/// <see cref="System.IO.IOException"/> still treat it as a read failure.
/// </remarks>
/// <param name="filePath">The offending file.</param>
/// <param name="size">Its size in bytes.</param>
/// <param name="limit">The limit it exceeds, in bytes.</param>
public sealed class InputTooLargeException(string filePath, long size, long limit)
    : IOException($"{filePath} is {size:N0} bytes; the limit is {limit:N0} bytes.")
{
    /// <summary>The offending file.</summary>
    public string FilePath { get; } = filePath;

    /// <summary>Its size in bytes.</summary>
    public long Size { get; } = size;

    /// <summary>The limit it exceeds, in bytes.</summary>
    public long Limit { get; } = limit;
}

/// <summary>Input-size policy for filesystem reads.</summary>
public static class InputFile
{
    /// <summary>Default limit for the config reader: 256 MiB.</summary>
    public const long MaxConfigBytes = 256L << 20;

    /// <summary>Default limit for the readers that load whole small files: 64 MiB.</summary>
    public const long MaxSmallFileBytes = 64L << 20;

    /// <summary>Reads a file's bytes, refusing anything over <paramref name="limit"/>.</summary>
    public static byte[] ReadAllBytes(string path, long limit = MaxConfigBytes)
    {
        // The size is checked before reading and the file can change in between, so the limit
        // applies to its length at the time of the check.
        Check(path, limit);
        // Raw bytes are returned so ConfigText.Decode can choose the encoding.
        return File.ReadAllBytes(path);
    }

    /// <inheritdoc cref="ReadAllBytes" />
    public static async Task<byte[]> ReadAllBytesAsync(
        string path,
        long limit = MaxConfigBytes,
        CancellationToken ct = default)
    {
        Check(path, limit);
        return await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false);
    }

    /// <summary>Reads a file's text, refusing anything over <paramref name="limit"/>.</summary>
    public static string ReadAllText(string path, long limit = MaxSmallFileBytes)
    {
        Check(path, limit);
        // ReadAllText detects the encoding itself, unlike the byte path, and its limit counts
        // bytes, not characters.
        return File.ReadAllText(path);
    }

    /// <inheritdoc cref="ReadAllText(string, long)" />
    public static async Task<string> ReadAllTextAsync(
        string path,
        long limit = MaxSmallFileBytes,
        CancellationToken ct = default)
    {
        Check(path, limit);
        return await File.ReadAllTextAsync(path, ct).ConfigureAwait(false);
    }

    // Throws InputTooLargeException when the file exceeds the limit.
    private static void Check(string path, long limit)
    {
        // A missing file makes FileInfo.Length throw FileNotFoundException here, before any read
        // is attempted.
        long size = new FileInfo(path).Length;
        // A file exactly at the limit is accepted; 256 MiB is 268,435,456 bytes.
        if (size > limit) throw new InputTooLargeException(path, size, limit);
    }
}
