using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.Http;
using System.Text.Json;
using System.Linq;
using System.Collections.Generic;
using static drarenix.Tools.Monitoring;
using drarenix.PCList.Database;

namespace drarenix.PCList.Classes
{
	/// <summary>
	/// Online OUI-to-vendor lookup using the public MAC Vendors API.
	/// Results are cached both in memory and on disk so each OUI is only queried once;
	/// any network/HTTP failure simply yields an empty string.
	/// </summary>
	internal static class OuiOnlineLookup
	{
		private static readonly HttpClient _http;
		private static readonly string _cachePath;
		private static readonly SemaphoreSlim _rateLimitLock = new SemaphoreSlim(1, 1);
		private static DateTime _lastCallUtc = DateTime.MinValue;
		private static readonly object _cacheLock = new object();
		private static Dictionary<string, string> _cache = null!;

		public static async Task<string> LookupAsync(string oui, CancellationToken ct = default)
		{
			EnsureCacheLoaded();
			lock (_cacheLock)
			{
				if (_cache.TryGetValue(oui, out string? cached))
					return cached;
			}
			await _rateLimitLock.WaitAsync(ct);
			string? vendor;
			try
			{
				// Calls to the lookup service are spaced at least 1.1 seconds apart; the wait runs
				// inside the semaphore, so concurrent callers queue behind one another and never
				// overlap a request.
				TimeSpan wait = _lastCallUtc.AddMilliseconds(1100) - DateTime.UtcNow;
				if (wait > TimeSpan.Zero)
					await Task.Delay(wait, ct);
				using (HttpResponseMessage response = await _http.GetAsync($"https://api.macvendors.com/{oui}", ct))
				{
					// The timestamp is taken after the response arrives, so the next call waits
					// 1.1 seconds from the end of this one rather than from its start.
					_lastCallUtc = DateTime.UtcNow;
					if (response.IsSuccessStatusCode)
						vendor = (await response.Content.ReadAsStringAsync(ct)).Trim();
					else if (response.StatusCode == HttpStatusCode.NotFound)
					vendor = string.Empty;   // genuinely unknown OUI - cache the empty result too
					else
						vendor = null;           // rate-limited / transient - retry later
				}
			}
			catch
			{
				vendor = null;
			}
			finally
			{
				_rateLimitLock.Release();
			}
			// A null vendor means a transient failure: it is returned as empty but not cached, so
			// the same OUI is queried again next time, while a 404 result is cached as empty and
			// never re-queried.
			if (vendor is null)
				return string.Empty;
			lock (_cacheLock)
			{
				_cache[oui] = vendor;
			}
			// The whole cache is rewritten on every new entry; the copy taken under the lock lets
			// the file write run without holding it.
			SaveCache();
			return vendor;
		}

		private static void EnsureCacheLoaded()
		{
			// Double-checked load: the unlocked test skips locking once the cache exists, and the
			// second test inside the lock stops two first callers from both reading the file.
			if (_cache is not null)
				return;
			lock (_cacheLock)
			{
				if (_cache is not null)
					return;
				try
				{
					_cache = File.Exists(_cachePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_cachePath)) ?? new Dictionary<string, string>()
						: new Dictionary<string, string>();
				}
				catch
				{
					// An unreadable or corrupt cache file starts an empty cache, and that file is
					// overwritten on the next save.
					_cache = new Dictionary<string, string>();
				}
			}
		}

