using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace drarenix.Tools.About;

/// <summary>
/// View-model for the "Storage and performance" section of the About dialog. It reports the on-disk sizes
/// of the app's settings folder, temp folder and main database, and the process' private memory usage. It
/// also offers "refresh", "clean temp folder" and "compact the database" (VACUUM) actions.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="AboutDialogOptions"/> decides which folders and files are measured. With
/// <see cref="AboutDialogOptions.AutoDetectStoragePaths"/> the settings folder is resolved automatically:
/// the view-model walks up from <see cref="Logger.LogFilePath"/>'s folder when that folder is named
/// <c>logs</c>. A <c>temp</c>/<c>tmp</c>/<c>cache</c> sub-folder and a <c>*.db</c>/<c>*.db3</c>/<c>*.sqlite*</c>
/// file inside the settings folder are then picked up as the temp folder and the database. A consumer may
/// instead supply explicit paths, or turn the whole section off with
/// <see cref="AboutDialogOptions.ShowStorageSection"/>.
/// </para>
/// <para>
/// All disk work runs off the UI thread. This covers measuring a folder, which may be large or deeply
/// nested, and compacting a database. The results are published through plain string and state
/// properties. <see cref="RefreshAsync"/> is safe to call repeatedly. <see cref="VacuumAsync"/> calls it
/// afterwards so the displayed sizes reflect the reclaimed space.
/// </para>
/// </remarks>
public sealed class StorageInfoViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The order sets the priority, and the first existing sub-folder wins.
    /// </summary>
    private static readonly string[] TempFolderCandidates = { "temp", "tmp", "cache" };
    private static readonly string[] DatabasePatterns = { "*.db", "*.db3", "*.sqlite", "*.sqlite3" };

    private readonly AboutDialogOptions _options;
    private readonly string? _settingsFolderPath;
    private readonly string? _tempFolderPath;
    private readonly string? _databaseFilePath;

    private string _settingsFolderSizeText = "";
    private string _tempFolderSizeText = "";
    private string _databaseSizeText = "";
    private string _memoryUsageText = "";
    private string _statusMessage = "";
    private bool _isBusy;
    private bool _isVacuuming;
    private bool _isCleaningTempFolder;

    /// <summary>Raised when a bound value changes.</summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Initialises the view-model from <paramref name="options"/> and resolves the folders and file to measure.
    /// </summary>
    /// <param name="options">The dialog configuration (carries the storage-section flags and path hints).</param>
    public StorageInfoViewModel(AboutDialogOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));

        _settingsFolderPath = options.SettingsFolderPath;
        // An explicit path always wins. A blank or whitespace value counts as absent.
        if (string.IsNullOrWhiteSpace(_settingsFolderPath) && options.AutoDetectStoragePaths)
            _settingsFolderPath = DeriveSettingsFolderFromLogger();

        // This depends on the settings folder resolved above, because the temp folder and database
        // are only searched for inside it.
        _tempFolderPath = options.TempFolderPath;
        if (string.IsNullOrWhiteSpace(_tempFolderPath) && options.AutoDetectStoragePaths)
            _tempFolderPath = FindTempFolder(_settingsFolderPath);

        _databaseFilePath = options.DatabaseFilePath;
        if (string.IsNullOrWhiteSpace(_databaseFilePath) && options.AutoDetectStoragePaths)
            _databaseFilePath = FindDatabaseFile(_settingsFolderPath);
    }

    /// <summary>The settings folder being measured, or <c>null</c> when none could be determined.</summary>
    public string? SettingsFolderPath => _settingsFolderPath;

    /// <summary>The temp/cache folder being measured, or <c>null</c> when none could be determined.</summary>
    public string? TempFolderPath => _tempFolderPath;

    /// <summary>The database file being measured/compacted, or <c>null</c> when none could be determined.</summary>
    public string? DatabaseFilePath => _databaseFilePath;

    /// <summary>Whether a settings folder could be determined.</summary>
    public bool HasSettingsFolder => !string.IsNullOrWhiteSpace(_settingsFolderPath);

    /// <summary>Whether a temp/cache folder could be determined and exists.</summary>
    public bool HasTempFolder => !string.IsNullOrWhiteSpace(_tempFolderPath) && Directory.Exists(_tempFolderPath);

    /// <summary>Whether a database file could be determined and exists.</summary>
    public bool HasDatabase => !string.IsNullOrWhiteSpace(_databaseFilePath) && File.Exists(_databaseFilePath);

    /// <summary>
    /// Whether there is something to show. This requires the storage section to be enabled and at least
    /// one of the folders, the database or the memory reading to be available.
    /// </summary>
    public bool IsAvailable =>
        _options.ShowStorageSection && (HasSettingsFolder || HasTempFolder || HasDatabase || ShowMemoryUsage);

    /// <summary>
    /// Whether the database can be compacted right now: the vacuum button must be enabled and there must be
    /// a database file to operate on.
    /// </summary>
    public bool CanVacuum => _options.ShowVacuumButton && HasDatabase;

    /// <summary>Whether the process memory usage is included in the storage section.</summary>
    public bool ShowMemoryUsage => _options.ShowMemoryUsage;

    /// <summary>
    /// Whether the temp folder can be cleaned up right now: the option must be enabled and there must be a
    /// folder to clean.
    /// </summary>
    public bool CanCleanTempFolder => _options.ShowTempFolderCleanupButton && HasTempFolder;

    /// <summary>
    /// Whether a temp-folder clean-up is currently running.
    /// </summary>
    public bool IsCleaningTempFolder
    {
        get => _isCleaningTempFolder;
        private set => SetField(ref _isCleaningTempFolder, value);
    }

    /// <summary>On-disk size of the settings folder, e.g. <c>"12.3 MiB (1234 files)"</c>, <c>"not present"</c>, <c>"unavailable"</c> or <c>"Calculating…"</c>.</summary>
    public string SettingsFolderSizeText
    {
        get => _settingsFolderSizeText;
        private set => SetField(ref _settingsFolderSizeText, value);
    }

    /// <summary>On-disk size of the temp/cache folder (same formats as <see cref="SettingsFolderSizeText"/>).</summary>
    public string TempFolderSizeText
    {
        get => _tempFolderSizeText;
        private set => SetField(ref _tempFolderSizeText, value);
    }

    /// <summary>On-disk size of the database file, e.g. <c>"4.2 MiB"</c>, <c>"not present"</c>, <c>"unavailable"</c> or <c>"Calculating…"</c>.</summary>
    public string DatabaseSizeText
    {
        get => _databaseSizeText;
        private set => SetField(ref _databaseSizeText, value);
    }

    /// <summary>The current process' private memory size (<c>Process.PrivateMemorySize64</c>) as a human-readable size, or <c>"unavailable"</c>.</summary>
    public string MemoryUsageText
    {
        get => _memoryUsageText;
        private set => SetField(ref _memoryUsageText, value);
    }

    /// <summary>Whether a measurement, clean-up or compaction is in flight.</summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set => SetField(ref _isBusy, value);
    }

    /// <summary>Whether a compaction is currently running.</summary>
    public bool IsVacuuming
    {
        get => _isVacuuming;
        private set => SetField(ref _isVacuuming, value);
    }

    /// <summary>Latest feedback line after a manual clean-up or compaction; empty before the first run.</summary>
    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetField(ref _statusMessage, value);
    }

    /// <summary>
    /// Re-measures the folders and file on a background thread and publishes the formatted sizes. It also
    /// takes a fresh memory reading. Safe to call repeatedly. While measuring, the size lines show
    /// "Calculating…" and <see cref="IsBusy"/> is <c>true</c>.
    /// </summary>
    public async Task RefreshAsync()
    {
        IsBusy = true;
        // Mark the folder/file lines as "calculating" right away; the memory reading is instant.
        SettingsFolderSizeText = "Calculating…";
        TempFolderSizeText = "Calculating…";
        DatabaseSizeText = "Calculating…";
        RefreshMemoryUsage();
        try
        {
            // The paths are copied into locals so the background lambda captures only the strings,
            // not the view-model.
            var settingsPath = _settingsFolderPath;
            var tempPath = _tempFolderPath;
            var databasePath = _databaseFilePath;
            (var settings, var temp, var database) = await Task.Run(
                () => (DescribeFolder(settingsPath), DescribeFolder(tempPath), DescribeFile(databasePath)));
            SettingsFolderSizeText = settings;
            TempFolderSizeText = temp;
            DatabaseSizeText = database;
        }
        finally
        {
            // Runs in finally so the busy flag and the computed members are refreshed even when
            // the measurement throws.
            IsBusy = false;
            RaiseAllComputed();
        }
    }

    /// <summary>
    /// Reads the current process' private memory size (<c>Process.PrivateMemorySize64</c>) synchronously and
    /// publishes it in <see cref="MemoryUsageText"/>. Does nothing when the option is off.
    /// </summary>
    public void RefreshMemoryUsage()
    {
        // With the option off, MemoryUsageText keeps its initial empty value.
        if (!ShowMemoryUsage)
            return;
        try
        {
            // This reads private committed bytes of the whole process, not just the managed heap.
            using var process = Process.GetCurrentProcess();
            MemoryUsageText = process.PrivateMemorySize64.BytesToHumanReadable();
        }
        catch (Exception ex)
        {
            Logger.Log($"About: could not read memory usage: {ex.Message}", LogLevel.Normal);
            MemoryUsageText = "unavailable";
        }
    }

    /// <summary>
    /// Forces a GC and waits for finalizers, then refreshes <see cref="MemoryUsageText"/>. Runs synchronously.
    /// </summary>
    public void RunGarbageCollection()
    {
        // Finalizers run only after the collection, and the reading below is taken once they have
        // finished. It is a process-level figure, so it need not drop by the amount the managed
        // heap shrank.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        RefreshMemoryUsage();
    }

    /// <summary>
    /// Deletes the files inside the temp folder and updates <see cref="StatusMessage"/> with the outcome. It
    /// then re-measures the folders. Does nothing when the clean-up isn't possible or one is already running.
    /// Uses the host's <see cref="AboutDialogOptions.CleanTempFolderAction"/> when supplied, and a built-in
    /// loop otherwise.
    /// </summary>
    public async Task CleanTempFolderAsync()
    {
        // The flag is set before the first await, so a second call from the same thread sees it
        // and returns.
        if (!CanCleanTempFolder || IsCleaningTempFolder)
            return;

        IsCleaningTempFolder = true;
        IsBusy = true;
        StatusMessage = "Cleaning up temp files…";
        try
        {
            if (_options.CleanTempFolderAction is not null)
                await _options.CleanTempFolderAction();
            else
                await Task.Run(() => DeleteFilesIn(_tempFolderPath!));
            // This reports success even when the built-in loop skipped locked files.
            StatusMessage = "Temp files cleaned up.";
        }
        catch (Exception ex)
        {
            Logger.Log($"About: temp folder cleanup failed: {ex.Message}", LogLevel.Normal);
            StatusMessage = $"Cleaning up temp files failed: {ex.Message}";
        }
        finally
        {
            // The flags are cleared before the refresh below, which sets IsBusy again for its own
            // duration.
            IsCleaningTempFolder = false;
            IsBusy = false;
        }

        // The refresh runs after both success and failure, so the sizes always reflect what is
        // left on disk.
        await RefreshAsync();
    }

    /// <summary>
    /// Built-in temp-folder clean-up: deletes every file under <paramref name="path"/>. Sub-folders are kept.
    /// Files that can't be deleted, because they are in use or already gone, are skipped.
    /// </summary>
    private static void DeleteFilesIn(string path)
    {
        // Only per-file delete errors are swallowed. An exception from the enumeration itself ends
        // the loop and reaches the caller, which reports it in the status message.
        foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
        {
            try
            {
                File.Delete(file);
            }
            catch (IOException)
            {
                // Locked by another process or already gone — skip it.
            }
            catch (UnauthorizedAccessException)
            {
                // Permission issue for this particular file — skip it.
            }
        }
    }

    /// <summary>
    /// Compacts the database (<c>VACUUM</c>) and updates <see cref="StatusMessage"/> with the outcome, which
    /// is either the bytes freed or the error. It then re-measures the folders and file. Does nothing when
    /// the database can't be compacted (see <see cref="CanVacuum"/>) or a compaction is already running.
    /// Uses the host's <see cref="AboutDialogOptions.VacuumDatabaseAction"/> when supplied, and
    /// <see cref="SqliteMaintenance"/> on a background thread otherwise.
    /// </summary>
    public async Task VacuumAsync()
    {
        if (!CanVacuum || IsVacuuming)
            return;

        // CanVacuum implies HasDatabase, which requires a non-blank path, so the null-forgiving
        // operator holds here.
        var path = _databaseFilePath!;
        IsVacuuming = true;
        IsBusy = true;
        StatusMessage = "Compacting database…";
        try
        {
            // The size is taken before the action runs. A missing or unreadable file counts as 0.
            // For example, 10 MiB before and 6 MiB after gives "4 MiB freed (10 MiB → 6 MiB)".
            var before = SafeFileLength(path);
            if (_options.VacuumDatabaseAction is not null)
                await _options.VacuumDatabaseAction();
            else
                await Task.Run(() => SqliteMaintenance.Vacuum(path));
            var after = SafeFileLength(path);
            var saved = before - after;
            // A zero or negative delta (no change, growth, or a 0 read before) gets the plain
            // message without a "freed" figure.
            StatusMessage = saved > 0
                ? $"Database compacted: {saved.BytesToHumanReadable()} freed " +
                  $"({before.BytesToHumanReadable()} → {after.BytesToHumanReadable()})."
                : $"Database compacted. Size: {after.BytesToHumanReadable()}.";
        }
        catch (Exception ex)
        {
            Logger.Log($"About: database vacuum failed: {ex.Message}", LogLevel.Normal);
            StatusMessage = $"Compacting the database failed: {ex.Message}";
        }
        finally
        {
            IsVacuuming = false;
            IsBusy = false;
        }

        // The refresh runs after both success and failure, so the displayed sizes match the file
        // as it is now.
        await RefreshAsync();
    }

    /// <summary>
    /// Derives the settings folder from the shared <see cref="Logger"/> output. When the log file's folder
    /// is named <c>logs</c>, its parent is the settings folder; otherwise the log folder itself is used.
    /// Returns <c>null</c> when there is no log file path or the path can't be derived.
    /// </summary>
    private static string? DeriveSettingsFolderFromLogger()
    {
        try
        {
            var logFile = Logger.LogFilePath;
            if (string.IsNullOrWhiteSpace(logFile))
                return null;
            var logFolder = Path.GetDirectoryName(logFile);
            if (string.IsNullOrWhiteSpace(logFolder))
                return null;
            // The match is case-insensitive. For example, "D:\Data\App\logs\app.log" yields
            // "D:\Data\App". A folder with no parent falls back to the log folder itself.
            return string.Equals(Path.GetFileName(logFolder), "logs", StringComparison.OrdinalIgnoreCase)
                ? Path.GetDirectoryName(logFolder) ?? logFolder
                : logFolder;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Picks the first existing candidate <c>temp</c>/<c>tmp</c>/<c>cache</c> sub-folder of the settings folder.</summary>
    private static string? FindTempFolder(string? settingsFolder)
    {
        if (string.IsNullOrWhiteSpace(settingsFolder) || !Directory.Exists(settingsFolder))
            return null;
        foreach (var candidate in TempFolderCandidates)
        {
            var path = Path.Combine(settingsFolder, candidate);
            if (Directory.Exists(path))
                return path;
        }
        return null;
    }

    /// <summary>Picks the largest <c>*.db</c>/<c>*.db3</c>/<c>*.sqlite*</c> file directly inside the settings folder.</summary>
    private static string? FindDatabaseFile(string? settingsFolder)
    {
        if (string.IsNullOrWhiteSpace(settingsFolder) || !Directory.Exists(settingsFolder))
            return null;
        try
        {
            var folder = new DirectoryInfo(settingsFolder);
            FileInfo? best = null;
            foreach (var pattern in DatabasePatterns)
            {
                foreach (var file in folder.EnumerateFiles(pattern, SearchOption.TopDirectoryOnly))
                {
                    // The comparison is strict, so on equal sizes the file found first in pattern
                    // order is kept.
                    if (best is null || file.Length > best.Length)
                        best = file;
                }
            }
            return best?.FullName;
        }
        catch (Exception ex)
        {
            Logger.Log($"About: could not look for a database in '{settingsFolder}': {ex.Message}", LogLevel.Normal);
            return null;
        }
    }

    /// <summary>
    /// Measures a folder and formats the result, e.g. <c>"12.3 MiB (1234 files)"</c>. Returns
    /// <c>"not present"</c> when the folder doesn't exist and <c>"unavailable"</c> when the walk fails.
    /// </summary>
    private static string DescribeFolder(string? path)
    {
        // An empty string means no path is known, which is distinct from "not present" (a path is
        // known but nothing exists there).
        if (string.IsNullOrWhiteSpace(path))
            return "";
        if (!Directory.Exists(path))
            return "not present";
        try
        {
            (var bytes, var files) = MeasureFolder(path);
            // Singular for exactly one file, e.g. "1 file" versus "0 files" or "3 files".
            var fileText = files == 1 ? "1 file" : $"{files} files";
            return $"{bytes.BytesToHumanReadable()} ({fileText})";
        }
        catch (Exception ex)
        {
            Logger.Log($"About: could not measure folder '{path}': {ex.Message}", LogLevel.Normal);
            return "unavailable";
        }
    }

    /// <summary>
    /// Formats a file's size, e.g. <c>"4.2 MiB"</c>. Returns <c>"not present"</c> when the file doesn't
    /// exist and <c>"unavailable"</c> when the size can't be read.
    /// </summary>
    private static string DescribeFile(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return "";
        if (!File.Exists(path))
            return "not present";
        try
        {
            return new FileInfo(path).Length.BytesToHumanReadable();
        }
        catch (Exception ex)
        {
            Logger.Log($"About: could not measure file '{path}': {ex.Message}", LogLevel.Normal);
            return "unavailable";
        }
    }

    /// <summary>Sums the sizes of all files below <paramref name="path"/> and counts them; reparse points are skipped.</summary>
    private static (long Bytes, int Files) MeasureFolder(string path)
    {
        long bytes = 0;
        var files = 0;
        // Setting AttributesToSkip replaces the default of skipping Hidden and System entries, so
        // hidden and system files are counted too. Only reparse points are skipped, so junctions
        // and symlinks are neither followed nor counted. IgnoreInaccessible lets the walk pass
        // over folders it may not open instead of throwing.
        var options = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint
        };
        foreach (var file in new DirectoryInfo(path).EnumerateFiles("*", options))
        {
            try
            {
                // The size is added before the count is bumped, so a throw from Length leaves both
                // totals untouched and they stay in step.
                bytes += file.Length;
                files++;
            }
            catch (IOException)
            {
                // The file vanished or is temporarily locked between enumeration and the size read — skip it.
            }
            catch (UnauthorizedAccessException)
            {
                // Permission issue for this particular file — skip it.
            }
        }
        return (bytes, files);
    }

    /// <summary>A file's length, or 0 when it doesn't exist or can't be read. Used for the before/after-compaction delta.</summary>
    private static long SafeFileLength(string path)
    {
        try
        {
            // A missing file yields 0 rather than an exception, so the delta arithmetic always has
            // two numbers.
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>Re-raises the property-changed notifications for the members derived from the folder/file paths.</summary>
    private void RaiseAllComputed()
    {
        // HasTempFolder, HasDatabase and the members built on them query the disk on every read
        // and have no setter that notifies. They must be re-raised here, or the UI keeps stale
        // values after a clean-up or compaction.
        OnPropertyChanged(nameof(HasSettingsFolder));
        OnPropertyChanged(nameof(HasTempFolder));
        OnPropertyChanged(nameof(HasDatabase));
        OnPropertyChanged(nameof(IsAvailable));
        OnPropertyChanged(nameof(CanVacuum));
        OnPropertyChanged(nameof(CanCleanTempFolder));
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Unchanged values raise nothing, so repeated "Calculating…" assignments cause no extra
        // notifications.
        if (Equals(field, value))
            return;
        field = value;
        OnPropertyChanged(propertyName ?? string.Empty);
    }
}
