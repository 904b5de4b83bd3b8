using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using Microsoft.Data.Sqlite;
using Xunit;

namespace PCList.Tests.Core;

/// <summary>
/// Base of the core tests: PCList's database in an empty temp folder, set up and loaded as the
/// program does at start; afterwards the static lists, settings and path are reset and the folder
/// deleted.
/// </summary>
public abstract class CoreDatabase : IAsyncLifetime
{
    private static readonly string DefaultDBPath = InitDefaultPath();
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "pclist-core-" + Guid.NewGuid().ToString("N"));

    // -portable keeps StorageRoot from asking Windows for a package identity.
    private static string InitDefaultPath()
    {
        drarenix.PCList.Tools.ApplyCommandLineArgs(["-portable"]);
        return DBConn.DBPath;
    }

    public virtual async Task InitializeAsync()
    {
        _ = DefaultDBPath;
        DBConn.DBPath = Folder;
        await DBConn.Setup();
        SQLBasedSettings.LoadSettings();
        CustomPropertyManager.LoadFromDB();
        DeviceGroupManager.LoadFromDB();
        DeviceListManager.LoadFromDB();
    }

    public virtual Task DisposeAsync()
    {
        DeviceListManager.Devices.Clear();
        DeviceGroupManager.Groups.Clear();
        CustomPropertyManager.Definitions.Clear();
        CredentialListManager.Credentials.Clear();
        AliveCheck.ActiveGroupId = null;
        drarenix.Tools.Licensing.PortableLicenseService.Store = null;
        DBConn.Initialized = false;
        DBConn.DBPath = DefaultDBPath;
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
        return Task.CompletedTask;
    }

    protected static NetworkDevice Device(string name, string ip, string mac = "") =>
        new() { Name = name, IPAddress = ip, MACAddress = mac };
}