		private static void SaveCache()
		{
			try
			{
				Dictionary<string, string> toSave;
				lock (_cacheLock)
				{
					toSave = new Dictionary<string, string>(_cache);
				}
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_cachePath)!);
				File.WriteAllText(_cachePath, JsonSerializer.Serialize(toSave));
			}
			catch
			{
			}
		}

		static OuiOnlineLookup()
		{
			// The five-second timeout bounds each lookup; a timeout surfaces as an exception and
			// is treated as transient.
			_http = new HttpClient(new HttpClientHandler { UseProxy = false })
			{
				Timeout = TimeSpan.FromSeconds(5)
			};
			_cachePath = System.IO.Path.Combine(drarenix.PCList.Tools.StorageRoot, "oui_cache.json");
		}
	}

	public static class NetworkScanner
	{
		public static async Task Scan(
			ScanOptions options,
			Func<NetworkDevice, NetworkDevice> onDeviceFound,
			IProgress<(int current, int total, string message)>? progress = null)
		{
			var addresses = GetAddressRange(options.StartAddress, options.EndAddress);
			if (addresses.Count == 0)
				return;

			SendAppEvent("NetworkScan.Started", new Dictionary<string, string>
			{
				["range_size"] = addresses.Count.ToString(),
				["method"] = options.Method.ToString()
			});
			drarenix.Tools.Monitoring.TrackFeatureUsed("NetworkScan");
			var sw = System.Diagnostics.Stopwatch.StartNew();

			int total = addresses.Count;
			int scanned = 0;
			int found = 0;
			// The context is captured on the calling thread before Task.Run, because inside the
			// pool thread Current would no longer be the UI context that onDeviceFound must run
			// on.
			var syncContext = System.Threading.SynchronizationContext.Current!;
			await Task.Run(async () =>
			{
				progress?.Report((0, total, "Scanning network..."));

				// DNS servers for reverse lookups: an explicit override if it is a valid address,
				// else the IPv4 DNS servers configured on the adapter.
				IPEndPoint[] adapterDnsServers;
				if (!string.IsNullOrWhiteSpace(options.DNSServerOverride) &&
					IPAddress.TryParse(options.DNSServerOverride, out var dnsOverrideIP))
				{
					adapterDnsServers = new[] { new IPEndPoint(dnsOverrideIP, 53) };
				}
				else
				{
					adapterDnsServers = options.NetworkAdapter.GetIPProperties().DnsAddresses
						.Where(a => a.AddressFamily == AddressFamily.InterNetwork)
						.Select(a => new IPEndPoint(a, 53))
						.ToArray();
				}

				// Detect each address (at most 32 at a time) and surface every reachable host
				// immediately; the slower per-host enrichment runs independently in the background.
				using var detectThrottle = new SemaphoreSlim(32);
				var enrichTasks = new ConcurrentBag<Task>();

				var detectTasks = addresses.Select(async addr =>
				{
					await detectThrottle.WaitAsync();
					bool reachable = false;
					bool pingOk = false;
					string? detectedArpMac = null;
					try
					{
						progress?.Report((Volatile.Read(ref scanned), total, $"Scanning {addr}..."));

						// At most two ping attempts; a second try happens only when the first
						// threw, while a normal non-success reply ends the loop at once.
						if (options.Method.HasFlag(ScanMethod.Ping))
						for (int attempt = 0; attempt < 2 && !pingOk; attempt++)
						{
							using var ping = new Ping();
							bool threw = false;
							try
							{
								PingReply reply = await ping.SendPingAsync(addr, 1000);
								pingOk = reply.Status == IPStatus.Success;
							}
							catch
							{
								threw = true;
							}
							if (!threw)
								break;
						}
						reachable = pingOk;

						// TCP probe: a host that blocks ICMP may still answer a connect on a common port.
						if (options.Method.HasFlag(ScanMethod.TCP) && !reachable)
							reachable = await TcpProbeAsync(addr);

						// ARP detection: an address that resolves to a link-layer address is reachable.
						if (options.Method.HasFlag(ScanMethod.ARP))
						{
							// ARP runs even when ping or TCP already succeeded, because its MAC is
							// reused later by the enrichment step.
							detectedArpMac = NativeArp.Resolve(addr);
							if (!string.IsNullOrEmpty(detectedArpMac))
								reachable = true;
						}
					}
					finally
					{
						// The throttle slot is freed before the UI callback and enrichment start,
						// so slow enrichment never holds back detection of further addresses.
						detectThrottle.Release();
					}

					// scanned counts only finished addresses, so progress reported earlier with
					// Volatile.Read can lag behind addresses still in flight.
					int current = Interlocked.Increment(ref scanned);
					if (reachable)
					{
						int foundSoFar = Interlocked.Increment(ref found);
						progress?.Report((current, total, $"Scanning... ({foundSoFar} found)"));

						// Surface the host immediately with what is known now; the background task below
						// resolves name, MAC and SNMP details and then updates the same entry.
						var initialDevice = new NetworkDevice
						{
						Name = addr.ToString(),
						IPAddress = addr.ToString(),
						DeviceType = NetworkDeviceType.Unknown,
						Status = NetworkDeviceStatus.Online,
						AliveCheckMethod = NetworkDeviceAliveCheck.Ping,
						FirstSeen = DateTime.UtcNow,
						LastSeen = DateTime.UtcNow,
						DNSDomain = string.IsNullOrWhiteSpace(options.DNSDomain) ? null : options.DNSDomain
					};
						// The callback may return a different instance from the one passed in;
						// that returned entry is the one enriched and saved later.
						NetworkDevice liveDevice = await UiThreadInvoker.PostAsync(syncContext, () => onDeviceFound(initialDevice));

						enrichTasks.Add(Task.Run(async () =>
						{
							string hostname = await ResolveHostnameAsync(addr, adapterDnsServers, options.DNSDomain);
							string? arpMac = detectedArpMac;

							// If ARP is selected but found nothing during detection, retry once.
							if (string.IsNullOrEmpty(arpMac) && options.Method.HasFlag(ScanMethod.ARP))
								arpMac = NativeArp.Resolve(addr);

							bool arpOk = !string.IsNullOrEmpty(arpMac);

							// MAC from the ARP cache, else from a NetBIOS adapter status query.
							string mac = arpMac ?? string.Empty;
							if (string.IsNullOrEmpty(mac) && options.Method.HasFlag(ScanMethod.Nbstat))
							{
								NbstatResult? nbstat = await DnsResolver.QueryNbstatAsync(addr, 1500);
								mac = nbstat?.Mac ?? string.Empty;
							}

							// SNMP is only queried when a community string is set; its MAC fills a still-missing one.
							SnmpResult? snmp = null;
							bool snmpOk = false;
							if (options.Method.HasFlag(ScanMethod.Snmp) && !string.IsNullOrWhiteSpace(options.SnmpCommunity))
							{
								snmp = await SnmpClient.QueryAsync(addr, options.SnmpCommunity, 1500);
								snmpOk = snmp != null;
								if (string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(snmp?.MacAddress))
									mac = snmp!.MacAddress!;
							}

							bool httpOk = options.Method.HasFlag(ScanMethod.Http)
								&& await AliveCheck.CheckHttpAsync(new NetworkDevice { IPAddress = addr.ToString() });

							// alive_check_method records which probes currently say the host is up.
							NetworkDeviceAliveCheck aliveBits = NetworkDeviceAliveCheck.none;
							if (pingOk) aliveBits |= NetworkDeviceAliveCheck.Ping;
							if (arpOk) aliveBits |= NetworkDeviceAliveCheck.ARP;
							if (httpOk) aliveBits |= NetworkDeviceAliveCheck.http;
							if (snmpOk) aliveBits |= NetworkDeviceAliveCheck.SNMP;
							// When no probe confirmed the host, for example one found only by TCP,
							// Ping is recorded so the method is never none.
							if (aliveBits == NetworkDeviceAliveCheck.none) aliveBits = NetworkDeviceAliveCheck.Ping;

							var device = new NetworkDevice
							{
								Name = hostname,
								IPAddress = addr.ToString(),
								MACAddress = mac,
								DeviceType = NetworkDeviceType.Unknown,
								Status = NetworkDeviceStatus.Online,
								AliveCheckMethod = aliveBits,
								FirstSeen = DateTime.UtcNow,
								LastSeen = DateTime.UtcNow,
								DNSDomain = string.IsNullOrWhiteSpace(options.DNSDomain) ? null : options.DNSDomain
							};

							// Update the existing live-list entry by its primary key.
							device.DBID = liveDevice.DBID;
							await DeviceListManager.UpdateDeviceAsync(device);

							// Identification pass on the live entry, then save it again.
							await DeviceFingerprinter.FingerprintAsync(liveDevice, syncContext, snmp?.SysDescr, snmp?.SysObjectId);
							// Fingerprinting changes the live entry rather than the freshly built
							// device, so that entry is saved a second time.
							await DeviceListManager.UpdateDeviceAsync(liveDevice);
						}));
					}
					else
					{
						progress?.Report((current, total, "Scanning network..."));
					}
				});

				await Task.WhenAll(detectTasks);
				// Wait for every per-device enrichment to finish before reporting "Scan complete."
				await Task.WhenAll(enrichTasks);
				progress?.Report((total, total, "Scan complete."));
				sw.Stop();
				SendAppEvent("NetworkScan.Completed", new Dictionary<string, string>
				{
					["devices_found"] = found.ToString(),
					["duration_ms"] = sw.ElapsedMilliseconds.ToString()
				});
				PCListBenchmarking.ReportDuration("pclist.network.scan", options.Method.ToString(), sw.Elapsed,
					drarenix.Tools.Benchmarking.BenchmarkResult.Success,
					new Dictionary<string, string> { ["method"] = options.Method.ToString() },
					new Dictionary<string, drarenix.Tools.Benchmarking.BenchmarkMetric>
					{
						["addressCount"] = new drarenix.Tools.Benchmarking.BenchmarkMetric(total, "addresses", drarenix.Tools.Benchmarking.BenchmarkMetricKind.Count, true),
						["devicesFound"] = new drarenix.Tools.Benchmarking.BenchmarkMetric(found, "devices", drarenix.Tools.Benchmarking.BenchmarkMetricKind.Count, true)
					},
					default);
			});
		}

		/// <summary>
		/// Expands an inclusive IPv4 range into its component addresses by counting over the
		/// host-order unsigned integer form of the addresses.
		/// </summary>
		private static List<IPAddress> GetAddressRange(IPAddress start, IPAddress end)
		{
			uint startInt = ToHostOrder(start);
			uint endInt = ToHostOrder(end);
			// A reversed range yields no addresses, and Scan then returns without scanning
			// anything.
			if (startInt > endInt)
				return new List<IPAddress>();

			var result = new List<IPAddress>();
			for (uint current = startInt; current <= endInt; current++)
			{
				byte[] bytes = BitConverter.GetBytes(current).Reverse().ToArray();
				result.Add(new IPAddress(bytes));
			}
			return result;
		}

		private static uint ToHostOrder(IPAddress ip)
		{
			byte[] bytes = ip.GetAddressBytes().Reverse().ToArray();
			return BitConverter.ToUInt32(bytes, 0);
		}

		// Reverse hostname resolution via the given DNS servers; falls back to the address text.
		private static async Task<string> ResolveHostnameAsync(IPAddress ip, IPEndPoint[] dnsServers, string? dnsDomain = null)
		{
			return await DnsResolver.ResolveAsync(ip, dnsServers, dnsDomain) ?? ip.ToString();
		}

		/// <summary>
		/// Some hosts silently drop ICMP echo requests, so a plain ping sweep misses them. This probe makes a short
		/// TCP connection attempt against a handful of common service ports, all in parallel with one overall
		/// timeout; the first successful connection proves the host is up and cancels the rest.
		/// </summary>
		private static async Task<bool> TcpProbeAsync(IPAddress addr)
		{
			// One 800 ms budget covers all ports together, not each port.
			using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(800));
			bool found = false;
			var probes = _tcpProbePorts.Select(async port =>
			{
				// This check only skips ports whose probe starts after a success; in-flight probes
				// are stopped by the cancellation instead.
				if (found) return;
				using var client = new TcpClient();
				try
				{
					await client.ConnectAsync(addr, port, cts.Token);
					found = true;
					cts.Cancel();
				}
				catch
				{
					// connection refused, timed out or cancelled for this port
				}
			});
			try { await Task.WhenAll(probes); }
			catch { }
			return found;
		}

		private static readonly int[] _tcpProbePorts = { 80, 443, 445, 135, 22, 3389, 8080, 8443, 23 };
	}
}
