using System.Diagnostics;
using System.Reflection;
using drarenix.PCList.Classes;
using drarenix.PCList.Plugins;
using PCList.Plugin.CherryST1506;
using PCList.PluginContract;
using PCList.Tests.Core;
using Xunit;

namespace PCList.Tests.Cherry;

/// <summary>
/// The Cherry ST-1506 plug-in needs an add-on the licence never grants here, so PluginLoader lists it as
/// unlicensed; its jobs are tested behind that gate, the plug-in created with a host as PCList would, against
/// the terminal stand-in answering for the hosts in PCLIST_CHERRY_ST1506_HOSTS (each test its own terminals).
/// </summary>
public sealed class CherryPluginTests : CoreDatabase
{
    private const string PluginId = "pclist.builtin.cherryst1506";
    private const string Pin = "1506";
    private static readonly FieldInfo AutoRefreshDone =
        typeof(CherryReaderPlugin).GetField("_autoRefreshDone", BindingFlags.NonPublic | BindingFlags.Static)!;
    // What the network window's Save calls.
    private static readonly Func<DeviceInfo, string, SetNetworkConfigurationRequest, Task> SaveNetworkConfig =
        typeof(CherryReaderPlugin).GetMethod("SaveNetworkConfigAsync", BindingFlags.NonPublic | BindingFlags.Static)!
            .CreateDelegate<Func<DeviceInfo, string, SetNetworkConfigurationRequest, Task>>();

