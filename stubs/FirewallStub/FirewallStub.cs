// Stand-in for a FortiGate firewall on the local network, for trying and testing the LAN backup
// download. It is not a firewall: it answers only the REST API backup call
// (GET, or POST with a JSON body, /api/v2/monitor/system/config/backup) over HTTPS on 127.0.0.1
// with a self-signed certificate made at start, checks the bearer token, honours the global/vdom
// scope, and returns the configuration text of the file it was given. It does not encrypt the
// backup when a password is sent; it only requires one of 8 or more characters.
//
//   dotnet run --project stubs/FirewallStub -- --config backup.conf --token TOKEN [--port 8443]
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Dorveto.Core.Config;

namespace Dorveto.Stubs;

public sealed class FirewallStub : IDisposable
{
    private readonly TcpListener _listener;
    private readonly X509Certificate2 _certificate;
    private readonly string _token;
    private readonly string _configPath;
    private readonly TimeSpan _delay;
    private readonly CancellationTokenSource _stop = new();

    /// <summary>Listens on 127.0.0.1; port 0 takes a free one. <paramref name="delay"/> holds each answer back, as a slow device would.</summary>
    public FirewallStub(int port, string token, string configPath, TimeSpan delay = default)
    {
        _token = token;
        _configPath = configPath;
        _delay = delay;
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=FortiGate-stub", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        _certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoop();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>The SHA-256 of the certificate, as the client reports it.</summary>
    public string CertificateSha256 => Convert.ToHexString(SHA256.HashData(_certificate.RawData));

    public static async Task Main(string[] args)
    {
        string Arg(string name, string? fallback = null) =>
            Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1]
            : fallback ?? throw new ArgumentException($"{name} is required.");
        using var stub = new FirewallStub(int.Parse(Arg("--port", "8443")), Arg("--token"), Arg("--config"));
        Console.WriteLine($"Listening on https://127.0.0.1:{stub.Port}, certificate SHA-256 {stub.CertificateSha256}. Ctrl+C stops.");
        await Task.Delay(Timeout.Infinite);
    }

    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch (Exception) { return; }
            _ = Serve(client);
        }
    }

    private async Task Serve(TcpClient client)
    {
        using var _ = client;
        try
        {
            using var ssl = new SslStream(client.GetStream());
            await ssl.AuthenticateAsServerAsync(_certificate);
            var (method, target, headers, body) = await ReadRequest(ssl);
            var (status, text) = Answer(method, target, headers, body);
            await Task.Delay(_delay, _stop.Token);
            byte[] content = Encoding.UTF8.GetBytes(text);
            string type = status == 200 ? "application/octet-stream" : "application/json";
            await ssl.WriteAsync(Encoding.ASCII.GetBytes(
                $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: {type}\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n"));
            await ssl.WriteAsync(content);
        }
        catch (Exception) { /* a client that hangs up or refuses the certificate ends its own exchange */ }
    }

    private (int Status, string Text) Answer(string method, string target, Dictionary<string, string> headers, string body)
    {
        if (!headers.TryGetValue("authorization", out var auth) || auth != "Bearer " + _token)
            return Error(401);
        string[] parts = target.Split('?', 2);
        if (parts[0] != "/api/v2/monitor/system/config/backup" || method is not ("GET" or "POST"))
            return Error(404);
        var query = (parts.Length > 1 ? parts[1] : "").Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""));
        if (method == "POST")
        {
            using var json = JsonDocument.Parse(body);
            query = json.RootElement.EnumerateObject().Where(p => p.Value.ValueKind == JsonValueKind.String)
                .ToDictionary(p => p.Name, p => p.Value.GetString()!);
            if (!query.TryGetValue("password", out var password) || password.Length < 8)
                return Error(400);
        }
        string text = File.ReadAllText(_configPath);
        if (query.GetValueOrDefault("scope", "global") == "global")
            return (200, text);
        string vdom = query.GetValueOrDefault("vdom", "");
        var doc = ConfigParser.Parse(text);
        if (!doc.IsMultiVdom)
            return vdom == "root" ? (200, text) : Error(404);
        // A VDOM may be declared in one "config vdom" block and configured in a later one.
        var entries = doc.VdomScopes().Where(s => s.Name == vdom).Select(s => s.Scope.ToText()).ToList();
        return entries.Count == 0
            ? Error(404)
            : (200, string.Concat(doc.Header?.Lines.Select(l => l.Raw) ?? []) + "config vdom\n" + string.Concat(entries) + "end\n");
    }

    private static (int Status, string Text) Error(int status) => (status, $$"""{"status":"error","http_status":{{status}}}""");

    private static async Task<(string, string, Dictionary<string, string>, string)> ReadRequest(Stream stream)
    {
        var buffer = new List<byte>();
        var one = new byte[1];
        while (!(buffer.Count >= 4 && buffer[^4] == '\r' && buffer[^3] == '\n' && buffer[^2] == '\r' && buffer[^1] == '\n'))
        {
            if (await stream.ReadAsync(one) == 0) throw new IOException("The client closed the connection.");
            buffer.Add(one[0]);
        }
        string[] lines = Encoding.ASCII.GetString([.. buffer]).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        string[] first = lines[0].Split(' ');
        var headers = lines.Skip(1).Select(l => l.Split(':', 2))
            .ToDictionary(h => h[0].Trim().ToLowerInvariant(), h => h[1].Trim());
        var body = new byte[int.Parse(headers.GetValueOrDefault("content-length", "0"))];
        await stream.ReadExactlyAsync(body);
        return (first[0], first[1], headers, Encoding.UTF8.GetString(body));
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
        _certificate.Dispose();
    }
}
