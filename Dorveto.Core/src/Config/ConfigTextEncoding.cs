/*
 * Tells which decoding produced config text: UTF-8, or the Latin-1 fallback.
 */
namespace Dorveto.Core.Config;

public enum ConfigTextEncoding
{
    Utf8,
    Latin1Fallback,
}
