/*
 * Checks the conditions Monitoring needs before anything reaches the backend: a configured
 * backend, telemetry switched on and consent. It also checks the install token lifecycle. Starting
 * the stub host configures the backend and resets consent to true.
 * AppControlCenterService.ShutdownAsync is awaited before events.jsonl or exceptions.jsonl is
 * read, so queued sends have arrived.
 */
using drarenix.Tools;
using Xunit;

namespace PCList.Tests.Tools;

public sealed class MonitoringTests
{
    [Fact]
    public async Task SendAppEvent_with_telemetry_on_and_consent_reaches_the_backend()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();

        // Returns true only when all the conditions allow sending.
        var sent = Monitoring.SendAppEvent("Device.Added", new Dictionary<string, string> { ["source"] = "scan" });

        Assert.True(sent);
        Assert.True(await AppControlCenterService.ShutdownAsync());
        var received = Assert.Single(acc.Received("events.jsonl"));
        Assert.Equal("Device.Added", (string?)received["event"]);
        Assert.Equal(AppControlCenterStubHost.AppName, (string?)received["app"]);
        Assert.Equal("scan", (string?)received["props"]!["source"]);
        // Monitoring adds its own properties, such as Is64Bit, next to the ones the caller passes.
        Assert.NotNull(received["props"]!["Is64Bit"]);
        // The token sent is the one InstallTokenProvider currently holds.
        Assert.Equal(InstallTokenProvider.Current, (string?)received["install_token"]);
    }

    /// <summary>
    /// Each case switches off exactly one condition: first consent, then telemetry.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public async Task Nothing_is_sent_without_consent_or_with_telemetry_off(bool consent, bool telemetry)
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        Monitoring.ConsentProvider = () => consent;
        AppControlCenterConfiguration.TelemetryEnabled = telemetry;

        Assert.False(Monitoring.SendAppEvent("Window.View", "Settings"));
        // SendAppException returns nothing, so its effect is checked through an empty
        // exceptions.jsonl.
        Monitoring.SendAppException(new InvalidOperationException("x"));

        await AppControlCenterService.ShutdownAsync();
        Assert.Empty(acc.Received("events.jsonl"));
        Assert.Empty(acc.Received("exceptions.jsonl"));
    }

    [Fact]
    public async Task Without_a_backend_events_are_not_sent_and_nothing_throws()
    {
        // Blank BaseUrl, ApiKey and app name, and no stub host. Both sends must fail quietly.
        AppControlCenterStubHost.ResetConfiguration();

        Assert.False(Monitoring.SendAppEvent("NetworkScan.Started"));
        Monitoring.SendAppException(new InvalidOperationException("x"));
        Assert.True(await Monitoring.Shutdown());
    }

    [Fact]
    public async Task The_install_token_is_kept_in_the_store_and_replaced_after_Invalidate()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var store = new MemoryTokenStore();
        InstallTokenProvider.Store = store;

        // EnsureAsync gets a token the backend registers in install-tokens.json and saves it to
        // the store.
        await InstallTokenProvider.EnsureAsync();
        var first = InstallTokenProvider.Current;
        // After Invalidate, the next EnsureAsync gets a different token and replaces the stored
        // one.
        InstallTokenProvider.Invalidate();
        await InstallTokenProvider.EnsureAsync();

        Assert.False(string.IsNullOrEmpty(first));
        Assert.NotEqual(first, InstallTokenProvider.Current);
        Assert.Equal(InstallTokenProvider.Current, store.Token);
        Assert.NotNull(acc.Data.Read("install-tokens.json")[store.Token!]);
    }

    private sealed class MemoryTokenStore : IInstallTokenStore
    {
        public string? Token;
        public Task<string?> LoadAsync() => Task.FromResult(Token);
        public Task SaveAsync(string token) { Token = token; return Task.CompletedTask; }
        public Task ClearAsync() { Token = null; return Task.CompletedTask; }
    }
}
