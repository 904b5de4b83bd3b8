using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace drarenix.Tools.Licensing;

/// <summary>
/// The licence routes of App Control Center ({baseUrl}/wp-json/appcontrolcenter/v1/licenses/...), sent
/// like every other request of this library (X-ACC-Key, X-ACC-Install-Token, snake_case bodies). A
/// refusal throws <see cref="LicenseApiException"/> with the server's error code; validation and the
/// portable activation answer with <see cref="LicenseStatusResult.Valid"/> and a reason instead.
/// </summary>
internal sealed class LicenseClient(string baseUrl, string? apiKey)
{
    public Task<LicenseStatusResult?> ActivateAsync(string licenseKey, string deviceId, string deviceName)
        => Post<LicenseStatusResult>("/activate", new { license_key = licenseKey, device_id = deviceId, device_name = deviceName });

    public Task<LicenseStatusResult?> ActivatePortableAsync(string licenseKey, string deviceId)
        => Post<LicenseStatusResult>("/activate-portable", new { license_key = licenseKey, device_id = deviceId });

    public Task<LicenseStatusResult?> ValidateAsync(string licenseKey, string deviceId)
        => Post<LicenseStatusResult>("/validate", new { license_key = licenseKey, device_id = deviceId });

    public Task DeactivateAsync(string licenseKey, string deviceId)
        => Post<JsonElement>("/deactivate", new { license_key = licenseKey, device_id = deviceId });

    public Task<SessionUrlResult?> CreatePortalSessionAsync(string licenseKey, string deviceId)
        => Post<SessionUrlResult>("/portal-session", new { license_key = licenseKey, device_id = deviceId });

    public Task<PurchaseOptionsResult?> GetPurchaseOptionsAsync(string provider, string environment, string language)
        => Send<PurchaseOptionsResult>(HttpMethod.Get, "/purchase-options?provider=" + Uri.EscapeDataString(provider)
            + "&environment=" + Uri.EscapeDataString(environment) + "&language=" + Uri.EscapeDataString(language), null);

    /// <summary>The URL of a Stripe-hosted checkout for <paramref name="option"/>.</summary>
    public async Task<string?> CreateStripeCheckoutSessionAsync(PurchaseOption option, string? successUrl, string? cancelUrl)
        => (await Post<SessionUrlResult>("/checkout-session", new { option_id = option.Id, success_url = successUrl, cancel_url = cancelUrl }))?.Url;

    public Task<StoreClaimAnswer?> ClaimFromStoreAsync(string email, StoreClaimProof? proof)
        => Post<StoreClaimAnswer>("/store-claim", new { email, customer_collections_id = proof?.CustomerCollectionsId });

    public Task ConfirmClaimFromStoreAsync(string email, string code)
        => Post<JsonElement>("/store-claim/confirm", new { email, code });

    public Task<LicensePoolClaimResult?> RequestStorePoolClaimAsync(string email, string storeUserId, string deviceName, int appId)
        => Post<LicensePoolClaimResult>("/pool/store-claim", new { email, store_user_id = storeUserId, device_name = deviceName, app_id = appId });

    public Task<LicensePoolClaimResult?> VerifyStorePoolClaimAsync(string email, string code, string storeUserId, string deviceName, int appId)
        => Post<LicensePoolClaimResult>("/pool/store-claim/verify", new { email, code, store_user_id = storeUserId, device_name = deviceName, app_id = appId });

    public Task<LicensePoolClaimResult?> CreatePoolAsync(string storeUserId, string deviceName, int appId, string email, string licenseKey)
        => Post<LicensePoolClaimResult>("/pool", new { store_user_id = storeUserId, device_name = deviceName, app_id = appId, email, license_key = licenseKey });

    public Task VerifyPoolEmailAsync(string poolToken, string code)
        => Post<JsonElement>("/pool/verify-email", new { pool_token = poolToken, code });

    public Task ResendPoolEmailAsync(string poolToken)
        => Post<JsonElement>("/pool/resend-email", new { pool_token = poolToken });

    /// <summary>An empty <paramref name="code"/> only asks for a verification mail.</summary>
    public Task<LicensePoolClaimResult?> ReissuePoolTokenAsync(string storeUserId, string code)
        => Post<LicensePoolClaimResult>("/pool/reissue-token", new { store_user_id = storeUserId, code });

