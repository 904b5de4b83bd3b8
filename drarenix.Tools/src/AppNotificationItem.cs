namespace drarenix.Tools;

/// <summary>
/// One notice App Control Center publishes for this app (shown in the settings' notification list).
/// </summary>
public sealed class AppNotificationItem {
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
}
