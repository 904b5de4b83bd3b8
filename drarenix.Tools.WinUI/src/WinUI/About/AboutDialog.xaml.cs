using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using drarenix.Tools.About;
using drarenix.Tools.WinUI.BackendUi;
using drarenix.Tools.WinUI.BugReport;
using Windows.Foundation;
#nullable enable
namespace drarenix.Tools.WinUI.About;

public sealed partial class AboutDialog : ContentDialog
{
    public AboutDialog() : this(new AboutDialogOptions()) { }

    // The options this dialog was last given - kept so the click handlers
    // and the hidden debug gesture can reach the host-app-supplied callbacks.
    private AboutDialogOptions _options = new();

    public AboutDialog(AboutDialogOptions options, UIElement? extraContent = null)
    {
        // Named elements are only assigned by InitializeComponent, so it must run before
        // ApplyOptions touches them.
        InitializeComponent();

        // Subscribed once here because UpdateViewModel is get-only and never replaced. Updates are
        // posted to the dispatcher queue so control changes run on the UI thread.
        UpdateViewModel.PropertyChanged += (_, _) =>
            DispatcherQueue.TryEnqueue(RefreshUpdateSection);

        ApplyOptions(options, extraContent);
    }

    /// <summary>
    /// Fired when the user chooses Manage License - after the dialog has been
    /// hidden, since the license UI is itself a ContentDialog and WinUI cannot
    /// show two at once.
    /// </summary>
    public event EventHandler? LicenseManagementRequested;

    /// <summary>
    /// The built-in update-check state. A check is auto-started only when the
    /// Update section is shown, so a dialog without one never hits the network.
    /// </summary>
    public drarenix.Tools.Update.UpdateCheckViewModel UpdateViewModel { get; } = new();

    /// <summary>The built-in local-storage/database state, auto-refreshed -
    /// but only when the Storage section is shown. Replaced wholesale by
    /// ApplyOptions.</summary>
    public StorageInfoViewModel StorageViewModel { get; private set; }
        = new(new AboutDialogOptions());

