/*
 * Three offline toolbox tabs, each working from one or two loaded config slots. The VPN tab
 * rebuilds its tunnel table and its cross-config checks from scratch whenever either slot or the
 * UI language changes. The Anonymize tab reruns anonymization in the background on each config
 * change or switch flip, keeps only the newest run's result through a version counter, and allows
 * saving the anonymized output only after the encrypted map for that same result has been saved.
 * Restoring reads and decrypts a map file and applies it to a separately loaded anonymized file.
 * The Snippets tab collects form fields, builds the input record for the selected kind on
 * Generate, and shows the script only when generation succeeded.
 */
using System.IO;
using System.Security.Cryptography;
using Dorveto.Core.Config;
using Dorveto.Features.Toolbox.Anonymize;
using Dorveto.Features.Toolbox.Snippets;
using Dorveto.Features.Toolbox.Vpn;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>
/// "What differs between two configs?" — the VPN tab. The local config's IPsec tunnels are
/// tabled, unset values shown as Default, and — when both configs are loaded — the paired
/// tunnels are compared (Match / Mismatch / Unknown).
/// </summary>
public sealed class VpnViewModel : ObservableObject
{
    /// <summary>
    /// Only the local slot feeds Rows; the remote slot matters only for the pairwise checks.
    /// </summary>
    public ConfigSlotViewModel Local { get; }
    public ConfigSlotViewModel Remote { get; }
    /// <summary>
    /// Holds each local tunnel's phase-1 row, marked "1", followed by its phase-2 rows, marked "2";
    /// the summary counts tunnels by that marker.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<VpnRow> Rows { get; } = [];
    public System.Collections.ObjectModel.ObservableCollection<VpnCheckRow> Checks { get; } = [];

    /// <summary>
    /// Has no notifying setter, so Refresh raises the change by hand after assigning it.
    /// </summary>
    public string Summary { get; private set; } = "";

    public VpnViewModel(IDialogService dialogs)
    {
        Local = new ConfigSlotViewModel(dialogs, "Vpn.PickLocal");
        Remote = new ConfigSlotViewModel(dialogs, "Vpn.PickRemote");
        // Rows and checks hold already-localized text such as the Default label, so a language
        // change must rebuild them just like a slot change.
        Local.Changed += (_, _) => Refresh();
        Remote.Changed += (_, _) => Refresh();
        Loc.Instance.PropertyChanged += (_, _) => Refresh();
    }

    /// <summary>Rebuild the tables and the summary.</summary>
    public void Refresh()
    {
        // Both tables are emptied first, so every call rebuilds them completely and the counts
        // below see only this call's rows.
        Rows.Clear();
        Checks.Clear();
        var notSet = Loc.T("Vpn.Default");
        // A null value shows the localized Default text, so a tunnel without an explicit proposal
        // reads as Default rather than blank.
        string OrDefault(string? value) => value ?? notSet;
        if (Local.IsLoaded)
            foreach (var tunnel in IpsecSummary.Tunnels(Local.Document!))
            {
                // The tunnel name fills both the tunnel and the item columns on a phase-1 row. The
                // endpoint falls back from the remote gateway to the tunnel type to "?". For
                // example, interface wan1 with no gateway and type dynamic gives "wan1 → dynamic".
                Rows.Add(new VpnRow(tunnel.Vdom, tunnel.Name, "1", tunnel.Name,
                    tunnel.Interface + " → " + (tunnel.RemoteGateway ?? tunnel.Type ?? "?"),
                    OrDefault(tunnel.Proposal), OrDefault(tunnel.DhGroups), OrDefault(tunnel.KeyLife),
                    "IKEv" + (tunnel.IkeVersion ?? "?")));
                foreach (var phase2 in tunnel.Phase2)
                    Rows.Add(new VpnRow(tunnel.Vdom, tunnel.Name, "2", phase2.Name,
                        phase2.Source + " → " + phase2.Destination,
                        OrDefault(phase2.Proposal), OrDefault(phase2.DhGroups),
                        OrDefault(phase2.KeyLifeSeconds), "PFS " + OrDefault(phase2.Pfs)));
            }

        // Comparison needs both documents. With only the remote slot loaded, the else branch still
        // asks the user to load first.
        if (Local.IsLoaded && Remote.IsLoaded)
        {
            var pairs = IpsecSummary.Pair(Local.Document!, Remote.Document!);
            foreach (var (local, remote) in pairs)
            foreach (var check in IpsecSummary.Compare(local, remote).Checks)
            {
                // Mismatch counts as an error and Unknown as a warning; any other result,
                // including Match, is informational.
                var severity = check.Result switch
                {
                    VpnCheckResult.Mismatch => ItemSeverity.Error,
                    VpnCheckResult.Unknown => ItemSeverity.Warning,
                    _ => ItemSeverity.Info,
                };
                // The pair label joins both tunnel names. The result label key is built from the
                // enum name, so the Mismatch result looks up "Vpn.Result.Mismatch".
                Checks.Add(new VpnCheckRow($"{local.Name} ↔ {remote.Name}", check.Parameter,
                    check.Local ?? notSet, check.Remote ?? notSet, check.Result, severity,
                    Loc.T("Vpn.Result." + check.Result)));
            }

            // The counts come from Checks, which the start of this call cleared. For example, two
            // pairs with one mismatching and one unknown parameter give the pair summary with 2, 1
            // and 1.
            Summary = pairs.Count == 0
                ? Loc.T("Vpn.NoPairs")
                : Loc.F("Vpn.PairSummary", pairs.Count,
                    Checks.Count(c => c.Result == VpnCheckResult.Mismatch),
                    Checks.Count(c => c.Result == VpnCheckResult.Unknown));
        }
        else
        {
            // With only the local config loaded, the summary counts phase-1 rows, which means one
            // per tunnel.
            Summary = Local.IsLoaded
                ? Loc.F("Vpn.TunnelCount", Rows.Count(r => r.Phase == "1"))
                : Loc.T("Vpn.LoadFirst");
        }

        OnPropertyChanged(nameof(Summary));
    }
}

