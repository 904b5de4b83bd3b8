/*
 * Defines a network device record that Entity Framework Core stores in the database and that
 * CommunityToolkit source generators make observable, so UI bindings are notified whenever a
 * property changes. The class attribute builds one composite index over name, IP address and MAC
 * address. Response times and custom property values are marked not mapped, so they exist only in
 * memory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;

namespace drarenix.PCList.Classes;

[Index(nameof(Name), nameof(IPAddress), nameof(MACAddress))]
public partial class NetworkDevice:ObservableObject
{
    /// <summary>
    /// The [Key] attribute makes this the primary key.
    /// </summary>
    [Key]
    [ObservableProperty]
    public partial int DBID { get; set; }

    [ObservableProperty]
    public partial string Name { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string Description { get; set; }= string.Empty;

    [ObservableProperty]
    public partial string MACAddress { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string IPAddress { get; set; } = string.Empty;

    [ObservableProperty]
    public partial NetworkDeviceType DeviceType { get; set; } = NetworkDeviceType.Unknown;

    [ObservableProperty]
    public partial NetworkDeviceStatus Status { get; set; } = NetworkDeviceStatus.Unknown;

    [ObservableProperty]
    public partial NetworkDeviceAliveCheck AliveCheckMethod { get; set; } =
        NetworkDeviceAliveCheck.none;

    [ObservableProperty]
    public partial DeviceAccessTools AccessTools { get; set; } = DeviceAccessTools.None;

    [ObservableProperty]
    public partial string Manufacturer { get; set; } =string.Empty;

    /// <summary>
    /// The four timestamps default to the current UTC time when an instance is constructed; EF Core
    /// overwrites them with stored values when it loads a row.
    /// </summary>
    [ObservableProperty]
    public partial DateTime MACAddressLastUpdated { get; set; } = DateTime.UtcNow;

    [ObservableProperty]
    public partial DateTime ManufacturerLastUpdated { get; set; } =DateTime.UtcNow;

    [ObservableProperty]
    public partial DateTime LastSeen { get; set; } = DateTime.UtcNow;

    [ObservableProperty]
    public partial DateTime FirstSeen { get; set; } = DateTime.UtcNow;

    [ObservableProperty]
    public partial string? DNSDomain { get; set; }

    [ObservableProperty]
    public partial string? SnmpCommunityOverride { get; set; }

    [ObservableProperty]
    public partial string OpenPorts { get; set; } = string.Empty;

    /// <summary>
    /// Nullable, unlike the other timestamps, so it stays null until explicitly set.
    /// </summary>
    [ObservableProperty]
    public partial DateTime? OpenPortsLastUpdated { get; set; }
    
    /// <summary>
    /// Not persisted, so this value is lost whenever the device is reloaded from the database.
    /// </summary>
    [ObservableProperty]
    [NotMapped]
    public partial double? LastResponseTimeMs { get; set; } 

    [ObservableProperty]
    [NotMapped]
    public partial double? AverageResponseTimeMs { get; set; } 

    /// <summary>
    /// Maps a custom property id to its text value; held only in memory.
    /// </summary>
    [ObservableProperty]
    [NotMapped]
    public partial Dictionary<int, string> CustomPropertyValues { get; set; }=new Dictionary<int, string>();

    /// <summary>
    /// Falls back to an empty string for an unknown id, so a lookup of id 7 with no entry returns
    /// "".
    /// </summary>
    public string GetCustomPropertyValue(int propertyId) => CustomPropertyValues.GetValueOrDefault(propertyId, "");
}
