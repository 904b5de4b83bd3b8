using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace drarenix.Tools.Licensing;

/// <summary>
/// The shared licence panel: the Microsoft Store licence and the effective licence as the host reports
/// them (providers), the website licence of <see cref="LicenseService"/> (state, key activation,
/// deactivation, subscription management), the website's purchase options, and links to the Store and
/// the website (through the host's <see cref="OpenUrlAsync"/>). Each operation reports in
/// <see cref="OperationStatus"/>; the texts come from <see cref="Texts"/>.
/// </summary>
public sealed class LicenseStatusViewModel : INotifyPropertyChanged
{
    /// <summary>Where Microsoft Store subscriptions are managed.</summary>
    const string MicrosoftStoreSubscriptionsUrl = "https://account.microsoft.com/services";

    private string _storeStatus = "";
    private bool _isStoreLicenseActive;
    private string _websiteStatus = "";
    private string _websiteDetails = "";
    private bool _isWebsiteLicensed;
    private bool _canManageSubscription;
    private string _effectiveStatus = "";
    private string _licenseKeyInput = "";
    private IReadOnlyList<PurchaseOption> _purchaseOptions = [];
    private bool _isBusy;
    private string _operationStatus = "";

    public LicenseStatusViewModel() => UpdateStatus();

    public event PropertyChangedEventHandler? PropertyChanged;

    #region Host settings
    public string StoreUrl { get; set; } = "";
    public string WebsiteUrl { get; set; } = "";
    /// <summary>Whether the panel shows a section to claim a Store purchase as a key; this view model has no claim operations, so hosts leave it false.</summary>
    public bool ShowStoreClaimSection { get; set; }
    /// <summary>Whether the panel offers <see cref="UseSessionTrialModeAsync"/>.</summary>
    public bool ShowSessionTrialModeButton { get; set; }
    public Func<string>? StoreStatusProvider { get; set; }
    public Func<bool>? StoreLicenseActiveProvider { get; set; }
    /// <summary>Whether the app counts as licensed at all; without it, the website licence decides.</summary>
    public Func<bool>? EffectiveLicenseProvider { get; set; }
    /// <summary>Run by <see cref="RefreshAsync"/> after the website licence check, before the providers are read.</summary>
    public Func<Task>? RefreshHostLicenseStatusAsync { get; set; }
    /// <summary>Run after the website licence was activated, deactivated or disabled for the session.</summary>
    public Func<Task>? LicenseChangedAsync { get; set; }
    /// <summary>Opens a URL; without it the shell opens it.</summary>
    public Func<string, Task>? OpenUrlAsync { get; set; }
    /// <summary>Asks before deactivating (e.g. with <see cref="LicenseStatusTexts.DeactivateQuestion"/>); without it nothing is asked.</summary>
    public Func<Task<bool>>? ConfirmDeactivateAsync { get; set; }
    #endregion

    public LicenseStatusTexts Texts { get; } = new();

    #region Bindable state
    public string StoreStatus { get => _storeStatus; private set => SetField(ref _storeStatus, value); }
    public bool IsStoreLicenseActive { get => _isStoreLicenseActive; private set => SetField(ref _isStoreLicenseActive, value); }
    /// <summary>The website licence's state as text (Texts StateValid, StateUnlicensed, ...).</summary>
    public string WebsiteStatus { get => _websiteStatus; private set => SetField(ref _websiteStatus, value); }
    /// <summary>Plan, device slots and end date of the website licence; empty without one.</summary>
    public string WebsiteDetails { get => _websiteDetails; private set => SetField(ref _websiteDetails, value); }
    public bool IsWebsiteLicensed { get => _isWebsiteLicensed; private set => SetField(ref _isWebsiteLicensed, value); }
    public bool CanManageSubscription { get => _canManageSubscription; private set => SetField(ref _canManageSubscription, value); }
    /// <summary>Texts EffectiveLicensed or EffectiveUnlicensed.</summary>
    public string EffectiveStatus { get => _effectiveStatus; private set => SetField(ref _effectiveStatus, value); }
    /// <summary>The key typed for <see cref="ActivateAsync"/> (two-way).</summary>
    public string LicenseKeyInput { get => _licenseKeyInput; set => SetField(ref _licenseKeyInput, value ?? ""); }
    /// <summary>Offers of the website, each bought with <see cref="BuyAsync"/>.</summary>
    public IReadOnlyList<PurchaseOption> PurchaseOptions
    {
        get => _purchaseOptions;
        private set
        {
            if (SetField(ref _purchaseOptions, value))
                Raise(nameof(HasPurchaseOptions));
        }
    }
    public bool HasPurchaseOptions => PurchaseOptions.Count > 0;
    public bool IsBusy { get => _isBusy; private set => SetField(ref _isBusy, value); }
    /// <summary>What the last operation did, or why it failed.</summary>
    public string OperationStatus { get => _operationStatus; private set => SetField(ref _operationStatus, value); }
    #endregion