/// <summary>
/// "What is anonymous here?" — the Anonymize tab. Shows the pseudonymized document and the
/// what-was-replaced counts live, saves the result once the password-protected map is saved,
/// and restores an anonymized file with that map.
/// </summary>
public sealed class AnonymizeViewModel : ObservableObject
{
    /// <summary>
    /// The filter text for the map save and open dialogs.
    /// </summary>
    public const string MapFilter = "Dorveto map (*.swmap)|*.swmap";

    private readonly IDialogService _dialogs;
    /// <summary>
    /// Each RunAsync takes the next number; a run whose number is no longer current throws its
    /// result away.
    /// </summary>
    private int _version;
    /// <summary>
    /// Null before the first run and whenever no config is loaded; Preview, Stats and both save
    /// commands read it.
    /// </summary>
    private AnonymizeResult? _result;
    private bool _privateIps;
    private bool _hostnames = true, _users = true, _comments = true, _emails = true;
    private string _password = "", _passwordConfirm = "";
    private string? _mapPath;
    /// <summary>
    /// True only once the map for the current _result has been saved; SaveOutputCommand depends on
    /// it.
    /// </summary>
    private bool _mapSaved;

    public ConfigSlotViewModel Config { get; }
    public ConfigSlotViewModel RestoreSource { get; }
    public RelayCommand SaveOutputCommand { get; }
    public RelayCommand SaveMapCommand { get; }
    public RelayCommand BrowseMapCommand { get; }
    public RelayCommand RestoreCommand { get; }

    // The switches reanonymize as you flip them; IPs default off.
    public bool PrivateIps
    {
        get => _privateIps;
        // Only a real change (Set returns true) starts a rerun; the run is not awaited on purpose
        // because RunAsync guards itself with the version counter.
        set { if (Set(ref _privateIps, value)) ToolOutput.Run(RunAsync); }
    }

    public bool Hostnames
    {
        get => _hostnames;
        set { if (Set(ref _hostnames, value)) ToolOutput.Run(RunAsync); }
    }

    public bool Users
    {
        get => _users;
        set { if (Set(ref _users, value)) ToolOutput.Run(RunAsync); }
    }

    public bool Comments
    {
        get => _comments;
        set { if (Set(ref _comments, value)) ToolOutput.Run(RunAsync); }
    }

    public bool Emails
    {
        get => _emails;
        set { if (Set(ref _emails, value)) ToolOutput.Run(RunAsync); }
    }

    public string? MapPath
    {
        get => _mapPath;
        // The private setter raises the restore command's state because a restore needs a map
        // path.
        private set { if (Set(ref _mapPath, value)) RestoreCommand.RaiseCanExecuteChanged(); }
    }

    /// <summary>
    /// The pseudonymized document for the preview — capped at 400 lines.
    /// </summary>
    public string Preview => _result is null
        ? ""
        : string.Join('\n', _result.Text.Split('\n').Take(400));

