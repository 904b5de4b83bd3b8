/*
 * Checks the tabs of the backend window: Monitoring, Logging, AccConnection and Sonstiges, each
 * taken from a new BackendUiViewModel. Tests that need the backend start the stub host. The
 * no-backend cases call ResetConfiguration, and their tabs report the failure in their status
 * text. The Logging test points Logger.LogFolder at a temp folder and restores it and MinimumLevel
 * in finally.
 */
using drarenix.Tools;
using drarenix.Tools.BackendUi;
using PCList.Tests.Tools;
using Xunit;

namespace PCList.Tests.WinUI;

public sealed class BackendUiTests
{
    [Fact]
    public async Task Monitoring_lists_the_telemetry_state_and_sends_a_test_event_through_consent()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var monitoring = new BackendUiViewModel().Monitoring;

        // Refresh fills Entries with text lines about the telemetry state. The stub host set
        // consent to true.
        monitoring.Refresh();
        Assert.Contains("Einwilligung: ja", monitoring.Entries);
        // The test event goes through Monitoring and arrives as BackendUi.TestEvent.
        await monitoring.SendTestEventAsync();
        Assert.Equal("Test-Ereignis gesendet.", monitoring.Status);
        Assert.Equal("BackendUi.TestEvent", (string?)Assert.Single(acc.Received("events.jsonl"))["event"]);

        // With consent withdrawn, the second send is refused and events.jsonl still holds only the
        // first event.
        Monitoring.ConsentProvider = () => false;
        await monitoring.SendTestEventAsync();
        Assert.StartsWith("Test-Ereignis nicht gesendet", monitoring.Status);
        Assert.Single(acc.Received("events.jsonl"));
        monitoring.Clear();
        Assert.Empty(monitoring.Entries);
    }

    [Fact]
    public void Logging_opens_its_folder_pauses_continues_and_shows_the_last_lines()
    {
        var settings = Path.Combine(Path.GetTempPath(), "backendui-" + Guid.NewGuid().ToString("N"));
        Logger.LogFolder = Path.Combine(settings, "logs");
        try
        {
            var backend = new BackendUiViewModel();
            string? opened = null;
            // Replaced with a delegate that records the folder, so no folder window opens.
            backend.Logging.OpenFolder = folder => opened = folder;

            // The folder does not exist yet because nothing has been logged. Opening it is
            // expected to create it.
            backend.Logging.OpenLogFolder();
            Assert.Equal(Logger.LogFolder, opened);
            Assert.True(Directory.Exists(opened));

            // A line logged while paused must not reach the file, and the line logged after
            // Continue must.
            backend.Logging.Pause();
            Logger.Log("while paused");
            backend.Logging.Continue();
            Logger.Log("after continue");
            // Refresh reloads LogText from the log file, so the last line must be the latest
            // message.
            backend.Logging.Refresh();
            Assert.DoesNotContain("while paused", backend.Logging.LogText);
            Assert.EndsWith("after continue", backend.Logging.LogText);
            // After Continue, Logger.MinimumLevel is Normal again.
            Assert.Equal(LogLevel.Normal, Logger.MinimumLevel);
        }
        finally
        {
            Logger.MinimumLevel = LogLevel.Normal;
            Logger.LogFolder = null;
            Directory.Delete(settings, true);
        }
    }

    [Fact]
    public async Task Acc_starts_the_lifecycle_with_an_install_token_and_sends_a_test_event()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var connection = new BackendUiViewModel().AccConnection;

        await connection.EnsureLifecycleStartedAsync();
        Assert.Equal("Verbunden.", connection.Status);
        Assert.Contains("Install-Token: vorhanden", connection.Details);
        Assert.NotNull(acc.Data.Read("install-tokens.json")[InstallTokenProvider.Current!]);

        await connection.SendTestEventAsync();
        Assert.Equal("Test-Ereignis gesendet.", connection.Status);
        // This tab sends its own event name, which differs from the Monitoring tab's.
        Assert.Equal("BackendUi.AccTestEvent", (string?)Assert.Single(acc.Received("events.jsonl"))["event"]);
    }

    [Fact]
    public async Task Without_a_backend_the_acc_tab_reports_it_instead_of_sending()
    {
        // Blank configuration. The lifecycle start fails with a status message, and the test send
        // stops at the configuration check.
        AppControlCenterStubHost.ResetConfiguration();
        var connection = new BackendUiViewModel().AccConnection;

        await connection.EnsureLifecycleStartedAsync();
        Assert.StartsWith("Verbindung fehlgeschlagen: ", connection.Status);
        await connection.SendTestEventAsync();
        Assert.Equal("Backend oder App-Name nicht konfiguriert.", connection.Status);
    }

    [Fact]
    public async Task Sonstiges_fetches_the_message_of_the_day_update_info_and_notifications()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        // Each seeded file holds an entry under the app name the stub host configured.
        acc.Data.Update("motd.json", motd => motd["PCList"] = "Backups run at start.");
        // A version far above the running one, so an update is reported.
        acc.Data.Update("updates.json", updates => updates["PCList"] = new System.Text.Json.Nodes.JsonObject { ["version"] = "99.0" });
        acc.Data.Update("notifications.json", notices => notices["PCList"] = new System.Text.Json.Nodes.JsonArray(
            new System.Text.Json.Nodes.JsonObject { ["title"] = "Maintenance", ["message"] = "Sunday 2 am" }));
        var sonstiges = new BackendUiViewModel().Sonstiges;

        await sonstiges.RefreshMotdAsync();
        Assert.Equal("Backups run at start.", sonstiges.Status);
        await sonstiges.CheckForUpdatesAsync();
        Assert.Equal("Version 99.0 is available.", sonstiges.Status);
        await sonstiges.RefreshNotificationsAsync();
        // Each notification becomes a Title and Message pair, and the status counts them.
        var notice = Assert.Single(sonstiges.Notifications);
        Assert.Equal(("Maintenance", "Sunday 2 am"), (notice.Title, notice.Message));
        Assert.Equal("1 Benachrichtigung(en).", sonstiges.Status);
    }

    [Fact]
    public async Task Sonstiges_reports_an_unreachable_backend()
    {
        // Without a backend, both fetches put a failure prefix followed by the error into Status.
        AppControlCenterStubHost.ResetConfiguration();
        var sonstiges = new BackendUiViewModel().Sonstiges;

        await sonstiges.RefreshMotdAsync();
        Assert.StartsWith("Nachricht des Tages nicht abrufbar: ", sonstiges.Status);
        await sonstiges.RefreshNotificationsAsync();
        Assert.StartsWith("Benachrichtigungen nicht abrufbar: ", sonstiges.Status);
    }
}
