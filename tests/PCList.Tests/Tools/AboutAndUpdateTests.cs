using System.Text.Json.Nodes;
using drarenix.Tools;
using drarenix.Tools.BackendUi;
using drarenix.Tools.Sync;
using drarenix.Tools.Update;
using Microsoft.Data.Sqlite;
using Xunit;

namespace PCList.Tests.Tools;

public sealed class AboutAndUpdateTests
{
    [Fact]
    public async Task StorageInfoViewModel_measures_the_settings_folder_and_database_and_vacuums_it()
    {
        // The settings folder is the parent of the log folder, and the view model should find both
        // the folder and pclist.db inside it.
        var settings = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
        Logger.LogFolder = Path.Combine(settings, "logs");
        try
        {
            // Logging one line creates logs/log.txt. That file and pclist.db are the two files the
            // size text must report.
            Logger.Log("started");
            var db = Path.Combine(settings, "pclist.db");
            // Pooling=False lets disposing the connection release the file, so the later file-size
            // read, VACUUM and folder delete do not meet a pooled handle.
            using (var connection = new SqliteConnection($"Data Source={db};Pooling=False"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                // Inserts 2000 rows of 400 hex characters each and then deletes them. The freed
                // pages stay in the file, so it remains large and VACUUM has space to reclaim.
                command.CommandText = "CREATE TABLE t(v TEXT); WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<2000) "
                    + "INSERT INTO t SELECT hex(randomblob(200)) FROM n; DELETE FROM t;";
                command.ExecuteNonQuery();
            }
            // Read before the tab is created so the expected size text can be built from the same
            // byte count with BytesToHumanReadable.
            var before = new FileInfo(db).Length;

            // The backend window's storage tab.
            var vm = new BackendUiViewModel().Storage;
            await vm.RefreshAsync();
            Assert.Equal(settings, vm.SettingsFolderPath);
            Assert.Equal(db, vm.DatabaseFilePath);
            Assert.EndsWith("(2 files)", vm.SettingsFolderSizeText);
            Assert.Equal(before.BytesToHumanReadable(), vm.DatabaseSizeText);

            await vm.VacuumAsync();
            Assert.True(new FileInfo(db).Length < before);
            Assert.StartsWith("Database compacted: ", vm.StatusMessage);
            Assert.Contains(" freed (", vm.StatusMessage);
        }
        finally
        {
            // Resets the static log folder so later tests do not log into the folder deleted next.
            Logger.LogFolder = null;
            Directory.Delete(settings, true);
        }
    }

    [Fact]
    public async Task UpdateCheckViewModel_reports_a_newer_version_the_backend_lists_and_none_when_current()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        acc.Data.Update("updates.json", apps => apps["PCList"] =
            new JsonObject { ["version"] = "0.7.0", ["downloadUrl"] = "https://example.org/PCList-0.7.0.zip" });
        var vm = new UpdateCheckViewModel { CurrentVersion = new Version(0, 6, 5, 0) };

        await vm.CheckForUpdatesAsync();
        Assert.True(vm.UpdateAvailable, vm.StatusMessage);
        Assert.Equal("0.7.0", vm.LatestVersion);
        Assert.Equal(new Uri("https://example.org/PCList-0.7.0.zip"), vm.DownloadUrl);

        // Version(0, 7) is expected to count as current against the listed 0.7.0, and the status
        // text shows it as "0.7".
        vm.CurrentVersion = new Version(0, 7);
        await vm.CheckForUpdatesAsync();
        Assert.False(vm.UpdateAvailable);
        Assert.Equal("You are using the latest version (0.7).", vm.StatusMessage);
    }

    [Fact]
    public void QrCodeRenderer_returns_a_PNG()
    {
        var png = QrCodeRenderer.ToPngBytes("pclist://pair?code=123", 4);
        // The first four bytes must match the start of the PNG file signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
    }
}
