using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;

namespace drarenix.PCList;

public static class DBBackup
{
    const string DbFileName = "settings.db";
    static string BackupFolder => Path.Combine(drarenix.PCList.Database.DBConn.DBPath, "Backups");

    public static void CreateBackup(int keepCount = 5)
    {
        var dbPath = Path.Combine(drarenix.PCList.Database.DBConn.DBPath, DbFileName);
        if (!File.Exists(dbPath)) return;

        Directory.CreateDirectory(BackupFolder);

        var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
        var backupPath = Path.Combine(BackupFolder, $"settings_{timestamp}.db");

        // SQLite's backup copies what is still in the -wal file too. Overwrites if a backup with
        // the same timestamp already exists, which happens when two backups start within one second.
        using (var source = new SqliteConnection($"Data Source='{dbPath}';Pooling=False"))
        using (var target = new SqliteConnection($"Data Source='{backupPath}';Pooling=False"))
        {
            source.Open();
            source.BackupDatabase(target);
        }

        var allBackups = GetBackups();
        // Backups are newest first, so skipping keepCount keeps the newest ones and deletes the
        // rest; a keepCount of zero or less deletes every backup, including the one just made.
        foreach (var old in allBackups.Skip(keepCount))
        {
            // A backup that can't be deleted is left in place and not retried.
            try { old.Delete(); } catch { }
        }
    }

    public static List<FileInfo> GetBackups()
    {
        if (!Directory.Exists(BackupFolder))
            return new List<FileInfo>();

        var dir = new DirectoryInfo(BackupFolder);
        // Sorted by last write time, not by the timestamp in the name.
        return dir.GetFiles("settings_*.db")
                  .OrderByDescending(f => f.LastWriteTime)
                  .ToList();
    }

    public static void RestoreBackup(FileInfo backup)
    {
        var dbPath = Path.Combine(drarenix.PCList.Database.DBConn.DBPath, DbFileName);

        // Ensure EF isn’t holding the file
        SqliteConnection.ClearAllPools();

        // Copy backup over live DB
        File.Copy(backup.FullName, dbPath, true);

        // Delete stale WAL/SHM so SQLite doesn’t replay old transactions
        foreach (var ext in new[] { "-wal", "-shm" })
        {
            // Removed only after the copy; if the copy throws, the sidecar files are left as they
            // were.
            var sidecar = dbPath + ext;
            if (File.Exists(sidecar))
                File.Delete(sidecar);
        }
    }
}
