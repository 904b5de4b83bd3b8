namespace PCList.Plugin.PSTools.ViewModels;

/// <summary>Single "Key = Value" statistic from PsPing output, e.g. "Lost = 0 (0% loss)".</summary>
public class PsPingStatEntry
{
    public string Key   { get; init; } = string.Empty;
    public string Value { get; init; } = string.Empty;
}
