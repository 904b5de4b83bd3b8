/*
 * Wraps a JSON-over-HTTP sync service that covers group onboarding, device pairing, encrypted
 * message exchange and device removal. Each public method builds a request through CreateRequest,
 * adds a body through JsonContent when it posts, and passes the request to SendRequestAsync, which
 * throws on a failed status and otherwise deserializes the body into the result type. DeviceToken
 * is read each time a request is built, so a value assigned to it applies to every later call.
 * PollMessagesAsync sends its request itself so that a 410 Gone response can be reported as a
 * resync signal instead of an error. BuildError turns every error body into a
 * DeviceSyncApiException.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace drarenix.Tools.Sync;

public sealed class DeviceSyncClient
{
    /// <summary>
    /// Created once in the constructor and reused for every request this instance sends.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Stored without a trailing slash so that the path appended in CreateRequest never produces a
    /// double slash; a base ending in "/" becomes the same base without it.
    /// </summary>
    private readonly string _baseUrl;
    private readonly string _apiKey;
    /// <summary>
    /// Used only when reading responses. Request bodies are serialized in JsonContent without these
    /// options, so their field names stay exactly as written in the anonymous objects (snake_case),
    /// while response fields are matched case-insensitively.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    /// <summary>
    /// When null or empty, CreateRequest leaves out the device-token header.
    /// </summary>
    public string? DeviceToken { get; set; }

    public DeviceSyncClient(string baseUrl, string apiKey)
    {
        if (string.IsNullOrWhiteSpace(baseUrl)) throw new ArgumentException("Base URL cannot be empty.", nameof(baseUrl));
        _baseUrl = baseUrl.TrimEnd('/');
        // A null key throws here, but an empty string is accepted.
        _apiKey = apiKey ?? throw new ArgumentNullException(nameof(apiKey));

        _httpClient = new HttpClient();
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }

    // --- Group Onboarding Endpoints ---

    public async Task<DeviceRegistrationResult> CreateGroupAsync(string deviceId, string deviceLabel, string email, string? ownerId = null)
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/create-group");
        // A null ownerId is still sent, as a JSON null, because the default serializer settings
        // write null properties.
        request.Content = JsonContent(new { device_id = deviceId, device_label = deviceLabel, owner_id = ownerId, email });
        return await SendRequestAsync<DeviceRegistrationResult>(request);
    }

    public async Task VerifyGroupEmailAsync(string code)
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/verify-email");
        request.Content = JsonContent(new { code });
        // The parsed result is discarded, so the call fails only through the exception for a
        // non-success status or a response that cannot be parsed.
        await SendRequestAsync<SuccessResult>(request);
    }

    public async Task ResendGroupEmailAsync()
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/resend-email");
        // Sends the body "{}" rather than no content.
        request.Content = JsonContent(new { });
        await SendRequestAsync<SuccessResult>(request);
    }

    // --- Pairing Endpoints ---

    public async Task<StartPairingResult> StartPairingAsync(string ephemeralPublicKeyBase64, bool createNewGroup = false, string? deviceId = null, string? deviceLabel = null, string? ownerEmail = null)
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/pairing/start");
        request.Content = JsonContent(new { ephemeral_public_key = ephemeralPublicKeyBase64, create_new_group = createNewGroup, device_id = deviceId, device_label = deviceLabel, owner_email = ownerEmail });
        return await SendRequestAsync<StartPairingResult>(request);
    }

    public async Task<JoinPairingResult> JoinPairingAsync(string sessionToken, string ephemeralPublicKeyBase64)
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/pairing/join");
        request.Content = JsonContent(new { session_token = sessionToken, ephemeral_public_key = ephemeralPublicKeyBase64 });
        return await SendRequestAsync<JoinPairingResult>(request);
    }

    public async Task<PairingStatusResult> GetPairingStatusAsync(string sessionToken)
    {
        // The token is escaped so that characters such as "&" or "+" cannot split or alter the
        // query string.
        using var request = CreateRequest(HttpMethod.Get, $"/sync/pairing/status?session_token={Uri.EscapeDataString(sessionToken)}");
        return await SendRequestAsync<PairingStatusResult>(request);
    }

    public async Task DeliverWrappedKeyAsync(string sessionToken, string wrappedGroupKeyBase64)
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/pairing/deliver-key");
        request.Content = JsonContent(new { session_token = sessionToken, wrapped_group_key = wrappedGroupKeyBase64 });
        await SendRequestAsync<SuccessResult>(request);
    }

    public async Task<CollectKeyResult> CollectWrappedKeyAsync(string sessionToken)
    {
        using var request = CreateRequest(HttpMethod.Get, $"/sync/pairing/collect?session_token={Uri.EscapeDataString(sessionToken)}");
        return await SendRequestAsync<CollectKeyResult>(request);
    }

    public async Task<DeviceRegistrationResult> FinalizePairingAsync(string sessionToken, string deviceId, string deviceLabel)
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/pairing/finalize");
        request.Content = JsonContent(new { session_token = sessionToken, device_id = deviceId, device_label = deviceLabel });
        return await SendRequestAsync<DeviceRegistrationResult>(request);
    }

    // --- Messaging Endpoints ---

    public async Task<PublishMessageResult> PublishMessageAsync(byte[] ciphertext, string contentType = "app-data")
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/messages");
        request.Content = JsonContent(new
        {
            ciphertext = Convert.ToBase64String(ciphertext),
            content_type = contentType
        });
        return await SendRequestAsync<PublishMessageResult>(request);
    }

    public async Task<PollMessagesResult> PollMessagesAsync(long afterSeq, int limit = 200)
    {
        using var request = CreateRequest(HttpMethod.Get, $"/sync/messages?after_seq={afterSeq}&limit={limit}");
        // Sent here rather than through SendRequestAsync so that the status can be checked for 410
        // before the generic failure path throws.
        using var response = await _httpClient.SendAsync(request);
        var content = await response.Content.ReadAsStringAsync();

        // This check must stay ahead of IsSuccessStatusCode, because 410 is a failure status and
        // would otherwise throw. The returned result keeps default values for every property
        // except ResyncRequired.
        if (response.StatusCode == System.Net.HttpStatusCode.Gone)
        {
            return new PollMessagesResult { ResyncRequired = true };
        }

        if (!response.IsSuccessStatusCode)
        {
            throw BuildError(response.StatusCode, content);
        }

        PollMessagesResponse? parsed;
        try
        {
            parsed = JsonSerializer.Deserialize<PollMessagesResponse>(content, _jsonOptions);
        }
        catch (JsonException ex)
        {
            throw new HttpRequestException("Failed to parse API response.", ex);
        }

        // Missing fields fall back: null messages become an empty array, and a missing LatestSeq
        // keeps the caller's cursor. For afterSeq 42 and a body of "null", the result holds no
        // messages and LatestSeq 42.
        return new PollMessagesResult
        {
            Messages = parsed?.Messages ?? Array.Empty<SyncMessageItem>(),
            LatestSeq = parsed?.LatestSeq ?? afterSeq
        };
    }

    public async Task AckMessagesAsync(long seq)
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/ack");
        request.Content = JsonContent(new { seq });
        await SendRequestAsync<SuccessResult>(request);
    }

    // --- Revoke Endpoints ---

    public async Task RevokeDeviceAsync(string deviceIdToRevoke)
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/devices/revoke");
        request.Content = JsonContent(new { device_id = deviceIdToRevoke });
        await SendRequestAsync<SuccessResult>(request);
    }

    public async Task<SuccessResult> LeaveCurrentDeviceAsync()
    {
        using var request = CreateRequest(HttpMethod.Post, "/sync/devices/leave");
        request.Content = JsonContent(new { });
        return await SendRequestAsync<SuccessResult>(request);
    }

    // --- Core Helpers ---

    private static StringContent JsonContent(object payload) =>
        new(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");

    /// <summary>
    /// Every endpoint string begins with "/", which is appended after the fixed REST prefix. The
    /// API key header is added to every request; the two token headers are added only when they
    /// hold a value.
    /// </summary>
    private HttpRequestMessage CreateRequest(HttpMethod method, string endpoint)
    {
        var request = new HttpRequestMessage(method, $"{_baseUrl}/wp-json/appcontrolcenter/v1{endpoint}");
        request.Headers.Add("X-ACC-Key", _apiKey);

        if (!string.IsNullOrEmpty(InstallTokenProvider.Current))
            request.Headers.Add("X-ACC-Install-Token", InstallTokenProvider.Current);
        if (!string.IsNullOrEmpty(DeviceToken))
            request.Headers.Add("X-ACC-Device-Token", DeviceToken);
            
        request.Headers.Add("User-Agent", "DeviceSyncClient/1.0");
        return request;
    }

    /// <summary>
    /// Shared send path for every endpoint except polling. The request is disposed by the calling
    /// method's using statement, not here.
    /// </summary>
    private async Task<T> SendRequestAsync<T>(HttpRequestMessage request)
    {
        using var response = await _httpClient.SendAsync(request);
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            throw BuildError(response.StatusCode, content);
        }

        // An empty body returns default(T), which is null for reference types, so a method such as
        // LeaveCurrentDeviceAsync can return null.
        if (string.IsNullOrEmpty(content)) return default!;

        try
        {
            // A body of "null" likewise deserializes to null.
            return JsonSerializer.Deserialize<T>(content, _jsonOptions)!;
        }
        catch (JsonException ex)
        {
            throw new HttpRequestException("Failed to parse API response.", ex);
        }
    }

    /// <summary>
    /// Returns the exception instead of throwing it, so callers write "throw BuildError(...)". For
    /// a 404 with body {"error":"x"}, the message is "API Error 404: x". A body that is not JSON,
    /// or is empty, lands in the catch block and is quoted verbatim.
    /// </summary>
    private HttpRequestException BuildError(System.Net.HttpStatusCode statusCode, string content)
    {
        try
        {
            var error = JsonSerializer.Deserialize<ErrorResponse>(content, _jsonOptions);
            return new DeviceSyncApiException(statusCode, $"API Error {(int)statusCode}: {error?.Error ?? content}");
        }
        catch (JsonException)
        {
            return new DeviceSyncApiException(statusCode, $"API Error {(int)statusCode}: {content}");
        }
    }
}
