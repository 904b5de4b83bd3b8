/*
 * Starts the backend stub and makes its update list offer version 99.0.0 for PCList. It then
 * checks that UpdateChecker.CheckAsync raises Changed once and reports that version as available.
 */
using System.Text.Json.Nodes;
using drarenix.PCList;
using PCList.Tests.Tools;
using Xunit;

namespace PCList.Tests.StartAndMainWindow;

public sealed class UpdateCheckerTests
{
    [Fact]
    public async Task The_title_bar_check_reports_the_newer_version_the_backend_lists_through_Changed()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        acc.Data.Update("updates.json", apps => apps["PCList"] = new JsonObject { ["version"] = "99.0.0" });
        int changed = 0;
        Action onChanged = () => changed++;
        UpdateChecker.Changed += onChanged;
        try
        {
            await UpdateChecker.CheckAsync();
        }
        finally
        {
            // Changed is a static event, so the handler is removed even if the check throws.
            UpdateChecker.Changed -= onChanged;
        }

        Assert.Equal(1, changed);
        // StatusMessage is the failure text, so a failed check shows what the checker reported.
        Assert.True(UpdateChecker.UpdateAvailable, UpdateChecker.StatusMessage);
        Assert.Equal("99.0.0", UpdateChecker.LatestVersion);
        Assert.Equal("Version 99.0.0 is available.", UpdateChecker.StatusMessage);
    }
}