    #region Operations
    /// <summary>
    /// Checks the website licence (from its cache unless <paramref name="forceOnline"/>), lets the host
    /// refresh its own status and shows both.
    /// </summary>
    public Task RefreshAsync(bool? forceOnline) => RunAsync("License check failed", async () =>
    {
        try
        {
            await LicenseService.EnsureValidAsync(forceOnline == true);
        }
        finally
        {
            if (RefreshHostLicenseStatusAsync != null)
                await RefreshHostLicenseStatusAsync();
        }
    });

    public Task RefreshPurchaseOptionsAsync() => RunAsync("Purchase options unavailable", async () =>
    {
        var result = await LicenseService.GetPurchaseOptionsAsync(language: CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        PurchaseOptions = result?.Options ?? [];
    });

    /// <summary>Activates <see cref="LicenseKeyInput"/> as the website licence of this device.</summary>
    public Task ActivateAsync() => RunAsync("Activation failed", async () =>
    {
        if (string.IsNullOrWhiteSpace(LicenseKeyInput))
        {
            OperationStatus = "Enter a license key.";
            return;
        }
        var outcome = await LicenseService.ActivateAsync(LicenseKeyInput);
        OperationStatus = outcome switch
        {
            LicenseActivationOutcome.Activated => "License activated.",
            LicenseActivationOutcome.InvalidKey => "Activation refused: the license key is not known.",
            LicenseActivationOutcome.NoSlotsAvailable => "Activation refused: all device slots of this license are in use.",
            LicenseActivationOutcome.Expired => "Activation refused: the license has expired.",
            LicenseActivationOutcome.Revoked => "Activation refused: the license has been revoked.",
            _ => "Activation failed: the license server did not confirm the key.",
        };
        if (outcome != LicenseActivationOutcome.Activated)
            return;
        LicenseKeyInput = "";
        await NotifyLicenseChangedAsync();
    });

    /// <summary>Frees this device's slot of the website licence, after <see cref="ConfirmDeactivateAsync"/>.</summary>
    public Task DeactivateAsync() => RunAsync("Deactivation failed", async () =>
    {
        if (ConfirmDeactivateAsync != null && !await ConfirmDeactivateAsync())
            return;
        if (!await LicenseService.DeactivateAsync())
        {
            OperationStatus = "Deactivation failed: the license server could not be reached.";
            return;
        }
        OperationStatus = "License deactivated on this device.";
        await NotifyLicenseChangedAsync();
    });

    /// <summary>Opens the website's checkout for <paramref name="option"/>.</summary>
    public Task BuyAsync(PurchaseOption option) => RunAsync("Checkout failed", async () =>
    {
        var url = await LicenseService.CreateStripeCheckoutSessionUrlAsync(option);
        if (url == null)
            OperationStatus = "Checkout failed: the website did not start a checkout.";
        else
            await OpenUrl(url);
    });

    /// <summary>Treats the app as unlicensed until it restarts (LicenseService.DisableAllLicensesForSession).</summary>
    public Task UseSessionTrialModeAsync() => RunAsync("Trial mode failed", async () =>
    {
        LicenseService.DisableAllLicensesForSession();
        OperationStatus = "Licenses are disabled for this session.";
        await NotifyLicenseChangedAsync();
    });

    public Task OpenStoreAsync() => RunAsync("Opening the Store failed", () => OpenUrl(StoreUrl));

    public Task OpenWebsiteAsync() => RunAsync("Opening the website failed", () => OpenUrl(WebsiteUrl));

    public Task OpenMicrosoftStoreSubscriptionManagementAsync()
        => RunAsync("Opening the Store subscriptions failed", () => OpenUrl(MicrosoftStoreSubscriptionsUrl));

    /// <summary>Opens the billing portal of a website subscription.</summary>
    public Task OpenSubscriptionManagementAsync() => RunAsync("Opening the subscription failed", async () =>
    {
        var url = await LicenseService.CreateBillingPortalSessionUrlAsync();
        if (url == null)
            OperationStatus = "There is no website subscription to manage.";
        else
            await OpenUrl(url);
    });
    #endregion

    /// <summary>
    /// Runs one operation at a time; a failure goes into <see cref="OperationStatus"/> after
    /// <paramref name="failure"/>. The shown licence status is read again afterwards.
    /// </summary>
    private async Task RunAsync(string failure, Func<Task> operation)
    {
        if (IsBusy)
            return;
        IsBusy = true;
        try
        {
            await operation();
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] {failure}: {ex.Message}");
            OperationStatus = $"{failure}: {ex.Message}";
        }
        finally
        {
            UpdateStatus();
            IsBusy = false;
        }
    }

