namespace PCList.Plugin.PSTools.ViewModels;

/// <summary>Single "Key: Value" line from PsInfo output.</summary>
public class PsInfoEntry
{
    public string Key   { get; init; } = string.Empty;
    public string Value { get; init; } = string.Empty;
}
