/*
 * Finds a host name for an IP address, or an IPv4 address for a host name, on the local network.
 * ResolveAsync tries a reverse query to the given DNS servers, then the system resolver, then a
 * NetBIOS node-status query, then a unicast mDNS PTR query. The first non-empty name wins and has
 * the DNS domain appended when it is a single label. DNS clients are cached per server list and
 * shared across all calls. The NetBIOS and mDNS packets are built and parsed by hand here.
 * GetDnsServersForAddress picks the server list from the interface Windows would route the target
 * through.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DnsClient;

namespace drarenix.PCList.Classes;

public static class DnsResolver
{
	private static readonly ConcurrentDictionary<string, LookupClient> _lookupClients = new();

	private static readonly byte[] NbstatRequest =
	{
		0xA2, 0x48, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		0x20, 0x43, 0x4B,
		0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41,
		0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41,
		0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41,
		0x00, 0x00, 0x21, 0x00, 0x01
	};

	private static LookupClient GetLookupClient(IPEndPoint[] dnsServers)
	{
		var key = string.Join(",", dnsServers.Select(s => s.ToString()));
		return _lookupClients.GetOrAdd(key, _ =>
		{
			// With ThrowDnsErrors off, server failures come back through HasError rather than as
			// exceptions, and the check below relies on that.
			var options = new LookupClientOptions(dnsServers)
			{
				Timeout = TimeSpan.FromSeconds(2),
				ThrowDnsErrors = false
			};
			return new LookupClient(options);
		});
	}

	public static async Task<string?> ResolveAsync(IPAddress ip, IPEndPoint[] dnsServers, string? dnsDomain = null)
	{
		if (dnsServers.Length > 0)
		{
			try
			{
				var client = GetLookupClient(dnsServers);
				var result = await client.QueryReverseAsync(ip);
				if (!result.HasError)
				{
					// The trailing root dot is dropped, so "nas.lan." becomes "nas.lan" before the
					// domain check.
					var ptr = result.Answers.PtrRecords().FirstOrDefault()?.PtrDomainName.Value?.TrimEnd('.');
					if (!string.IsNullOrEmpty(ptr)) return AppendDomainIfShort(ptr, dnsDomain);
				}
			}
			catch { }
		}

		try
		{
			var entry = await Dns.GetHostEntryAsync(ip);
			if (!string.IsNullOrEmpty(entry.HostName))
				return AppendDomainIfShort(entry.HostName, dnsDomain);
		}
		catch { }

		// Each fallback runs only after the earlier ones gave no name, so an unreachable host
		// waits for the DNS timeouts and then up to 1.5 s each for NetBIOS and mDNS.
		var nbstat = await QueryNbstatAsync(ip, 1500);
		if (!string.IsNullOrEmpty(nbstat?.Name))
			return AppendDomainIfShort(nbstat!.Name!, dnsDomain);

		var mdnsName = await QueryMdnsAsync(ip);
		if (!string.IsNullOrEmpty(mdnsName)) return AppendDomainIfShort(mdnsName, dnsDomain);

		return null;
	}

	public static async Task<IPAddress?> ResolveIpAsync(string hostname, IPEndPoint[] dnsServers)
	{
		if (dnsServers.Length == 0 || string.IsNullOrWhiteSpace(hostname)) return null;
		try
		{
			var client = GetLookupClient(dnsServers);
			var result = await client.QueryAsync(hostname, QueryType.A);
			if (!result.HasError)
				return result.Answers.ARecords().FirstOrDefault()?.Address;
		}
		catch { }
		return null;
	}

	public static async Task<NbstatResult?> QueryNbstatAsync(IPAddress ip, int timeoutMs = 1500)
	{
		try
		{
			using var udp = new UdpClient();
			using var cts = new CancellationTokenSource(timeoutMs);
			// A single token bounds both send and receive, and a timeout or any socket error ends
			// in the null below.
			await udp.SendAsync(NbstatRequest, new IPEndPoint(ip, 137), cts.Token);
			var result = await udp.ReceiveAsync(cts.Token);
			return ParseNbstatResponse(result.Buffer);
		}
		catch { }
		return null;
	}

	public static async Task<string?> QueryMdnsAsync(IPAddress ip, int timeoutMs = 1500)
	{
		if (ip.AddressFamily != AddressFamily.InterNetwork) return null;
		try
		{
			var ipBytes = ip.GetAddressBytes();
			var ptrName = $"{ipBytes[3]}.{ipBytes[2]}.{ipBytes[1]}.{ipBytes[0]}.in-addr.arpa";
			var query = BuildDnsPtrQuery(ptrName);
			using var udp = new UdpClient(AddressFamily.InterNetwork);
			using var cts = new CancellationTokenSource(timeoutMs);
			await udp.SendAsync(query, new IPEndPoint(ip, 5353), cts.Token);
			var result = await udp.ReceiveAsync(cts.Token);
			return ParseDnsPtrResponse(result.Buffer);
		}
		catch { }
		return null;
	}

	private static byte[] BuildDnsPtrQuery(string name)
	{
		var packet = new System.Collections.Generic.List<byte>
		{
			0x00, 0x00, 0x00, 0x00,
			0x00, 0x01,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00
		};
		// Each label is written as a length byte followed by its ASCII text, so "arpa" becomes 4,
		// 'a', 'r', 'p', 'a'; the zero byte after the loop ends the name.
		foreach (var label in name.Split('.'))
		{
			var bytes = Encoding.ASCII.GetBytes(label);
			packet.Add((byte)bytes.Length);
			packet.AddRange(bytes);
		}
		packet.Add(0x00);
		packet.AddRange(new byte[] { 0x00, 0x0C });
		packet.AddRange(new byte[] { 0x80, 0x01 });
		return packet.ToArray();
	}

	private static string? ParseDnsPtrResponse(byte[] data)
	{
		if (data.Length < 12) return null;
		// The answer count is big-endian in header bytes 6 and 7, so bytes 0x00 0x02 mean two
		// answers.
		int answerCount = (data[6] << 8) | data[7];
		if (answerCount == 0) return null;
		int pos = 12;
		SkipDnsName(data, ref pos);
		// Skips the question's type and class fields so that pos lands on the first answer.
		pos += 4;
		for (int i = 0; i < answerCount && pos < data.Length; i++)
		{
			SkipDnsName(data, ref pos);
			if (pos + 10 > data.Length) break;
			ushort type = (ushort)((data[pos] << 8) | data[pos + 1]);
			// Skips the type, class and TTL fields to reach the two-byte record-data length.
			pos += 8;
			ushort rdLength = (ushort)((data[pos] << 8) | data[pos + 1]);
			pos += 2;
			if (pos + rdLength > data.Length) break;
			if (type == 12)
			{
				int rdPos = pos;
				var name = ReadDnsName(data, ref rdPos);
				if (!string.IsNullOrEmpty(name)) return name.TrimEnd('.');
			}
			pos += rdLength;
		}
		return null;
	}

	private static void SkipDnsName(byte[] data, ref int pos)
	{
		while (pos < data.Length)
		{
			byte b = data[pos];
			if (b == 0) { pos++; return; }
			// A byte with both top bits set starts a two-byte compression pointer, which always
			// ends the name.
			if ((b & 0xC0) == 0xC0) { pos += 2; return; }
			pos += 1 + b;
		}
	}

	private static string? ReadDnsName(byte[] data, ref int pos)
	{
		var sb = new StringBuilder();
		int p = pos;
		bool jumped = false;
		int jumpCount = 0;
		while (p < data.Length)
		{
			byte b = data[p];
			if (b == 0) { p++; if (!jumped) pos = p; break; }
			if ((b & 0xC0) == 0xC0)
			{
				// At most ten pointer jumps are followed, so a pointer that refers back to itself
				// cannot loop forever.
				if (p + 1 >= data.Length || ++jumpCount > 10) break;
				int offset = ((b & 0x3F) << 8) | data[p + 1];
				// Only the first jump moves the caller's position, to just past that pointer,
				// since the bytes reached by later jumps belong to other records.
				if (!jumped) { pos = p + 2; jumped = true; }
				p = offset;
				continue;
			}
			int labelStart = p + 1;
			if (labelStart + b > data.Length) break;
			if (sb.Length > 0) sb.Append('.');
			sb.Append(Encoding.ASCII.GetString(data, labelStart, b));
			p += 1 + b;
		}
		return sb.ToString();
	}

	public static IPEndPoint[] GetDnsServersForAddress(IPAddress ip)
	{
		var ipBytes = ip.GetAddressBytes();
		uint destAddr = BitConverter.ToUInt32(ipBytes, 0);
		// A zero return means Windows found a route and set bestIfIndex, which is then matched
		// against each adapter's IPv4 index.
		if (GetBestInterface(destAddr, out uint bestIfIndex) == 0)
		{
			var iface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(iface =>
			{
				try { return iface.GetIPProperties().GetIPv4Properties().Index == bestIfIndex; }
				catch { return false; }
			});
			if (iface != null)
			{
				var servers = iface.GetIPProperties().DnsAddresses
					.Where(a => a.AddressFamily == AddressFamily.InterNetwork)
					.Select(a => new IPEndPoint(a, 53))
					.ToArray();
				if (servers.Length > 0) return servers;
			}
		}

		// Used when no route is found or the chosen adapter lists no IPv4 servers; it merges the
		// servers of every up, non-loopback adapter.
		return NetworkInterface.GetAllNetworkInterfaces()
			.Where(a => a.OperationalStatus == OperationalStatus.Up &&
			            a.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			.SelectMany(a => a.GetIPProperties().DnsAddresses)
			.Where(a => a.AddressFamily == AddressFamily.InterNetwork)
			.Distinct()
			.Select(a => new IPEndPoint(a, 53))
			.ToArray();
	}

	[System.Runtime.InteropServices.DllImport("iphlpapi.dll", ExactSpelling = true)]
	private static extern uint GetBestInterface(uint destAddr, out uint bestIfIndex);

	public static string AppendDomainIfShort(string hostname, string? dnsDomain)
	{
		// "nas" with domain "lan." gives "nas.lan", while "nas.home" or a blank domain leaves the
		// name unchanged.
		if (string.IsNullOrWhiteSpace(dnsDomain) || hostname.Contains('.')) return hostname;
		return hostname + "." + dnsDomain.Trim('.');
	}

	private static NbstatResult? ParseNbstatResponse(byte[] data)
	{
		if (data.Length < 24) return null;
		int pos = 12;
		// The question name is either a two-byte pointer or is skipped as 34 bytes, and a further
		// 10 bytes are skipped before the byte holding the name count.
		if ((data[pos] & 0xC0) == 0xC0) pos += 2;
		else pos += 34;
		pos += 10;
		if (data.Length < pos + 1) return null;
		int nameCount = data[pos++];
		string? name = null;
		for (int i = 0; i < nameCount; i++)
		{
			// Each entry takes 18 bytes, a 15-character space-padded name, a suffix byte and two
			// flag bytes; a truncated reply keeps any name found so far but has no MAC.
			if (data.Length < pos + 18) return new NbstatResult(name, null);
			var entryName = Encoding.ASCII.GetString(data, pos, 15).TrimEnd(' ');
			byte suffix = data[pos + 15];
			bool isGroup = (data[pos + 16] & 0x80) != 0;
			pos += 18;
			if (name == null && suffix == 0x00 && !isGroup && !string.IsNullOrWhiteSpace(entryName)) name = entryName;
		}
		string? mac = null;
		if (data.Length >= pos + 6)
			mac = string.Join(":", data.Skip(pos).Take(6).Select(b => b.ToString("X2")));
		return new NbstatResult(name, mac);
	}
}

public record NbstatResult(string? Name, string? Mac);
