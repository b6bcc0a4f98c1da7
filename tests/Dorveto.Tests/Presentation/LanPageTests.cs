using System.Globalization;
using Dorveto.Presentation.Localization;
using Dorveto.Presentation.Services;
using Dorveto.Stubs;
using Dorveto.Tests.Features;

namespace Dorveto.Tests.Presentation;

public class LanPageTests
{
    [Fact]
    public async Task Download_is_confirmed_pinned_and_saved_a_wrong_token_refused_and_cancel_works()
    {
        var app = new AppHarness();
        var lan = app.Main.Lan;
        string config = app.Write("fw.conf", MigrationEngineTests.TargetBackup);
        using var firewall = new FirewallStub(0, "secret-token", config);
        string key = $"127.0.0.1:{firewall.Port}";

        lan.EnableCommand.Execute();
        Assert.False(lan.Enabled);
        app.Dialogs.Confirms.Enqueue(true);
        lan.EnableCommand.Execute();
        Assert.True(lan.Enabled);
        lan.Host = "8.8.8.8";
        Assert.Equal(Loc.T("Lan.HostInvalid"), lan.HostError);
        lan.Host = "127.0.0.1";
        Assert.Null(lan.HostError);
        lan.Port = firewall.Port.ToString(CultureInfo.InvariantCulture);

        int cleared = 0;
        lan.SecretsCleared += (_, _) => cleared++;
        lan.SetSecrets("secret-token", "");
        app.Dialogs.Confirms.Enqueue(true);
        string saved = Path.Combine(app.Folder, "backup.conf");
        app.Dialogs.Answers.Enqueue(saved);
        await lan.DownloadCommand.ExecuteAsync();

        Assert.Contains(firewall.CertificateSha256, app.Dialogs.Asked[^1]);
        Assert.Equal(Loc.F("Lan.Saved", "backup.conf"), lan.Status);
        Assert.Equal(MigrationEngineTests.TargetBackup, File.ReadAllText(saved));
        Assert.Equal(firewall.CertificateSha256, new SettingsStore(app.SettingsPath).Load().LanConfirmedCertificates[key]);
        Assert.Equal(1, cleared);

        int asked = app.Dialogs.Asked.Count;
        lan.SetSecrets("wrong-token", "");
        await lan.DownloadCommand.ExecuteAsync();
        Assert.Equal(Loc.T("Lan.Outcome.Unauthorized") + " (HTTP 401)", lan.Status);
        Assert.Equal(asked, app.Dialogs.Asked.Count);

        using var slow = new FirewallStub(0, "secret-token", config, TimeSpan.FromSeconds(30));
        lan.Port = slow.Port.ToString(CultureInfo.InvariantCulture);
        lan.SetSecrets("secret-token", "");
        var run = lan.DownloadCommand.ExecuteAsync();
        Assert.True(lan.CancelCommand.CanExecute());
        lan.CancelCommand.Execute();
        await run;
        Assert.Equal(Loc.T("Lan.Cancelled"), lan.Status);
        Assert.Empty(app.Failures);

        cleared = 0;
        lan.DisableCommand.Execute();
        Assert.Equal(1, cleared);
    }
}

public class LanBackupClientTests
{
    private const string MultiVdom =
        "#config-version=FG60F-7.4.3-FW-build2573-240201:opmode=0:vdom=1:user=admin\n" +
        "config vdom\nedit root\nnext\nedit dmz\nnext\nend\n" +
        "config global\nconfig system global\n    set hostname \"fw\"\nend\nend\n" +
        "config vdom\nedit root\nconfig firewall address\n    edit \"lan-net\"\n    next\nend\nnext\n" +
        "edit dmz\nconfig firewall address\n    edit \"dmz-net\"\n    next\nend\nnext\nend\n";

    [Fact]
    public async Task Encrypted_mode_sends_the_password_and_the_vdom_scope()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "fw.conf");
        File.WriteAllText(path, MultiVdom);
        using var firewall = new Dorveto.Stubs.FirewallStub(0, "t", path);
        var client = new Dorveto.Lan.LanBackupClient();
        var request = new Dorveto.Lan.LanBackupRequest(System.Net.IPAddress.Loopback, firewall.Port, "t", "dmz",
            Dorveto.Lan.BackupProtection.EncryptedFortiOs801, "backup-pass");

        var result = await client.DownloadAsync(request, firewall.CertificateSha256, default);
        Assert.Equal((Dorveto.Lan.LanOutcome.Ok, 200), (result.Outcome, result.HttpStatus));
        string text = System.Text.Encoding.UTF8.GetString(result.Content!);
        Assert.Contains("dmz-net", text);
        Assert.DoesNotContain("lan-net", text);

        var refused = await client.DownloadAsync(request with { BackupPassword = "short" }, firewall.CertificateSha256, default);
        Assert.Equal((Dorveto.Lan.LanOutcome.HttpError, 400), (refused.Outcome, refused.HttpStatus));
        var unknown = await client.DownloadAsync(request with { Vdom = "none" }, firewall.CertificateSha256, default);
        Assert.Equal(Dorveto.Lan.LanOutcome.NotFound, unknown.Outcome);
    }

    [Theory]
    [InlineData("192.168.1.99", true)]
    [InlineData("127.0.0.1", true)]
    [InlineData("fd00::1", true)]
    [InlineData("203.0.113.1", false)]
    [InlineData("fw.local", false)]
    [InlineData("10.1", false)]
    public void Only_local_network_addresses_are_targets(string host, bool ok) =>
        Assert.Equal(ok, Dorveto.Lan.LanBackupClient.TryParseTarget(host, out _));
}
