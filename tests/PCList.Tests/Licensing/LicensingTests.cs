/*
 * Checks LicenseService and PortableLicenseService against the licence server run in-process by
 * AppControlCenterStubHost, plus the pure timing rules in LicensePolicy. Both services hold static
 * state. The constructor and Dispose reset it around every test and clear the portable store. Each
 * test then assigns its own in-memory stores, which may be empty or pre-filled. What a store holds
 * at the end shows what the service saved, emptied or cleared after the server's answer.
 */
using drarenix.Tools.Licensing;
using PCList.Tests.Tools;
using Xunit;

namespace PCList.Tests.Licensing;

/// <summary>
/// Licensing against the App Control Center stand-in, whose licence routes always refuse. The stores
/// are in memory; a "stored" licence stands for one an earlier run kept.
/// </summary>
public sealed class LicensingTests : IDisposable
{
    /// <summary>
    /// A fixed UTC instant, so the policy checks do not depend on the machine clock.
    /// </summary>
    private static readonly DateTime Now = new(2025, 6, 1, 12, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Fourteen days of offline grace; the cases below use 13 days, inside it, and 15, past it.
    /// </summary>
    private static readonly TimeSpan Grace = TimeSpan.FromDays(14);
    private static readonly TimeSpan Skew = TimeSpan.FromHours(24);

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every one.
    /// </summary>
    public LicensingTests() => LicenseService.ResetForTests();

    public void Dispose()
    {
        LicenseService.ResetForTests();
        // Clears the portable store so a later test does not reuse this test's in-memory one.
        PortableLicenseService.Store = null;
    }

    [Fact]
    public async Task Activating_a_key_through_LicenseService_is_refused_and_stays_unlicensed()
    {
        // Starting the host is what configures the services for a server; the view model test
        // below gets "not configured" before it starts. await using stops the host when the test
        // ends.
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var store = new MemoryLicenseStore();
        LicenseService.Store = store;

        // An unknown key maps to InvalidKey and nothing is saved to the store.
        Assert.Equal(LicenseActivationOutcome.InvalidKey, await LicenseService.ActivateAsync("ABCD-1234")); // license_not_found
        Assert.Equal(LicenseCheckState.Unlicensed, LicenseService.State);
        Assert.False(LicenseService.IsLicensed);
        Assert.Null(store.State);
    }

    [Fact]
    public async Task Activating_a_key_through_PortableLicenseService_is_refused_with_the_server_reason()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var store = new MemoryPortableStore();
        PortableLicenseService.Store = store;

        // The portable service returns a success flag and a message carrying the server's reason
        // code, rather than an outcome enum.
        var (success, message) = await PortableLicenseService.ActivateAsync("ABCD-1234");

        Assert.False(success);
        Assert.Equal("The license server refused the key (license_not_found).", message);
        Assert.False(PortableLicenseService.IsActive);
        Assert.Empty(PortableLicenseService.GrantedAddOnIds);
        Assert.Null(store.State);
    }

    [Fact]
    public async Task A_stored_licence_the_server_refuses_is_forgotten_at_the_next_check()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var store = new MemoryLicenseStore(new LicenseState { LicenseKey = "ABCD-1234", DeviceId = "device" });
        LicenseService.Store = store;
        // The portable state has a cached add-on list and was validated just now, so it would be
        // inside any grace period; a refusal still deactivates it.
        var portable = new MemoryPortableStore(new PortableLicenseState
        {
            LicenseKey = "ABCD-1234", PublisherUserId = "device", CachedAddOnsJson = "[\"*\"]",
            LastValidatedUtc = DateTime.UtcNow.ToString("o"),
        });
        PortableLicenseService.Store = portable;

