namespace drarenix.PCList.Classes
{
    /// <summary>
    /// Kind of device; stored as its number, so new kinds go at the end.
    /// </summary>
    public enum NetworkDeviceType
    {
        Unknown,
        Computer,
        Server,
        Printer,
        Switch,
        Router,
        AccessPoint,
        Firewall,
        Storage,
        Phone,
        Camera
    }

    /// <summary>
    /// Reachability as the last scan or alive check found it.
    /// </summary>
    public enum NetworkDeviceStatus
    {
        Unknown,
        Online,
        Offline
    }

    /// <summary>
    /// Probes the alive check uses for a device; none falls back to Ping.
    /// </summary>
    [Flags]
    public enum NetworkDeviceAliveCheck
    {
        none = 0,
        Ping = 1,
        ARP = 2,
        http = 4,
        SNMP = 8
    }

    /// <summary>
    /// Ways a device can be reached; None means nothing was detected.
    /// </summary>
    [Flags]
    public enum DeviceAccessTools
    {
        None = 0,
        RDP = 1,
        SSH = 2,
        VNC = 4,
        WebInterface = 8
    }

    public enum DeviceGroupType
    {
        Manual,
        RuleBased,
        Network
    }

    public enum CredentialTypes
    {
        Windows,
        Other
    }

    /// <summary>
    /// How credential passwords are kept in the database.
    /// </summary>
    public enum CredentialStorageMode
    {
        /// <summary>Encrypted with DPAPI for the current Windows user.</summary>
        DpapiUser,
        /// <summary>Stored as entered.</summary>
        PlainText
    }

    public enum DeviceLogCategory
    {
        Scan
    }

    /// <summary>
    /// Probes a network scan uses; combined as flags.
    /// </summary>
    [Flags]
    public enum ScanMethod
    {
        Ping = 1,
        TCP = 2,
        ARP = 4,
        Nbstat = 8,
        Http = 16,
        Snmp = 32
    }
}
