using PCList.Plugin.PSTools.ViewModels;
using PCList.PluginContract;

namespace PCList.Plugin.PSTools;

/// <summary>
/// Context-menu plugin that runs the Sysinternals PsTools against a device: system information, ping,
/// services and event log, each in its own window for every selected device.
/// <para>
/// The PsTools folder is the setting <see cref="PsToolsPathSetting"/>, which the host hands out as
/// <see cref="IPluginHost.PsToolsPath"/>. A tool that can't be started from there ends in the view model's
/// error text.
/// </para>
/// </summary>
public sealed class PsToolsPlugin : IContextMenuPlugin
{
    private const string PsToolsPathSetting = "PsToolsPath";

    // --- Plugin identity (the host reads the PsTools folder under this id) ---
    public string Id => "com.drarenix.pclist.pstools";
    public string DisplayName => "PsTools";
    public string IconGlyph => "\uE756";

    /// <summary>
    /// The PsTools are run against the device's address, so the action methods dereference IPAddress with '!'.
    /// </summary>
    public bool CanExecute(DeviceInfo device) => !string.IsNullOrWhiteSpace(device.IPAddress);

    public void Initialize(IPluginHost host)
        => host.RegisterSetting(PsToolsPathSetting,
            "PsTools folder (psinfo, psping, psservice, psloglist)", CustomPropertyDataType.Text, "");

    public IReadOnlyList<IDeviceFilter>? GetFilters() => null;

    public IReadOnlyList<PluginSubAction> GetSubActions() =>
    [
        new PluginSubAction("psinfo",    "System information", "\uE946", ShowSystemInfoAsync),
        new PluginSubAction("psping",    "Ping",               "\uE839", ShowPingAsync),
        new PluginSubAction("psservice", "Services",           "\uE912", ShowServicesAsync),
        new PluginSubAction("psloglist", "Event log",          "\uE81C", ShowEventLogAsync)
    ];

    /// <summary>
    /// Default action: shows the system information.
    /// </summary>
    public Task ExecuteAsync(DeviceInfo device, IPluginHost host) => ShowSystemInfoAsync([device], host);

    public Task ExecuteAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host) => ShowSystemInfoAsync(devices, host);

    /// <summary>
    /// One window per device, each for the device's address and name with the PsTools folder of the
    /// settings; the windows open at once and load side by side.
    /// </summary>
    private static Task ForEachDevice(IReadOnlyList<DeviceInfo> devices, IPluginHost host,
        Func<string, string, string, Task> open)
        => Task.WhenAll(devices.Select(d => open(d.IPAddress!, d.Name, host.PsToolsPath)));

    private static Task ShowSystemInfoAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host)
        => ForEachDevice(devices, host, (target, name, psToolsPath) =>
        {
            var viewModel = new PsInfoViewModel(target, name, psToolsPath);
            new PsInfoWindow(viewModel).Activate();
            return viewModel.LoadCommand.ExecuteAsync(null);
        });

    /// <summary>
    /// Pings with the view model's defaults (ICMP, four times); the window runs it again with a port or count.
    /// </summary>
    private static Task ShowPingAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host)
        => ForEachDevice(devices, host, (target, name, psToolsPath) =>
        {
            var viewModel = new PsPingViewModel(target, name, psToolsPath);
            new PsPingWindow(viewModel).Activate();
            return viewModel.RunCommand.ExecuteAsync(null);
        });

    private static Task ShowServicesAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host)
        => ForEachDevice(devices, host, (target, name, psToolsPath) =>
        {
            var viewModel = new ServiceListViewModel(target, name, psToolsPath);
            new ServiceListWindow(viewModel).Activate();
            return viewModel.LoadCommand.ExecuteAsync(null);
        });

    private static Task ShowEventLogAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host)
        => ForEachDevice(devices, host, (target, name, psToolsPath) =>
        {
            var viewModel = new EventLogViewModel(target, name, psToolsPath);
            new EventLogWindow(viewModel).Activate();
            return viewModel.LoadCommand.ExecuteAsync(null);
        });
}
