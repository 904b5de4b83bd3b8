/*
 * Tests the static toast service, whose lifetime setting and toast list are global state shared by
 * every test. The constructor shortens the default lifetime to 200 ms so expiry can be observed
 * quickly, and Dispose restores it and dismisses any remaining toasts so they do not carry into
 * later tests. The tests cover expiry, dismissal, progress reporting, resolution and cancellation.
 */
using drarenix.Tools;
using Xunit;

namespace PCList.Tests.WinUI;

public sealed class ToastTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the lifetime from before
    /// the 200 ms override, and Dispose can put it back.
    /// </summary>
    private readonly TimeSpan _lifetime = ToastNotificationService.DefaultLifetime;

    public ToastTests() => ToastNotificationService.DefaultLifetime = TimeSpan.FromMilliseconds(200);

    public void Dispose()
    {
        ToastNotificationService.DefaultLifetime = _lifetime;
        foreach (var toast in ToastNotificationService.Current)
            ToastNotificationService.Dismiss(toast.Id);
    }

    private static async Task<bool> GoneAsync(ToastEntry toast)
    {
        // Polls every 50 ms for up to 100 rounds, about 5 seconds, and returns a result instead of
        // throwing, so the caller's assertion reports the failure.
        for (var i = 0; i < 100 && ToastNotificationService.Current.Any(t => t.Id == toast.Id); i++)
            await Task.Delay(50);
        return ToastNotificationService.Current.All(t => t.Id != toast.Id);
    }

    [Fact]
    public async Task A_posted_toast_expires_after_its_lifetime_and_another_is_dismissed()
    {
        // What the toasts were at each change, taken as it is raised: the expiry timer starts after the post's.
        var changes = new System.Collections.Concurrent.ConcurrentQueue<IReadOnlyList<ToastEntry>>();
        Action recorded = () => changes.Enqueue(ToastNotificationService.Current);
        ToastNotificationService.ToastsChanged += recorded;
        try
        {
            var expiring = ToastNotificationService.Post("Background error", "disk full", ToastSeverity.Error);
            // The first recorded change comes from the post itself, so it already contains the new
            // toast.
            Assert.Contains(expiring, changes.First());
            Assert.Equal(TimeSpan.FromMilliseconds(200), expiring.AutoExpire);
            Assert.True(await GoneAsync(expiring));

            // Five minutes keeps the second toast from expiring during the test, so only Dismiss
            // can remove it.
            ToastNotificationService.DefaultLifetime = TimeSpan.FromMinutes(5);
            var dismissed = ToastNotificationService.Post("Saved", "", ToastSeverity.Success);
            ToastNotificationService.Dismiss(dismissed.Id);
            Assert.DoesNotContain(dismissed, ToastNotificationService.Current);
            // Four changes are expected: the first post, its expiry, the second post and the
            // dismissal.
            Assert.Equal(4, changes.Count);
        }
        finally
        {
            ToastNotificationService.ToastsChanged -= recorded;
        }
    }

    [Fact]
    public async Task A_progress_toast_reports_its_fraction_and_resolves_into_an_expiring_toast()
    {
        var toast = ToastNotificationService.PostProgress("Export", "devices.xlsx");
        Assert.True(toast.IsProgress && toast.IsIndeterminate);

        ToastNotificationService.Report(toast, 0.5, "50 %");
        Assert.Equal((0.5, "50 %", false), (toast.ProgressValue, toast.ProgressLabel, toast.IsIndeterminate));
        // 1.7 is above the range, and the assertion expects it to be clamped to 1.
        ToastNotificationService.Report(toast, 1.7);
        Assert.Equal(1, toast.ProgressValue);
        // Waiting 300 ms, past the 200 ms lifetime, shows that a progress toast does not expire on
        // its own.
        await Task.Delay(300);
        Assert.Contains(toast, ToastNotificationService.Current);

        ToastNotificationService.Resolve(toast, "Exported 12 devices.");
        Assert.False(toast.IsProgress);
        Assert.Equal((ToastSeverity.Success, "Exported 12 devices.", (double?)null), (toast.Severity, toast.Message, toast.ProgressValue));
        Assert.True(await GoneAsync(toast));
    }

    [Fact]
    public void Cancel_runs_the_cancellation_action_and_later_reports_leave_the_toast_resolved()
    {
        var cancelled = false;
        var toast = ToastNotificationService.PostProgress("Scan", "10.0.0.0/24", () => cancelled = true);

        ToastNotificationService.Cancel(toast);
        // This report comes after the cancel, so it must not bring back the label or the progress
        // state.
        ToastNotificationService.Report(toast, 0.9, "late");

        Assert.True(cancelled);
        Assert.Equal((ToastSeverity.Warning, false, (string?)null), (toast.Severity, toast.IsProgress, toast.ProgressLabel));
        Assert.Null(toast.CancellationAction);
    }
}
