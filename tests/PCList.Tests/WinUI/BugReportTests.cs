using drarenix.Tools;
using drarenix.Tools.BugReport;
using PCList.Tests.Tools;
using Xunit;

namespace PCList.Tests.WinUI;

public sealed class BugReportTests
{
    [Fact]
    public async Task A_bug_report_with_the_log_file_reaches_the_backend()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var logs = Path.Combine(Path.GetTempPath(), "bugreport-" + Guid.NewGuid().ToString("N"));
        // Redirecting the log folder means the attached log file holds only the line logged below.
        Logger.LogFolder = logs;
        try
        {
            Logger.Log("Scan of 10.0.0.0/24 failed");
            // IncludeLogFile makes the report carry the log file's text as log_file.
            var report = new BugReportViewModel { Title = "Scan stops", Description = "The scan stops at .17", IncludeLogFile = true };

            await report.SubmitAsync();

            Assert.True(report.SubmittedSuccessfully, report.StatusMessage);
            var received = Assert.Single(acc.Received("bug-reports.jsonl"));
            Assert.Equal(("PCList", "Scan stops", "The scan stops at .17"),
                ((string?)received["app"], (string?)received["title"], (string?)received["description"]));
            Assert.Contains("Scan of 10.0.0.0/24 failed", (string?)received["log_file"]);
            Assert.Equal(InstallTokenProvider.Current, (string?)received["install_token"]);
        }
        finally
        {
            Logger.LogFolder = null;
            Directory.Delete(logs, true);
        }
    }

    [Fact]
    public async Task A_report_the_backend_refuses_is_not_marked_sent()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        // Without a description, the backend refuses with missing_description and stores nothing.
        var report = new BugReportViewModel { Title = "Empty" };

        await report.SubmitAsync();

        Assert.False(report.SubmittedSuccessfully);
        Assert.Contains("missing_description", report.StatusMessage);
        Assert.Empty(acc.Received("bug-reports.jsonl"));
    }
}