    /// <summary>
    /// Public and private IP counts are added into one figure. The text is recomputed on every
    /// read, and the constructor raises it again on language changes.
    /// </summary>
    public string Stats => _result is null
        ? Loc.T("Anonymize.LoadFirst")
        : Loc.F("Anonymize.Stats", _result.Count(AnonCategory.PublicIp) + _result.Count(AnonCategory.PrivateIp),
            _result.Count(AnonCategory.Hostname), _result.Count(AnonCategory.Comment),
            _result.Count(AnonCategory.User), _result.Count(AnonCategory.Email),
            _result.Count(AnonCategory.Secret));

    public bool MapSaved
    {
        get => _mapSaved;
        private set { if (Set(ref _mapSaved, value)) SaveOutputCommand.RaiseCanExecuteChanged(); }
    }

    /// <summary>
    /// Needs the minimum length and an identical confirmation before a map may be encrypted.
    /// </summary>
    public bool PasswordOk => _password.Length >= MapProtector.MinPasswordLength
                              && _password == _passwordConfirm;

    /// <summary>
    /// The short-password message takes precedence, and a mismatch is reported only once the
    /// confirmation has text, so the hint stays quiet while the user is still typing it.
    /// </summary>
    public string PasswordHint => _password.Length == 0 ? ""
        : _password.Length < MapProtector.MinPasswordLength
            ? Loc.F("Anonymize.PasswordShort", MapProtector.MinPasswordLength)
            : _passwordConfirm.Length > 0 && _password != _passwordConfirm
                ? Loc.T("Anonymize.PasswordMismatch")
                : "";

    public AnonymizeViewModel(IDialogService dialogs)
    {
        _dialogs = dialogs;
        Config = new ConfigSlotViewModel(dialogs, "Anonymize.Pick");
        RestoreSource = new ConfigSlotViewModel(dialogs, "Anonymize.PickAnonymized");
        // A new or reloaded config starts a fresh run; the task is not awaited here.
        Config.Changed += (_, _) => ToolOutput.Run(RunAsync);

        // Output can be saved only after the map for this exact result exists, so an anonymized
        // file is never written without its map.
        SaveOutputCommand = new RelayCommand(SaveOutput, () => _result is not null && _mapSaved);
        SaveMapCommand = new RelayCommand(SaveMap, () => _result is not null && PasswordOk);

        // The map is its own pick (it can live anywhere); the anonymized file uses the shared
        // config slot.
        BrowseMapCommand = new RelayCommand(() =>
        {
            var path = _dialogs.OpenFile(Loc.T("Anonymize.PickMap"), MapFilter);
            if (path is not null) MapPath = path;
        });
        // A restore needs only a non-empty password, not PasswordOk, because decryption does not
        // use the confirmation.
        RestoreCommand = new RelayCommand(Restore,
            () => RestoreSource.IsLoaded && _mapPath is not null && _password.Length > 0);
        RestoreSource.Changed += (_, _) => RestoreCommand.RaiseCanExecuteChanged();
        Loc.Instance.PropertyChanged += (_, _) => OnPropertyChanged(nameof(Stats));
    }

    /// <summary>
    /// Passwords arrive through this method rather than through bound properties, so it raises
    /// every dependent property and both commands itself.
    /// </summary>
    public void SetPassword(string password, string confirm)
    {
        _password = password;
        _passwordConfirm = confirm;
        OnPropertyChanged(nameof(PasswordOk));
        OnPropertyChanged(nameof(PasswordHint));
        SaveMapCommand.RaiseCanExecuteChanged();
        RestoreCommand.RaiseCanExecuteChanged();
    }

    public async Task RunAsync()
    {
        // Resetting at once keeps the output from being saved while a newer run is still pending.
        MapSaved = false;
        var version = ++_version;
        AnonymizeResult? result = null;
        if (Config.IsLoaded)
        {
            // The document is parsed freshly on the calling thread, and only the anonymization
            // moves to a worker thread.
            var doc = Config.ParseFresh();
            var options = new AnonymizeOptions(_privateIps, _hostnames, _users, _comments, _emails);
            result = await Task.Run(() => Anonymizer.Anonymize(doc, options));
        }

        // If run 3 finishes after run 4 has started, run 3 returns here and leaves the preview and
        // result untouched.
        if (version != _version) return;
        _result = result;
        // A map saved while this run was working belongs to the earlier result.
        MapSaved = false;
        OnPropertyChanged(nameof(Preview));
        OnPropertyChanged(nameof(Stats));
        SaveMapCommand.RaiseCanExecuteChanged();
        SaveOutputCommand.RaiseCanExecuteChanged();
    }

