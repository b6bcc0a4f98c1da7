namespace Dorveto.Features.Migration;

/// <summary>Knobs layered on top of the device profiles.</summary>
public sealed record MigrationOptions(bool RemoveDiskSectionsWhenTargetHasNoDisk = true);

/// <summary>Everything one migration needs: both ends and the confirmed mapping.</summary>
public sealed record MigrationRequest(
    SourceProfile Source,
    TargetProfile Target,
    InterfaceMapping Mapping,
    MigrationOptions? Options = null)
{
    /// <summary><see cref="Options"/>, or the defaults when none were supplied.</summary>
    public MigrationOptions EffectiveOptions => Options ?? new MigrationOptions();
}
