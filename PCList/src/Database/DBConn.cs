/*
 * Manages the SQLite settings database through Entity Framework Core. Setup runs first: it creates
 * the storage folder, applies migrations, writes the current version to the Settings table and
 * returns the version stored before. Reset closes pooled connections and deletes the database
 * files. Each context from CreateNew reads the static DBPath in OnConfiguring, so DBPath must be
 * set before contexts are made. AddOrUpdateAsync uses PrimaryKeyValues to choose between inserting
 * a row and overwriting a tracked one.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using drarenix.PCList.Classes;

namespace drarenix.PCList.Database;

public class DBConn : DbContext
{
    /// <summary>
    /// Set only after Setup has saved successfully; Reset clears it, and a failed Setup leaves it
    /// as it was.
    /// </summary>
    public static bool Initialized { get; set; } = false;
    public static string DBPath { get; set; } = Tools.StorageRoot;

    public DbSet<DBSetting> Settings { get; set; } = null!;
    public DbSet<NetworkDevice> KnownDevices { get; set; } = null!;
    public DbSet<NetworkDeviceCredentials> Credentials { get; set; } = null!;
    public DbSet<DeviceGroup> Groups { get; set; } = null!;
    public DbSet<DeviceGroupMembership> GroupMemberships { get; set; } = null!;
    public DbSet<GroupRule> GroupRules { get; set; } = null!;
    public DbSet<GroupNetworkRange> NetworkRanges { get; set; } = null!;
    public DbSet<CustomPropertyDefinition> CustomPropertyDefinitions { get; set; } = null!;
    public DbSet<CustomPropertyValue> CustomPropertyValues { get; set; } = null!;

    /// <summary>
    /// Returns the version found before this run, so a stored "0.6.2" comes back as 0.6.2 while the
    /// row is rewritten to 0.6.5. A database with no Version row gives 0.0.0.0.
    /// </summary>
    public static async Task<Version> Setup()
    {
        string storedVersion = string.Empty;
        Console.WriteLine("DBPath: " + DBPath);
        if (!Directory.Exists(DBPath)) Directory.CreateDirectory(DBPath);
        try
        {
            await using var connection = CreateNew();
            await connection.Database.MigrateAsync();
            var versions = connection.Settings.Where(s => s.Name == "Version");
            DBSetting version;
            if (!versions.Any())
            {
                version = new DBSetting { Name = "Version", Value = "0.6.5" };
                connection.Settings.Add(version);
            }
            else
            {
                version = versions.First();
                storedVersion = version.Value;
                // Only the stored value changes here; the previous string is kept in storedVersion
                // and returned to the caller.
                if (storedVersion != "0.6.5")
                {
                    version.Value = "0.6.5";
                }
            }

            await connection.SaveChangesAsync();
            Initialized = true;
        }
        catch (Exception e)
        {
            // Logged and rethrown, so Initialized is not set and the caller sees the failure.
            drarenix.Tools.Logger.Logexception(e, "");
            throw;
        }

        if (string.IsNullOrEmpty(storedVersion)) storedVersion = "0.0.0.0";
        // A stored string that Version cannot parse yields 0.0 instead of throwing.
        try { return new Version(storedVersion); } catch { return new Version(); }
    }

    public static void Reset()
    {
        Initialized = false;
        // Release every pooled connection holding a handle to the database.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

        string dbPath = Path.Combine(DBPath, "settings.db");
        // SQLite's write-ahead log and shared-memory files are deleted along with the main file.
        foreach (string f in new[] { dbPath, dbPath + "-wal", dbPath + "-shm" })
            if (File.Exists(f)) File.Delete(f);
    }
    public static DBConn CreateNew() =>
        new();
    /// <summary>
    /// Returns null when the model has no key for the type, the single current value for a
    /// one-column key, or an object array for a composite key. For DeviceGroupMembership with
    /// GroupID 3 and DeviceID 7 the result is {3, 7}.
    /// </summary>
    public object? PrimaryKeyValues<TEntity>(TEntity entity) where TEntity : class
    {
        var keyProperties = Model.FindEntityType(typeof(TEntity))?.FindPrimaryKey()?.Properties;
        if (keyProperties == null) return null;
        var entry = Entry(entity);
        var primaryKey = keyProperties?.Select(p => entry.Property(p.Name).CurrentValue);
        return (primaryKey?.Count() == 1) ? primaryKey?.FirstOrDefault() : primaryKey?.ToArray();

    }
    /// <summary>
    /// Nothing is saved here, so the caller must call SaveChanges. A null key, such as a new
    /// DBSetting whose ID is null, or a key FindAsync does not find, adds the entity. Otherwise its
    /// values are copied onto the tracked row, and that row is returned, so callers should keep
    /// using the return value.
    /// </summary>
    public async Task<TEntity> AddOrUpdateAsync<TEntity>(TEntity entity) where TEntity : class
    {
        var primaryKey = PrimaryKeyValues<TEntity>(entity);
        if (primaryKey == null)
        {
            Add(entity);
            return entity;
        }

        var stored = await FindAsync(typeof(TEntity), primaryKey as object?[] ?? [primaryKey]).ConfigureAwait(false) as TEntity;
        if (stored is not null)
        {
            Entry(stored).CurrentValues.SetValues(entity);
            Update(stored);
            entity = stored;
        }
        else
        {
            Add(entity);
        }
        return entity;
    }
    public TEntity AddOrUpdate<TEntity>(TEntity entity) where TEntity : class =>
        AddOrUpdateAsync(entity).GetAwaiter().GetResult();
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Memberships are keyed by the group and device pair, so a device joins a group at most
        // once. Property values are unique per device and property.
        modelBuilder.Entity<DeviceGroupMembership>().HasKey(m => new { m.GroupID, m.DeviceID });
        modelBuilder.Entity<CustomPropertyValue>().HasIndex(v => new { v.DeviceId, v.PropertyId }).IsUnique();

        // Deleting a group also deletes its rules and network ranges.
        modelBuilder.Entity<GroupRule>()
            .HasOne<DeviceGroup>().WithMany().HasForeignKey(r => r.GroupId).OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<GroupNetworkRange>()
            .HasOne<DeviceGroup>().WithMany().HasForeignKey(r => r.GroupId).OnDelete(DeleteBehavior.Cascade);
    }
    /// <summary>
    /// The pending-model-changes warning is ignored so it does not stop MigrateAsync in Setup.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.UseModel(CompiledModels.DBConnModel.Instance)
            .UseSqlite($"Data Source='{Path.Combine(DBPath, "settings.db")}'")
            .ConfigureWarnings(w => w.Ignore(Microsoft.EntityFrameworkCore.Diagnostics.RelationalEventId.PendingModelChangesWarning));
}
