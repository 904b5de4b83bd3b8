namespace PCList.PluginContract;

/// <summary>
/// A plug-in that refreshes its data for the listed devices in the background.
/// </summary>
public interface IBackgroundRefreshPlugin
{
    Task OnBackgroundRefreshAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host, CancellationToken ct);
}
