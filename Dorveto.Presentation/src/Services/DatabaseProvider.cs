using Dorveto.Core.Data;

namespace Dorveto.Presentation.Services;

/// <summary>
/// The model database in use: an imported copy of the three JSON files in <see cref="Directory"/>
/// wins over the one embedded in the program.
/// </summary>
public sealed class DatabaseProvider(string directory)
{
    private static readonly string[] Files = ["models.json", "fortios-releases.json", "upgrade-paths.json"];

    public string Directory { get; } = directory;

    public static string DefaultDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dorveto", "database");

    /// <summary>True while an imported copy is the database in use.</summary>
    public bool UsingImported { get; private set; }

    /// <summary>The imported copy when it loads; otherwise, broken or absent, the embedded database.</summary>
    public ModelDatabase Load()
    {
        UsingImported = false;
        if (Files.All(f => File.Exists(Path.Combine(Directory, f))))
        {
            try
            {
                var db = ModelDatabase.LoadFromDirectory(Directory);
                UsingImported = true;
                return db;
            }
            catch (Exception ex) when (ex is DatabaseException or IOException or UnauthorizedAccessException)
            {
                // A broken copy never stops the start; the embedded database serves instead.
            }
        }
        return ModelDatabase.LoadEmbedded();
    }

    /// <summary>Validates the picked models.json with its two sibling files, then copies the three in.</summary>
    public ModelDatabase Import(string modelsJsonPath)
    {
        string source = Path.GetDirectoryName(Path.GetFullPath(modelsJsonPath))!;
        ModelDatabase db;
        try
        {
            db = ModelDatabase.LoadFromDirectory(source);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new DatabaseException("The database files could not be read.", [ex.Message]);
        }
        System.IO.Directory.CreateDirectory(Directory);
        foreach (string file in Files)
            File.Copy(Path.Combine(source, file), Path.Combine(Directory, file), overwrite: true);
        UsingImported = true;
        return db;
    }

    /// <summary>Removes the imported copy and returns to the embedded database.</summary>
    public ModelDatabase Reset()
    {
        foreach (string file in Files)
            File.Delete(Path.Combine(Directory, file));
        return Load();
    }
}
