namespace PCList.PluginContract;

/// <summary>
/// One entry of a plug-in's context-menu submenu; the handler runs on the selected devices.
/// </summary>
public sealed record PluginSubAction(
    string Id,
    string DisplayName,
    string Glyph,
    Func<IReadOnlyList<DeviceInfo>, IPluginHost, Task> ExecuteAsync);
