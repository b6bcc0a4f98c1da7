/*
 * Encrypts and decrypts a byte payload under a password. Encrypt lays out a file as magic bytes, a
 * version byte, a little-endian iteration count, a random salt and a random nonce, followed by the
 * 16-byte GCM tag and then the ciphertext. Decrypt reads those fields back and derives the same
 * key from the stored salt and count. The whole header is authenticated, so a changed count, salt
 * or nonce fails decryption just like a wrong password. Both paths zero the derived key and the
 * password bytes once they have been used.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Dorveto.Features.Toolbox.Anonymize;

/// <summary>
/// Password protection for anonymization maps: AES-256-GCM over the JSON, key from
/// PBKDF2-SHA256 (OWASP 2023 count). Self-describing so the count can rise later without
/// breaking old files.
/// </summary>
public static class MapProtector
{
    /// <summary>OWASP Password Storage Cheat Sheet (2023) guidance for PBKDF2-SHA256.</summary>
    public const int Iterations = 600_000;

    /// <summary>Below this a dictionary attack against the stored map is practical.</summary>
    public const int MinPasswordLength = 12;

    private static readonly byte[] Magic = "SWMAP"u8.ToArray();
    private const byte Version = 1;
    private const int SaltSize = 16, NonceSize = 12, TagSize = 16;
    /// <summary>
    /// 5 magic + 1 version + 4 count + 16 salt + 12 nonce = 38 bytes, so the tag sits at bytes
    /// 38–53 and the ciphertext starts at 54.
    /// </summary>
    private static readonly int HeaderSize = Magic.Length + 1 + 4 + SaltSize + NonceSize;

    public static byte[] Encrypt(ReadOnlySpan<byte> plaintext, string password, int iterations = Iterations)
    {
        ArgumentNullException.ThrowIfNull(password);
        if (password.Length < MinPasswordLength)
            throw new ArgumentException(
                $"Password must be at least {MinPasswordLength} characters.", nameof(password));
        if (iterations < 100_000) throw new ArgumentOutOfRangeException(nameof(iterations));

        // GCM ciphertext is exactly as long as the plaintext, so the size is fixed up front; an
        // empty plaintext gives a 54-byte file.
        var output = new byte[HeaderSize + TagSize + plaintext.Length];
        var span = output.AsSpan();
        Magic.CopyTo(span);
        span[Magic.Length] = Version;
        // The count is written so Decrypt uses the value this file was made with, not the current
        // constant.
        BinaryPrimitives.WriteInt32LittleEndian(span.Slice(Magic.Length + 1, 4), iterations);
        var salt = span.Slice(Magic.Length + 5, SaltSize);
        var nonce = span.Slice(Magic.Length + 5 + SaltSize, NonceSize);
        RandomNumberGenerator.Fill(salt);
        RandomNumberGenerator.Fill(nonce);

        var key = DeriveKey(password, salt, iterations);
        try
        {
            using var aes = new AesGcm(key, TagSize);
            // The header is passed as associated data: it stays readable but is covered by the
            // tag.
            aes.Encrypt(nonce, plaintext, span.Slice(HeaderSize + TagSize),
                span.Slice(HeaderSize, TagSize), span[..HeaderSize]);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
        return output;
    }

    public static byte[] Decrypt(ReadOnlySpan<byte> file, string password)
    {
        if (file.Length < HeaderSize + TagSize
            || !file[..Magic.Length].SequenceEqual(Magic) || file[Magic.Length] != Version)
            throw new InvalidDataException("Not a Dorveto anonymization map.");
        int iterations = BinaryPrimitives.ReadInt32LittleEndian(file.Slice(Magic.Length + 1, 4));
        // The lower bound matches Encrypt's minimum; the upper bound stops a crafted file from
        // forcing an extremely long derivation.
        if (iterations is < 100_000 or > 10_000_000)
            throw new InvalidDataException("Invalid key derivation parameters.");
        var salt = file.Slice(Magic.Length + 5, SaltSize);
        var nonce = file.Slice(Magic.Length + 5 + SaltSize, NonceSize);
        var tag = file.Slice(HeaderSize, TagSize);
        var ciphertext = file[(HeaderSize + TagSize)..];
        var plaintext = new byte[ciphertext.Length];
        var key = DeriveKey(password, salt, iterations);
        try
        {
            using var aes = new AesGcm(key, TagSize);
            // Throws AuthenticationTagMismatchException on a wrong password or tampering.
            aes.Decrypt(nonce, ciphertext, tag, plaintext, file[..HeaderSize]);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
        return plaintext;
    }

    private static byte[] DeriveKey(string password, ReadOnlySpan<byte> salt, int iterations)
    {
        var secret = Encoding.UTF8.GetBytes(password);
        try
        {
            // 32 bytes of output gives the 256-bit AES key.
            return Rfc2898DeriveBytes.Pbkdf2(secret, salt, iterations, HashAlgorithmName.SHA256, 32);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(secret);
        }
    }
}
