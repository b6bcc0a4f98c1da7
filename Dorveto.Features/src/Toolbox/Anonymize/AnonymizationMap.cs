using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorveto.Features.Toolbox.Anonymize;

/// <summary>The persisted replay map: the ordered list of category-tagged aliases.</summary>
public sealed record AnonymizationMap(int SchemaVersion, IReadOnlyList<MapEntry> Entries)
{
    #region Public methods

    /// <summary>Serializes to JSON file bytes.</summary>
    public byte[] ToJsonBytes() =>
        JsonSerializer.SerializeToUtf8Bytes(this, AnonymizeJson.Default.AnonymizationMap);

    /// <summary>Deserializes from JSON bytes.</summary>
    public static AnonymizationMap FromJsonBytes(ReadOnlySpan<byte> json) =>
        JsonSerializer.Deserialize(json, AnonymizeJson.Default.AnonymizationMap)
        ?? throw new InvalidDataException("Empty map.");

    #endregion Public methods
}