    private void SaveMap()
    {
        // Repeats the command's CanExecute test in case the method is called directly.
        if (_result is null || !PasswordOk) return;
        // The result is captured before the dialog so that afterwards it can be compared with
        // whatever _result has become.
        var result = _result;
        // The map is serialized and encrypted with the current password before the save dialog
        // opens.
        var file = MapProtector.Encrypt(result.Map.ToJsonBytes(), _password);
        // A result that arrived while the map was being saved still needs its own map.
        if (ToolOutput.Save(_dialogs, "Anonymize.SaveMap", MapFilter,
            ToolOutput.Suggest(Config.Path, "map", ".swmap"), file, Config.Path))
            MapSaved = ReferenceEquals(result, _result);
    }

    private void SaveOutput()
    {
        // Saves the full anonymized text as UTF-8, not the 400-line preview, under a name
        // suggested from the config path.
        if (_result is null) return;
        ToolOutput.Save(_dialogs, "Anonymize.SaveOutput",
            MigrationWizardViewModel.ConfigFilter,
            ToolOutput.Suggest(Config.Path, "anonymized", ".conf"),
            ToolOutput.Utf8(_result.Text), Config.Path);
    }

    private void Restore()
    {
        if (!RestoreSource.IsLoaded || _mapPath is null) return;
        AnonymizationMap map;
        try
        {
            // Only the three listed exception types become the error dialog; any other failure
            // propagates.
            var bytes = InputFile.ReadAllBytes(_mapPath);
            map = AnonymizationMap.FromJsonBytes(MapProtector.Decrypt(bytes, _password));
        }
        // Wrong password, someone else's file, or one that is no map at all — one honest answer.
        catch (Exception ex) when (ex is CryptographicException or InvalidDataException
            or System.Text.Json.JsonException)
        {
            _dialogs.ShowError(Loc.T("Anonymize.MapFailed"));
            return;
        }

        // The anonymized file is parsed freshly and restored with the decrypted map. The map path
        // is passed to the save along with the source path.
        var restored = Anonymizer.Restore(RestoreSource.ParseFresh(), map);
        ToolOutput.Save(_dialogs, "Anonymize.SaveRestored",
            MigrationWizardViewModel.ConfigFilter,
            ToolOutput.Suggest(RestoreSource.Path, "restored", ".conf"),
            ToolOutput.Utf8(restored), RestoreSource.Path, _mapPath);
    }
}

/// <summary>
/// The Snippets tab. Plain fields, the FortiOS vocabulary, generation on demand, the result
/// shown as a reviewable CLI script to copy or save; never a write to the loaded config.
/// </summary>
public sealed class SnippetsViewModel : ObservableObject
{
    private readonly IDialogService _dialogs;
    private readonly IShell _shell;
    private SnippetKind _kind;
    private string _script = "";

    /// <summary>
    /// Lists every enum value; the Kind setter uses it to raise each Is property by name.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<SnippetKind> Kinds { get; } =
        System.Enum.GetValues<SnippetKind>();

    /// <summary>
    /// Name, Interface, IpCidr and Comment are shared by several snippet kinds, so their values
    /// persist when the kind changes.
    /// </summary>
    public string Name { get; set; } = "";
    public string Interface { get; set; } = "";
    public string VlanId { get; set; } = "";
    public string IpCidr { get; set; } = "";
    public string Vdom { get; set; } = "root";
    public string AllowAccess { get; set; } = "ping";
    public string Alias { get; set; } = "";

    public string SrcIntf { get; set; } = "";
    public string DstIntf { get; set; } = "";
    public string SrcAddr { get; set; } = "all";
    public string DstAddr { get; set; } = "all";
    public string Service { get; set; } = "";
    public string Action { get; set; } = "accept";
    public System.Collections.Generic.IReadOnlyList<string> Actions { get; } = ["accept", "deny"];
    public string Schedule { get; set; } = "always";
    public string LogTraffic { get; set; } = "all";
    public System.Collections.Generic.IReadOnlyList<string> LogOptions { get; } = ["all", "utm", "disable"];
    public string Comment { get; set; } = "";

    public string ExtIntf { get; set; } = "";
    public string ExtIp { get; set; } = "";
    public string MappedIp { get; set; } = "";
    public string Protocol { get; set; } = "tcp";
    public string ExtPort { get; set; } = "";
    public string MappedPort { get; set; } = "";

