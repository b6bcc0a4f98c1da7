namespace Dorveto.Core.Config;

/// <summary>
/// Empty is separate so that an empty file can get its own diagnostic instead of a text-format one.
/// </summary>
public enum ConfigFileKind
{
    FortiOsText,
    BinaryOrEncrypted,
    Yaml, // would-be YAML: not FortiOS CLI text
    Empty,
}
