using System.Text;

namespace Dorveto.Core.Config;

/// <summary>Text decoded from config bytes, with the codec that produced it.</summary>
/// <param name="Text">The decoded text.</param>
/// <param name="Encoding"><see cref="ConfigTextEncoding.Utf8"/> if the bytes were valid UTF-8, else <see cref="ConfigTextEncoding.Latin1Fallback"/>.</param>
/// <param name="HasBom">The input began with a UTF-8 byte-order mark (stripped from Text).</param>
/// <param name="LooksBinary">The head sample was binary-shaped: NUL present or &gt;1 % control bytes.</param>
public sealed record ConfigText(
    string Text,
    ConfigTextEncoding Encoding,
    bool HasBom,
    bool LooksBinary)
{
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>Decodes raw bytes: UTF-8 first, Latin-1 fallback - never throws.</summary>
    public static ConfigText Decode(ReadOnlySpan<byte> bytes)
    {
        // Only the UTF-8 mark is recognised; a UTF-16 mark stays in the body and is decoded as
        // ordinary bytes.
        bool bom = bytes.StartsWith(new byte[] { 0xEF, 0xBB, 0xBF });
        ReadOnlySpan<byte> body = bom ? bytes[3..] : bytes;
        // The binary check runs on the body after the mark is stripped, and its result is only
        // reported, never used to stop decoding.
        bool looksBinary = LooksLikeBinary(body);

        try
        {
            // The strict decoder throws on invalid bytes instead of substituting U+FFFD, which is
            // what lets the Latin-1 fallback trigger.
            return new ConfigText(StrictUtf8.GetString(body), ConfigTextEncoding.Utf8, bom, looksBinary);
        }
        catch (DecoderFallbackException)
        {
            // Not UTF-8. Latin-1 round-trips every byte.
            return new ConfigText(System.Text.Encoding.Latin1.GetString(body), ConfigTextEncoding.Latin1Fallback, bom, looksBinary);
        }
    }

    /// <summary>
    /// Encodes text back to bytes with the codec it was decoded with,
    /// restoring the byte-order mark if the input had one.
    /// </summary>
    public byte[] Encode(string text)
    {
        // The strict encoder throws if the text holds a lone surrogate; Latin-1 writes characters
        // outside its range as '?'.
        Encoding codec = Encoding == ConfigTextEncoding.Utf8 ? StrictUtf8 : System.Text.Encoding.Latin1;
        byte[] body = codec.GetBytes(text);

        if (!HasBom) return body;

        var withBom = new byte[body.Length + 3];
        withBom[0] = 0xEF; withBom[1] = 0xBB; withBom[2] = 0xBF;
        body.CopyTo(withBom, 3);
        return withBom;
    }

    // Config is text. A trace, core dump, or capture decodes as UTF-8 too but
    // would lex into garbage statements - so refuse it up front.
    private static bool LooksLikeBinary(ReadOnlySpan<byte> bytes)
    {
        // Bounded work: only the first 64 KiB are sampled.
        ReadOnlySpan<byte> sample = bytes[..Math.Min(bytes.Length, 65536)];
        // Empty input counts as text, not binary.
        if (sample.IsEmpty) return false;

        int suspicious = 0;
        foreach (byte b in sample)
        {
            if (b == 0x00) return true;
            // Tab, LF and CR are normal in text; every other C0 control byte counts against the
            // sample.
            if (b < 0x20 && b is not (0x09 or 0x0A or 0x0D)) suspicious++;
        }

        // The threshold is more than 1 %: a 1000-byte sample with 10 control bytes passes, with 11
        // it is binary.
        return suspicious * 100 > sample.Length;
    }
}
