/*
 * Builds the plugin-facing DeviceInfo from a NetworkDevice, turning null text into empty strings
 * and reducing the device status to an online flag.
 */
using drarenix.PCList.Classes;
using PCList.PluginContract;

namespace drarenix.PCList.Plugins;

/// <summary>
/// Maps internal NetworkDevice to the public DeviceInfo contract.
/// </summary>
internal static class DeviceInfoMapper
{
    /// <summary>
    /// The five text fields coalesce null to "", so plugins never receive null there; IsOnline is
    /// true only for NetworkDeviceStatus.Online and false for any other status.
    /// </summary>
    public static DeviceInfo ToPluginInfo(this NetworkDevice device) => new()
    {
        DeviceId = device.DBID,
        Name = device.Name ?? "",
        IPAddress = device.IPAddress ?? "",
        MACAddress = device.MACAddress ?? "",
        Manufacturer = device.Manufacturer ?? "",
        Description = device.Description ?? "",
        DeviceType = device.DeviceType.ToString(),
        IsOnline = device.Status == NetworkDeviceStatus.Online,
        CustomProperties = CustomPropertyManager.GetNamedValuesForDevice(device.DBID),
    };
}
