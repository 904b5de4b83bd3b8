using PCList.PluginContract;

namespace PCList.Plugin.CherryST1506;

/// <summary>
/// Context-menu and background-refresh plugin for Cherry ST-1506 card terminals reached over the network.
/// <para>
/// Protocol knowledge lives in <see cref="CherryAt1506Client"/>,
/// response-code handling in <see cref="CherryErrors"/>.
/// </para>
/// <para>
/// The admin PIN is taken from a device property or, failing that, from a named entry
/// in the credential manager.
/// </para>
/// </summary>
public sealed class CherryReaderPlugin : IContextMenuPlugin, IBackgroundRefreshPlugin
{
    // --- Host-registered custom property names ---
    private const string AdminPinProperty       = "cherry_adminpin";
    private const string CredentialNameProperty = "cherry_credentialname";
    private const string DetectedProperty       = "cherry_erkannt";
    private const string FwVersionProperty      = "cherry_fwVersion";
    private const string SerialProperty         = "cherry_seriennummer";
    private const string ExpiryProperty         = "cherry_naechsteAblaufdatum";

    private const string AutoRefreshSetting = "auto_refresh_enabled";

    /// <summary>Max. simultaneous device connections during background refresh.</summary>
    private const int MaxParallelRefresh = 5;

    // --- Plugin identity ---
    public string Id => "pclist.builtin.cherryst1506";
    public string DisplayName => "Cherry ST-1506";
    public string IconGlyph => "\uE968";

    /// <summary>
    /// Because of this check, the action methods dereference IPAddress with '!'.
    /// </summary>
    public bool CanExecute(DeviceInfo device) => !string.IsNullOrWhiteSpace(device.IPAddress);

    public void Initialize(IPluginHost host)
    {
        // PIN and credential-manager entry are set per device by the user; the other
        // properties are written by the plugin itself.
        host.RegisterCustomProperty(AdminPinProperty,
            "Cherry ST-1506 Admin PIN");
        host.RegisterCustomProperty(CredentialNameProperty,
            "Cherry ST-1506 Credentials (name from credential manager)");
        host.RegisterCustomProperty(DetectedProperty,
            "Cherry ST-1506 detected", CustomPropertyDataType.Boolean);
        host.RegisterCustomProperty(FwVersionProperty,
            "Cherry ST-1506 Firmware Version");
        host.RegisterCustomProperty(SerialProperty,
            "Cherry ST-1506 Serial Number (SMC-KT)");
        host.RegisterCustomProperty(ExpiryProperty,
            "Cherry ST-1506 next expiry date (SMC-KT)");

        host.RegisterSetting(AutoRefreshSetting,
            "Automatically refresh Cherry ST-1506 in background",
            CustomPropertyDataType.Boolean, "true");
    }