    private async Task NotifyLicenseChangedAsync()
    {
        if (LicenseChangedAsync != null)
            await LicenseChangedAsync();
    }

    private void UpdateStatus()
    {
        StoreStatus = StoreStatusProvider?.Invoke() ?? "";
        IsStoreLicenseActive = StoreLicenseActiveProvider?.Invoke() ?? false;
        IsWebsiteLicensed = LicenseService.IsLicensed;
        WebsiteStatus = Texts["State" + LicenseService.State];
        var license = LicenseService.CurrentLicense;
        WebsiteDetails = license == null ? "" : string.Join(" · ", new[]
        {
            license.PlanName ?? "",
            license.SlotsTotal > 0 ? $"{license.SlotsUsed}/{license.SlotsTotal} devices" : "",
            license.ExpiresAtUtc is DateTime end ? $"until {end.ToLocalTime():d}" : "",
        }.Where(part => part.Length > 0));
        CanManageSubscription = IsWebsiteLicensed
            && string.Equals(license?.LicenseType, "subscription", StringComparison.OrdinalIgnoreCase);
        var effectivelyLicensed = EffectiveLicenseProvider?.Invoke() ?? IsWebsiteLicensed;
        EffectiveStatus = Texts[effectivelyLicensed ? "EffectiveLicensed" : "EffectiveUnlicensed"];
    }

    private async Task OpenUrl(string url)
    {
        if (OpenUrlAsync != null)
        {
            await OpenUrlAsync(url);
            return;
        }
        // UseShellExecute hands the URL to the default handler.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true });
    }

    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        Raise(propertyName);
        return true;
    }

    private void Raise(string? propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

/// <summary>
/// The panel's texts: a host replaces any of them by key in <see cref="Overrides"/> (e.g. "Title",
/// "StateUnlicensed"); the properties give the current text of each key.
/// </summary>
public sealed class LicenseStatusTexts
{
    private static readonly Dictionary<string, string> Defaults = new()
    {
        ["Title"] = "License",
        ["MicrosoftStore"] = "Microsoft Store",
        ["LicenseServer"] = "License server",
        ["OpenStore"] = "Open Store",
        ["OpenWebsite"] = "Open website",
        ["BuyOnWebsite"] = "Buy on website",
        ["EffectiveLicense"] = "Effective license",
        ["EffectiveLicensed"] = "Licensed.",
        ["EffectiveUnlicensed"] = "Not licensed.",
        ["LicenseKeyActivation"] = "Activate license key",
        ["LicenseKeyIntro"] = "Enter the license key you received with your purchase.",
        ["Activate"] = "Activate",
        ["Deactivate"] = "Deactivate",
        ["Refresh"] = "Refresh",
        ["ManageSubscription"] = "Manage subscription",
        ["SessionTrialMode"] = "Use trial mode for this session",
        ["StateValid"] = "License active",
        ["StateOfflineGrace"] = "License active (offline, not confirmed by the server)",
        ["StateExpired"] = "License expired",
        ["StateRevoked"] = "License revoked",
        ["StateUnlicensed"] = "No license active",
        ["DeactivateQuestion"] = "Deactivate the license on this device? This frees one device slot.",
    };

    public Dictionary<string, string> Overrides { get; } = new();

    public string this[string key] => Overrides.TryGetValue(key, out var text) ? text : Defaults.GetValueOrDefault(key, key);

    public string Title => this[nameof(Title)];
    public string MicrosoftStore => this[nameof(MicrosoftStore)];
    public string LicenseServer => this[nameof(LicenseServer)];
    public string OpenStore => this[nameof(OpenStore)];
    public string OpenWebsite => this[nameof(OpenWebsite)];
    public string BuyOnWebsite => this[nameof(BuyOnWebsite)];
    public string EffectiveLicense => this[nameof(EffectiveLicense)];
    public string LicenseKeyActivation => this[nameof(LicenseKeyActivation)];
    public string LicenseKeyIntro => this[nameof(LicenseKeyIntro)];
    public string Activate => this[nameof(Activate)];
    public string Deactivate => this[nameof(Deactivate)];
    public string Refresh => this[nameof(Refresh)];
    public string ManageSubscription => this[nameof(ManageSubscription)];
    public string SessionTrialMode => this[nameof(SessionTrialMode)];
    public string DeactivateQuestion => this[nameof(DeactivateQuestion)];
}
