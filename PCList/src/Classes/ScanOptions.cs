using System.Net;
using System.Net.NetworkInformation;

namespace drarenix.PCList.Classes;

/// <summary>
/// What a network scan covers: the adapter, the inclusive IPv4 range, the probes and the optional
/// SNMP community, DNS server, DNS domain and target group.
/// </summary>
public class ScanOptions
{
    public NetworkInterface NetworkAdapter { get; set; } = null!;
    public IPAddress StartAddress { get; set; } = IPAddress.None;
    public IPAddress EndAddress { get; set; } = IPAddress.None;
    public ScanMethod Method { get; set; }
    public string? SnmpCommunity { get; set; }
    public string? TargetGroupName { get; set; }
    public string? DNSServerOverride { get; set; }
    public string? DNSDomain { get; set; }
}
