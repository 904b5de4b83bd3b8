/*
 * Calls a remote add-on HTTP API with JSON POST requests. Each public method builds its request
 * with CreateRequest, which joins the base URL and a fixed path and adds the key headers. It then
 * attaches a serialized anonymous payload and passes the request to SendRequestAsync. That helper
 * turns a non-success status into an AddonApiException through BuildError, returns default for an
 * empty body, and otherwise deserializes the body without regard to case. One HttpClient with a
 * 20-second timeout is kept for the object's lifetime.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace drarenix.Tools.Addons
{
    public sealed class AddonClient
    {
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;
        private readonly string _apiKey;
        private readonly JsonSerializerOptions _jsonOptions;

        public AddonClient(string baseUrl, string apiKey)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentException("Base URL cannot be empty.", nameof(baseUrl));

            // Trailing slashes are trimmed because every path appended later starts with "/"; a
            // base ending in "/" would otherwise produce "//wp-json".
            _baseUrl = baseUrl.TrimEnd('/');
            // An empty key is accepted, but null is not; the key is sent as a header on every
            // request.
            _apiKey = apiKey ?? throw new ArgumentNullException(nameof(apiKey));

            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(20)
            };

            // JSON property names bind to members of the result types regardless of case.
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
        }

        public async Task<AddonStatusResult> GetStatusAsync(string accountKey)
        {
            using var request = CreateRequest(HttpMethod.Post, "/addons/paddle/status");
            request.Content = JsonContent(new { accountKey });

            return await SendRequestAsync<AddonStatusResult>(request);
        }

        public async Task<AddonSpendResult> SpendAsync(string accountKey, string addonKey, int amount, string idempotencyKey, string reason = "")
        {
            using var request = CreateRequest(HttpMethod.Post, "/addons/paddle/spend");
            request.Content = JsonContent(new
            {
                accountKey,
                addonKey,
                amount,
                idempotencyKey,
                reason
            });

            return await SendRequestAsync<AddonSpendResult>(request);
        }

        public async Task RequestRecoveryAsync(string email)
        {
            using var request = CreateRequest(HttpMethod.Post, "/addons/paddle/recover/request");
            request.Content = JsonContent(new { email });

            // The body is parsed only to check that it is valid JSON, and the value is then
            // discarded; a parse failure still throws.
            await SendRequestAsync<JsonElement>(request);
        }

        public async Task<RecoveredAddonAccount[]> ConfirmRecoveryAsync(string email, string code)
        {
            using var request = CreateRequest(HttpMethod.Post, "/addons/paddle/recover/confirm");
            request.Content = JsonContent(new { email, code });

            var result = await SendRequestAsync<AddonRecoveryConfirmResult>(request);
            // A null result, as from an empty body, or a missing Accounts list yields an empty
            // array instead of null.
            return result?.Accounts ?? Array.Empty<RecoveredAddonAccount>();
        }

        private static StringContent JsonContent(object payload)
        {
            // Default serializer options are used, so the anonymous types' member names, such as
            // accountKey, are sent exactly as written.
            return new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string endpoint)
        {
            var request = new HttpRequestMessage(method, _baseUrl + "/wp-json/appcontrolcenter/v1" + endpoint);
            request.Headers.Add("X-ACC-Key", _apiKey);
            if (!string.IsNullOrEmpty(InstallTokenProvider.Current))
                request.Headers.Add("X-ACC-Install-Token", InstallTokenProvider.Current);
            request.Headers.Add("User-Agent", "AddonClient/1.0");
            return request;
        }

        private async Task<T> SendRequestAsync<T>(HttpRequestMessage request)
        {
            using var response = await _httpClient.SendAsync(request);
            // The body is read before the status check so that error bodies can be handed to
            // BuildError.
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw BuildError(response.StatusCode, content);
            }

            // An empty success body returns default(T), which is null for reference types despite
            // the non-nullable signature.
            if (string.IsNullOrEmpty(content))
                return default!;

            try
            {
                return JsonSerializer.Deserialize<T>(content, _jsonOptions)!;
            }
            catch (JsonException ex)
            {
                // Parse failures are rewrapped, so callers see an HttpRequestException with the
                // JsonException as its inner exception.
                throw new HttpRequestException("Failed to parse API response.", ex);
            }
        }

        private AddonApiException BuildError(HttpStatusCode statusCode, string content)
        {
            try
            {
                var error = JsonSerializer.Deserialize<AddonErrorResponse>(content, _jsonOptions);
                // The message prefers the server's Error field and falls back to the raw body; for
                // example, status 400 with an Error of "x" gives "API Error 400: x".
                return new AddonApiException(statusCode, error?.Error, error?.Balance, $"API Error {(int)statusCode}: {error?.Error ?? content}");
            }
            catch (JsonException)
            {
                // A body that isn't JSON still produces an exception, carrying the raw text but no
                // error code or balance.
                return new AddonApiException(statusCode, null, null, $"API Error {(int)statusCode}: {content}");
            }
        }
    }
}
