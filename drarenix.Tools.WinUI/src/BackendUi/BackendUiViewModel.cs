using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using drarenix.Tools.About;
using drarenix.Tools.Licensing;
using drarenix.Tools.Update;
using drarenix.Tools.WinUI.StoreReview;
using Microsoft.UI.Xaml;

namespace drarenix.Tools.BackendUi;

/// <summary>
/// The backend / diagnostics window's model: one section per tab, each working on the library's own
/// services (Monitoring, Logger, licence, App Control Center, storage, update check, notifications).
/// </summary>
public sealed class BackendUiViewModel
{
    public MonitoringSectionViewModel Monitoring { get; } = new();
    public LoggingSectionViewModel Logging { get; } = new();
    public LicenseStatusViewModel License { get; } = new();
    public AccConnectionSectionViewModel AccConnection { get; } = new();
    /// <summary>Device sync is not part of this build: the tab has nothing to show.</summary>
    public BackendSectionViewModel SyncGroups { get; } = new();
    public StorageInfoViewModel Storage { get; } = new(new AboutDialogOptions());
    public SonstigesSectionViewModel Sonstiges { get; } = new();
}

/// <summary>A tab's model; <see cref="Status"/> tells the outcome of its last action.</summary>
public class BackendSectionViewModel : INotifyPropertyChanged
{
    private string _status = "";

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Status
    {
        get => _status;
        protected set => SetField(ref _status, value);
    }

    protected void SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (Equals(field, value))
            return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>Telemetry: its switches as <see cref="Monitoring"/> sees them, and a test event.</summary>
public sealed class MonitoringSectionViewModel : BackendSectionViewModel
{
    public ObservableCollection<string> Entries { get; } = new();

    public void Refresh()
    {
        Entries.Clear();
        Entries.Add("Telemetrie: " + (AppControlCenterConfiguration.TelemetryEnabled ? "an" : "aus"));
        Entries.Add("Einwilligung: " + (drarenix.Tools.Monitoring.IsConsentGiven() ? "ja" : "nein"));
        Entries.Add("Backend für Ereignisse: " + (AppControlCenterConfiguration.IsEventTrackingConfigured ? "konfiguriert" : "nicht konfiguriert"));
        Entries.Add("Genutzte Funktionen: " + string.Join(", ", FeatureUsage.GetFeatures()));
    }

    /// <summary>Sends an event through the consent gate and waits until it was delivered.</summary>
    public async Task SendTestEventAsync()
    {
        var handedOver = drarenix.Tools.Monitoring.SendAppEvent("BackendUi.TestEvent", "Monitoring");
        Status = handedOver && await drarenix.Tools.Monitoring.Shutdown()
            ? "Test-Ereignis gesendet."
            : "Test-Ereignis nicht gesendet (Telemetrie aus, keine Einwilligung, Backend nicht erreichbar).";
        Refresh();
    }

    public void Clear()
    {
        Entries.Clear();
        Status = "";
    }
}

/// <summary>The log file: its last lines, its folder, and pausing it (<see cref="Logger.MinimumLevel"/>).</summary>
public sealed class LoggingSectionViewModel : BackendSectionViewModel
{
    private const int ShownLines = 200;
    private string _logText = "";
    private LogLevel? _levelBeforePause;

    public string LogText
    {
        get => _logText;
        private set => SetField(ref _logText, value);
    }

