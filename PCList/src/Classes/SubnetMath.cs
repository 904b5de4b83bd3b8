using System.Net;
using System.Numerics;

namespace drarenix.PCList.Classes;

/// <summary>
/// IPv4 subnet arithmetic for adapter addresses and their masks.
/// </summary>
public static class SubnetMath
{
    /// <summary>
    /// Number of leading one bits of the mask, e.g. 255.255.255.0 gives 24.
    /// </summary>
    public static int MaskToPrefixLength(IPAddress mask)
        => BitOperations.LeadingZeroCount(~ToUInt32(mask));

    /// <summary>
    /// First host address of the subnet (network address plus one).
    /// </summary>
    public static IPAddress GetRangeStart(IPAddress address, IPAddress mask)
        => FromUInt32((ToUInt32(address) & ToUInt32(mask)) + 1);

    /// <summary>
    /// Last host address of the subnet (broadcast address minus one).
    /// </summary>
    public static IPAddress GetRangeEnd(IPAddress address, IPAddress mask)
        => FromUInt32((ToUInt32(address) | ~ToUInt32(mask)) - 1);

    internal static uint ToUInt32(IPAddress ip)
        => System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(ip.GetAddressBytes());

    private static IPAddress FromUInt32(uint value)
    {
        var bytes = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
        return new IPAddress(bytes);
    }
}
