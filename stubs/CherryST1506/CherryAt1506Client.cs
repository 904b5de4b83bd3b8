// Stands in for the Cherry ST-1506 card terminal and the plug-in's client for it. No protocol of the terminal is
// in the tree, so this client opens no connection: it simulates an ST-1506 for each host listed in the
// environment variable PCLIST_CHERRY_ST1506_HOSTS (addresses separated by commas, e.g. 127.0.0.1), whose admin
// PIN is PCLIST_CHERRY_ST1506_PIN (unset: every PIN is refused). Any other host does not answer: the connection
// attempt times out. A terminal keeps its sessions and network settings while the program runs; a restart ends
// its sessions and connections. Errors the terminal reports are CherryApiException with a response code;
// transport failures are ordinary exceptions. Each request takes a short round trip and honours cancellation.
// On Windows the real client's files take this folder's place (PCList.Plugin.CherryST1506.csproj).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace PCList.Plugin.CherryST1506;

internal sealed class CherryAt1506Client : IAsyncDisposable
{
    private const string HostsVariable = "PCLIST_CHERRY_ST1506_HOSTS";
    private const string PinVariable = "PCLIST_CHERRY_ST1506_PIN";
    private const string EthernetInterface = "ethernet";
    private static readonly TimeSpan RoundTrip = TimeSpan.FromMilliseconds(20);
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(1);
    private static readonly ConcurrentDictionary<string, Terminal> Terminals = new(StringComparer.OrdinalIgnoreCase);

    private Terminal? _terminal;
    private int _boot;

    public async Task ConnectAsync(string host, CancellationToken ct = default)
    {
        var hosts = (Environment.GetEnvironmentVariable(HostsVariable) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var answers = hosts.Contains(host, StringComparer.OrdinalIgnoreCase);
        await Task.Delay(answers ? RoundTrip : ConnectTimeout, ct);
        if (!answers) throw new SocketException((int)SocketError.TimedOut);
        _terminal = Terminals.GetOrAdd(host, h => new Terminal(h));
        _boot = _terminal.Boot;
    }

    public async Task<GetApiVersionResponse> GetApiVersionAsync(CancellationToken ct = default)
    {
        await SendAsync(ct);
        return new GetApiVersionResponse { ApiVersion = "1.0" };
    }

    public async Task<string> LoginAsync(string pin, CancellationToken ct = default)
    {
        var terminal = await SendAsync(ct);
        if (pin != Environment.GetEnvironmentVariable(PinVariable)) throw new CherryApiException("PIN_INVALID");
        var sessionId = Guid.NewGuid().ToString("N");
        lock (terminal) terminal.Sessions.Add(sessionId);
        return sessionId;
    }

    public async Task<GetDeviceInformationResponse> GetDeviceInformationAsync(string sessionId, CancellationToken ct = default)
    {
        var terminal = await SendAsync(ct, sessionId);
        lock (terminal)
        {
            var net = terminal.Network;
            return new GetDeviceInformationResponse
            {
                DeviceName = "ST-1506 " + terminal.Host,
                ProductShortName = "ST-1506",
                FwVersion = "1.0.0",
                KioskMode = false,
                ActiveInterface = EthernetInterface,
                NetworkMode = net.UseDhcp ? "Dhcp" : "Static",
                UseDhcp = net.UseDhcp,
                IpAddress = net.IpAddress,
                IpNetmask = net.IpNetmask,
                Gateway = net.Gateway,
                Dns1 = net.Dns1,
                Dns2 = net.Dns2,
                SmcktSerialNumber = "SMCKT-" + terminal.Host,
                SmcktExpirationDateAUT = "20291130",
                SmcktExpirationDateAUT2 = "20280615",
                SmcktExpirationDateAUTD = "20300101",
            };
        }
    }

    public async Task<GetNetworkConfigurationResponse> GetNetworkConfigurationAsync(string sessionId, string networkInterface)
    {
        var terminal = await SendAsync(default, sessionId, networkInterface);
        lock (terminal)
        {
            var net = terminal.Network;
            return new GetNetworkConfigurationResponse
            {
                UseDhcp = net.UseDhcp, NetworkMode = net.UseDhcp ? "Dhcp" : "Static", IpAddress = net.IpAddress,
                IpNetmask = net.IpNetmask, Gateway = net.Gateway, Dns1 = net.Dns1, Dns2 = net.Dns2,
            };
        }
    }

    /// <summary>
    /// A static address needs an address and mask; gateway and name servers may be empty. Under DHCP the
    /// terminal keeps its leased address.
    /// </summary>
    public async Task SetNetworkConfigurationAsync(string sessionId, SetNetworkConfigurationRequest request)
    {
        var terminal = await SendAsync(default, sessionId, request.NetworkInterface);
        static bool IsAddress(string value, bool optional) =>
            (optional && value.Length == 0) || (IPAddress.TryParse(value, out var a) && a.AddressFamily == AddressFamily.InterNetwork);
        if (!IsAddress(request.Dns1, true) || !IsAddress(request.Dns2, true) || (!request.UseDhcp
            && (!IsAddress(request.IpAddress, false) || !IsAddress(request.IpNetmask, false) || !IsAddress(request.Gateway, true))))
            throw new CherryApiException("PARAMETER_INVALID");
        lock (terminal)
        {
            var net = terminal.Network;
            terminal.Network = request.UseDhcp
                ? net with { UseDhcp = true, Dns1 = request.Dns1, Dns2 = request.Dns2 }
                : new NetworkSettings(false, request.IpAddress, request.IpNetmask, request.Gateway, request.Dns1, request.Dns2);
        }
    }

    /// <summary>The terminal acknowledges, then restarts: every session and connection ends.</summary>
    public async Task RebootAsync(string sessionId)
    {
        var terminal = await SendAsync(default, sessionId);
        lock (terminal)
        {
            terminal.Sessions.Clear();
            terminal.Boot++;
        }
    }

    public async Task LogoutAsync(string sessionId, CancellationToken ct = default)
    {
        var terminal = await SendAsync(ct, sessionId);
        lock (terminal) terminal.Sessions.Remove(sessionId);
    }

    public ValueTask DisposeAsync()
    {
        _terminal = null;
        return ValueTask.CompletedTask;
    }

    /// <summary>One request: the round trip, then the terminal checks the connection, session and interface.</summary>
    private async Task<Terminal> SendAsync(CancellationToken ct, string? sessionId = null, string? networkInterface = null)
    {
        var terminal = _terminal ?? throw new InvalidOperationException("Not connected.");
        await Task.Delay(RoundTrip, ct);
        lock (terminal)
        {
            if (terminal.Boot != _boot) throw new IOException("The terminal closed the connection.");
            if (sessionId is not null && !terminal.Sessions.Contains(sessionId)) throw new CherryApiException("SESSION_INVALID");
        }
        if (networkInterface is not null && networkInterface != EthernetInterface) throw new CherryApiException("INTERFACE_UNKNOWN");
        return terminal;
    }

    private sealed record NetworkSettings(bool UseDhcp, string IpAddress, string IpNetmask, string Gateway, string Dns1, string Dns2);

    private sealed class Terminal(string host)
    {
        public string Host { get; } = host;
        public int Boot { get; set; }
        public HashSet<string> Sessions { get; } = [];
        public NetworkSettings Network { get; set; } = new(true, host, "255.255.255.0", "", "", "");
    }
}
