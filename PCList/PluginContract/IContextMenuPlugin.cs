namespace PCList.PluginContract;

/// <summary>
/// A plug-in that adds an entry to the device list's context menu.
/// </summary>
public interface IContextMenuPlugin
{
    string Id { get; }
    string DisplayName { get; }
    string IconGlyph { get; }

    /// <summary>
    /// Add-on the plug-in needs; null lets the host's own table decide.
    /// </summary>
    string? RequiredAddOnId => null;

    bool CanExecute(DeviceInfo device);
    void Initialize(IPluginHost host);
    IReadOnlyList<IDeviceFilter>? GetFilters();
    IReadOnlyList<PluginSubAction> GetSubActions();
    Task ExecuteAsync(DeviceInfo device, IPluginHost host);
    Task ExecuteAsync(IReadOnlyList<DeviceInfo> devices, IPluginHost host);
}
