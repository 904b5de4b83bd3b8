/*
 * Each test runs App.StartCoreAsync, the start without a window, against an empty folder. It then
 * checks what the start sets up: database, first backup, log file, default settings, backend
 * configuration from environment variables, licence state and loaded plug-ins. Static state that
 * the start fills is reset afterwards, so one test does not see another's run. The PsTools test
 * follows a plug-in setting from the settings page's save back to the plug-in's host.
 */
using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using drarenix.PCList.Plugins;
using drarenix.PCList.ViewModels;
using drarenix.Tools;
using PCList.PluginContract;
using PCList.Tests.Core;
using PCList.Tests.Tools;
using Xunit;

namespace PCList.Tests.StartAndMainWindow;

public sealed class StartTests : CoreDatabase
{
    // The start itself sets up the folder: it begins empty.
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Resetting the connection after the base setup leaves the folder without a database, so
        // StartCoreAsync has to create one.
        DBConn.Reset();
    }

    public override Task DisposeAsync()
    {
        // The environment variables, stub configuration, licence service, plug-in setting
        // definitions and log folder are all static, so each is reset before the next test.
        Environment.SetEnvironmentVariable("PCLIST_ACC_BASE_URL", null);
        Environment.SetEnvironmentVariable("PCLIST_ACC_API_KEY", null);
        AppControlCenterStubHost.ResetConfiguration();
        drarenix.Tools.Licensing.LicenseService.ResetForTests();
        PluginSettingsManager.Definitions.Clear();
        Logger.LogFolder = null;
        return base.DisposeAsync();
    }

    [Fact]
    public async Task The_start_without_a_window_sets_up_an_empty_folder_loads_it_and_stays_unlicensed()
    {
        // The start reads the backend's address and key from these variables, as the assert on
        // AppControlCenterConfiguration below checks.
        Environment.SetEnvironmentVariable("PCLIST_ACC_BASE_URL", "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("PCLIST_ACC_API_KEY", "key");
        Assert.Empty(Directory.GetFileSystemEntries(Folder));

        await App.StartCoreAsync();

        Assert.True(DBConn.Initialized);
        Assert.True(File.Exists(Path.Combine(Folder, "settings.db")));
        // The start itself makes a backup, so exactly one exists right after the first run.
        Assert.Single(DBBackup.GetBackups());
        Assert.Equal(Path.Combine(Folder, "logs", "log.txt"), Logger.LogFilePath);
        Assert.True(File.Exists(Logger.LogFilePath));
        Assert.Equal(60, SQLBasedSettings.Current.AliveCheckIntervalSeconds);
        Assert.Equal(("http://127.0.0.1:9", "key", "PCList"), (AppControlCenterConfiguration.BaseUrl,
            AppControlCenterConfiguration.ApiKey, AppControlCenterConfiguration.EventAppName));
        Assert.IsType<drarenix.PCList.InstallTokenStore>(InstallTokenProvider.Store);
        // The consent provider reads the telemetry setting when it is called, so turning the
        // setting off is seen at once.
        SQLBasedSettings.Current.TelemetryEnabled = false;
        Assert.False(Monitoring.ConsentProvider());
        // No plug-in that needs an add-on is licensed (Cherry's is never granted).
        Assert.DoesNotContain(PluginLoader.ContextMenuPlugins, p => PluginLoader.GetRequiredAddOnId(p) is not null);
        Assert.Empty(PluginLoader.DeviceFilters);
        Assert.True(LicenseState.IsDeviceLimitActive);
        Assert.False(LicenseState.IsPortableLicensed);

        // The next start loads what this one left.
        DeviceListManager.AddDeviceOrUpdate(Device("pc", "127.0.7.1"));
        DeviceGroupManager.AddGroup(new DeviceGroup { Name = "Office" });
        // Clearing only the in-memory lists leaves the database untouched, so the second start has
        // to bring both back from it.
        DeviceListManager.Devices.Clear();
        DeviceGroupManager.Groups.Clear();
        await App.StartCoreAsync();
        Assert.Equal("pc", Assert.Single(DeviceListManager.Devices).Name);
        Assert.Equal("Office", Assert.Single(DeviceGroupManager.Groups).Name);
    }

    [Fact]
    public async Task The_start_lists_PsTools_licensed_and_the_folder_set_on_the_settings_page_reaches_the_plugin()
    {
        await App.StartCoreAsync();

        // Loaded from Plugins/PSTools, where the build puts it; it needs no add-on.
        var plugin = Assert.Single(PluginLoader.ContextMenuPlugins, p => p.Id == "com.drarenix.pclist.pstools");
        Assert.Equal("PsTools", plugin.DisplayName);
        Assert.Equal(["System information", "Ping", "Services", "Event log"], plugin.GetSubActions().Select(a => a.DisplayName));

        // As App.InitializePlugins does once the main window is loaded.
        var host = new PluginHost(null!, null!, (_, _, _) => { }, () => { }, _ => { }, plugin.Id);
        plugin.Initialize(host);
        var page = new SettingsViewModel();
        await page.InitializeAsync();
        var entry = Assert.Single(page.Plugins, p => p.Id == plugin.Id);
        Assert.True(entry.IsLicensed);
        var setting = Assert.Single(entry.Settings);
        // Initialize registered one text setting, whose default is empty.
        Assert.Equal(("PsToolsPath", CustomPropertyDataType.Text, ""), (setting.Name, setting.DataType, setting.Value));

        setting.Value = "/opt/pstools"; // what the plug-in tab's text box does
        await page.SaveAsync();
        PluginSettingsManager.Definitions.Clear(); // as in the next run, before the plug-in registers it again
        // With the definitions gone, the value can only come from what SaveAsync stored, read
        // through the host.
        Assert.Equal("/opt/pstools", host.PsToolsPath);
    }
}
