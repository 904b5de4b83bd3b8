namespace drarenix.PCList.Classes;

/// <summary>
/// One entry of a device's event log.
/// </summary>
public class DeviceLogEntry
{
    public DateTime Timestamp { get; init; }
    public DeviceLogCategory Category { get; init; }
    public bool Success { get; init; }
    public string Message { get; init; } = string.Empty;
}
