/*
 * Finds the MAC address of IPv4 hosts on Windows through iphlpapi. Resolve sends up to two ARP
 * requests and checks the ARP cache after a short wait each time, then falls back to one last
 * cache read. BuildReverseTable turns the cache into a MAC-to-IP map. ReadCache copies the native
 * table into rows, and FormatMac both formats and filters every MAC before it is returned.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace drarenix.PCList.Classes
{
    internal static class NativeArp
    {
        // IPv4 resolution via SendARP(). Warms Windows' ARP cache, and if the
        // host already has an entry, returns the MAC address.
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(uint destIP, uint srcIP, byte[] macAddr, ref int macAddrLen);

        public static string? Resolve(IPAddress ip)
        {
            // SendARP and the ARP table cover IPv4 only, so any other family gets null straight
            // away.
            if (ip.AddressFamily != AddressFamily.InterNetwork)
                return null;

            try
            {
                uint dest = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);

                // A second pass gives the first ARP request time to complete
                // before we try reading the cache again.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    // The buffer holds 8 bytes and len goes in as 8; on success len holds the real
                    // length, and FormatMac accepts only 6.
                    byte[] mac = new byte[8];
                    int len = mac.Length;
                    // SendARP returns 0 on success.
                    if (SendARP(dest, 0, mac, ref len) == 0
                        && FormatMac(mac, len) is string sent)
                    {
                        return sent;
                    }

                    Thread.Sleep(75);
                    string? cached = ResolveFromCache(ip);
                    if (cached != null)
                        return cached;
                }
            }
            catch
            {
                // Fall through to the passive cache.
            }

            // Runs after both attempts fail or after an exception; it sits outside the try, so
            // errors here reach the caller.
            return ResolveFromCache(ip);
        }

        // MAC -> ip for the current ARP cache.
        public static Dictionary<string, IPAddress> BuildReverseTable()
        {
            Dictionary<string, IPAddress> result = new Dictionary<string, IPAddress>(StringComparer.OrdinalIgnoreCase);

            foreach ((IPAddress address, string mac) in ReadCache())
            {
                // When one MAC appears on several rows, the last row wins; keys compare
                // case-insensitively.
                result[mac] = address;
            }

            return result;
        }

        private static string? ResolveFromCache(IPAddress ip)
        {
            foreach ((IPAddress address, string mac) in ReadCache())
            {
                if (address.Equals(ip))
                    return mac;
            }

            return null;
        }

        private static IEnumerable<(IPAddress Address, string Mac)> ReadCache()
        {
            int size = 0;
            // The first call passes no buffer just to learn the table size in bytes.
            GetIpNetTable(IntPtr.Zero, ref size, false);
            if (size <= 0)
                yield break;

            // The finally frees this buffer even when a caller stops enumerating early, as
            // ResolveFromCache does when it returns a match.
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                if (GetIpNetTable(buffer, ref size, false) != 0)
                    yield break;

                // The table starts with a row count, and the rows follow it.
                int rowCount = Marshal.ReadInt32(buffer);
                IntPtr rowPtr = buffer + sizeof(int);
                int rowSize = Marshal.SizeOf<MIB_IPNETROW>();

                for (int i = 0; i < rowCount; i++)
                {
                    MIB_IPNETROW row = Marshal.PtrToStructure<MIB_IPNETROW>(rowPtr + (i * rowSize));
                    // Rows of type 2 are invalid entries and are skipped.
                    if (row.dwType == 2)
                        continue;

                    string? mac = FormatMac(row.bPhysAddr, row.dwPhysAddrLen);
                    if (mac == null)
                        continue;

                    // GetBytes undoes the ToUInt32 conversion, so the address keeps its network
                    // byte order.
                    yield return (new IPAddress(BitConverter.GetBytes(row.dwAddr)), mac);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static string? FormatMac(byte[] bytes, int length)
        {
            if (length != 6 || bytes.Length < 6)
                return null;

            byte[] mac = bytes.Take(6).ToArray();

            // Ignore empty and broadcast entries.
            if (mac.All(b => b == 0) || mac.All(b => b == 0xFF))
                return null;

            // Ignore multicast addresses.
            if ((mac[0] & 0x01) != 0)
                return null;

            // Gives uppercase hex pairs joined by colons, so 0x0a becomes "0A".
            return string.Join(":", mac.Select(b => b.ToString("X2")));
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_IPNETROW
        {
            public int dwIndex;
            public int dwPhysAddrLen;

            /// <summary>
            /// Fixed 8-byte array; only the first dwPhysAddrLen bytes are meaningful.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] bPhysAddr;

            public int dwAddr;
            public int dwType;
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern int GetIpNetTable(IntPtr pIpNetTable, ref int pdwSize, bool bOrder);
    }
}
