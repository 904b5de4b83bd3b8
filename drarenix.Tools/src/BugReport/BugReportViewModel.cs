/*
 * Holds the bug report form and sends it to App Control Center. Every property setter goes through
 * SetField, which raises PropertyChanged only when the value changes. SubmitAsync checks the
 * backend is configured, reads the log only when asked, makes sure an install token exists, then
 * posts to /bug-reports. Any exception, including a missing configuration, is logged and shown in
 * StatusMessage rather than thrown to the caller.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace drarenix.Tools.BugReport;

/// <summary>
/// The bug report form: title, description and whether the log file (<see cref="Logger.LogFilePath"/>)
/// goes along. <see cref="SubmitAsync"/> sends the report to App Control Center.
/// </summary>
public sealed class BugReportViewModel : INotifyPropertyChanged
{
    private string _title = "";
    private string _description = "";
    private bool _includeLogFile;
    private string _statusMessage = "";
    private bool _submittedSuccessfully;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Title
    {
        get => _title;
        set => SetField(ref _title, value);
    }

    public string Description
    {
        get => _description;
        set => SetField(ref _description, value);
    }

    public bool IncludeLogFile
    {
        get => _includeLogFile;
        set => SetField(ref _includeLogFile, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetField(ref _statusMessage, value);
    }

    public bool SubmittedSuccessfully
    {
        get => _submittedSuccessfully;
        private set => SetField(ref _submittedSuccessfully, value);
    }

    public async Task SubmitAsync()
    {
        // Set before the try so the progress text shows even when RequireConfigured throws at
        // once.
        StatusMessage = "Wird gesendet…";
        try
        {
            AppControlCenterConfiguration.RequireConfigured("BugReport");
            var logFile = IncludeLogFile ? Logger.ReadLogFile() : null;
            // The token must exist first so the request carries X-ACC-Install-Token; if none can
            // be issued, the exception lands in the catch below.
            await InstallTokenProvider.EnsureAsync();
            await AppControlCenterClient.SendAsync<JsonElement>(HttpMethod.Post, "/bug-reports", new
            {
                app = AppControlCenterConfiguration.EventAppName,
                title = Title,
                description = Description,
                log_file = logFile,
            });
            // Reached only when the post returned without throwing, including an empty success
            // body.
            SubmittedSuccessfully = true;
            StatusMessage = "Danke! Der Fehlerbericht wurde gesendet.";
        }
        catch (Exception ex)
        {
            Logger.Log("Bug report not sent: " + ex.Message, LogLevel.Normal);
            StatusMessage = "Senden fehlgeschlagen: " + ex.Message;
        }
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // An unchanged value raises no event, so setting the same title twice notifies once;
        // CallerMemberName fills in the calling property's name.
        if (Equals(field, value))
            return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
