using System.Text.Json.Nodes;
using AppControlCenter.Stub;
using drarenix.Tools;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace PCList.Tests.Tools;

/// <summary>
/// Starts the App Control Center stand-in (stubs/AppControlCenter) in-process on a free loopback port
/// with an empty temp data folder and points AppControlCenterConfiguration at it (app name "PCList").
/// Disposing stops it, deletes the folder and resets the configuration, the install token and
/// Monitoring's consent. Usage: <c>await using var acc = await AppControlCenterStubHost.StartAsync();</c>
/// </summary>
public sealed class AppControlCenterStubHost : IAsyncDisposable
{
    public const string ApiKey = "test-api-key";
    public const string AppName = "PCList";

    private readonly WebApplication _app;

    private AppControlCenterStubHost(WebApplication app, DataFolder data, string baseUrl)
    {
        _app = app;
        Data = data;
        BaseUrl = baseUrl;
    }

    public string BaseUrl { get; }

    /// <summary>The stand-in's data folder: write data files (updates.json, ...) or read what it kept.</summary>
    public DataFolder Data { get; }

    public static async Task<AppControlCenterStubHost> StartAsync()
    {
        var folder = Path.Combine(Path.GetTempPath(), "acc-stub-" + Guid.NewGuid().ToString("N"));
        var app = AppControlCenterStub.Create(
            ["--urls", "http://127.0.0.1:0", "--ApiKey", ApiKey, "--DataFolder", folder, "--Logging:LogLevel:Default", "Warning"])!;
        await app.StartAsync();
        var host = new AppControlCenterStubHost(app, app.Services.GetRequiredService<DataFolder>(), app.Urls.First());
        ResetConfiguration();
        AppControlCenterConfiguration.BaseUrl = host.BaseUrl;
        AppControlCenterConfiguration.ApiKey = ApiKey;
        AppControlCenterConfiguration.EventAppName = AppName;
        return host;
    }

    /// <summary>The bodies the stand-in kept in events.jsonl or exceptions.jsonl.</summary>
    public List<JsonObject> Received(string file)
    {
        var path = Path.Combine(Data.Path, file);
        return File.Exists(path)
            ? File.ReadAllLines(path).Select(line => JsonNode.Parse(line)!.AsObject()).ToList()
            : [];
    }

    public static void ResetConfiguration()
    {
        AppControlCenterConfiguration.BaseUrl = "";
        AppControlCenterConfiguration.ApiKey = "";
        AppControlCenterConfiguration.EventAppName = null;
        AppControlCenterConfiguration.TelemetryEnabled = true;
        InstallTokenProvider.Store = null;
        InstallTokenProvider.Invalidate();
        Monitoring.ConsentProvider = () => true;
    }

    public async ValueTask DisposeAsync()
    {
        await AppControlCenterService.ShutdownAsync();
        await _app.StopAsync();
        await _app.DisposeAsync();
        ResetConfiguration();
        Directory.Delete(Data.Path, true);
    }
}
