namespace PCList.Plugin.PSTools.ViewModels;

/// <summary>Single event record from psloglist output.</summary>
public class EventLogEntry
{
    public string Time        { get; init; } = string.Empty;
    /// <summary>Event type as psloglist writes it: "Error", "Warning", "Information", "Audit Success", …</summary>
    public string Type        { get; init; } = string.Empty;
    public string Source      { get; init; } = string.Empty;
    public string EventId     { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;

    public bool IsError   => Type.Equals("Error", StringComparison.OrdinalIgnoreCase);
    public bool IsWarning => Type.Equals("Warning", StringComparison.OrdinalIgnoreCase);
    public bool IsInfo    => Type.Equals("Information", StringComparison.OrdinalIgnoreCase);
}
