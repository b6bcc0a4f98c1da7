/*
 * Lets the user switch on a network feature, then fetch a firewall settings backup over the
 * network and save it to disk. Enabling needs a confirmation dialog and is persisted through
 * SettingsStore. The request is built from the bound Host, Port, Vdom and FortiOs801 properties,
 * plus secrets pushed in by SetSecrets. DownloadAsync passes any pinned fingerprint for the
 * host:port to the download delegate; on an untrusted certificate it asks the user, pins the
 * presented SHA-256 and retries once. After each attempt the token and backup password are wiped,
 * and SecretsCleared tells the view to drop its copies.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dorveto.Core.Config;
using Dorveto.Features.Migration;
using Dorveto.Lan;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Mvvm;
using Dorveto.Presentation.Services;

namespace Dorveto.Presentation.ViewModels.Toolbox;

/// <summary>Downloads a FortiOS settings backup from a firewall on the local network.</summary>
public sealed class LanViewModel : ObservableObject
{
    private readonly IDialogService _dialogs;
    private readonly SettingsStore _store;
    private readonly AppSettings _settings;
    /// <summary>
    /// Download call that can be injected, for example by tests, and defaults to
    /// LanBackupClient.DownloadAsync; its string argument is the pinned fingerprint, or null when
    /// none is stored.
    /// </summary>
    private readonly Func<LanBackupRequest, string?, CancellationToken, Task<LanBackupResult>> _download;
    private string _host = "", _port = "443", _vdom = "";
    private bool _fortiOs801;
    private string _token = "", _backupPassword = "", _status = "";
    private bool _busy;
    /// <summary>
    /// Non-null only while DownloadAsync runs; CancelCommand cancels through it, and the finally
    /// block disposes and clears it.
    /// </summary>
    private CancellationTokenSource? _cts;

    public event EventHandler<string>? Downloaded;     // the saved path, for opening in the editor
    public event EventHandler? SecretsCleared;         // locked or disabled: drop what the caller held

    public LanViewModel(IDialogService dialogs, SettingsStore store, AppSettings settings,
                        Func<LanBackupRequest, string?, CancellationToken, Task<LanBackupResult>>? download = null)
    {
        _dialogs = dialogs;
        _store = store;
        _settings = settings;
        var client = new LanBackupClient();
        _download = download ?? client.DownloadAsync;

        EnableCommand = new RelayCommand(Enable, () => !Enabled);
        DisableCommand = new RelayCommand(Disable, () => Enabled);
        // Download needs the feature on, no attempt in flight and valid inputs; every setter that
        // touches those inputs calls RaiseCan so the button is re-evaluated.
        DownloadCommand = new AsyncRelayCommand(DownloadAsync, () => Enabled && !IsBusy && CanDownload);
        CancelCommand = new RelayCommand(() => _cts?.Cancel(), () => IsBusy);
        // Removes every pinned fingerprint and persists the change, so the next download passes no
        // pinned fingerprint for any host:port.
        ForgetCertificatesCommand = new RelayCommand(() =>
        {
            _settings.LanConfirmedCertificates.Clear();
            _store.Save(_settings);
            OnPropertyChanged(nameof(ConfirmedCount));
        });
    }

    public bool Enabled => _settings.LanFeatureEnabled;
    public RelayCommand EnableCommand { get; }
    public RelayCommand DisableCommand { get; }
    public AsyncRelayCommand DownloadCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand ForgetCertificatesCommand { get; }
    public int ConfirmedCount => _settings.LanConfirmedCertificates.Count;

    public string Host { get => _host; set { if (Set(ref _host, value)) RaiseCan(); } }
    public string Port { get => _port; set { if (Set(ref _port, value)) RaiseCan(); } }
    public string Vdom { get => _vdom; set => Set(ref _vdom, value); }
    public bool FortiOs801 { get => _fortiOs801; set { if (Set(ref _fortiOs801, value)) RaiseCan(); } }
    public string Status { get => _status; private set => Set(ref _status, value); }
    public bool IsBusy { get => _busy; private set { if (Set(ref _busy, value)) { RaiseCan(); CancelCommand.RaiseCanExecuteChanged(); } } }

    /// <summary>
    /// An empty host shows no error, so a blank form is not flagged; any other text that
    /// TryParseTarget rejects gets the localized message.
    /// </summary>
    public string? HostError => _host.Length == 0 || LanBackupClient.TryParseTarget(_host, out _) ? null : Loc.T("Lan.HostInvalid");
    /// <summary>
    /// The backup password counts only when FortiOs801 is on, and then it must be at least 8
    /// characters.
    /// </summary>
    private bool CanDownload => LanBackupClient.TryParseTarget(_host, out _) && TryPort(out _)
        && _token.Length > 0 && (!_fortiOs801 || _backupPassword.Length >= 8);

    /// <summary>Secrets arrive from the view as the user types; they are never bound, so they
    /// cannot be read back out or saved anywhere.</summary>
    public void SetSecrets(string token, string backupPassword)
    {
        _token = token;
        _backupPassword = backupPassword;
        RaiseCan();
    }

    /// <summary>
    /// NumberStyles.None allows digits only: "443" and "0443" both give 443, while " 443" and
    /// "+443" fail to parse and "70000" fails the range check.
    /// </summary>
    private bool TryPort(out int port) =>
        int.TryParse(_port, NumberStyles.None, CultureInfo.InvariantCulture, out port) && port is >= 1 and <= 65535;

    private void RaiseCan()
    {
        OnPropertyChanged(nameof(HostError));
        DownloadCommand.RaiseCanExecuteChanged();
    }

    private void Enable()
    {
        if (!_dialogs.Confirm(Loc.T("Lan.EnableConfirm"))) return;
        _settings.LanFeatureEnabled = true;
        _store.Save(_settings);
        RaiseEnabled();
    }

    private void Disable()
    {
        _settings.LanFeatureEnabled = false;
        _store.Save(_settings);
        // The secrets are dropped when the feature is disabled, and the view is told to clear them.
        _token = "";
        _backupPassword = "";
        RaiseEnabled();
        SecretsCleared?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseEnabled()
    {
        OnPropertyChanged(nameof(Enabled));
        EnableCommand.RaiseCanExecuteChanged();
        DisableCommand.RaiseCanExecuteChanged();
        RaiseCan();
    }

    public async Task DownloadAsync()
    {
        // Rechecks the inputs rather than relying on CanExecute, because DownloadAsync is public
        // and can be called directly.
        if (!Enabled || !LanBackupClient.TryParseTarget(_host, out var address) || !TryPort(out var port)) return;
        // This key labels the status text and also indexes the pinned-certificate dictionary,
        // using the parsed address's text.
        var key = $"{address}:{port}";
        var request = new LanBackupRequest(
            address, port, _token,
            string.IsNullOrWhiteSpace(_vdom) ? null : _vdom.Trim(),
            _fortiOs801 ? BackupProtection.EncryptedFortiOs801 : BackupProtection.SimpleBackup,
            _fortiOs801 ? _backupPassword : null);

        IsBusy = true;
        Status = Loc.F("Lan.Connecting", key);
        _cts = new CancellationTokenSource();
        try
        {
            // When the key has no entry, pinned stays null and the first contact goes out
            // unpinned.
            _settings.LanConfirmedCertificates.TryGetValue(key, out var pinned);
            var result = await _download(request, pinned, _cts.Token);

            // The prompt appears only for an untrusted result that carries a fingerprint; without
            // one, the outcome goes to the status line as it is.
            if (result.Outcome == LanOutcome.UntrustedCertificate && result.CertificateSha256 is { } fingerprint)
            {
                // The operator confirms the exact SHA-256 the firewall presented; it is then
                // pinned and the download is run again with it.
                var prompt = Loc.F("Lan.CertificateConfirm", key,
                                   result.CertificateSubject ?? "?", fingerprint);
                if (!_dialogs.Confirm(prompt)) { Status = Loc.T("Lan.CertificateRefused"); return; }
                // The indexer replaces any fingerprint stored earlier for the same key.
                _settings.LanConfirmedCertificates[key] = fingerprint;
                _store.Save(_settings);
                OnPropertyChanged(nameof(ConfirmedCount));
                result = await _download(request, fingerprint, _cts.Token);
            }

            // For example, Ok with HTTP 200 shows only the outcome text, a 403 appends " (HTTP
            // 403)", and a null status appends nothing.
            Status = Loc.T("Lan.Outcome." + result.Outcome)
                     + (result.HttpStatus is { } code and not 200 ? $" (HTTP {code})" : "");
            if (result.Outcome == LanOutcome.Ok && result.Content is { } content)
                SaveDownload(content, address);
        }
        catch (OperationCanceledException) { Status = Loc.T("Lan.Cancelled"); }
        finally
        {
            // Secrets do not outlive the attempt.
            _token = "";
            _backupPassword = "";
            // The finally block runs on every exit, including the refused-certificate return and
            // cancellation; resetting IsBusy afterwards re-enables Download and disables Cancel.
            _cts.Dispose();
            _cts = null;
            IsBusy = false;
            SecretsCleared?.Invoke(this, EventArgs.Empty);
        }
    }

    private void SaveDownload(byte[] content, IPAddress address)
    {
        var inspection = ConfigInspector.Inspect(content);
        var when  = DateTime.Now.ToString("yyyyMMdd-HHmm");
        // The time is local and to the minute; colons in an IPv6 address become hyphens, so ::1
        // turns into --1 and the name stays valid on Windows.
        var suggested = $"{inspection.Header?.PlatformCode ?? "fortigate"}_{address.ToString().Replace(':', '-')}_{when}.conf";
        var path = _dialogs.SaveFile(Loc.T("Lan.Save"), MigrationWizardViewModel.ConfigFilter, suggested);
        // If the save dialog is cancelled, the status keeps showing the outcome and Downloaded is
        // not raised.
        if (path == null) return;
        SafeOutput.Write(path, content, System.Array.Empty<string>(), true);
        Status = Loc.F("Lan.Saved", Path.GetFileName(path));
        Downloaded?.Invoke(this, path);
    }
}
