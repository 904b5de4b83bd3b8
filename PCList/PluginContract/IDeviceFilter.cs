namespace PCList.PluginContract;

/// <summary>
/// A filter a plug-in offers for the device list; the user picks one of its options.
/// </summary>
public interface IDeviceFilter
{
    string FilterId { get; }
    string DisplayName { get; }
    IReadOnlyList<string> Options { get; }
    bool Matches(DeviceInfo device, string selectedOption);
}
