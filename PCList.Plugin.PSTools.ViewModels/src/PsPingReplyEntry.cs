namespace PCList.Plugin.PSTools.ViewModels;

/// <summary>Single reply line from PsPing output.</summary>
public class PsPingReplyEntry
{
    /// <summary>
    /// Text is never null, even when not set at init.
    /// </summary>
    public string Text      { get; init; } = string.Empty;
    public bool   IsTimeout { get; init; }
}
