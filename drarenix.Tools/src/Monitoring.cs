/*
 * Sends telemetry through App Control Center only when
 * AppControlCenterConfiguration.TelemetryEnabled is set and the consent check passes, logging each
 * attempt through Logger. Every event and exception gets shared tags added before it is forwarded
 * to AppControlCenterService: process bitness, a "<feature> used" entry for each name in
 * FeatureUsage, an optional user id, and caller-supplied extras. FeatureUsage is process-wide
 * state, so features recorded earlier appear on every later send. The JSON-mapped classes are
 * plain request and response shapes.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace drarenix.Tools;


/// <summary>
/// Response carrying a map of aggregate statistics.
/// </summary>
public sealed class StatisticsResponse {
    [JsonPropertyName("statistics")]
    public Dictionary<string, object> Statistics { get; set; } = new();
}

/// <summary>
/// Request to track an app event.
/// </summary>
public sealed class TrackEventRequest {
    [JsonPropertyName("app")]
    public string App { get; set; } = "";

    [JsonPropertyName("event")]
    public string Event { get; set; } = "";
}

public static class FeatureUsage {
    /// <summary>
    /// Static and shared by every caller, it keeps features in first-added order.
    /// </summary>
    private static readonly List<string> features = new();

    public static void AddFeature(string feature) {
        // The duplicate check uses the list's default, case-sensitive string comparison, so
        // "Export" and "export" are stored as two features.
        if (!features.Contains(feature))
            features.Add(feature);
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers see later additions and can change what
    /// gets tagged.
    /// </summary>
    public static IList<string> GetFeatures() => features;
}

public static class Monitoring {
    /// <summary>
    /// The default returns true, so consent is assumed until a host replaces this.
    /// </summary>
    public static Func<bool> ConsentProvider { get; set; } = () => true;

    public static Func<IDictionary<string, string>>? AdditionalTagsProvider { get; set; }

    public static string? UserId { get; set; }

    internal static bool IsConsentGiven() {
        try {
            return ConsentProvider();
        } catch {
            return false;
        }
    }

    public static void SendAppException(Exception exc, string? additionalinfo = null) {
        if (exc == null)
            return;
        if (!AppControlCenterConfiguration.TelemetryEnabled || !IsConsentGiven())
            return;

        Logger.Log("App-Exception: " + additionalinfo + ": " + exc.Message, LogLevel.Normal);

        var props = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(additionalinfo))
            props["Info"] = additionalinfo!;
        AddAdditionalTags(props);

        AppControlCenterService.TrackException(exc, additionalinfo, props);
    }

    public static bool SendAppEvent(string eventname, IDictionary<string, string> props) {
        // Returns false when telemetry is off or consent is refused.
        if (!AppControlCenterConfiguration.TelemetryEnabled || !IsConsentGiven()) {
            Logger.Log("App-Event: " + eventname + " (transmission disabled by user)", LogLevel.Trace);
            return false;
        }

        Logger.Log("App-Event: " + eventname, LogLevel.Trace);

        // Tags are written into the caller's dictionary itself, overwriting any caller keys with
        // the same names, such as "Is64Bit".
        AddAdditionalTags(props);
        AppControlCenterService.TrackEvent(eventname, props, "info");

        // Once the gate passes, the return value reports whether event tracking is configured, not
        // whether this event was delivered.
        return AppControlCenterConfiguration.IsEventTrackingConfigured;
    }

    public static bool SendAppEvent(string eventname, string eventp1 = "", string eventp2 = "") {
        // Empty or null parameters are left out instead of being sent as empty values.
        var props = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(eventp1))
            props["eventp1"] = eventp1;
        if (!string.IsNullOrEmpty(eventp2))
            props["eventp2"] = eventp2;
        return SendAppEvent(eventname, props);
    }

    private static void AddAdditionalTags(IDictionary<string, string> tags) {
        tags["Is64Bit"] = Environment.Is64BitProcess.ToString();
        foreach (var feature in FeatureUsage.GetFeatures())
            tags[feature + " used"] = "true";
        if (!string.IsNullOrEmpty(UserId))
            tags["user_id"] = UserId!;

        // Provider entries are applied last, so they override the built-in tags: a provider
        // returning "user_id" replaces the value taken from UserId.
        var provider = AdditionalTagsProvider;
        if (provider == null)
            return;

        // If the provider throws partway through, entries it already produced stay in the tags and
        // the send continues.
        try {
            foreach (var kv in provider())
                tags[kv.Key] = kv.Value;
        } catch {
            // ignore
        }
    }

    public static void TrackFeatureUsed(string feature) =>
        SendAppEvent("Feature.Used", new Dictionary<string, string> { ["feature"] = feature });

    public static void TrackWindow(string window) =>
        SendAppEvent("Window.View", new Dictionary<string, string> { ["window"] = window });

    /// <summary>
    /// Sends a "SimBenchmark" event with the given simulation metrics
    /// through App Control Center, after checking the consent gate.
    /// </summary>
    public static bool SendBenchmarkMetrics(
        string backendName,
        string collisionHandler,
        int totalBodies,
        int heavyBodies,
        int lightBodies,
        bool isGalaxyMode,
        double speedFactor,
        double avgStepMs,
        double achievedSpeedRatio,
        double drawTimeMs,
        double framesPerSecond,
        double dataBrowserPreviewTimeMs,
        double snapshotTimeMs,
        double uiUpdateTimeMs,
        double frameSetupTimeMs,
        double d3dRenderTimeMs,
        double liveViewTimeMs,
        double overlayTimeMs,
        double theta,
        string appVersion,
        int simScore = 0) {
        // Invariant culture keeps numbers culture-neutral, so 1.5 is sent as "1.5" and never
        // "1,5". The boolean uses its default "True"/"False" text.
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        var props = new Dictionary<string, string> {
            ["BackendName"] = backendName,
            ["CollisionHandler"] = collisionHandler,
            ["TotalBodies"] = totalBodies.ToString(inv),
            ["HeavyBodies"] = heavyBodies.ToString(inv),
            ["LightBodies"] = lightBodies.ToString(inv),
            ["IsGalaxyMode"] = isGalaxyMode.ToString(),
            ["SpeedFactor"] = speedFactor.ToString(inv),
            ["AvgStepMs"] = avgStepMs.ToString(inv),
            ["AchievedSpeedRatio"] = achievedSpeedRatio.ToString(inv),
            ["DrawTimeMs"] = drawTimeMs.ToString(inv),
            ["FramesPerSecond"] = framesPerSecond.ToString(inv),
            ["DataBrowserPreviewTimeMs"] = dataBrowserPreviewTimeMs.ToString(inv),
            ["SnapshotTimeMs"] = snapshotTimeMs.ToString(inv),
            ["UiUpdateTimeMs"] = uiUpdateTimeMs.ToString(inv),
            ["FrameSetupTimeMs"] = frameSetupTimeMs.ToString(inv),
            ["D3DRenderTimeMs"] = d3dRenderTimeMs.ToString(inv),
            ["LiveViewTimeMs"] = liveViewTimeMs.ToString(inv),
            ["OverlayTimeMs"] = overlayTimeMs.ToString(inv),
            ["Theta"] = theta.ToString(inv),
            ["AppVersion"] = appVersion,
            ["SimScore"] = simScore.ToString(inv),
        };
        // Consent and enablement are checked inside SendAppEvent, which also supplies the return
        // value.
        return SendAppEvent("SimBenchmark", props);
    }

    /// <summary>
    /// Delegates to AppControlCenterService.ShutdownAsync and passes its boolean result through
    /// unchanged.
    /// </summary>
    public static Task<bool> Shutdown() => AppControlCenterService.ShutdownAsync();
}
