using System.Globalization;
using System.Net;
using System.Text.Json;
using drarenix.Tools.Sync;

namespace drarenix.Tools.Licensing;

/// <summary>
/// What a portable installation keeps of its licence, all as text so a host can put it into its own
/// settings (and carry it along with them). Empty means not set.
/// </summary>
public sealed class PortableLicenseState
{
    public string PoolToken { get; set; } = "";

    /// <summary>This installation's id at the licence server; made on the first activation.</summary>
    public string PublisherUserId { get; set; } = "";

    public string LicenseKey { get; set; } = "";

    /// <summary>JSON array of the add-on ids of the last valid answer.</summary>
    public string CachedAddOnsJson { get; set; } = "";

    /// <summary>UTC time of the last valid answer, round-trip format ("o").</summary>
    public string LastValidatedUtc { get; set; } = "";
}

/// <summary>
/// The licence of a portable installation: a key activated at App Control Center whose add-ons are
/// granted while the server confirms it. The state lives in the host's <see cref="Store"/>. While the
/// server can't be reached, the add-ons of the last valid answer stay granted for
/// <see cref="LicenseService.OfflineGracePeriod"/> (rules of <see cref="LicensePolicy"/>); a refusal
/// forgets the key.
/// </summary>
public static class PortableLicenseService
{
    /// <summary>Set by the host (each platform keeps the state its own way).</summary>
    public static IPortableLicenseStore? Store { get; set; }

    public static bool IsActive { get; private set; }

    /// <summary>The add-ons the licence grants; the entry "*" grants every add-on.</summary>
    public static IReadOnlyList<string> GrantedAddOnIds { get; private set; } = [];

    /// <summary>Raised when <see cref="IsActive"/> or <see cref="GrantedAddOnIds"/> changed.</summary>
    public static event EventHandler? AddOnsChanged;

    /// <summary>Loads the stored licence and validates it once (at start).</summary>
    public static Task InitializeAsync() => RevalidateAsync();

