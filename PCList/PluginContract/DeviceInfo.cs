namespace PCList.PluginContract;

/// <summary>
/// Snapshot of one device as plug-ins see it; CustomProperties is keyed by property name.
/// </summary>
public sealed class DeviceInfo
{
    public int DeviceId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string IPAddress { get; init; } = string.Empty;
    public string MACAddress { get; init; } = string.Empty;
    public string Manufacturer { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string DeviceType { get; init; } = string.Empty;
    public bool IsOnline { get; init; }
    public IReadOnlyDictionary<string, string> CustomProperties { get; init; } = new Dictionary<string, string>();
}
