/*
 * Two enums that System.Text.Json writes and reads as the strings their attributes give, such as
 * "factory-default-backup", instead of numbers or member names.
 */
using System.Text.Json.Serialization;

namespace Dorveto.Core.Data;

[JsonConverter(typeof(JsonStringEnumConverter<VerificationStatus>))]
public enum VerificationStatus
{
    [JsonStringEnumMemberName("verified")]
    Verified,
    [JsonStringEnumMemberName("unverified")]
    Unverified,
}

[JsonConverter(typeof(JsonStringEnumConverter<SourceKind>))]
public enum SourceKind
{
    [JsonStringEnumMemberName("document")]
    Document,
    [JsonStringEnumMemberName("factory-default-backup")]
    FactoryDefaultBackup,
}
