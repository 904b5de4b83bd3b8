namespace drarenix.Tools;

/// <summary>
/// Where the App Control Center backend is and who this app is there. The host sets these at start
/// from its own settings; while BaseUrl or ApiKey is unset, nothing is sent and the services that
/// need the backend report it as not configured.
/// </summary>
public static class AppControlCenterConfiguration {
    /// <summary>
    /// Site address without the route, e.g. "http://127.0.0.1:5080"; requests go to
    /// {BaseUrl}/wp-json/appcontrolcenter/v1/...
    /// </summary>
    public static string BaseUrl { get; set; } = "";

    /// <summary>Sent as X-ACC-Key with every request.</summary>
    public static string ApiKey { get; set; } = "";

    public static int AppId { get; set; }

    /// <summary>The app's name in events, update info and local store scopes.</summary>
    public static string? EventAppName { get; set; }

    /// <summary>Master switch for telemetry; Monitoring also asks the user's consent.</summary>
    public static bool TelemetryEnabled { get; set; } = true;

    internal static bool IsConfigured =>
        !string.IsNullOrWhiteSpace(BaseUrl) && !string.IsNullOrWhiteSpace(ApiKey);

    /// <summary>
    /// Events can be attributed only with the backend configured and an app name set.
    /// </summary>
    public static bool IsEventTrackingConfigured =>
        IsConfigured && !string.IsNullOrWhiteSpace(EventAppName);

    public static void RequireConfigured(string serviceName) {
        if (!IsConfigured)
            throw new InvalidOperationException(
                $"{serviceName}: App Control Center is not configured (set BaseUrl and ApiKey).");
    }

    public static T RequireDependency<T>(T? dependency, string serviceName, string propertyName,
        string implementationName, string hint) where T : class =>
        dependency ?? throw new InvalidOperationException(
            $"{serviceName}.{propertyName} is not set: assign a {implementationName}. {hint}");
}
