namespace drarenix.Tools.About;

/// <summary>
/// What the About dialog shows for one app: texts, links, which sections and buttons appear, and the
/// host's callbacks. The storage section is on and finds its paths by itself unless told otherwise;
/// the update section and the buttons are opt-in.
/// </summary>
public sealed class AboutDialogOptions
{
    public string AppDisplayName { get; set; } = "";
    public string VersionText { get; set; } = "";

    /// <summary>An ms-appx:// or ms-appdata:// URI or a file path.</summary>
    public string? IconUri { get; set; }
    public string? IconGlyph { get; set; }
    public string? Description { get; set; }
    public string? CopyrightText { get; set; }
    public string? HomepageUrl { get; set; }
    public string? StoreListingUri { get; set; }
    public IReadOnlyList<AboutLink>? ExtraLinks { get; set; }
    public IReadOnlyList<ThirdPartyLibraryInfo>? ThirdPartyLibraries { get; set; }

    public bool PreferDarkTheme { get; set; }
    public bool ShowBugReportButton { get; set; }
    public bool ShowRateAppButton { get; set; }
    public bool ShowManageLicenseButton { get; set; }
    public bool ShowUpdateCheckSection { get; set; }
    public bool EnableDebugGesture { get; set; }

    public Func<Task>? RateAppAction { get; set; }
    public Action? BugReportAction { get; set; }
    public Action? ManageLicenseAction { get; set; }
    public Action? DebugGestureAction { get; set; }

    // Storage section (StorageInfoViewModel). Explicit paths win over auto-detection.
    public bool ShowStorageSection { get; set; } = true;
    public bool AutoDetectStoragePaths { get; set; } = true;
    public string? SettingsFolderPath { get; set; }
    public string? TempFolderPath { get; set; }
    public string? DatabaseFilePath { get; set; }
    public bool ShowVacuumButton { get; set; } = true;
    public bool ShowMemoryUsage { get; set; } = true;
    public bool ShowTempFolderCleanupButton { get; set; } = true;
    public Func<Task>? CleanTempFolderAction { get; set; }
    public Func<Task>? VacuumDatabaseAction { get; set; }
}

/// <summary>One extra link under the About dialog's header.</summary>
public sealed record AboutLink(string Label, Uri UriValue);
