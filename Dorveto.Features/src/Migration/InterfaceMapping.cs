using System.Text.Json;

namespace Dorveto.Features.Migration;

/// <summary>Source port to target port; a port with no entry, or a null one, is unmapped.</summary>
public sealed class InterfaceMapping
{
    private readonly Dictionary<string, string?> _entries = new(StringComparer.Ordinal);

    public string? this[string source]
    {
        get => _entries.GetValueOrDefault(source);
        set => _entries[source] = value;
    }

    public IReadOnlyDictionary<string, string?> Entries => _entries;

    /// <summary>Target ports that more than one source port maps to.</summary>
    public IEnumerable<string> DuplicateTargets() => _entries.Values.OfType<string>()
        .GroupBy(t => t, StringComparer.Ordinal).Where(g => g.Count() > 1).Select(g => g.Key);

    public MappingTemplate ToTemplate(string name, string? sourcePlatform, string targetLabel) =>
        new(name, sourcePlatform, targetLabel, _entries.Where(kv => kv.Value is not null)
            .ToDictionary(kv => kv.Key, kv => kv.Value!, StringComparer.Ordinal));

    /// <summary>The template's choice for each given source port; ports it does not name stay unmapped.</summary>
    public static InterfaceMapping FromTemplate(MappingTemplate template, IEnumerable<string> sourcePorts)
    {
        var mapping = new InterfaceMapping();
        foreach (string port in sourcePorts)
            mapping[port] = template.Map.GetValueOrDefault(port);
        return mapping;
    }
}

/// <summary>A saved port mapping, reusable across migrations of the same platforms.</summary>
public sealed record MappingTemplate(string Name, string? SourcePlatform, string TargetLabel, IReadOnlyDictionary<string, string> Map)
{
    public string ToJson() => JsonSerializer.Serialize(this, MappingTemplateJson.Default.MappingTemplate);

    /// <summary>Throws <see cref="JsonException"/> on malformed JSON and <see cref="InvalidDataException"/> on a template without a map.</summary>
    public static MappingTemplate FromJson(string json)
    {
        MappingTemplate? template = JsonSerializer.Deserialize(json, MappingTemplateJson.Default.MappingTemplate);
        return template is { Map: not null } ? template : throw new InvalidDataException("The template has no map.");
    }
}
