using drarenix.Tools.Update;

namespace drarenix.PCList;

/// <summary>
/// The program-wide update check behind the title-bar button: one <see cref="UpdateCheckViewModel"/>
/// asked once per start, its result read by the main window.
/// </summary>
public static class UpdateChecker
{
    private static readonly UpdateCheckViewModel _check = new();

    /// <summary>Raised when a check has ended; may come from a worker thread.</summary>
    public static event Action? Changed;

    public static bool UpdateAvailable => _check.UpdateAvailable;

    public static string LatestVersion => _check.LatestVersion;

    public static string StatusMessage => _check.StatusMessage;

    /// <summary>
    /// Asks the backend for the newest version; without a configured backend nothing is asked.
    /// Never throws.
    /// </summary>
    public static async Task CheckAsync()
    {
        if (!_check.IsAvailable) return;
        await _check.CheckForUpdatesAsync();
        Changed?.Invoke();
    }
}
