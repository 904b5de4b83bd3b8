using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace drarenix.Tools;

/// <summary>
/// Sends telemetry events and exceptions to App Control Center in the background. Monitoring is the
/// gate in front of it (telemetry switch and consent). Without a configured backend nothing is sent,
/// and a failed send is only logged: telemetry never breaks the app.
/// </summary>
public static class AppControlCenterService {
    private static readonly ConcurrentDictionary<Task<bool>, byte> Pending = new();

    public static void TrackEvent(string eventName, IDictionary<string, string> props, string level) =>
        Send("/events", "event " + eventName, new {
            app = AppControlCenterConfiguration.EventAppName,
            @event = eventName,
            level,
            props = new Dictionary<string, string>(props),
            time_utc = DateTime.UtcNow,
        });

    public static void TrackException(Exception ex, string? info, IDictionary<string, string> props) =>
        Send("/exceptions", "exception " + ex.GetType().Name, new {
            app = AppControlCenterConfiguration.EventAppName,
            type = ex.GetType().FullName,
            message = ex.Message,
            stack_trace = ex.StackTrace,
            info,
            props = new Dictionary<string, string>(props),
            time_utc = DateTime.UtcNow,
        });

    /// <summary>The notices App Control Center publishes for this app; throws when it can't be asked.</summary>
    public static async Task<IReadOnlyList<AppNotificationItem>> GetNotificationsAsync() =>
        await AppControlCenterClient.SendAsync<List<AppNotificationItem>>(HttpMethod.Get, "/notifications?app=" + AppQuery()) ?? [];

    /// <summary>This app's message of the day, null when there is none; throws when it can't be asked.</summary>
    public static async Task<string?> GetMessageOfTheDayAsync() =>
        (await AppControlCenterClient.SendAsync<MessageOfTheDay>(HttpMethod.Get, "/motd?app=" + AppQuery()))?.Message;

    private static string AppQuery() => Uri.EscapeDataString(AppControlCenterConfiguration.EventAppName ?? "");

    private sealed record MessageOfTheDay(string? Message);

    /// <summary>
    /// Waits up to five seconds for sends still on their way; true when all of them arrived.
    /// </summary>
    public static async Task<bool> ShutdownAsync() {
        var all = Task.WhenAll(Pending.Keys);
        if (await Task.WhenAny(all, Task.Delay(TimeSpan.FromSeconds(5))) != all)
            return false;
        return (await all).All(delivered => delivered);
    }

    private static void Send(string endpoint, string what, object payload) {
        if (!AppControlCenterConfiguration.IsEventTrackingConfigured) {
            Logger.Log($"App Control Center not configured: {what} not sent", LogLevel.Trace);
            return;
        }
        var sending = SendAsync(endpoint, what, payload);
        Pending.TryAdd(sending, 0);
        _ = sending.ContinueWith(done => Pending.TryRemove(done, out _));
    }

    private static async Task<bool> SendAsync(string endpoint, string what, object payload) {
        try {
            await InstallTokenProvider.EnsureAsync();
            await AppControlCenterClient.SendAsync<JsonElement>(HttpMethod.Post, endpoint, payload);
            return true;
        } catch (Exception ex) {
            Logger.Log($"App Control Center: {what} not sent: {ex.Message}", LogLevel.Normal);
            return false;
        }
    }
}

/// <summary>
/// One request to App Control Center: route prefix, X-ACC-Key and X-ACC-Install-Token headers and
/// the error format "API Error {status}: {error}", as the sync and add-on clients have them.
/// Requests go out with the names as written (snake_case); answers are read case-insensitively.
/// </summary>
internal static class AppControlCenterClient {
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    private static readonly JsonSerializerOptions JsonOptions = new() {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    internal static Task<T?> SendAsync<T>(HttpMethod method, string endpoint, object? payload = null) {
        AppControlCenterConfiguration.RequireConfigured("AppControlCenter");
        return SendAsync<T>(AppControlCenterConfiguration.BaseUrl, AppControlCenterConfiguration.ApiKey, method, endpoint, payload,
            (status, _, message) => new HttpRequestException(message, null, status));
    }

    /// <summary>
    /// The same request to a given site with a given key; <paramref name="refusal"/> makes the exception
    /// for a non-2xx answer from its status, the error code of the body (if any) and the message.
    /// </summary>
    internal static async Task<T?> SendAsync<T>(string baseUrl, string? apiKey, HttpMethod method, string endpoint,
        object? payload, Func<HttpStatusCode, string?, string, Exception> refusal) {
        using var request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + "/wp-json/appcontrolcenter/v1" + endpoint);
        request.Headers.Add("X-ACC-Key", apiKey);
        if (!string.IsNullOrEmpty(InstallTokenProvider.Current))
            request.Headers.Add("X-ACC-Install-Token", InstallTokenProvider.Current);
        request.Headers.Add("User-Agent", "AppControlCenterClient/1.0");
        if (payload != null)
            request.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");

        using var response = await Http.SendAsync(request);
        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode) {
            var code = ErrorCode(content);
            throw refusal(response.StatusCode, code, $"API Error {(int)response.StatusCode}: {code ?? content}");
        }
        // An empty success body (e.g. 204) reads as "nothing there".
        return string.IsNullOrEmpty(content) ? default : JsonSerializer.Deserialize<T>(content, JsonOptions);
    }

    private static string? ErrorCode(string content) {
        try {
            return JsonSerializer.Deserialize<ErrorBody>(content, JsonOptions)?.Error;
        } catch (JsonException) {
            return null;
        }
    }

    private sealed record ErrorBody(string? Error);
}