    public Task<GeneratedLicenseKeyResult?> GeneratePortableKeyFromPoolAsync(string poolToken)
        => Post<GeneratedLicenseKeyResult>("/pool/generate-key", new { pool_token = poolToken });

    /// <summary>Withdraws a key issued from the pool (its server id).</summary>
    public Task RevokePoolKeyAsync(string poolToken, int keyId)
        => Post<JsonElement>("/pool/revoke-key", new { pool_token = poolToken, key_id = keyId });

    /// <summary>Withdraws a key issued from the pool and issues a new one in its place.</summary>
    public Task<GeneratedLicenseKeyResult?> ReplacePoolKeyAsync(string poolToken, int keyId)
        => Post<GeneratedLicenseKeyResult>("/pool/replace-key", new { pool_token = poolToken, key_id = keyId });

    public Task RequestRecoveryAsync(string email)
        => Post<JsonElement>("/recovery", new { email });

    public Task<RecoveredLicense[]?> ConfirmRecoveryAsync(string email, string code)
        => Post<RecoveredLicense[]>("/recovery/confirm", new { email, code });

    Task<T?> Post<T>(string route, object payload) => Send<T>(HttpMethod.Post, route, payload);

    Task<T?> Send<T>(HttpMethod method, string route, object? payload)
        => AppControlCenterClient.SendAsync<T>(baseUrl, apiKey, method, "/licenses" + route, payload,
            (status, errorCode, message) => new LicenseApiException(status, errorCode, message));
}

/// <summary>A refusal of the licence server; <see cref="ErrorCode"/> is the "error" of its answer.</summary>
public sealed class LicenseApiException(HttpStatusCode statusCode, string? errorCode, string message) : Exception(message)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
    public string? ErrorCode { get; } = errorCode;
}

/// <summary>The server's view of one licence on one device (activation and validation).</summary>
internal sealed class LicenseStatusResult
{
    public bool Valid { get; set; }
    /// <summary>Why the licence is not valid, e.g. not_activated, license_expired, license_not_found.</summary>
    public string? Reason { get; set; }
    public string LicenseType { get; set; } = "";
    public string PlanId { get; set; } = "";
    public string PlanName { get; set; } = "";
    public DateTime? ExpiresAt { get; set; }
    public DateTime? BillingNextAt { get; set; }
    public string Status { get; set; } = "";
    public string[] AddonIds { get; set; } = [];
    public int TotalSlots { get; set; }
    public int UsedSlots { get; set; }
    public string PaddleSubscriptionId { get; set; } = "";
    public bool PaddleManagementAvailable { get; set; }
}

/// <summary>A Store licence pool: its token (under either name), a key it gave and its slots.</summary>
internal sealed class LicensePoolClaimResult
{
    public string? PoolToken { get; set; }
    public string? Token { get; set; }
    public string? LicenseKey { get; set; }
    public string? Key { get; set; }
    public int TotalSlots { get; set; }
    public int UsedSlots { get; set; }
    public bool EmailVerificationRequired { get; set; }
}

/// <summary>A key issued from a pool; the key may come under several names or nested (ExtensionData).</summary>
internal sealed class GeneratedLicenseKeyResult
{
    public int Id { get; set; }
    public bool? Success { get; set; }
    public string? Error { get; set; }
    public string? LicenseKey { get; set; }
    public string? Key { get; set; }
    public string? GeneratedLicenseKey { get; set; }
    public string? PortableLicenseKey { get; set; }
    public string? ChildLicenseKey { get; set; }
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? ExtensionData { get; set; }
}

internal sealed record SessionUrlResult(string? Url);

internal sealed record StoreClaimAnswer(string? LicenseKey);

/// <summary>What the website sells (<see cref="LicenseService.GetPurchaseOptionsAsync"/>).</summary>
public sealed class PurchaseOptionsResult
{
    public PurchaseOption[] Options { get; set; } = [];
}

/// <summary>One offer: <see cref="Id"/> names it at checkout, the rest is shown.</summary>
public sealed class PurchaseOption
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string PriceText { get; set; } = "";
}

/// <summary>Proof of a Microsoft Store purchase that is claimed as a licence key.</summary>
public sealed class StoreClaimProof
{
    public string? CustomerCollectionsId { get; set; }
}
