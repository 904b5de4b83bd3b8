using drarenix.Tools.Licensing;

namespace drarenix.PCList;

/// <summary>
/// App-shared static access to the portable-license state. Wraps the shared
/// <see cref="PortableLicenseService"/> so feature-gating call sites elsewhere
/// in the app can check entitlement, and makes sure the service persists its
/// state through the app settings.
/// </summary>
public static class PortableLicenseManager
{
    /// <summary>
    /// Configuring the store before subscribing means the first access to any member already has
    /// settings-backed persistence.
    /// </summary>
    static PortableLicenseManager()
    {
        ConfigureSharedService();
        // Forward the shared service's event to this class's subscribers.
        PortableLicenseService.AddOnsChanged += (_, _) => AddOnsChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Reads the shared service directly; nothing is cached here, so values change as soon as the
    /// service updates.
    /// </summary>
    public static bool IsActive => PortableLicenseService.IsActive;

    /// <summary>
    /// Granted add-on ids as reported by the shared license service.
    /// <c>["*"]</c> is the wildcard that unlocks all add-ons.
    /// </summary>
    public static IReadOnlyList<string> GrantedAddOnIds => PortableLicenseService.GrantedAddOnIds;

    /// <summary>
    /// Whether either subscription add-on is among the granted add-ons.
    /// </summary>
    public static bool IsSubscription => GrantedAddOnIds.Any(id =>
        string.Equals(id, "REPLACE_STORE_SUBSCRIPTION_SLOTS50", StringComparison.OrdinalIgnoreCase)
        || string.Equals(id, "REPLACE_STORE_SUBSCRIPTION_UNLIMITED", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whether the unlimited subscription add-on is among the granted add-ons.
    /// </summary>
    public static bool IsUnlimitedSubscription => GrantedAddOnIds.Any(id =>
        string.Equals(id, "REPLACE_STORE_SUBSCRIPTION_UNLIMITED", StringComparison.OrdinalIgnoreCase));

    /// <summary>Raised whenever the shared service reports a change of the granted add-ons.</summary>
    public static event EventHandler? AddOnsChanged;

    /// <summary>Reload any stored token and validate it once.</summary>
    public static Task InitializeAsync()
    {
        // Repeated before each service call because the store assignment is idempotent and guards
        // against the service being used before this type's static constructor ran.
        ConfigureSharedService();
        return PortableLicenseService.InitializeAsync();
    }

    /// <summary>Re-run validation on the stored token without any user interaction.</summary>
    public static Task RevalidateAsync()
    {
        ConfigureSharedService();
        return PortableLicenseService.RevalidateAsync();
    }

    /// <summary>Activate a license key against the backend.</summary>
    public static Task<(bool Success, string Message)> ActivateAsync(string key)
    {
        ConfigureSharedService();
        return PortableLicenseService.ActivateAsync(key);
    }

    /// <summary>Self-revoke the stored token and clear local state.</summary>
    public static Task<(bool Success, string Message)> SelfRevokeAsync()
    {
        ConfigureSharedService();
        return PortableLicenseService.SelfRevokeAsync();
    }

    private static void ConfigureSharedService()
    {
        // The null-coalescing assignment keeps any store already set elsewhere rather than
        // replacing it.
        PortableLicenseService.Store ??= new PortableLicenseSettingsStore();
    }
}

/// <summary>
/// Keeps the PCList shell portable by storing the licensing state in
/// SQLBasedSettings, a portable/exportable structure containing program settings.
/// This way the app can move from one computer to another without losing its
/// licensing or having to call the activation service again.
/// </summary>
internal sealed class PortableLicenseSettingsStore : IPortableLicenseStore
{
    /// <summary>
    /// Values are read synchronously from the in-memory settings; the returned task is already
    /// completed.
    /// </summary>
    public Task<PortableLicenseState> LoadAsync() => Task.FromResult(new PortableLicenseState
    {
        PoolToken = SQLBasedSettings.Current.PortableLicensePoolToken,
        PublisherUserId = SQLBasedSettings.Current.StorePublisherUserId,
        LicenseKey = SQLBasedSettings.Current.PortableLicenseKey,
        CachedAddOnsJson = SQLBasedSettings.Current.PortableLicenseCachedAddOns,
        LastValidatedUtc = SQLBasedSettings.Current.PortableLicenseLastValidated
    });

    public async Task SaveAsync(PortableLicenseState state)
    {
        SQLBasedSettings.Current.PortableLicensePoolToken = state.PoolToken;
        SQLBasedSettings.Current.StorePublisherUserId = state.PublisherUserId;
        SQLBasedSettings.Current.PortableLicenseKey = state.LicenseKey;
        SQLBasedSettings.Current.PortableLicenseCachedAddOns = state.CachedAddOnsJson;
        SQLBasedSettings.Current.PortableLicenseLastValidated = state.LastValidatedUtc;
        // All five fields are assigned before one save, so they are persisted together instead of
        // field by field.
        await SQLBasedSettings.SaveSettings();
    }
}
