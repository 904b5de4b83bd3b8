namespace drarenix.PCList.Classes;

/// <summary>
/// Identifies a scanned device: its kind from the SNMP system description and object id, its
/// manufacturer from the MAC's OUI. Only values still unknown on the device are filled in.
/// </summary>
public static class DeviceFingerprinter
{
    /// <summary>
    /// Checked in order against the lower-case system description; the first match wins.
    /// </summary>
    private static readonly (string Keyword, NetworkDeviceType Type)[] DescriptionKeywords =
    [
        ("printer", NetworkDeviceType.Printer), ("jetdirect", NetworkDeviceType.Printer),
        ("access point", NetworkDeviceType.AccessPoint), ("firewall", NetworkDeviceType.Firewall),
        ("fortigate", NetworkDeviceType.Firewall), ("pfsense", NetworkDeviceType.Firewall),
        ("switch", NetworkDeviceType.Switch), ("router", NetworkDeviceType.Router),
        ("synology", NetworkDeviceType.Storage), ("qnap", NetworkDeviceType.Storage),
        ("camera", NetworkDeviceType.Camera), ("voip", NetworkDeviceType.Phone), ("phone", NetworkDeviceType.Phone),
        ("windows server", NetworkDeviceType.Server), ("windows", NetworkDeviceType.Computer),
    ];

    /// <summary>Enterprise prefix of Microsoft's SNMP agent.</summary>
    private const string MicrosoftEnterpriseOid = "1.3.6.1.4.1.311.";

    public static async Task FingerprintAsync(NetworkDevice device, SynchronizationContext? ctx, string? sysDescr, string? sysObjectId)
    {
        NetworkDeviceType type = Classify(sysDescr, sysObjectId);

        // The OUI is the first three bytes, "AA:BB:CC", of the MAC as the scanner formats it; a
        // locally administered MAC (second bit of the first byte set) has no vendor to look up.
        string mac = device.MACAddress;
        bool hasOui = mac.Length >= 8 && byte.TryParse(mac[..2], System.Globalization.NumberStyles.HexNumber, null, out byte first)
            && (first & 0x02) == 0;
        string vendor = hasOui && string.IsNullOrWhiteSpace(device.Manufacturer)
            ? await OuiOnlineLookup.LookupAsync(mac[..8])
            : string.Empty;

        // The live device is bound to the UI, so it is changed on the UI context.
        await UiThreadInvoker.PostAsync(ctx, () =>
        {
            if (type != NetworkDeviceType.Unknown && device.DeviceType == NetworkDeviceType.Unknown)
                device.DeviceType = type;
            if (!string.IsNullOrWhiteSpace(vendor) && string.IsNullOrWhiteSpace(device.Manufacturer))
            {
                device.Manufacturer = vendor;
                device.ManufacturerLastUpdated = DateTime.UtcNow;
            }
            return device;
        });
    }

    private static NetworkDeviceType Classify(string? sysDescr, string? sysObjectId)
    {
        string descr = sysDescr?.ToLowerInvariant() ?? string.Empty;
        foreach (var (keyword, type) in DescriptionKeywords)
            if (descr.Contains(keyword)) return type;
        return sysObjectId?.StartsWith(MicrosoftEnterpriseOid) == true ? NetworkDeviceType.Computer : NetworkDeviceType.Unknown;
    }
}
