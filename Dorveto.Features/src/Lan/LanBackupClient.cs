using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using Dorveto.Features.Toolbox;

namespace Dorveto.Lan;

/// <summary>How the firewall protects the backup it returns.</summary>
public enum BackupProtection
{
    SimpleBackup,
    /// <summary>FortiOS 8.0.1 and later: the backup is encrypted with a password sent in the request body.</summary>
    EncryptedFortiOs801,
}

public enum LanOutcome
{
    Ok,
    UntrustedCertificate,
    Unauthorized,
    Forbidden,
    NotFound,
    HttpError,
    ConnectionFailed,
    Timeout,
}

public sealed record LanBackupRequest(IPAddress Address, int Port, string Token, string? Vdom,
    BackupProtection Protection, string? BackupPassword);

/// <summary>What the download gave: content on Ok, the presented certificate on UntrustedCertificate.</summary>
public sealed record LanBackupResult(LanOutcome Outcome, int? HttpStatus = null, string? CertificateSha256 = null,
    string? CertificateSubject = null, byte[]? Content = null);

/// <summary>
/// Downloads a configuration backup through the firewall's REST API over HTTPS. The server
/// certificate is trusted only when its SHA-256 equals the pinned one, so the API token is never
/// sent to a device the operator has not confirmed.
/// </summary>
public sealed class LanBackupClient
{
    public const string BackupPath = "/api/v2/monitor/system/config/backup";

    /// <summary>An IP literal on the local network: private, link-local or loopback (IPv4), unique-local, link-local or loopback (IPv6).</summary>
    public static bool TryParseTarget(string text, out IPAddress address)
    {
        address = IPAddress.None;
        string trimmed = text.Trim();
        if (IpAddressRules.TryParseIPv4(trimmed, out IPAddress? v4))
        {
            byte[] b = v4.GetAddressBytes();
            if (!IpAddressRules.IsPrivate(v4) && b[0] != 127 && !(b[0] == 169 && b[1] == 254)) return false;
            address = v4;
            return true;
        }
        if (!trimmed.Contains(':') || !IPAddress.TryParse(trimmed, out IPAddress? v6) || v6.AddressFamily != AddressFamily.InterNetworkV6
            || !(IpAddressRules.IsPrivate(v6) || v6.IsIPv6LinkLocal || IPAddress.IsLoopback(v6)))
            return false;
        address = v6;
        return true;
    }

    public async Task<LanBackupResult> DownloadAsync(LanBackupRequest request, string? pinnedSha256, CancellationToken ct)
    {
        string? presented = null, subject = null;
        using var handler = new SocketsHttpHandler
        {
            ConnectTimeout = TimeSpan.FromSeconds(10),
            SslOptions = new SslClientAuthenticationOptions
            {
                RemoteCertificateValidationCallback = (_, certificate, _, _) =>
                {
                    if (certificate is null) return false;
                    presented = Convert.ToHexString(SHA256.HashData(certificate.GetRawCertData()));
                    subject = certificate.Subject;
                    return pinnedSha256 is not null && string.Equals(presented, pinnedSha256, StringComparison.OrdinalIgnoreCase);
                },
            },
        };
        using var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(120) };
        string scope = request.Vdom is null ? "global" : "vdom";
        var uri = new UriBuilder(Uri.UriSchemeHttps, request.Address.ToString(), request.Port, BackupPath).Uri;
        using var message = request.Protection == BackupProtection.EncryptedFortiOs801
            ? new HttpRequestMessage(HttpMethod.Post, uri)
            {
                // A buffered body carries a Content-Length, which small embedded servers expect.
                Content = new StringContent(JsonSerializer.Serialize(new Dictionary<string, string?>
                {
                    ["scope"] = scope, ["vdom"] = request.Vdom, ["password"] = request.BackupPassword,
                }), System.Text.Encoding.UTF8, "application/json"),
            }
            : new HttpRequestMessage(HttpMethod.Get, uri + "?scope=" + scope
                + (request.Vdom is null ? "" : "&vdom=" + Uri.EscapeDataString(request.Vdom)));
        message.Headers.Authorization = new("Bearer", request.Token);
        try
        {
            using var response = await http.SendAsync(message, ct);
            int status = (int)response.StatusCode;
            return status switch
            {
                200 => new(LanOutcome.Ok, status, presented, subject, await response.Content.ReadAsByteArrayAsync(ct)),
                401 => new(LanOutcome.Unauthorized, status),
                403 => new(LanOutcome.Forbidden, status),
                404 => new(LanOutcome.NotFound, status),
                _ => new(LanOutcome.HttpError, status),
            };
        }
        catch (HttpRequestException) when (presented is not null && !string.Equals(presented, pinnedSha256, StringComparison.OrdinalIgnoreCase))
        {
            return new(LanOutcome.UntrustedCertificate, null, presented, subject);
        }
        catch (HttpRequestException)
        {
            return new(LanOutcome.ConnectionFailed);
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            return new(LanOutcome.Timeout);
        }
    }
}
