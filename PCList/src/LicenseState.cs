using drarenix.Tools.Licensing;

namespace drarenix.PCList;

/// <summary>
/// Provides access to the current licensing state of the application.
/// </summary>
/// <remarks>Use this class to determine whether the current user has access to trial, purchased, subscription, or
/// portable license features. The static properties reflect the latest licensing information as determined by
/// <see cref="RefreshAsync"/>. This class is not intended to be instantiated.</remarks>
public static class LicenseState
{
    /// <summary>
    /// The maximum number of devices a trial or free license state (packaged trial, portable free) may register.
    /// Applies whenever <see cref="IsDeviceLimitActive"/> is true.
    /// </summary>
    public const int TrialDeviceLimit = 5;

    /// <summary>
    /// Indicates whether the current session is a Microsoft Store trial or un-purchased.
    /// </summary>
    public static bool IsPackagedTrial { get; private set; }

    /// <summary>
    /// Indicates whether the current Microsoft Store session is a full purchase.
    /// </summary>
    public static bool IsPackagedPurchased { get; private set; }

    /// <summary>
    /// Indicates whether any subscription is active.
    /// </summary>
    public static bool IsSubscriptionLicensed { get; private set; }

    /// <summary>
    /// <c>true</c> when a Microsoft Store subscription is active.
    /// </summary>
    public static bool IsStoreSubscriptionLicensed { get; private set; }

    /// <summary>
    /// Indicates whether a portable (standalone zip-folder) paid license is active.
    /// </summary>
    public static bool IsPortableLicensed { get; private set; }

    /// <summary>
    /// Indicates whether the current session was entitled by the external
    /// website rather than the Microsoft Store or the standalone portable token.
    /// Website-entitled sessions are never device-limited.
    /// </summary>
    public static bool IsWebsiteLicensed { get; private set; }

    /// <summary>
    /// <c>true</c> when the device limit must be enforced — i.e.
    /// the session is entitled under the trial/free tier (packaged trial
    /// or portable free). Paid, subscription, and website-entitled sessions are
    /// exempt.
    /// </summary>
    public static bool IsDeviceLimitActive =>
        !IsWebsiteLicensed && !IsSubscriptionLicensed && (IsPackagedTrial || !IsPackagedPurchased && !IsPortableLicensed);

    /// <summary>
    /// Raised only by RefreshAfterPurchaseAsync; a plain RefreshAsync updates the properties
    /// without notifying subscribers.
    /// </summary>
    public static event EventHandler? LicenseChanged;

    /// <summary>
    /// Asynchronously refreshes the license state based on the current license mode and configuration.
    /// </summary>
    /// <remarks>This method determines the license state by evaluating disabled-licensing, development, website and portable
    /// license options, and updates the relevant fields accordingly. Call this method to ensure
    /// that feature access and limits reflect the latest license status; for user-initiated license purchases use
    /// <see cref="RefreshAfterPurchaseAsync"/> so <see cref="LicenseChanged"/> fires.</remarks>
    /// <returns>A task that represents the asynchronous operation. The task completes when the license state has been updated.</returns>
    public static async Task RefreshAsync()
    {
        // Disabled licensing wins over every other mode: all axes are cleared and no add-on is
        // granted, so IsDeviceLimitActive evaluates to true.
        if (LicenseService.LicensesDisabledForSession)
        {
            IsPackagedTrial = false;
            IsPackagedPurchased = false;
            IsStoreSubscriptionLicensed = false;
            IsSubscriptionLicensed = false;
            IsPortableLicensed = false;
            IsWebsiteLicensed = false;
            GrantedAddOnIds = Array.Empty<string>();
            return;
        }

        // The dev override sets every paid axis and the wildcard grant; IsWebsiteLicensed and
        // IsSubscriptionLicensed alone make IsDeviceLimitActive false.
        if (AppConfig.DevUnlockAll)
        {
            IsPackagedTrial = false;
            IsPackagedPurchased = true;
            IsStoreSubscriptionLicensed = true;
            IsSubscriptionLicensed = true;
            IsPortableLicensed = true;
            IsWebsiteLicensed = true;
            GrantedAddOnIds = ["*"];
            return;
        }

        // Reached only when neither override applies: in normal runs the website licence comes from
        // LicenseService's state, everything else from the portable token.
        IsWebsiteLicensed = LicenseService.IsLicensed;
        RefreshFromPortableCache();
    }

    /// <summary>Re-reads licensing state after a user-initiated purchase and raises <see cref="LicenseChanged"/>.</summary>
    public static async Task RefreshAfterPurchaseAsync()
    {
        await RefreshAsync();
        // Raised after the awaited refresh so handlers read the updated properties.
        LicenseChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Returns whether a given add-on id is in the current cached grant list. A <c>"*"</c> entry grants every add-on.
    /// </summary>
    public static bool IsAddOnGranted(string addOnId)
        => GrantedAddOnIds.Any(id => id == "*" || string.Equals(id, addOnId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// With no active token, no subscription and no website licence, IsDeviceLimitActive is true
    /// because both packaged axes are false.
    /// </summary>
    private static void RefreshFromPortableCache()
    {
        // Only the portable token state feeds the license state here;
        // the packaged axes are cleared.
        IsPackagedTrial = false;
        IsPackagedPurchased = false;
        IsStoreSubscriptionLicensed = false;
        // A subscription add-on granted through the portable token counts as a subscription and
        // lifts the device limit even when IsActive is false.
        IsSubscriptionLicensed = PortableLicenseManager.IsSubscription;
        IsPortableLicensed = PortableLicenseManager.IsActive;
        GrantedAddOnIds = PortableLicenseManager.GrantedAddOnIds;
    }

    private static bool IsAnySubscriptionAddOnInList(IEnumerable<string> addOnIds)
        => addOnIds.Any(id =>
            string.Equals(id, "REPLACE_STORE_SUBSCRIPTION_SLOTS50", StringComparison.OrdinalIgnoreCase)
            || string.Equals(id, "REPLACE_STORE_SUBSCRIPTION_UNLIMITED", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Starts empty, so IsAddOnGranted returns false for every id until a refresh assigns a list.
    /// </summary>
    public static IReadOnlyList<string> GrantedAddOnIds { get; private set; } = [];
}
