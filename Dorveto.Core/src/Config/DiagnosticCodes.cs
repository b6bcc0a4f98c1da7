namespace Dorveto.Core.Config;

/// <summary>Diagnostic codes for FortiOS configuration text.</summary>
public static class DiagnosticCodes
{
    
    /// <summary>
    /// P codes report parse structure problems in single statements or blocks.
    /// </summary>
    public const string UnterminatedQuote = "SW-P001";
    
    public const string UnclosedBlock = "SW-P002";

    /// <summary>
    /// End with no open config block to close.
    /// </summary>
    public const string UnexpectedEnd = "SW-P003";

    /// <summary>
    /// Next with no open edit entry to close.
    /// </summary>
    public const string UnexpectedNext = "SW-P004";

    public const string EditOutsideConfig = "SW-P005";

    /// <summary>
    /// Reported for statements classified as Other.
    /// </summary>
    public const string UnknownStatement = "SW-P006";

    public const string FieldOutsideBlock = "SW-P007";

    /// <summary>Binary / ciphertext detected at a text-analysis entry point.</summary>
    public const string NotText = "SW-D001";

    /// <summary>YAML format beyond a basic admin-user list.</summary>
    public const string YamlFormat = "SW-D002";

    /// <summary>Required FortiOS preamble missing.</summary>
    public const string MissingHeader = "SW-D003";

    /// <summary>Save backup truncated or missing root "end".</summary>
    public const string PartialConfig = "SW-D004";

    /// <summary>Private data encryption key appears changed.</summary>
    public const string PrivateDataEncryption = "SW-D005";

    /// <summary>Multi-VDOM document structure.</summary>
    public const string MultiVdom = "SW-D006";

    /// <summary>FortiOS masks exported password values.</summary>
    public const string PasswordMasked = "SW-D007";

    /// <summary>Encrypted and obscured values verified unchanged.</summary>
    public const string EncryptedValues = "SW-D008";

    /// <summary>Latin-1 fallback decoding applied.</summary>
    public const string NonUtf8 = "SW-D009";

    /// <summary>Empty configuration file.</summary>
    public const string EmptyFile = "SW-D010";
}

/// <summary>Official Fortinet backup and private-data guidance links.</summary>
public static class Guidance
{
    /// <summary>
    /// Links are tied to one documentation release; check them when targeting other releases.
    /// </summary>
    public const string BackupAndRestore =
        "https://docs.fortinet.com/document/fortigate/7.6.8/administration-guide/702257/configuration-backups-and-reset";

    public const string MultiVdomBackup =
        "https://docs.fortinet.com/document/fortigate/7.6.8/administration-guide/87472/backing-up-and-restoring-configurations-in-multi-vdom-mode";

    public const string PrivateDataEncryptionCli =
        "https://docs.fortinet.com/document/fortigate/7.6.8/cli-reference/339914554/config-system-global";

    public const string PrivateDataEncryptionRandomKey =
        "https://docs.fortinet.com/document/fortigate/7.6.8/fortios-release-notes/191180/fortimanager-support-for-updated-fortios-private-data-encryption-key";

    public const string PrivateDataEncryptionRestore =
        "https://docs.fortinet.com/document/fortigate/7.6.8/fortios-release-notes/335540/fortigate-cannot-restore-configuration-file-after-private-data-encryption-is-re-enabled";
}
