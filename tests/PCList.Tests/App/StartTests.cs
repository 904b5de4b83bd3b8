using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using drarenix.PCList.Plugins;
using drarenix.Tools;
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
        DBConn.Reset();
    }

    public override Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("PCLIST_ACC_BASE_URL", null);
        Environment.SetEnvironmentVariable("PCLIST_ACC_API_KEY", null);
        AppControlCenterStubHost.ResetConfiguration();
        drarenix.Tools.Licensing.LicenseService.ResetForTests();
        Logger.LogFolder = null;
        return base.DisposeAsync();
    }

    [Fact]
    public async Task The_start_without_a_window_sets_up_an_empty_folder_loads_it_and_stays_unlicensed()
    {
        Environment.SetEnvironmentVariable("PCLIST_ACC_BASE_URL", "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("PCLIST_ACC_API_KEY", "key");
        Assert.Empty(Directory.GetFileSystemEntries(Folder));

        await App.StartCoreAsync();

        Assert.True(DBConn.Initialized);
        Assert.True(File.Exists(Path.Combine(Folder, "settings.db")));
        Assert.Single(DBBackup.GetBackups());
        Assert.Equal(Path.Combine(Folder, "logs", "log.txt"), Logger.LogFilePath);
        Assert.True(File.Exists(Logger.LogFilePath));
        Assert.Equal(60, SQLBasedSettings.Current.AliveCheckIntervalSeconds);
        Assert.Equal(("http://127.0.0.1:9", "key", "PCList"), (AppControlCenterConfiguration.BaseUrl,
            AppControlCenterConfiguration.ApiKey, AppControlCenterConfiguration.EventAppName));
        Assert.IsType<drarenix.PCList.InstallTokenStore>(InstallTokenProvider.Store);
        SQLBasedSettings.Current.TelemetryEnabled = false;
        Assert.False(Monitoring.ConsentProvider());
        Assert.Empty(PluginLoader.ContextMenuPlugins);
        Assert.Empty(PluginLoader.DeviceFilters);
        Assert.True(LicenseState.IsDeviceLimitActive);
        Assert.False(LicenseState.IsPortableLicensed);

        // The next start loads what this one left.
        DeviceListManager.AddDeviceOrUpdate(Device("pc", "127.0.7.1"));
        DeviceGroupManager.AddGroup(new DeviceGroup { Name = "Office" });
        DeviceListManager.Devices.Clear();
        DeviceGroupManager.Groups.Clear();
        await App.StartCoreAsync();
        Assert.Equal("pc", Assert.Single(DeviceListManager.Devices).Name);
        Assert.Equal("Office", Assert.Single(DeviceGroupManager.Groups).Name);
    }
}
