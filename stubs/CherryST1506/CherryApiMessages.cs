// Stands in for the request and response types of the Cherry ST-1506 terminal's client (no protocol of the
// terminal is in the tree; see CherryAt1506Client.cs): the members the plug-in reads and writes.
namespace PCList.Plugin.CherryST1506;

internal sealed class GetApiVersionResponse
{
    public string? ApiVersion { get; init; }
}

/// <summary>Dates are yyyyMMdd; an empty value is one the terminal does not report.</summary>
internal sealed class GetDeviceInformationResponse
{
    public string DeviceName { get; init; } = "";
    public string ProductShortName { get; init; } = "";
    public string ProviderId { get; init; } = "";
    public string ProductType { get; init; } = "";
    public string ProductTypeVersion { get; init; } = "";
    public string IdleScreenMessage { get; init; } = "";
    public string FwVersion { get; init; } = "";
    public string FwGroupVersion { get; init; } = "";
    public string BuildVersion { get; init; } = "";
    public string BootloaderVersion { get; init; } = "";
    public string HwVersion { get; init; } = "";
    public string Environment { get; init; } = "";
    public bool? KioskMode { get; init; }
    public string ActiveInterface { get; init; } = "";
    public string? NetworkMode { get; init; }
    public bool? UseDhcp { get; init; }
    public string IpAddress { get; init; } = "";
    public string IpNetmask { get; init; } = "";
    public string Gateway { get; init; } = "";
    public string Dns1 { get; init; } = "";
    public string Dns2 { get; init; } = "";
    public string EthernetMacAddress { get; init; } = "";
    public string UsbMacAddress { get; init; } = "";
    public string UsbHostMacAddress { get; init; } = "";
    public string NtpSyncStatus { get; init; } = "";
    public string NtpSyncServer { get; init; } = "";
    public string SicctPeerIp { get; init; } = "";
    public string SmcktSerialNumber { get; init; } = "";
    public string SmcktProductTypeVersion { get; init; } = "";
    public string SmcktPersonalization { get; init; } = "";
    public string SmcktExpirationDateAUT { get; init; } = "";
    public string SmcktExpirationDateAUT2 { get; init; } = "";
    public string SmcktExpirationDateAUTD { get; init; } = "";
}

/// <summary>NetworkMode is "Dhcp" or "Static".</summary>
internal sealed class GetNetworkConfigurationResponse
{
    public bool? UseDhcp { get; init; }
    public string? NetworkMode { get; init; }
    public string? IpAddress { get; init; }
    public string? IpNetmask { get; init; }
    public string? Gateway { get; init; }
    public string? Dns1 { get; init; }
    public string? Dns2 { get; init; }
}

/// <summary>Under DHCP the address, mask and gateway are sent empty.</summary>
internal sealed class SetNetworkConfigurationRequest
{
    public string NetworkInterface { get; set; } = "";
    public bool UseDhcp { get; set; }
    public string IpAddress { get; set; } = "";
    public string IpNetmask { get; set; } = "";
    public string Gateway { get; set; } = "";
    public string Dns1 { get; set; } = "";
    public string Dns2 { get; set; } = "";
}
