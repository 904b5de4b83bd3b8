using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using Xunit;
using static drarenix.PCList.Classes.CredentialListManager;

namespace PCList.Tests.Core;

public sealed class CredentialTests : CoreDatabase
{
    [Fact]
    public void Credentials_keep_their_password_in_the_table_as_the_storage_mode_says()
    {
        // DPAPI exists on Windows only; elsewhere the plain mode is what can be stored.
        bool dpapi = OperatingSystem.IsWindows();
        SQLBasedSettings.Current.CredentialStorageMode = dpapi ? CredentialStorageMode.DpapiUser : CredentialStorageMode.PlainText;
        var admin = new NetworkDeviceCredentials { Name = "admin", Username = "root", Password = "s3cret" };
        AddCredential(admin);
        Assert.Equal(dpapi, DBConn.CreateNew().Credentials.Single().Password != "s3cret");

        admin.Password = "n3w";
        UpdateCredential(admin);
        LoadFromDB();
        var loaded = Assert.Single(Credentials);
        Assert.Equal(("root", "n3w"), (loaded.Username, loaded.Password));
        Assert.NotEqual(DateTime.MinValue, loaded.LastChange);

        RemoveCredential(loaded);
        Assert.Empty(Credentials);
        Assert.Equal(0, DBConn.CreateNew().Credentials.Count());
    }
}