    /// <summary>Opens a folder with the OS; defaults to the shell.</summary>
    public Action<string> OpenFolder { get; set; } =
        folder => Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });

    public void Refresh()
    {
        if (Logger.ReadLogFile() is not string log)
        {
            LogText = "";
            Status = "Keine Logdatei.";
            return;
        }
        var lines = log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        LogText = string.Join(Environment.NewLine, lines.TakeLast(ShownLines));
        Status = Logger.LogFilePath!;
    }

    public void OpenLogFolder()
    {
        var folder = Logger.LogFolder;
        if (string.IsNullOrWhiteSpace(folder))
        {
            Status = "Kein Log-Ordner gesetzt.";
            return;
        }
        try
        {
            Directory.CreateDirectory(folder);
            OpenFolder(folder);
            Status = folder;
        }
        catch (Exception ex)
        {
            Status = "Log-Ordner konnte nicht geöffnet werden: " + ex.Message;
        }
    }

    /// <summary>Nothing is written until <see cref="Continue"/>; errors still reach Logger.ErrorLogged.</summary>
    public void Pause()
    {
        if (_levelBeforePause != null)
            return;
        _levelBeforePause = Logger.MinimumLevel;
        Logger.MinimumLevel = LogLevel.None;
        Status = "Logging pausiert.";
    }

    public void Continue()
    {
        if (_levelBeforePause is not { } level)
            return;
        Logger.MinimumLevel = level;
        _levelBeforePause = null;
        Status = "Logging fortgesetzt.";
    }
}

/// <summary>The App Control Center connection: its settings, the install token and a direct test event.</summary>
public sealed class AccConnectionSectionViewModel : BackendSectionViewModel
{
    private string _details = "";

    public string Details
    {
        get => _details;
        private set => SetField(ref _details, value);
    }

    public void Refresh() =>
        Details = string.Join(Environment.NewLine,
            "Backend: " + (AppControlCenterConfiguration.IsConfigured ? AppControlCenterConfiguration.BaseUrl : "nicht konfiguriert"),
            "App: " + AppControlCenterConfiguration.EventAppName,
            "Install-Token: " + (string.IsNullOrEmpty(InstallTokenProvider.Current) ? "keins" : "vorhanden"));

    /// <summary>Registers this installation: loads or obtains its install token.</summary>
    public async Task EnsureLifecycleStartedAsync()
    {
        try
        {
            await InstallTokenProvider.EnsureAsync();
            Status = "Verbunden.";
        }
        catch (Exception ex)
        {
            Status = "Verbindung fehlgeschlagen: " + ex.Message;
        }
        Refresh();
    }

    /// <summary>Sends an event straight to App Control Center (no consent gate) and waits for it.</summary>
    public async Task SendTestEventAsync()
    {
        if (!AppControlCenterConfiguration.IsEventTrackingConfigured)
        {
            Status = "Backend oder App-Name nicht konfiguriert.";
            return;
        }
        AppControlCenterService.TrackEvent("BackendUi.AccTestEvent", new Dictionary<string, string>(), "info");
        Status = await AppControlCenterService.ShutdownAsync()
            ? "Test-Ereignis gesendet."
            : "Test-Ereignis nicht gesendet (siehe Log).";
        Refresh();
    }
}

/// <summary>Message of the day, update check, notifications and rating the app.</summary>
public sealed class SonstigesSectionViewModel : BackendSectionViewModel
{
    public UpdateCheckViewModel Update { get; } = new();
    public ObservableCollection<AppNotificationItem> Notifications { get; } = new();

    /// <summary>The window the rating dialog belongs to.</summary>
    internal Window? Owner { get; set; }

    public void ReportStatus(string text) => Status = text;

    public async Task RefreshMotdAsync()
    {
        try
        {
            Status = await AppControlCenterService.GetMessageOfTheDayAsync() ?? "Keine Nachricht des Tages.";
        }
        catch (Exception ex)
        {
            Status = "Nachricht des Tages nicht abrufbar: " + ex.Message;
        }
    }

    public async Task CheckForUpdatesAsync()
    {
        await Update.CheckForUpdatesAsync();
        Status = Update.StatusMessage;
    }

    public async Task RefreshNotificationsAsync()
    {
        try
        {
            var items = await AppControlCenterService.GetNotificationsAsync();
            Notifications.Clear();
            foreach (var item in items)
                Notifications.Add(item);
            Status = items.Count + " Benachrichtigung(en).";
        }
        catch (Exception ex)
        {
            Status = "Benachrichtigungen nicht abrufbar: " + ex.Message;
        }
    }

    public Task RateAppAsync() => RateAppFlow.ShowAsync(Owner!);
}
