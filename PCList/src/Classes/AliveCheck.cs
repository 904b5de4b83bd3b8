using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using drarenix.Tools;

namespace drarenix.PCList.Classes;

/// <summary>
/// Checks in rounds whether the devices of the list (or of the active group) answer, with each
/// device's own probes, and sets their status and response times. Start runs a round every
/// AliveCheckIntervalSeconds while AliveCheckEnabled is set, AliveCheckParallelism devices at a time.
/// </summary>
public static class AliveCheck
{
    private static readonly HttpClient _http = new(new HttpClientHandler
    {
        UseProxy = false,
        // Devices serve their web interface with self-signed certificates; any answer counts.
        ServerCertificateCustomValidationCallback = (_, _, _, _) => true
    })
    {
        Timeout = TimeSpan.FromSeconds(3)
    };

    private static CancellationTokenSource? _loopCts;
    private static CancellationTokenSource? _roundCts;

    /// <summary>
    /// Group whose members a round checks; null checks every device.
    /// </summary>
    public static int? ActiveGroupId { get; set; }

    /// <summary>(current, total, device name) after each checked device.</summary>
    public static event Action<int, int, string>? ProgressChanged;

    /// <summary>Raised when a round ends, also when it was cancelled.</summary>
    public static event Action? RoundCompleted;

    /// <summary>
    /// Starts the periodic rounds; a second call while they run does nothing.
    /// </summary>
    public static void Start()
    {
        if (_loopCts is not null) return;
        var cts = _loopCts = new CancellationTokenSource();
        _ = Task.Run(() => RunPeriodicAsync(cts.Token));
    }

    public static void Stop()
    {
        _loopCts?.Cancel();
        _loopCts = null;
        CancelCurrentRound();
    }

    /// <summary>
    /// Ends the running round early; the next one starts at the usual interval.
    /// </summary>
    public static void CancelCurrentRound()
    {
        try { _roundCts?.Cancel(); }
        catch (ObjectDisposedException) { }
    }

    private static async Task RunPeriodicAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            var settings = SQLBasedSettings.Current;
            if (settings.AliveCheckEnabled)
            {
                try { await RunRoundAsync(ct); }
                catch (Exception ex) { Logger.Logexception("AliveCheck round failed", ex); }
            }
            try { await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, settings.AliveCheckIntervalSeconds)), ct); }
            catch (OperationCanceledException) { }
        }
    }

    /// <summary>
    /// One round over the devices with an address; statuses change on the UI thread.
    /// </summary>
    public static async Task RunRoundAsync(CancellationToken ct = default)
    {
        using var roundCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _roundCts = roundCts;
        try
        {
            Func<NetworkDevice, bool>? inGroup = ActiveGroupId is int groupId ? DeviceGroupManager.GetMemberFilter(groupId) : null;
            List<NetworkDevice> devices = [];
            await DeviceListManager.RunOnUIThreadAsync(() => devices = DeviceListManager.Devices
                .Where(d => !string.IsNullOrWhiteSpace(d.IPAddress) && (inGroup is null || inGroup(d)))
                .ToList());

            int done = 0;
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = Math.Max(1, SQLBasedSettings.Current.AliveCheckParallelism),
                CancellationToken = roundCts.Token
            };
            await Parallel.ForEachAsync(devices, options, async (device, token) =>
            {
                double? responseMs = await CheckDeviceAsync(device, token);
                await DeviceListManager.RunOnUIThreadAsync(() => ApplyResult(device, responseMs));
                ProgressChanged?.Invoke(Interlocked.Increment(ref done), devices.Count, device.Name);
            });
        }
        catch (OperationCanceledException) when (roundCts.IsCancellationRequested)
        {
            // Cancelled by CancelCurrentRound or Stop.
        }
        finally
        {
            Interlocked.CompareExchange(ref _roundCts, null, roundCts);
            RoundCompleted?.Invoke();
        }
    }

    /// <summary>
    /// Runs the device's probes (Ping when none is set) in the order Ping, ARP, HTTP, SNMP and
    /// returns the response time of the first that answers; null when none answers.
    /// </summary>
    public static async Task<double?> CheckDeviceAsync(NetworkDevice device, CancellationToken ct = default)
    {
        if (!IPAddress.TryParse(device.IPAddress, out var ip)) return null;
        var methods = device.AliveCheckMethod == NetworkDeviceAliveCheck.none
            ? NetworkDeviceAliveCheck.Ping : device.AliveCheckMethod;

        if (methods.HasFlag(NetworkDeviceAliveCheck.Ping) && await PingAsync(ip) is double rtt) return rtt;
        var sw = Stopwatch.StartNew();
        ct.ThrowIfCancellationRequested();
        if (methods.HasFlag(NetworkDeviceAliveCheck.ARP) && await CheckArpAsync(ip)) return sw.Elapsed.TotalMilliseconds;
        sw.Restart();
        ct.ThrowIfCancellationRequested();
        if (methods.HasFlag(NetworkDeviceAliveCheck.http) && await CheckHttpAsync(device)) return sw.Elapsed.TotalMilliseconds;
        sw.Restart();
        ct.ThrowIfCancellationRequested();
        if (methods.HasFlag(NetworkDeviceAliveCheck.SNMP) && await CheckSnmpAsync(device, ip)) return sw.Elapsed.TotalMilliseconds;
        return null;
    }

    /// <summary>
    /// True when a web server answers on the device's address over HTTP or HTTPS, whatever the
    /// status code.
    /// </summary>
    public static async Task<bool> CheckHttpAsync(NetworkDevice device)
    {
        foreach (string scheme in new[] { "http", "https" })
        {
            try
            {
                using var response = await _http.GetAsync($"{scheme}://{device.IPAddress}/", HttpCompletionOption.ResponseHeadersRead);
                return true;
            }
            catch
            {
                // refused, timed out or no HTTP: try the next scheme
            }
        }
        return false;
    }

    private static async Task<double?> PingAsync(IPAddress ip)
    {
        try
        {
            using var ping = new Ping();
            var reply = await ping.SendPingAsync(ip, 1000);
            return reply.Status == IPStatus.Success ? reply.RoundtripTime : null;
        }
        catch
        {
            return null;
        }
    }

    private static async Task<bool> CheckArpAsync(IPAddress ip)
    {
        // The ARP table is read through iphlpapi, which exists on Windows only.
        try { return await Task.Run(() => NativeArp.Resolve(ip)) is not null; }
        catch { return false; }
    }

    private static async Task<bool> CheckSnmpAsync(NetworkDevice device, IPAddress ip)
    {
        // Without a community (device override or group setting) there is nothing to ask with.
        string? community = DeviceGroupManager.GetSnmpCommunityForDevice(device);
        return !string.IsNullOrWhiteSpace(community) && await SnmpClient.QueryAsync(ip, community, 1500) is not null;
    }

    private static void ApplyResult(NetworkDevice device, double? responseMs)
    {
        device.Status = responseMs.HasValue ? NetworkDeviceStatus.Online : NetworkDeviceStatus.Offline;
        device.LastResponseTimeMs = responseMs;
        if (responseMs is not double ms) return;
        device.LastSeen = DateTime.UtcNow;
        // Each new time weighs as much as all earlier ones together.
        device.AverageResponseTimeMs = device.AverageResponseTimeMs is double average ? (average + ms) / 2 : ms;
    }
}