    public string Gateway { get; set; } = "";
    public string Distance { get; set; } = "10";

    /// <summary>
    /// Read only by the local-user snippet.
    /// </summary>
    public bool UserEnabled { get; set; } = true;

    public System.Collections.ObjectModel.ObservableCollection<string> Errors { get; } = [];

    public SnippetsViewModel(IDialogService dialogs, IShell shell)
    {
        _dialogs = dialogs;
        _shell = shell;
        GenerateCommand = new RelayCommand(Generate);
        CopyCommand = new RelayCommand(() => _shell.CopyText(Script), () => Script.Length > 0);
        // The suggested file name follows the kind, so Vip gives "dorveto-vip.txt".
        SaveCommand = new RelayCommand(() => ToolOutput.Save(_dialogs, "Tool.SaveScript",
            ToolOutput.ScriptFilter,
            "dorveto-" + _kind.ToString().ToLowerInvariant() + ".txt", ToolOutput.Utf8(Script)),
            () => Script.Length > 0);
    }

    public SnippetKind Kind
    {
        get => _kind;
        set
        {
            // Errors and the script are cleared so that output for the previous kind is never
            // shown under the new one. The raised names are "Is" plus the enum name, so each Is
            // property must match an enum member, as IsStaticRoute does.
            if (!Set(ref _kind, value)) return;
            Errors.Clear();
            Script = "";
            foreach (var kind in Kinds) OnPropertyChanged("Is" + kind);
        }
    }

    public bool IsVlan => _kind == SnippetKind.Vlan;
    public bool IsPolicy => _kind == SnippetKind.Policy;
    public bool IsVip => _kind == SnippetKind.Vip;
    public bool IsStaticRoute => _kind == SnippetKind.StaticRoute;
    public bool IsLocalUser => _kind == SnippetKind.LocalUser;

    /// <summary>
    /// Read only by the policy snippet.
    /// </summary>
    public bool Nat { get; set; }

    public RelayCommand GenerateCommand { get; }
    public RelayCommand CopyCommand { get; }
    public RelayCommand SaveCommand { get; }

    public string Script
    {
        get => _script;
        private set
        {
            if (!Set(ref _script, value)) return;
            CopyCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
        }
    }

    public void Generate()
    {
        // NumberStyles.None accepts digits only: "10" gives 10, while " 10", "-5" or an empty
        // field fall back, which here is always 0.
        static int Int(string? s, int fallback)
            => int.TryParse(s, System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;

        // The discard arm produces the local-user snippet for LocalUser and for any other value.
        var result = _kind switch
        {
            SnippetKind.Vlan => SnippetGenerator.Vlan(new VlanInput(Name.Trim(), Interface.Trim(), Int(VlanId, 0),
                IpCidr, Vdom.Trim(), AllowAccess, Optional(Alias), Role: "lan")),
            SnippetKind.Policy => SnippetGenerator.Policy(new PolicyInput(Name.Trim(), SrcIntf, DstIntf,
                SrcAddr, DstAddr, Service, Action, Nat, Schedule.Trim(), LogTraffic, Optional(Comment))),
            SnippetKind.Vip => SnippetGenerator.Vip(new VipInput(Name.Trim(), ExtIntf.Trim(), ExtIp.Trim(),
                MappedIp.Trim(), Optional(Protocol), Optional(ExtPort), Optional(MappedPort), Optional(Comment))),
            SnippetKind.StaticRoute => SnippetGenerator.StaticRoute(new StaticRouteInput(IpCidr,
                Gateway.Trim(), Interface.Trim(), Int(Distance, 0), Optional(Comment))),
            _ => SnippetGenerator.LocalUser(new LocalUserInput(Name.Trim(), UserEnabled)),
        };

        // Errors are replaced on every run and formatted in the current UI culture; a failed
        // result also empties the script.
        Errors.Clear();
        foreach (var error in result.FormatErrors(Loc.Instance.Culture)) Errors.Add(error);
        // The header lines identify where the script came from.
        Script = result.Ok ? ToolOutput.ScriptHeaderLines("Nav.Snippets", null) + result.Script : "";
    }

    /// <summary>
    /// Blank or whitespace-only input becomes null, anything else is trimmed; for example "  web "
    /// gives "web".
    /// </summary>
    internal static string? Optional(string? s) => !string.IsNullOrWhiteSpace(s) ? s.Trim() : null;
}