        // A refusal of a stored licence gives Revoked and clears the store rather than keeping the
        // key for a later retry.
        Assert.Equal(LicenseCheckState.Revoked, await LicenseService.EnsureValidAsync()); // not_activated
        Assert.Null(store.State);
        await PortableLicenseService.InitializeAsync();
        Assert.False(PortableLicenseService.IsActive); // a refusal is no network failure: no grace
        // The portable state is kept but emptied: the key and the cached add-ons become empty
        // strings, while the publisher user id stays.
        Assert.Equal(("", "", "device"), (portable.State!.LicenseKey, portable.State.CachedAddOnsJson, portable.State.PublisherUserId));
    }

    [Fact]
    public async Task Deactivating_clears_the_local_licence()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var store = new MemoryLicenseStore(new LicenseState { LicenseKey = "ABCD-1234", DeviceId = "device" });
        LicenseService.Store = store;
        var portable = new MemoryPortableStore(new PortableLicenseState { LicenseKey = "ABCD-1234", PublisherUserId = "device" });
        PortableLicenseService.Store = portable;

        // Deactivation counts as success when the server does not know the licence, and the local
        // state is cleared.
        Assert.True(await LicenseService.DeactivateAsync()); // the server knows no such licence: already gone
        Assert.Null(store.State);
        Assert.Equal(LicenseCheckState.Unlicensed, LicenseService.State);
        // SelfRevokeAsync empties the portable key rather than removing the stored state.
        Assert.True((await PortableLicenseService.SelfRevokeAsync()).Success);
        Assert.Equal("", portable.State!.LicenseKey);
    }

    [Fact]
    public void Offline_grace_lasts_the_grace_period_from_the_last_validation()
    {
        // Validated 13 days ago is within the 14-day grace and 15 days ago is past it;
        // default(DateTime) counts as never validated.
        Assert.Equal(LicenseCheckState.OfflineGrace, LicensePolicy.AfterNetworkFailure(Validated(Now.AddDays(-13)), Now, Grace, Skew));
        Assert.NotEqual(LicenseCheckState.OfflineGrace, LicensePolicy.AfterNetworkFailure(Validated(Now.AddDays(-15)), Now, Grace, Skew));
        Assert.NotEqual(LicenseCheckState.OfflineGrace, LicensePolicy.AfterNetworkFailure(Validated(default), Now, Grace, Skew));
        // A clock turned back before the last validation (beyond the tolerated skew) gets no grace.
        Assert.NotEqual(LicenseCheckState.OfflineGrace, LicensePolicy.AfterNetworkFailure(Validated(Now.AddDays(2)), Now, Grace, Skew));
    }

    [Fact]
    public void The_cache_is_used_only_within_the_revalidation_interval_and_before_the_end_date()
    {
        var hour = TimeSpan.FromHours(1);
        // 30 minutes after validation with a one-hour interval uses the cache. The same with a
        // zero interval forces an online check. A validation two days in the future, beyond the
        // 24-hour skew, also forces one, even with a seven-day interval.
        Assert.Equal(CacheDecision.NoState, LicensePolicy.EvaluateCache(null, Now, hour, Skew));
        Assert.Equal(CacheDecision.UseCachedValid, LicensePolicy.EvaluateCache(Validated(Now.AddMinutes(-30)), Now, hour, Skew));
        Assert.Equal(CacheDecision.NeedsOnlineCheck, LicensePolicy.EvaluateCache(Validated(Now.AddMinutes(-30)), Now, TimeSpan.Zero, Skew));
        Assert.Equal(CacheDecision.NeedsOnlineCheck, LicensePolicy.EvaluateCache(Validated(Now.AddDays(2)), Now, TimeSpan.FromDays(7), Skew));
        // A fresh validation does not help once ExpiresAtUtc has passed: ExpiredSubscription comes
        // out instead of UseCachedValid.
        var ended = Validated(Now.AddMinutes(-30));
        ended.ExpiresAtUtc = Now.AddDays(-1);
        Assert.Equal(CacheDecision.ExpiredSubscription, LicensePolicy.EvaluateCache(ended, Now, hour, Skew));
    }

    [Fact]
    public async Task LicenseStatusViewModel_shows_a_refused_activation_and_keeps_the_unlicensed_texts()
    {
        LicenseService.Store = new MemoryLicenseStore();
        // StoreStatusProvider and the text overrides fix the strings the view model shows, so the
        // assertions below can match them exactly.
        var vm = new LicenseStatusViewModel { StoreStatusProvider = () => "No Microsoft Store license found." };
        vm.Texts.Overrides["StateUnlicensed"] = "No website license active";
        vm.Texts.Overrides["EffectiveUnlicensed"] = "Trial/free mode active.";
        // Before the host starts, the refresh reports the failure in OperationStatus instead of
        // throwing.
        await vm.RefreshAsync(null);
        Assert.StartsWith("License check failed: LicenseService: App Control Center is not configured", vm.OperationStatus);

        await using var acc = await AppControlCenterStubHost.StartAsync();
        // Refreshed again once the host runs, so the activation below reaches the server and gets
        // its refusal.
        await vm.RefreshAsync(null);
        vm.LicenseKeyInput = "ABCD-1234";
        await vm.ActivateAsync();

        Assert.Equal("Activation refused: the license key is not known.", vm.OperationStatus);
        Assert.Equal("No website license active", vm.WebsiteStatus);
        Assert.Equal("Trial/free mode active.", vm.EffectiveStatus);
        Assert.Equal("No Microsoft Store license found.", vm.StoreStatus);
        Assert.False(vm.IsWebsiteLicensed);
        // The typed key stays in the input after a refusal.
        Assert.Equal("ABCD-1234", vm.LicenseKeyInput);
    }

    /// <summary>
    /// Key and device are fixed; the policy tests vary only the last validation time, and
    /// ExpiresAtUtc once.
    /// </summary>
    private static LicenseState Validated(DateTime lastValidatedUtc) =>
        new() { LicenseKey = "ABCD-1234", DeviceId = "device", LastValidatedUtc = lastValidatedUtc };

    /// <summary>
    /// State exposes what was last saved, or null after ClearAsync, so a test can see what the
    /// service kept.
    /// </summary>
    private sealed class MemoryLicenseStore(LicenseState? state = null) : ILicenseStore
    {
        public LicenseState? State { get; private set; } = state;
        public Task<LicenseState?> LoadAsync() => Task.FromResult(State);
        public Task SaveAsync(LicenseState state) { State = state; return Task.CompletedTask; }
        public Task ClearAsync() { State = null; return Task.CompletedTask; }
    }

    /// <summary>
    /// The portable store has no ClearAsync, so a revoked portable licence is saved with empty
    /// fields rather than removed.
    /// </summary>
    private sealed class MemoryPortableStore(PortableLicenseState? state = null) : IPortableLicenseStore
    {
        public PortableLicenseState? State { get; private set; } = state;
        public Task<PortableLicenseState?> LoadAsync() => Task.FromResult(State);
        public Task SaveAsync(PortableLicenseState state) { State = state; return Task.CompletedTask; }
    }
}
