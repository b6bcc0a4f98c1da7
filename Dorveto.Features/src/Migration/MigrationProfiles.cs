using Dorveto.Core.Config;
using Dorveto.Core.Data;

namespace Dorveto.Features.Migration;

/// <summary>Where the target's facts come from.</summary>
public enum TargetSource
{
    Backup,
    Database,
}

/// <summary>The source side of a migration: its inspection, parsed document and declared ports.</summary>
public sealed record SourceProfile(
    ConfigInspection Inspection,
    ConfigDocument Document,
    string? PlatformCode,
    string? Version,
    IReadOnlyList<DeclaredInterface> PhysicalInterfaces,
    IReadOnlyList<VirtualSwitch> VirtualSwitches)
{
    /// <summary>Profiles a FortiOS text inspection; one without a document cannot be migrated.</summary>
    public static SourceProfile From(ConfigInspection inspection)
    {
        ConfigDocument doc = inspection.Document
            ?? throw new ArgumentException("Only a parsed FortiOS configuration can be a source.", nameof(inspection));
        return new(inspection, doc, doc.Header?.PlatformCode, doc.Header?.Version,
            InterfaceInventory.Physical(doc), InterfaceInventory.VirtualSwitches(doc));
    }
}

/// <summary>The target side of a migration: its ports, disk and header, from a default backup or the database.</summary>
public sealed record TargetProfile(
    TargetSource Source,
    string? ModelId,
    string? PlatformCode,
    string? Version,
    IReadOnlyList<Statement> HeaderLines,
    IReadOnlyList<string> PhysicalInterfaces,
    bool InterfacesVerified,
    string? InterfacesNote,
    bool? HasDisk,
    bool HasDiskVerified,
    IReadOnlyList<VirtualSwitch> VirtualSwitches)
{
    /// <summary>
    /// The backup is the device's own word on its ports, switches and header; the disk comes from
    /// the chosen model, when there is one.
    /// </summary>
    public static TargetProfile FromDefaultBackup(ConfigInspection backup, FortiGateModel? model)
    {
        ConfigDocument doc = backup.Document
            ?? throw new ArgumentException("Only a parsed FortiOS configuration can be a target backup.", nameof(backup));
        return new(TargetSource.Backup, model?.Id, doc.Header?.PlatformCode, doc.Header?.Version,
            doc.Header?.Lines ?? [], [.. InterfaceInventory.Physical(doc).Select(i => i.Name)], true, null,
            model?.HasDisk.Value, model?.HasDisk.IsVerified == true, InterfaceInventory.VirtualSwitches(doc));
    }

    /// <summary>The database row of a model at a chosen firmware version; it carries no header.</summary>
    public static TargetProfile FromDatabase(FortiGateModel model, string version) => new(
        TargetSource.Database, model.Id, null, version, [],
        [.. (model.Interfaces.Value ?? []).Select(i => i.Name)], model.Interfaces.IsVerified, model.Interfaces.Note,
        model.HasDisk.Value, model.HasDisk.IsVerified,
        [.. (model.DefaultSwitches.Value ?? []).Select(s => new VirtualSwitch(s.Name, s.Members, 0))]);
}