    /// <summary>
    /// Asks the server about the stored key. Valid: its add-ons are granted and cached. Refused: the
    /// key is forgotten. No answer: the cached add-ons within the offline grace period, else none.
    /// Never throws; failures are logged.
    /// </summary>
    public static async Task RevalidateAsync()
    {
        await Gate.WaitAsync();
        try
        {
            var store = RequireStore();
            var state = await store.LoadAsync();
            if (state == null || string.IsNullOrWhiteSpace(state.LicenseKey))
            {
                Grant(false, []);
                return;
            }

            // Without a configured server nothing is validated, so the cached add-ons are not used either.
            AppControlCenterConfiguration.RequireConfigured("PortableLicenseService");
            LicenseStatusResult? result;
            try
            {
                result = await (await ClientAsync()).ValidateAsync(state.LicenseKey, state.PublisherUserId);
            }
            catch (Exception ex)
            {
                Logger.Log($"[PortableLicense] Validation failed (network): {ex.Message}");
                result = null;
            }

            if (result == null)
                GrantCachedWithinGrace(state);
            else if (result.Valid)
            {
                Confirm(state, result);
                await store.SaveAsync(state);
            }
            else
            {
                Logger.Log($"[PortableLicense] Server rejected the license ({result.Reason ?? "unknown"}) — clearing stored license.");
                Forget(state);
                await store.SaveAsync(state);
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"[PortableLicense] Revalidation failed: {ex.Message}", LogLevel.Error);
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// Activates <paramref name="key"/> for this installation; on success the key and its add-ons are
    /// stored. The message says what happened, with the server's reason when it refused.
    /// </summary>
    public static async Task<(bool Success, string Message)> ActivateAsync(string key)
    {
        key = (key ?? "").Trim();
        if (key.Length == 0)
            return (false, "Enter a license key.");
        await Gate.WaitAsync();
        try
        {
            var store = RequireStore();
            var client = await ClientAsync();
            var state = await store.LoadAsync() ?? new PortableLicenseState();
            if (string.IsNullOrWhiteSpace(state.PublisherUserId))
                state.PublisherUserId = SyncCryptography.GenerateDeviceId();

            var result = await client.ActivatePortableAsync(key, state.PublisherUserId);
            if (result?.Valid != true)
                return (false, $"The license server refused the key ({result?.Reason ?? "no answer"}).");

            state.LicenseKey = key;
            Confirm(state, result);
            await store.SaveAsync(state);
            return (true, "License activated.");
        }
        catch (LicenseApiException ex)
        {
            return (false, $"The license server refused the key ({ex.ErrorCode ?? ex.Message}).");
        }
        catch (Exception ex)
        {
            Logger.Log($"[PortableLicense] Activation failed: {ex.Message}");
            return (false, $"Activation failed: {ex.Message}");
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// Gives this installation's slot back at the server (already gone there counts as done) and
    /// forgets the key locally. If the server can't be reached, everything stays as it is.
    /// </summary>
    public static async Task<(bool Success, string Message)> SelfRevokeAsync()
    {
        await Gate.WaitAsync();
        try
        {
            var store = RequireStore();
            var state = await store.LoadAsync();
            if (state == null || string.IsNullOrWhiteSpace(state.LicenseKey))
            {
                Grant(false, []);
                return (true, "No license is stored on this device.");
            }

            try
            {
                await (await ClientAsync()).DeactivateAsync(state.LicenseKey, state.PublisherUserId);
            }
            catch (LicenseApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                // Already gone on the server — continue with local cleanup.
            }

            Forget(state);
            await store.SaveAsync(state);
            return (true, "License removed from this device.");
        }
        catch (Exception ex)
        {
            Logger.Log($"[PortableLicense] Self-revoke failed: {ex.Message}");
            return (false, $"The license could not be removed: {ex.Message}");
        }
        finally
        {
            Gate.Release();
        }
    }

    static async Task<LicenseClient> ClientAsync()
    {
        AppControlCenterConfiguration.RequireConfigured("PortableLicenseService");
        await InstallTokenProvider.EnsureAsync();
        return new LicenseClient(AppControlCenterConfiguration.BaseUrl, AppControlCenterConfiguration.ApiKey);
    }

    static void Confirm(PortableLicenseState state, LicenseStatusResult result)
    {
        state.CachedAddOnsJson = JsonSerializer.Serialize(result.AddonIds);
        state.LastValidatedUtc = LicenseService.Clock.GetUtcNow().UtcDateTime.ToString("o", CultureInfo.InvariantCulture);
        Grant(true, result.AddonIds);
    }

    static void Forget(PortableLicenseState state)
    {
        state.LicenseKey = "";
        state.PoolToken = "";
        state.CachedAddOnsJson = "";
        state.LastValidatedUtc = "";
        Grant(false, []);
    }

    static void GrantCachedWithinGrace(PortableLicenseState state)
    {
        var withinGrace = DateTime.TryParse(state.LastValidatedUtc, CultureInfo.InvariantCulture,
                              DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var lastValidated)
            && LicensePolicy.WithinOfflineGrace(lastValidated, LicenseService.Clock.GetUtcNow().UtcDateTime,
                LicenseService.OfflineGracePeriod, LicenseService.ClockSkewTolerance);
        string[]? cached = null;
        if (withinGrace)
        {
            try { cached = JsonSerializer.Deserialize<string[]>(state.CachedAddOnsJson ?? ""); }
            catch (JsonException) { }
        }
        Grant(cached != null, cached ?? []);
    }

    static void Grant(bool active, IReadOnlyList<string> addOnIds)
    {
        if (IsActive == active && GrantedAddOnIds.SequenceEqual(addOnIds))
            return;
        IsActive = active;
        GrantedAddOnIds = addOnIds;
        AddOnsChanged?.Invoke(null, EventArgs.Empty);
    }

    static IPortableLicenseStore RequireStore() =>
        AppControlCenterConfiguration.RequireDependency(Store, "PortableLicenseService", "Store", "IPortableLicenseStore",
            "The host keeps the portable licence in its own settings.");

    static readonly SemaphoreSlim Gate = new(1, 1);
}
