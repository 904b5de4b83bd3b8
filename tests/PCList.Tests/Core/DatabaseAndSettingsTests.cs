/*
 * Checks that DBConn builds every table with the expected version, that AddOrUpdateAsync updates a
 * row found by its composite key instead of adding a duplicate, and that SQLBasedSettings values
 * keep their types through a save and reload.
 */
using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using Xunit;

namespace PCList.Tests.Core;

public sealed class DatabaseAndSettingsTests : CoreDatabase
{
    [Fact]
    public async Task Setup_creates_every_table_in_an_empty_folder_and_opens_it_again()
    {
        using (var db = DBConn.CreateNew())
        {
            Assert.Equal("0.6.5", db.Settings.Single(s => s.Name == "Version").Value);
            // Each table is queried and all sums to zero, so every table exists and starts empty.
            Assert.Equal(0, db.KnownDevices.Count() + db.Credentials.Count() + db.Groups.Count() + db.GroupMemberships.Count()
                + db.GroupRules.Count() + db.NetworkRanges.Count() + db.CustomPropertyDefinitions.Count() + db.CustomPropertyValues.Count());
        }

        // Clearing Initialized makes Setup run again against the database just created.
        DBConn.Initialized = false;
        Assert.Equal(new Version(0, 6, 5), await DBConn.Setup());
        Assert.True(DBConn.Initialized);
    }

    [Fact]
    public async Task AddOrUpdate_finds_a_stored_row_by_its_composite_key()
    {
        // Two separate contexts each store the same group and device pair; the second finds the
        // stored row.
        for (var i = 0; i < 2; i++)
        {
            using var db = DBConn.CreateNew();
            await db.AddOrUpdateAsync(new DeviceGroupMembership { GroupID = 1, DeviceID = 2 });
            await db.SaveChangesAsync();
        }

        using var check = DBConn.CreateNew();
        Assert.Single(check.GroupMemberships);
    }

    [Fact]
    public async Task Settings_saved_are_loaded_again_with_their_types()
    {
        Assert.Equal(60, SQLBasedSettings.Current.AliveCheckIntervalSeconds);
        var settings = SQLBasedSettings.Current;
        settings.AliveCheckEnabled = true;
        settings.AliveCheckIntervalSeconds = 15;
        settings.CredentialStorageMode = CredentialStorageMode.PlainText;
        settings.DisabledPluginIds = "a, b";
        await SQLBasedSettings.SaveSettings();

        SQLBasedSettings.LoadSettings();

        // LoadSettings replaces Current with a new instance, so the values below come from
        // storage.
        Assert.NotSame(settings, SQLBasedSettings.Current);
        Assert.True(SQLBasedSettings.Current.AliveCheckEnabled);
        Assert.Equal(15, SQLBasedSettings.Current.AliveCheckIntervalSeconds);
        Assert.Equal(CredentialStorageMode.PlainText, SQLBasedSettings.Current.CredentialStorageMode);
        Assert.Equal("a, b", SQLBasedSettings.Current.DisabledPluginIds);
        // BackupEnabled was never set here and keeps its default value through the save and
        // reload.
        Assert.True(SQLBasedSettings.Current.BackupEnabled);
    }
}
