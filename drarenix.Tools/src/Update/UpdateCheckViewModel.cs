/*
 * Asks the backend for the newest version of this app and shows the result through bindable
 * properties. CheckForUpdatesAsync sends the app name to /updates/latest, parses the returned
 * version and fills LatestVersion, DownloadUrl, UpdateAvailable and StatusMessage. Each private
 * setter goes through SetField, which raises PropertyChanged only when the value changes. Any
 * exception during the check is logged and shown in StatusMessage, and IsBusy is cleared in every
 * case.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace drarenix.Tools.Update;

/// <summary>
/// The About dialog's update check: asks App Control Center for the newest version of this app
/// (<see cref="AppControlCenterConfiguration.EventAppName"/>) and compares it with
/// <see cref="CurrentVersion"/>.
/// </summary>
public sealed class UpdateCheckViewModel : INotifyPropertyChanged
{
    private bool _isBusy;
    private string _statusMessage = "";
    private bool _updateAvailable;
    private string _latestVersion = "";
    private Uri? _downloadUrl;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The running version; by default the app's (entry assembly's) version.</summary>
    public Version CurrentVersion { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);

    /// <summary>Whether there is a backend to ask.</summary>
    public bool IsAvailable => AppControlCenterConfiguration.IsConfigured;

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetField(ref _isBusy, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetField(ref _statusMessage, value);
    }

    public bool UpdateAvailable
    {
        get => _updateAvailable;
        private set => SetField(ref _updateAvailable, value);
    }

    public string LatestVersion
    {
        get => _latestVersion;
        private set => SetField(ref _latestVersion, value);
    }

    public Uri? DownloadUrl
    {
        get => _downloadUrl;
        private set => SetField(ref _downloadUrl, value);
    }

    public async Task CheckForUpdatesAsync()
    {
        // A call made while a check is still running returns at once, so no second request is
        // started.
        if (IsBusy)
            return;
        IsBusy = true;
        StatusMessage = "Checking for updates…";
        try
        {
            AppControlCenterConfiguration.RequireConfigured("UpdateCheck");
            // The name is escaped so that it stays one query value, e.g. "My App" is sent as
            // "My%20App"; a null name is sent as an empty value.
            var app = Uri.EscapeDataString(AppControlCenterConfiguration.EventAppName ?? "");
            var latest = await AppControlCenterClient.SendAsync<UpdateInfo>(HttpMethod.Get, "/updates/latest?app=" + app);
            // With no answer or an unparsable version, LatestVersion and DownloadUrl keep their
            // values from any earlier check.
            if (latest is null || !Version.TryParse(latest.Version, out var version))
            {
                UpdateAvailable = false;
                StatusMessage = "No update information available.";
                return;
            }
            LatestVersion = latest.Version;
            // A missing or relative link gives null, but the version is still reported.
            DownloadUrl = Uri.TryCreate(latest.DownloadUrl, UriKind.Absolute, out var url) ? url : null;
            UpdateAvailable = Normalize(version) > Normalize(CurrentVersion);
            StatusMessage = UpdateAvailable
                ? $"Version {latest.Version} is available."
                : $"You are using the latest version ({CurrentVersion}).";
        }
        catch (Exception ex)
        {
            Logger.Log($"Update check failed: {ex.Message}", LogLevel.Normal);
            // UpdateAvailable is not reset here and keeps its last value.
            StatusMessage = $"Update check failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>"1.2" and "1.2.0.0" must compare equal; Version treats missing parts as lower.</summary>
    private static Version Normalize(Version v) =>
        new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

    private void SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equals compares by value, so setting the same string or an equal Uri raises no event.
        if (Equals(field, value))
            return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// TryParse and TryCreate both return false for null, so either member may be missing.
    /// </summary>
    private sealed record UpdateInfo(string? Version, string? DownloadUrl);
}
