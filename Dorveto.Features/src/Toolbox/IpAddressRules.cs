using System.Net;
using System.Net.Sockets;

namespace Dorveto.Features.Toolbox;

/// <summary>The address arithmetic the tools share: subnets in both FortiOS forms, masks and address classes.</summary>
public static class IpAddressRules
{
    /// <summary>Reads "a.b.c.d/nn" or "a.b.c.d m.m.m.m"; the address is returned as written, host bits included.</summary>
    public static bool TryParseSubnet(string? text, out IPAddress address, out int prefix)
    {
        address = IPAddress.None;
        prefix = 0;
        string[] parts = (text ?? "").Trim().Split(['/', ' '], StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2 || !TryParseIPv4(parts[0], out IPAddress? ip))
            return false;
        if (text!.Contains('/'))
        {
            if (!int.TryParse(parts[1], System.Globalization.NumberStyles.None, null, out prefix) || prefix > 32)
                return false;
        }
        else if (TryParseIPv4(parts[1], out IPAddress? mask) && IsNetmask(mask))
            prefix = System.Numerics.BitOperations.PopCount(ToUInt(mask));
        else
            return false;
        address = ip;
        return true;
    }

    /// <summary>A dotted quad only: "10.1" or "010.0.0.1" style shorthands are refused.</summary>
    public static bool TryParseIPv4(string? text, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out IPAddress? address)
    {
        address = null;
        string[] octets = (text ?? "").Split('.');
        if (octets.Length != 4 || octets.Any(o => o.Length is 0 or > 3 || !o.All(char.IsAsciiDigit) || (o.Length > 1 && o[0] == '0') || int.Parse(o) > 255))
            return false;
        address = IPAddress.Parse(text!);
        return true;
    }

    public static IPAddress Network(IPAddress address, int prefix) => FromUInt(ToUInt(address) & Mask(prefix));

    public static string Netmask(int prefix) => FromUInt(Mask(prefix)).ToString();

    /// <summary>An IPv4 mask of contiguous leading ones, 0.0.0.0 and 255.255.255.255 included.</summary>
    public static bool IsNetmask(IPAddress address)
    {
        if (address.AddressFamily != AddressFamily.InterNetwork) return false;
        uint m = ToUInt(address);
        return (~m & (~m + 1)) == 0;
    }

    /// <summary>RFC 1918 for IPv4, unique-local fc00::/7 for IPv6.</summary>
    public static bool IsPrivate(IPAddress address)
    {
        byte[] b = address.GetAddressBytes();
        return IsV6(address)
            ? (b[0] & 0xFE) == 0xFC
            : b[0] == 10 || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168);
    }

    /// <summary>An IPv4 address that is routed on the internet: not private, shared (100.64/10), loopback, link-local, "this network" or class D/E.</summary>
    public static bool IsInternetFacingIPv4(IPAddress address)
    {
        if (address.AddressFamily != AddressFamily.InterNetwork || IsPrivate(address)) return false;
        byte[] b = address.GetAddressBytes();
        return b[0] is not (0 or 127) && b[0] < 224 && !(b[0] == 169 && b[1] == 254) && !(b[0] == 100 && (b[1] & 0xC0) == 64);
    }

    public static bool IsV6(IPAddress address) => address.AddressFamily == AddressFamily.InterNetworkV6;

    private static uint Mask(int prefix) => prefix == 0 ? 0 : uint.MaxValue << (32 - prefix);

    private static uint ToUInt(IPAddress a) => System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(a.GetAddressBytes());

    private static IPAddress FromUInt(uint v)
    {
        var bytes = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes, v);
        return new IPAddress(bytes);
    }
}