    /// <summary>
    /// Configures the dialog for one invocation. Can be called again to
    /// reuse the same instance, but the underlying ContentDialog can only
    /// be shown once at a time - the caller owns XamlRoot and the
    /// ShowAsync/Hide lifecycle.
    /// </summary>
    public void ApplyOptions(AboutDialogOptions options, UIElement? extraContent = null)
    {
        // Stored first so every click handler and the tap gesture read the options of the latest
        // call.
        _options = options;

        Title = $"About {options.AppDisplayName}";
        RequestedTheme = options.PreferDarkTheme
            ? ElementTheme.Dark
            : ElementTheme.Default;

        TitleText.Text = options.AppDisplayName;
        VersionText.Text = options.VersionText;

        // Any load failure gives null, which collapses the image and lets the glyph fallback below
        // take over.
        var icon = TryLoadIcon(options.IconUri);
        HeaderIconImage.Source = icon;
        HeaderIconImage.Visibility = icon is null
            ? Visibility.Collapsed
            : Visibility.Visible;

        // Glyph fallback only shows when no image loaded, so a host that sets
        // both never gets a doubled icon.
        bool wantGlyph = icon is null && options.IconGlyph is not null;
        HeaderIcon.Visibility = wantGlyph ? Visibility.Visible : Visibility.Collapsed;
        if (wantGlyph) HeaderIcon.Glyph = options.IconGlyph!;

        ExtraLinksRepeater.ItemsSource = options.ExtraLinks;
        // The property pattern also treats a null list as empty.
        ExtraLinksRepeater.Visibility = options.ExtraLinks is { Count: > 0 }
            ? Visibility.Visible
            : Visibility.Collapsed;

        DescriptionText.Text = options.Description ?? string.Empty;
        DescriptionText.Visibility = string.IsNullOrWhiteSpace(options.Description)
            ? Visibility.Collapsed
            : Visibility.Visible;

        CopyrightText.Text = options.CopyrightText ?? string.Empty;
        CopyrightText.Visibility = string.IsNullOrWhiteSpace(options.CopyrightText)
            ? Visibility.Collapsed
            : Visibility.Visible;

        HomepageButton.Visibility = string.IsNullOrWhiteSpace(options.HomepageUrl)
            ? Visibility.Collapsed
            : Visibility.Visible;

        StoreListingButton.Visibility = string.IsNullOrWhiteSpace(options.StoreListingUri)
            ? Visibility.Collapsed
            : Visibility.Visible;

        BugReportButton.Visibility = options.ShowBugReportButton
            ? Visibility.Visible
            : Visibility.Collapsed;
        // Both the opt-in flag and a RateAppAction are needed, since the button has no default
        // action.
        RateAppButton.Visibility = options.ShowRateAppButton && options.RateAppAction is not null
            ? Visibility.Visible
            : Visibility.Collapsed;
        // The Manage License button is shown whenever the host-app opted in,
        // regardless of the license state - gating by license state is the
        // host-app's own job.
        ManageLicenseButton.Visibility = options.ShowManageLicenseButton
            ? Visibility.Visible
            : Visibility.Collapsed;
        // Must stay after the three button assignments above, since it is derived from their
        // visibility. With all three hidden, the whole panel is collapsed.
        ActionsPanel.Visibility = BugReportButton.Visibility == Visibility.Visible
            || RateAppButton.Visibility == Visibility.Visible
            || ManageLicenseButton.Visibility == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;

        // Update: only a visible section starts a check, so a dialog without
        // one never hits the network.
        UpdateSection.Visibility = options.ShowUpdateCheckSection && UpdateViewModel.IsAvailable
            ? Visibility.Visible
            : Visibility.Collapsed;
        // The result is not awaited. Progress and outcome reach the UI through PropertyChanged and
        // RefreshUpdateSection.
        if (UpdateSection.Visibility == Visibility.Visible)
            _ = UpdateViewModel.CheckForUpdatesAsync();    // auto-start, fire-and-forget

        // Swapped before the section-visibility block below, so a reused
        // dialog never shows rows of the previous view-model.
        StorageViewModel = new StorageInfoViewModel(options);
        // Each new view-model gets its own subscription, marshalled to the UI thread like the
        // update one.
        StorageViewModel.PropertyChanged +=
            (_, _) => DispatcherQueue.TryEnqueue(RefreshStorageSection);

        StorageSection.Visibility = StorageViewModel.IsAvailable
            ? Visibility.Visible : Visibility.Collapsed;
        SettingsFolderRow.Visibility = StorageViewModel.HasSettingsFolder
            ? Visibility.Visible : Visibility.Collapsed;
        OpenSettingsFolderButton.Visibility = StorageViewModel.HasSettingsFolder
            ? Visibility.Visible : Visibility.Collapsed;
        TempFolderRow.Visibility = StorageViewModel.HasTempFolder
            ? Visibility.Visible : Visibility.Collapsed;
        OpenTempFolderButton.Visibility = StorageViewModel.HasTempFolder
            ? Visibility.Visible : Visibility.Collapsed;
        CleanTempFolderButton.Visibility = StorageViewModel.CanCleanTempFolder
            ? Visibility.Visible : Visibility.Collapsed;
        DatabaseRow.Visibility = StorageViewModel.HasDatabase
            ? Visibility.Visible : Visibility.Collapsed;
        VacuumButton.Visibility = StorageViewModel.CanVacuum
            ? Visibility.Visible : Visibility.Collapsed;
        MemoryUsageRow.Visibility = StorageViewModel.ShowMemoryUsage
            ? Visibility.Visible : Visibility.Collapsed;

        // The result reaches the rows through PropertyChanged and RefreshStorageSection.
        if (StorageSection.Visibility == Visibility.Visible)
            StorageViewModel.RefreshAsync();    // auto-refresh

        ExtraContentHost.Content = extraContent;
        ExtraContentHost.Visibility = extraContent is null
            ? Visibility.Collapsed
            : Visibility.Visible;

        var libraries = options.ThirdPartyLibraries;
        // A null or empty list hides the expander.
        if (libraries is { Count: > 0 })
        {
            ThirdPartyRepeater.ItemsSource = libraries;
            ThirdPartyExpander.Visibility = Visibility.Visible;
        }
        else
        {
            ThirdPartyExpander.Visibility = Visibility.Collapsed;
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Hide();

    private async void Homepage_Click(object sender, RoutedEventArgs e)
        => await OpenUrlAsync(_options.HomepageUrl);

    private async void StoreListing_Click(object sender, RoutedEventArgs e)
        => await OpenUrlAsync(_options.StoreListingUri);

    private static async Task OpenUrlAsync(string? url)
    {
        // Null, relative or malformed values fail TryCreate, so the click does nothing.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return;
        await Windows.System.Launcher.LaunchUriAsync(uri);
    }

    // Accepts an ms-appx:// or ms-appdata:// URI, or a path to an existing
    // file; anything else yields no image.
    private static BitmapImage? TryLoadIcon(string? source)
    {
        if (string.IsNullOrWhiteSpace(source))
            return null;

        try
        {
            Uri uri;
            // Case-insensitive scheme check. A string with either prefix is passed straight to
            // Uri, without any file check.
            if (source.StartsWith("ms-appx://", StringComparison.OrdinalIgnoreCase)
                || source.StartsWith("ms-appdata://", StringComparison.OrdinalIgnoreCase))
            {
                uri = new Uri(source, UriKind.Absolute);
            }
            else if (File.Exists(source))
            {
                // Uri needs an absolute path, so a relative path is resolved against the current
                // directory.
                uri = new Uri(Path.GetFullPath(source), UriKind.Absolute);
            }
            else
            {
                return null;
            }

            return new BitmapImage(uri);
        }
        catch (Exception ex)
        {
            // A malformed URI or path lands here and is logged. The header then shows the glyph or
            // nothing.
            Logger.Log($"About: could not load icon '{source}': {ex.Message}", LogLevel.Error);
            return null;
        }
    }

    // Update - opt-in via AboutDialogOptions.ShowUpdateCheckSection.
    private async void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        => await UpdateViewModel.CheckForUpdatesAsync();

    private void RefreshUpdateSection()
    {
        // Disabled while a check runs, so clicks cannot start overlapping checks.
        CheckForUpdatesButton.IsEnabled = !UpdateViewModel.IsBusy;
        UpdateStatusText.Text = UpdateViewModel.StatusMessage;
        UpdateAvailableBanner.Visibility = UpdateViewModel.UpdateAvailable
            ? Visibility.Visible : Visibility.Collapsed;
        UpdateDownloadLink.Content = UpdateViewModel.LatestVersion;
        UpdateDownloadLink.NavigateUri = UpdateViewModel.DownloadUrl;
    }

    // Storage - every action is a plain HyperlinkButton.
    private async void OpenSettingsFolder_Click(object sender, RoutedEventArgs e)
        => await OpenFolderAsync(StorageViewModel.SettingsFolderPath);
    private async void OpenTempFolder_Click(object sender, RoutedEventArgs e)
        => await OpenFolderAsync(StorageViewModel.TempFolderPath);

    private static async Task OpenFolderAsync(string path)
    {
        // A blank or missing folder is a silent no-op rather than an error.
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return;
        try
        {
            var folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(path);
            await Windows.System.Launcher.LaunchFolderAsync(folder);
        }
        catch (Exception ex)
        {
            Logger.Log($"About: could not open folder '{path}': {ex.Message}", LogLevel.Error);
        }
    }

    private async void Vacuum_Click(object sender, RoutedEventArgs e)
        => await StorageViewModel.VacuumAsync();

    private async void CleanTempFolder_Click(object sender, RoutedEventArgs e)
        => await StorageViewModel.CleanTempFolderAsync();

    private void StartGc_Click(object sender, RoutedEventArgs e)
        => StorageViewModel.RunGarbageCollection();

    /// <summary>
    /// Repeats the visibility block of ApplyOptions because a refresh can change which rows apply.
    /// </summary>
    private void RefreshStorageSection()
    {
        SettingsFolderSizeText.Text = StorageViewModel.SettingsFolderSizeText;
        TempFolderSizeText.Text = StorageViewModel.TempFolderSizeText;
        DatabaseSizeText.Text = StorageViewModel.DatabaseSizeText;
        MemoryUsageText.Text = StorageViewModel.MemoryUsageText;

        SettingsFolderRow.Visibility = StorageViewModel.HasSettingsFolder
            ? Visibility.Visible : Visibility.Collapsed;
        OpenSettingsFolderButton.Visibility = StorageViewModel.HasSettingsFolder
            ? Visibility.Visible : Visibility.Collapsed;
        TempFolderRow.Visibility = StorageViewModel.HasTempFolder
            ? Visibility.Visible : Visibility.Collapsed;
        OpenTempFolderButton.Visibility = StorageViewModel.HasTempFolder
            ? Visibility.Visible : Visibility.Collapsed;
        CleanTempFolderButton.Visibility = StorageViewModel.CanCleanTempFolder
            ? Visibility.Visible : Visibility.Collapsed;
        // Disabled while a clean is in progress.
        CleanTempFolderButton.IsEnabled = !StorageViewModel.IsCleaningTempFolder;
        DatabaseRow.Visibility = StorageViewModel.HasDatabase
            ? Visibility.Visible : Visibility.Collapsed;
        VacuumButton.Visibility = StorageViewModel.CanVacuum
            ? Visibility.Visible : Visibility.Collapsed;
        MemoryUsageRow.Visibility = StorageViewModel.ShowMemoryUsage
            ? Visibility.Visible : Visibility.Collapsed;
        // Disabled while the view-model is busy.
        VacuumButton.IsEnabled = !StorageViewModel.IsBusy;

        StorageStatusText.Text = StorageViewModel.StatusMessage;
        // Collapses on a null or empty message.
        StorageStatusText.Visibility = string.IsNullOrEmpty(StorageViewModel.StatusMessage)
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    // BugReport - opt-in via AboutDialogOptions.ShowBugReportButton.
    private void BugReport_Click(object sender, RoutedEventArgs e)
        => (_options.BugReportAction ?? DefaultBugReportAction)();

    /// <summary>
    /// Opens the bug report window with a null argument.
    /// </summary>
    private static void DefaultBugReportAction()
        => BugReportWindow.ShowNew(null);

    // RateApp - opt-in AND RateAppAction required, both surfaced in
    // ApplyOptions rather than re-checked here.
    private void RateApp_Click(object sender, RoutedEventArgs e)
    {
        if (_options.RateAppAction is null)
            return;
        CloseThenRun(_options.RateAppAction);
    }

    // ManageLicense - opt-in via AboutDialogOptions.ShowManageLicenseButton;
    // LicenseManagementRequested always fires (not only when
    // ManageLicenseAction happens to be set) so a host can hook the event
    // instead of the callback.
    private void ManageLicense_Click(object sender, RoutedEventArgs e)
    {
        CloseThenRun(() =>
        {
            // The callback runs before the event, and both run only after the dialog has closed.
            _options.ManageLicenseAction?.Invoke();
            LicenseManagementRequested?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        });
    }

    // WinUI allows only one ContentDialog per XamlRoot - running an action
    // that itself opens a dialog before this one has actually closed would
    // fail, so the action is deferred to this dialog's own Closed event.
    private void CloseThenRun(Func<Task> action)
    {
        // Subscribed before Hide so the Closed event raised by this Hide is observed.
        Closed += OnClosed;
        Hide();

        void OnClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            // Unsubscribed first so the action runs once, not on every later close of a reused
            // dialog.
            Closed -= OnClosed;
            action();
        }
    }

    // Hidden debug gesture - enabled/disabled via AboutDialogOptions.
    // EnableDebugGesture; gesture/threshold are fixed (7 taps in 3s),
    // not configurable.
    private void VersionText_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        if (!_options.EnableDebugGesture)
            return;

        var now = DateTime.UtcNow;

        // The window is counted from the first tap of a series. Example: taps at 0.0s, then five
        // more, with the seventh at 2.9s, fire the action. If instead the next tap comes at 3.1s,
        // the series restarts with that tap counted as 1.
        if (_debugTapCount == 0 || (now - _firstDebugTapAt).TotalSeconds > DebugTapWindowSeconds)
        {
            _debugTapCount = 1;
            _firstDebugTapAt = now;
            return;
        }

        _debugTapCount++;
        if (_debugTapCount < DebugTapThreshold)
            return;

        // Reset so the next tap starts a fresh series, and a triggered action needs seven new
        // taps.
        _debugTapCount = 0;
        (_options.DebugGestureAction ?? DefaultDebugGestureAction)();
    }

    private const int DebugTapThreshold = 7;
    private const int DebugTapWindowSeconds = 3;
    private int _debugTapCount;
    private DateTime _firstDebugTapAt;

    private static void DefaultDebugGestureAction()
        => BackendUiWindow.ShowNew();
}