    /// <summary>
    /// "Detected" filter: per device using the plugin-maintained detection flag
    /// from <see cref="DetectedProperty"/>. No network traffic at check time –
    /// the flag is refreshed by detection and background refresh runs.
    /// </summary>
    private sealed class CherryDetectedFilter : IDeviceFilter
    {
        public string FilterId => "cherryst1506.erkannt";
        public string DisplayName => "Cherry ST-1506";
        public IReadOnlyList<string> Options => new[] { "All", "Detected", "Not detected" };
        public bool Matches(DeviceInfo device, string selectedOption)
        {
            var raw = device.CustomProperties.GetValueOrDefault(DetectedProperty);
            // A missing or unrecognised value counts as not detected.
            var detected = string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase);
            return selectedOption == "All" || (selectedOption == "Detected" ? detected : !detected);
        }
    }

    public IReadOnlyList<IDeviceFilter> GetFilters() => [new CherryDetectedFilter()];

    public IReadOnlyList<PluginSubAction> GetSubActions() =>
    [
        new PluginSubAction("erkennen",     "Detect Cherry device", "\uE721", DetectAsync),
        new PluginSubAction("geraeteinfo",  "Device Information",   "\uE946", ShowDeviceInfoAsync),
        new PluginSubAction("netzwerk",     "Network Settings",     "\uE774", ShowNetworkConfigAsync),
        new PluginSubAction("neustart",     "Restart",             "\uE777", RebootAsync)
    ];

    /// <summary>
    /// Default action: shows the device information.
    /// </summary>
    public Task ExecuteAsync(DeviceInfo device, IPluginHost host) => ShowDeviceInfoAsync(device, host);

    public Task ExecuteAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host) => ShowDeviceInfoAsync(devices, host);

    /// <summary>
    /// Device-property PIN first; otherwise falls back to the credentials-manager entry.
    /// </summary>
    private static string? ResolvePin(DeviceInfo device, IPluginHost host)
    {
        var rawPin = device.CustomProperties.GetValueOrDefault(AdminPinProperty);
        // A blank or whitespace-only PIN counts as unset. A non-blank PIN is returned untrimmed.
        if (!string.IsNullOrWhiteSpace(rawPin)) return rawPin;

        var credentialName = device.CustomProperties.GetValueOrDefault(CredentialNameProperty);
        if (!string.IsNullOrWhiteSpace(credentialName))
        {
            var resolved = host.TryGetCredential(credentialName);
            // Only the password of the credential is used.
            if (resolved is not null) return resolved.Value.password;
        }

        // Null means neither source supplied a PIN. Callers then show MissingPinMessage or skip
        // the device.
        return null;
    }

    private static string MissingPinMessage(string deviceName) =>
        $"No admin PIN is set for '{deviceName}'.\n" +
        "Please set the \"Cherry ST-1506 Admin PIN\" property or link \"Cherry ST-1506 Credentials\" " +
        "to the name of an entry in the credential manager.";

    /// <summary>
    /// Detection: queries <c>GetApiVersion</c> without logging in. Any error
    /// (timeout, connection refused, invalid response, …) **or** an empty value means
    /// "not detected".
    /// </summary>
    private static async Task<bool> ProbeApiVersionAsync(DeviceInfo device, CancellationToken ct)
    {
        // Without an address there is no connection attempt; the device simply counts as not
        // detected.
        if (string.IsNullOrWhiteSpace(device.IPAddress)) return false;
        try
        {
            await using var client = new CherryAt1506Client();
            await client.ConnectAsync(device.IPAddress!, ct);
            var response = await client.GetApiVersionAsync(ct);
            // A reply with an empty version string also counts as not detected.
            return !string.IsNullOrEmpty(response.ApiVersion);
        }
        catch when (!ct.IsCancellationRequested)
        {
            // A cancelled probe says nothing about the device: its error propagates, so a
            // cancelled background refresh stores no flag.
            return false;
        }
    }

    /// <summary>Probes each device, stores the detection flag and shows a summary.</summary>
    private static async Task DetectAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host)
    {
        int detected = 0, notDetected = 0;
        for (var i = 0; i < devices.Count; i++)
        {
            var device = devices[i];
            await host.ShowStatusAsync($"Checking {device.Name}…", i + 1, devices.Count);
            // Detection has no cancellation, so every probe runs to completion.
            var isCherry = await ProbeApiVersionAsync(device, CancellationToken.None);
            // bool.ToString() writes "True"/"False", which is why every reader of this property
            // compares case-insensitively.
            await host.SetCustomPropertyValueAsync(device.DeviceId, DetectedProperty,
                isCherry.ToString());
            if (isCherry) detected++; else notDetected++;
        }
        await host.HideStatusAsync();
        await host.ShowInfoAsync("Cherry ST-1506 Detection",
            $"Detected: {detected}  |  Not detected: {notDetected}");
    }

    // ----------------------------------------------------------------- Geräteinfo
    private static async Task ShowDeviceInfoAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host)
    {
        // One window per device, processed sequentially.
        foreach (var d in devices) await ShowDeviceInfoAsync(d, host);
    }

    private static async Task ShowDeviceInfoAsync(DeviceInfo device, IPluginHost host)
    {
        // The PIN is checked before any connection is opened, so a missing PIN costs no network
        // traffic.
        var pin = ResolvePin(device, host);
        if (pin is null)
        {
            await host.ShowErrorAsync("Cherry ST-1506", MissingPinMessage(device.Name));
            return;
        }

        await host.ShowStatusAsync($"Connecting to {device.Name}…", 0, 0);
        await using var client = new CherryAt1506Client();
        string? sessionId = null;
        try
        {
            await client.ConnectAsync(device.IPAddress!);
            sessionId = await client.LoginAsync(pin);
            var info = await client.GetDeviceInformationAsync(sessionId);
            await host.HideStatusAsync();

            await CacheDeviceInfoAsync(device.DeviceId, info, host);
            new CherryDeviceInfoWindow(device.Name, info).Activate();
        }
        catch (CherryApiException ex)
        {
            await host.HideStatusAsync();
            await host.ShowErrorAsync("Cherry ST-1506", CherryErrors.Translate(ex.ApiError));
        }
        catch (Exception ex)
        {
            await host.HideStatusAsync();
            await host.ShowErrorAsync("Cherry ST-1506",
                $"Connection to '{device.Name}' failed:\n{ex.Message}");
        }
        finally
        {
            // Best-effort logout.
            if (sessionId is not null)
            {
                // Logout runs only after a successful login. Its errors are swallowed so they
                // never replace the message already shown.
                try { await client.LogoutAsync(sessionId); } catch { }
            }
        }
    }

    /// <summary>
    /// Stores the firmware version, the serial number and the <b>earliest</b> of the
    /// expiry dates (<c>SmcktExpirationDateAUT</c> … <c>AUTD</c>) as plain string device
    /// properties, so they can be shown in a grid column / badge.
    /// </summary>
    private static async Task CacheDeviceInfoAsync(int deviceId, GetDeviceInformationResponse info, IPluginHost host)
    {
        if (!string.IsNullOrEmpty(info.FwVersion))
            await host.SetCustomPropertyValueAsync(deviceId, FwVersionProperty, info.FwVersion);
        if (!string.IsNullOrEmpty(info.SmcktSerialNumber))
            await host.SetCustomPropertyValueAsync(deviceId, SerialProperty, info.SmcktSerialNumber);

        // Ordinal ordering gives the earliest date only when all three values share a fixed-width,
        // year-first layout. For example, "2025-11-30" sorts before "2026-02-01".
        var nextExpiry = new[] { info.SmcktExpirationDateAUT, info.SmcktExpirationDateAUT2, info.SmcktExpirationDateAUTD }
            .Where(d => !string.IsNullOrEmpty(d))
            .OrderBy(d => d, StringComparer.Ordinal)   // dates compared as strings
            .FirstOrDefault();
        // If all three dates are empty, the previously cached expiry stays unchanged. Empty
        // firmware or serial values above likewise never overwrite cached ones.
        if (nextExpiry is not null)
            await host.SetCustomPropertyValueAsync(deviceId, ExpiryProperty, nextExpiry);
    }

    // ----------------------------------------------------------------- Netzwerk
    private static async Task ShowNetworkConfigAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host)
    {
        // The network editor only edits one device at a time; with a larger selection the
        // first device is used.
        if (devices.Count == 0) return;
        var device = devices[0];
        // Only the first device is used; the rest of the selection is ignored after the notice.
        if (devices.Count > 1)
            await host.ShowInfoAsync("Cherry ST-1506",
                $"Network settings can only be edited for one device at a time. Using '{device.Name}'.");

        var pin = ResolvePin(device, host);
        if (pin is null)
        {
            await host.ShowErrorAsync("Cherry ST-1506", MissingPinMessage(device.Name));
            return;
        }

        await host.ShowStatusAsync($"Connecting to {device.Name}…", 0, 0);
        await using var client = new CherryAt1506Client();
        string? sessionId = null;
        try
        {
            await client.ConnectAsync(device.IPAddress!);
            sessionId = await client.LoginAsync(pin);
            var config = await client.GetNetworkConfigurationAsync(sessionId, "ethernet");
            await host.HideStatusAsync();

            // Changes are saved through a fresh session once the user applies them in the window.
            new CherryNetworkConfigWindow(device.Name, config,
                request => SaveNetworkConfigAsync(device, pin, request)).Activate();
        }
        catch (CherryApiException ex)
        {
            await host.HideStatusAsync();
            await host.ShowErrorAsync("Cherry ST-1506", CherryErrors.Translate(ex.ApiError));
        }
        catch (Exception ex)
        {
            await host.HideStatusAsync();
            await host.ShowErrorAsync("Cherry ST-1506",
                $"Connection to '{device.Name}' failed:\n{ex.Message}");
        }
        finally
        {
            if (sessionId is not null)
            {
                try { await client.LogoutAsync(sessionId); } catch { }
            }
        }
    }

    /// <summary>
    /// Reconnects with a fresh session just for the PUT – the GET's session is already logged
    /// out by the time the user sees the form.
    /// </summary>
    private static async Task SaveNetworkConfigAsync(DeviceInfo device, string pin, SetNetworkConfigurationRequest request)
    {
        await using var client = new CherryAt1506Client();
        await client.ConnectAsync(device.IPAddress!);
        // A failed connect or login throws before any session exists, so there is nothing to log
        // out.
        var sessionId = await client.LoginAsync(pin);
        try { await client.SetNetworkConfigurationAsync(sessionId, request); }
        finally { try { await client.LogoutAsync(sessionId); } catch { } }
    }

    // ----------------------------------------------------------------- Neustart
    private static async Task RebootAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host)
    {
        foreach (var device in devices)
        {
            var confirmed = await host.ConfirmAsync("Restart",
                $"Restart '{device.Name}' now?\nThe connection to the device will be briefly interrupted.");
            // A declined device is skipped; the remaining devices are still offered.
            if (!confirmed) continue;

            var pin = ResolvePin(device, host);
            if (pin is null)
            {
                await host.ShowErrorAsync("Cherry ST-1506", MissingPinMessage(device.Name));
                continue;
            }

            await host.ShowStatusAsync($"Restarting {device.Name}…", 0, 0);
            try
            {
                // The client lives inside the outer try, so connect and login failures reach the
                // outer catches. The inner catches cover only the reboot command itself.
                await using var client = new CherryAt1506Client();
                await client.ConnectAsync(device.IPAddress!);
                var sessionId = await client.LoginAsync(pin);
                try
                {
                    await client.RebootAsync(sessionId);
                }
                catch (CherryApiException ex)
                {
                    await host.ShowErrorAsync("Cherry ST-1506", CherryErrors.Translate(ex.ApiError));
                }
                // The connection dropping after the reboot command is expected, so any other
                // error here is only logged and the restart is treated as successful.
                catch (Exception ex)
                {
                    // Any non-API error after the reboot command is treated as the device going
                    // down. It is logged but not reported to the user.
                    host.Log($"Restart of '{device.Name}': connection closed after reboot command " +
                             $"({ex.Message}) – likely successful.");
                }
            }
            catch (CherryApiException ex)
            {
                await host.ShowErrorAsync("Cherry ST-1506", CherryErrors.Translate(ex.ApiError));
            }
            catch (Exception ex)
            {
                await host.ShowErrorAsync("Cherry ST-1506",
                    $"Connection to '{device.Name}' failed:\n{ex.Message}");
            }
            finally
            {
                // The status is hidden on every outcome, before the next device's confirmation
                // prompt.
                await host.HideStatusAsync();
            }
        }
    }

    // --- Background refresh ---

    private static bool _autoRefreshDone;   // once per application run

    /// <summary>
    /// Background refresh for all <b>detected</b> devices: minimal probe per device
    /// (GetApiVersion), and only if it still answers, login + Get Device Information to
    /// keep firmware version and expiry date cache fresh.
    /// Runs at most <see cref="MaxParallelRefresh"/> devices in parallel.
    /// </summary>
    public async Task OnBackgroundRefreshAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host, CancellationToken ct)
    {
        // Only the exact stored string "true" enables the refresh.
        if (host.GetSetting(AutoRefreshSetting, "true") != "true")
        {
            host.Log("Cherry ST-1506 background refresh: disabled (setting).");
            return;
        }
        // The static flag is set before any work starts, so a later call in the same run returns
        // at once, even if this pass was cancelled or failed. Because the flag is tested after the
        // setting, a disabled setting does not use up the once-per-run pass.
        if (_autoRefreshDone) return;
        _autoRefreshDone = true;

        var knownDevices = devices
            .Where(d => string.Equals(d.CustomProperties.GetValueOrDefault(DetectedProperty), "True",
                StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (knownDevices.Count == 0)
        {
            host.Log("Cherry ST-1506 background refresh: no known devices, skipped.");
            return;
        }

        host.Log($"Cherry ST-1506 background refresh started ({knownDevices.Count} known devices, " +
                 $"max {MaxParallelRefresh} parallel)…");

        var processed = 0;
        // All device lambdas start as soon as WhenAll enumerates the sequence. The semaphore, not
        // Select, is what limits live connections to MaxParallelRefresh.
        using var sem = new SemaphoreSlim(MaxParallelRefresh);
        var tasks = knownDevices.Select(async device =>
        {
            if (ct.IsCancellationRequested) return;
            // The wait stays outside the try on purpose. If the wait is cancelled, no slot was
            // taken, so the finally must not Release. The OperationCanceledException then
            // propagates out of Task.WhenAll.
            await sem.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                await RefreshDeviceAsync(device, host, ct);
            }
            catch (Exception ex)
            {
                host.Log($"Cherry ST-1506 background refresh failed for '{device.Name}' " +
                         $"({device.IPAddress}): {ex.Message}");
            }
            finally
            {
                // The slot is released before the UI hint is awaited, so a slow hint update never
                // holds back the next device.
                sem.Release();
                // Completions run concurrently, so the counter is shared through Interlocked.
                // Failed devices count as processed too.
                await host.ShowBackgroundHintAsync(
                    $"Cherry ST-1506: {Interlocked.Increment(ref processed)}/{knownDevices.Count}");
            }
        });
        try { await Task.WhenAll(tasks); }
        finally { await host.ShowBackgroundHintAsync(null); }   // clear the progress hint, also when cancelled
        host.Log("Cherry ST-1506 background refresh completed.");
    }

    /// <summary>
    /// Probe + (if still reachable) login + Get Device Information for one device.
    /// Errors propagate to the caller, which logs them.
    /// </summary>
    private static async Task RefreshDeviceAsync(DeviceInfo device, IPluginHost host, CancellationToken ct)
    {
        // Minimal probe first: anonymous GetApiVersion – still reachable?
        var stillDetected = await ProbeApiVersionAsync(device, ct);
        // The flag is rewritten on every refresh. An unreachable device drops out of the filter
        // and out of the known-device list for the next run.
        await host.SetCustomPropertyValueAsync(device.DeviceId, DetectedProperty,
            stillDetected.ToString());
        if (!stillDetected) return;

        var pin = ResolvePin(device, host);
        // Without a PIN, only the detection flag is updated, and nothing is logged.
        if (pin is null) return;

        await using var client = new CherryAt1506Client();
        await client.ConnectAsync(device.IPAddress!, ct);
        // Login stays outside the try because a failed login leaves no session to log out.
        var sessionId = await client.LoginAsync(pin, ct);
        try
        {
            var info = await client.GetDeviceInformationAsync(sessionId, ct);
            await CacheDeviceInfoAsync(device.DeviceId, info, host);
        }
        finally
        {
            // Logout errors are swallowed so they never replace the result or the exception from
            // the information request.
            try { await client.LogoutAsync(sessionId, ct); } catch { }
        }
    }
}