    private readonly CherryReaderPlugin _plugin = new();
    private readonly RecordingPluginHost _host = new(PluginId);

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        Environment.SetEnvironmentVariable("PCLIST_CHERRY_ST1506_HOSTS",
            string.Join(",", Enumerable.Range(1, 8).Select(i => $"127.0.15.{i}")));
        Environment.SetEnvironmentVariable("PCLIST_CHERRY_ST1506_PIN", Pin);
        AutoRefreshDone.SetValue(null, false);
        _plugin.Initialize(_host);
    }

    public override Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("PCLIST_CHERRY_ST1506_HOSTS", null);
        Environment.SetEnvironmentVariable("PCLIST_CHERRY_ST1506_PIN", null);
        PluginSettingsManager.Definitions.Clear();
        return base.DisposeAsync();
    }

    [Fact]
    public void PluginLoader_loads_the_plugin_from_the_Plugins_folder_and_lists_it_as_unlicensed()
    {
        // The build copies it to Plugins/CherryST1506 (PCList.Tests.csproj).
        PluginLoader.LoadAll();

        var plugin = Assert.Single(PluginLoader.UnlicensedPlugins);
        Assert.Equal(PluginId, plugin.Id);
        Assert.NotSame(typeof(CherryReaderPlugin).Assembly, plugin.GetType().Assembly);
        Assert.Equal("Cherry ST-1506", PluginLoader.GetPluginDisplayName(PluginId));
        Assert.DoesNotContain(PluginLoader.ContextMenuPlugins, p => p.Id == PluginId);
        Assert.Empty(PluginLoader.BackgroundRefreshPlugins);
        Assert.Empty(PluginLoader.DeviceFilters);
    }

    [Fact]
    public void Initialize_registers_six_device_properties_and_the_auto_refresh_setting()
    {
        CustomPropertyManager.LoadFromDB();
        var properties = CustomPropertyManager.Definitions.Where(d => d.PluginId == PluginId).ToList();

        Assert.Equal(["cherry_adminpin", "cherry_credentialname", "cherry_erkannt", "cherry_fwVersion",
            "cherry_seriennummer", "cherry_naechsteAblaufdatum"], properties.Select(d => d.Name));
        Assert.Equal([CustomPropertyDataType.Text, CustomPropertyDataType.Text, CustomPropertyDataType.Boolean,
            CustomPropertyDataType.Text, CustomPropertyDataType.Text, CustomPropertyDataType.Text], properties.Select(d => d.DataType));
        var setting = Assert.Single(PluginSettingsManager.Definitions);
        Assert.Equal((PluginId, "auto_refresh_enabled", CustomPropertyDataType.Boolean, "true"),
            (setting.PluginId, setting.Name, setting.DataType, setting.Value));
    }

    [Fact]
    public async Task Detect_marks_the_terminal_detected_and_another_host_not()
    {
        var terminal = await AddDeviceAsync("reader", "127.0.15.1");
        var printer = await AddDeviceAsync("printer", "127.0.16.1");

        await RunAsync("erkennen", terminal, printer);

        Assert.Equal("True", Value(terminal, "cherry_erkannt"));
        Assert.Equal("False", Value(printer, "cherry_erkannt"));
        Assert.Equal(["Detected: 1  |  Not detected: 1"], _host.Messages);
    }

    [Fact]
    public async Task Device_information_without_a_valid_PIN_says_why_and_caches_nothing()
    {
        var noPin = await AddDeviceAsync("reader", "127.0.15.3");
        var wrongPin = await AddDeviceAsync("reader 2", "127.0.15.4", ("cherry_adminpin", "0000"));

        await _plugin.ExecuteAsync([noPin, wrongPin], _host);

        Assert.StartsWith("No admin PIN is set for 'reader'.", _host.Messages[0]);
        Assert.Equal("The terminal refused the admin PIN.", _host.Messages[1]);
        Assert.Null(Value(wrongPin, "cherry_fwVersion"));
    }

    [Fact]
    public async Task Network_settings_are_saved_and_read_back_and_refused_ones_say_why()
    {
        var terminal = await AddDeviceAsync("reader", "127.0.15.5", ("cherry_adminpin", Pin));
        var window = new CherryNetworkConfigViewModel("ethernet", await ReadNetworkConfigAsync("127.0.15.5"),
            request => SaveNetworkConfig(terminal, Pin, request));
        Assert.True(window.UseDhcp);

        window.IsStaticIp = true;
        window.IpAddress = "127.0.15.500";
        await window.SaveCommand.ExecuteAsync(null);
        Assert.StartsWith("The terminal refused the settings.", window.ErrorMessage);
        Assert.True(window.CanSave);

        window.IpAddress = "127.0.15.50";
        window.Gateway = "127.0.15.254";
        window.Dns1 = "127.0.15.53";
        await window.SaveCommand.ExecuteAsync(null);
        Assert.Equal(("Saved.", ""), (window.StatusText, window.ErrorMessage));

        var reread = new CherryNetworkConfigViewModel("ethernet", await ReadNetworkConfigAsync("127.0.15.5"), _ => Task.CompletedTask);
        Assert.Equal((false, "127.0.15.50", "255.255.255.0", "127.0.15.254", "127.0.15.53", ""),
            (reread.UseDhcp, reread.IpAddress, reread.IpNetmask, reread.Gateway, reread.Dns1, reread.Dns2));
    }

    [Fact]
    public async Task Restart_reboots_the_terminal_once_confirmed()
    {
        var terminal = await AddDeviceAsync("reader", "127.0.15.6", ("cherry_adminpin", Pin));
        await using var open = new CherryAt1506Client();
        await open.ConnectAsync("127.0.15.6");
        var session = await open.LoginAsync(Pin);

        _host.Confirm = false;
        await RunAsync("neustart", terminal);
        await open.GetDeviceInformationAsync(session);

        _host.Confirm = true;
        await RunAsync("neustart", terminal);
        Assert.Empty(_host.Messages);
        await Assert.ThrowsAsync<IOException>(() => open.GetDeviceInformationAsync(session));
    }

    [Fact]
    public void The_filter_passes_all_devices_the_detected_or_the_others()
    {
        var filter = Assert.Single(_plugin.GetFilters());
        DeviceInfo[] devices = [Flagged("True"), Flagged("False"), new DeviceInfo()];
        int[] Matching(string option) => [.. Enumerable.Range(0, 3).Where(i => filter.Matches(devices[i], option))];

        Assert.Equal(["All", "Detected", "Not detected"], filter.Options);
        Assert.Equal([0, 1, 2], Matching("All"));
        Assert.Equal([0], Matching("Detected"));
        Assert.Equal([1, 2], Matching("Not detected"));
    }

    /// <summary>
    /// The device-information action caches the same way before it opens its window, which needs WinUI (on
    /// Linux the WinRT runtime then ends the test host), so caching is tested through the background refresh.
    /// </summary>
    [Fact]
    public async Task Background_refresh_caches_firmware_serial_and_nearest_expiry_of_detected_terminals_only()
    {
        // The PIN is the password of the credential the device names.
        CredentialListManager.Credentials.Add(new NetworkDeviceCredentials { Name = "Cherry admin", Password = Pin });
        var detected = await AddDeviceAsync("reader", "127.0.15.7", ("cherry_erkannt", "True"), ("cherry_credentialname", "cherry ADMIN"));
        var other = await AddDeviceAsync("reader 2", "127.0.15.8", ("cherry_erkannt", "False"), ("cherry_adminpin", Pin));
        var gone = await AddDeviceAsync("old reader", "127.0.16.1", ("cherry_erkannt", "True"));

        // Switched off, it does nothing and keeps its once-per-run pass.
        await _host.SetSettingAsync("auto_refresh_enabled", "false");
        await _plugin.OnBackgroundRefreshAsync([detected, other, gone], _host, CancellationToken.None);
        Assert.Null(Value(detected, "cherry_fwVersion"));

        await _host.SetSettingAsync("auto_refresh_enabled", "true");
        await _plugin.OnBackgroundRefreshAsync([detected, other, gone], _host, CancellationToken.None);

        Assert.Equal("1.0.0", Value(detected, "cherry_fwVersion"));
        Assert.Equal("SMCKT-127.0.15.7", Value(detected, "cherry_seriennummer"));
        // The terminal's card expires 20291130 (AUT), 20280615 (AUT2), 20300101 (AUTD).
        Assert.Equal("20280615", Value(detected, "cherry_naechsteAblaufdatum"));
        Assert.Null(Value(other, "cherry_fwVersion"));
        Assert.Equal("False", Value(gone, "cherry_erkannt"));
        Assert.Null(_host.Hints[^1]);
    }

    [Fact]
    public async Task A_cancelled_background_refresh_keeps_the_detection_flags_and_clears_its_hint()
    {
        // Six detected terminals, out of reach for now: five are probed at once, the sixth waits for a slot.
        DeviceInfo[] devices = [.. Enumerable.Range(11, 6).Select(i => new DeviceInfo
        {
            DeviceId = i, Name = "reader", IPAddress = $"127.0.16.{i}",
            CustomProperties = new Dictionary<string, string> { ["cherry_erkannt"] = "True" },
        })];
        // The probes give up after the stand-in's 1 s connect timeout and then rightly store "False": a run
        // that this machine held back that long before the cancel proves nothing and is repeated.
        for (var attempt = 1; ; attempt++)
        {
            AutoRefreshDone.SetValue(null, false);
            using var cancel = new CancellationTokenSource();
            var started = Stopwatch.GetTimestamp();

            var refresh = _plugin.OnBackgroundRefreshAsync(devices, _host, cancel.Token);
            cancel.Cancel();
            var cancelledInTime = Stopwatch.GetElapsedTime(started) < TimeSpan.FromMilliseconds(800);

            // The sixth terminal's wait ends cancelled, unless a slot that a cancelled probe gave back reached it
            // first (SemaphoreSlim may hand a slot to a waiter whose cancel is on its way): then its probe is
            // cancelled and the refresh ends without an exception.
            try { await refresh; } catch (OperationCanceledException) { }
            if (cancelledInTime || attempt == 5)
            {
                Assert.Empty(_host.Writes);
                Assert.Null(_host.Hints[^1]);
                return;
            }
            _host.Writes.Clear();
        }
    }

    private async Task<DeviceInfo> AddDeviceAsync(string name, string ip, params (string Name, string Value)[] values)
    {
        DeviceListManager.AddDeviceOrUpdate(Device(name, ip), out var device);
        foreach (var (property, value) in values)
            await _host.SetCustomPropertyValueAsync(device.DBID, property, value);
        return device.ToPluginInfo();
    }

    private Task RunAsync(string subAction, params DeviceInfo[] devices) =>
        _plugin.GetSubActions().Single(a => a.Id == subAction).ExecuteAsync(devices, _host);

    private static string? Value(DeviceInfo device, string property) =>
        CustomPropertyManager.GetValueForDevice(device.DeviceId, property);

    private static DeviceInfo Flagged(string detected) =>
        new() { CustomProperties = new Dictionary<string, string> { ["cherry_erkannt"] = detected } };

    /// <summary>The terminal's ethernet settings, as the network window opens with them.</summary>
    private static async Task<GetNetworkConfigurationResponse> ReadNetworkConfigAsync(string host)
    {
        await using var client = new CherryAt1506Client();
        await client.ConnectAsync(host);
        var session = await client.LoginAsync(Pin);
        return await client.GetNetworkConfigurationAsync(session, "ethernet");
    }
}
