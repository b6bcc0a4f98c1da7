using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Dorveto.Presentation.Services;

/// <summary>Non-portable user preferences, kept separately from the portable model database.</summary>
public sealed class AppSettings
{
    /// <summary>
    /// This default applies only on first run or when the stored settings are unreadable.
    /// </summary>
    public string Language { get; set; } = "it-IT";
    public ThemeChoice Theme { get; set; }
    /// <summary>Turning this on changes what the app may do on the network (live firewall
    /// contact), so it is off by default and is only ever set by the user, through the UI.</summary>
    public bool LanFeatureEnabled { get; set; }
    /// <summary>Certificate fingerprints the user has confirmed, keyed "HOST:PORT".</summary>
    public Dictionary<string, string> LanConfirmedCertificates { get; set; } = new();
}

/// <summary>Reads and writes <see cref="AppSettings"/> at <c>%APPDATA%\Dorveto\settings.json</c>.</summary>
public sealed class SettingsStore
{
    /// <summary>
    /// The enum converter stores ThemeChoice by name rather than by number.
    /// </summary>
    private static readonly SettingsJson Json = new(new JsonSerializerOptions
    {
        WriteIndented = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter<ThemeChoice>() },
    });
    private readonly string _path;

    public SettingsStore(string path) => _path = path;

    public static string DefaultPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dorveto", "settings.json");

    public AppSettings Load()
    {
        try
        {
            // A file whose content deserializes to null, such as the literal null, also falls back
            // to defaults.
            return File.Exists(_path)
                ? JsonSerializer.Deserialize(File.ReadAllText(_path), Json.AppSettings) ?? new AppSettings()
                : new AppSettings();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return new AppSettings();   // unreadable settings are non-fatal — defaults apply
        }
    }

    public void Save(AppSettings settings)
    {
        try
        {
            // The folder is created on every save, so the first save works even if the directory
            // does not yet exist.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // This overwrites the whole file.
            File.WriteAllText(_path, JsonSerializer.Serialize(settings, Json.AppSettings));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Not being able to persist a preference must not break the run.
        }
    }
}
