using drarenix.PCList;
using drarenix.PCList.Classes;
using Microsoft.Data.Sqlite;
using Xunit;

namespace PCList.Tests.Core;

public sealed class BackupTests : CoreDatabase
{
    private static long DeviceRows(string file)
    {
        using var conn = new SqliteConnection($"Data Source='{file}';Pooling=False");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM KnownDevices";
        return (long)cmd.ExecuteScalar()!;
    }

    [Fact]
    public void A_backup_holds_what_is_still_in_the_WAL_is_pruned_to_the_keep_count_and_restores_the_list()
    {
        var backups = Path.Combine(Folder, "Backups");
        Directory.CreateDirectory(backups);
        for (int i = 1; i <= 3; i++)
        {
            var old = Path.Combine(backups, $"settings_2020-01-0{i}_000000.db");
            File.WriteAllText(old, "");
            File.SetLastWriteTime(old, new DateTime(2020, 1, i));
        }
        DeviceListManager.AddDeviceOrUpdate(Device("before", "127.0.3.1"));
        Assert.True(new FileInfo(Path.Combine(Folder, "settings.db-wal")).Length > 0);

        DBBackup.CreateBackup(keepCount: 2);

        var kept = DBBackup.GetBackups();
        Assert.Equal(2, kept.Count);
        Assert.Equal("settings_2020-01-03_000000.db", kept[1].Name);
        Assert.Equal(1, DeviceRows(kept[0].FullName));

        DeviceListManager.AddDeviceOrUpdate(Device("after", "127.0.3.2"));
        DBBackup.RestoreBackup(kept[0]);
        DeviceListManager.LoadFromDB();
        Assert.Equal(["before"], DeviceListManager.Devices.Select(d => d.Name));
    }
}
