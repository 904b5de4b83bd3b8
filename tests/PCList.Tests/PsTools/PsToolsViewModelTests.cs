/*
 * Runs the PsTools plugin's view models with the tools under stubs/PsTools, passed in as the tool
 * directory, and checks what they parse from the output, how the filters narrow the lists, which
 * service commands are enabled, and the error texts. The service tests give the tools a state file
 * through the PSTOOLS_STUB_STATE environment variable. They start from a unique path with no file
 * there and clear both in finally, because environment variables are process-wide. The kernel
 * check reads /proc and the failure test writes shell scripts with Unix file modes, so these tests
 * need a Linux host.
 */
using System.Net;
using System.Net.Sockets;
using PCList.Plugin.PSTools.ViewModels;
using Xunit;

namespace PCList.Tests.PsTools;

/// <summary>The PsTools view models against the stand-ins in stubs/PsTools, which answer for this machine.</summary>
public class PsToolsViewModelTests
{
    /// <summary>
    /// Resolved once, when the class is first used.
    /// </summary>
    private static readonly string Stubs = FindStubs();

    /// <summary>
    /// Walks up from the test binary's folder until one has stubs/PsTools; at the filesystem root
    /// Parent is null, so a missing folder ends in an exception rather than an endless loop.
    /// </summary>
    private static string FindStubs()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "PsTools"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, "stubs", "PsTools");
    }

    [Fact]
    public async Task SystemInfo_ListsThisMachinesEntries()
    {
        var vm = new PsInfoViewModel("127.0.0.1", "pc", Stubs);
        // ExecuteAsync is awaited, so the results are set before the assertions run.
        await vm.LoadCommand.ExecuteAsync(null);

        Assert.Null(vm.ErrorMessage);
        Assert.StartsWith("System information for", vm.RawOutput);
        Assert.Contains(vm.Entries, e => e.Key == "Uptime" && e.Value.EndsWith("seconds"));
        // The kernel version must contain this machine's release string, read from /proc.
        Assert.Contains(vm.Entries, e => e.Key == "Kernel version" && e.Value.Contains(File.ReadAllText("/proc/sys/kernel/osrelease").Trim()));
    }

    [Fact]
    public async Task Ping_RepliesAndStatistics_IcmpAndTcpPort()
    {
        // Without Port the ping is ICMP; Count is the number of replies expected.
        var icmp = new PsPingViewModel("127.0.0.1", "pc", Stubs) { Count = 2 };
        await icmp.RunCommand.ExecuteAsync(null);
        Assert.Null(icmp.ErrorMessage);
        Assert.Equal(2, icmp.Replies.Count(r => r.Text.StartsWith("Reply from 127.0.0.1") && !r.IsTimeout));
        Assert.True(icmp.HasStats);
        // With both replies received, Lost reads "0 (0% loss)".
        Assert.Contains(icmp.Stats, s => s.Key == "Lost" && s.Value == "0 (0% loss)");

        // Port 0 lets the OS pick a free port; the started listener gives the TCP ping something
        // to connect to.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var tcp = new PsPingViewModel("127.0.0.1", "pc", Stubs) { Count = 3, Port = port.ToString() };
            await tcp.RunCommand.ExecuteAsync(null);
            Assert.Equal(3, tcp.Replies.Count(r => r.Text.StartsWith($"Connecting to 127.0.0.1:{port}: from")));
            Assert.Contains(tcp.Stats, s => s.Key == "Received" && s.Value == "3");
        }
        finally { listener.Stop(); }
    }

    [Fact]
    public async Task Services_ListedFiltered_ActionsOfferedByStateAndRun()
    {
        // GetTempFileName creates the file; deleting it leaves a unique path with no file, so the
        // tools start without saved state.
        var state = Path.GetTempFileName();
        File.Delete(state);
        Environment.SetEnvironmentVariable("PSTOOLS_STUB_STATE", state);
        try
        {
            var vm = new ServiceListViewModel("127.0.0.1", "pc", Stubs);
            var confirm = false;
            // Takes the place of the confirmation dialog; the closure reads confirm at each call,
            // so setting it later changes the answer.
            vm.ConfirmActionAsync = (_, _) => Task.FromResult(confirm);
            await vm.LoadCommand.ExecuteAsync(null);
            Assert.Null(vm.ErrorMessage);
            // A stopped service is picked so that Start is the enabled action.
            var name = vm.Services.First(s => s.IsStopped).ServiceName;

            // The upper-cased name still matches, so the filter ignores case and searches the
            // service and display names.
            vm.FilterText = name.ToUpperInvariant();
            Assert.All(vm.Services, s => Assert.Contains(name, s.ServiceName + s.DisplayName, StringComparison.OrdinalIgnoreCase));
            vm.SelectedService = vm.Services.Single(s => s.ServiceName == name);
            // For a stopped service only Start is enabled, and the Is*Enabled properties agree
            // with the commands' CanExecute.
            Assert.True(vm.IsStartEnabled && vm.StartCommand.CanExecute(null));
            Assert.False(vm.IsStopEnabled || vm.RestartCommand.CanExecute(null));

            // A refused confirmation leaves the selection in place, unlike the confirmed run
            // below, after which it is cleared.
            await vm.StartCommand.ExecuteAsync(null);                    // not confirmed: nothing runs
            Assert.NotNull(vm.SelectedService);
            confirm = true;
            await vm.StartCommand.ExecuteAsync(null);
            Assert.Null(vm.ErrorMessage);
            Assert.Null(vm.SelectedService);
            // After a run the selection is cleared, so the service is selected again from the
            // updated list.
            vm.SelectedService = vm.Services.Single(s => s.ServiceName == name);
            Assert.True(vm.SelectedService.IsRunning && vm.IsStopEnabled && vm.IsRestartEnabled && !vm.IsStartEnabled);

            // Restart leaves the service running; it is selected again before Stop because the
            // action cleared the selection.
            await vm.RestartCommand.ExecuteAsync(null);
            Assert.True(vm.Services.Single(s => s.ServiceName == name).IsRunning);
            vm.SelectedService = vm.Services.Single(s => s.ServiceName == name);
            await vm.StopCommand.ExecuteAsync(null);
            Assert.Null(vm.ErrorMessage);
            Assert.True(vm.Services.Single(s => s.ServiceName == name).IsStopped);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PSTOOLS_STUB_STATE", null);
            File.Delete(state);
        }
    }

    [Fact]
    public async Task Services_FailedActionMessage_SurvivesTheReload()
    {
        var state = Path.GetTempFileName();
        File.Delete(state);
        Environment.SetEnvironmentVariable("PSTOOLS_STUB_STATE", state);
        try
        {
            // Two views of one machine: the second still shows the service stopped after the first started it.
            var first = new ServiceListViewModel("127.0.0.1", "pc", Stubs);
            // Both views load before either acts, so the second still holds the stopped state when
            // it tries to start.
            var second = new ServiceListViewModel("127.0.0.1", "pc", Stubs);
            await first.LoadCommand.ExecuteAsync(null);
            await second.LoadCommand.ExecuteAsync(null);
            var name = first.Services.First(s => s.IsStopped).ServiceName;
            first.SelectedService = first.Services.Single(s => s.ServiceName == name);
            second.SelectedService = second.Services.Single(s => s.ServiceName == name);
            await first.StartCommand.ExecuteAsync(null);

            // Starting a service that is already running fails; the error stays set while the list
            // shows the service running.
            await second.StartCommand.ExecuteAsync(null);
            Assert.StartsWith("Start failed: Error starting", second.ErrorMessage);
            Assert.True(second.Services.Single(s => s.ServiceName == name).IsRunning);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PSTOOLS_STUB_STATE", null);
            File.Delete(state);
        }
    }

    [Fact]
    public async Task EventLog_FilteredByTypeAndText()
    {
        var vm = new EventLogViewModel("127.0.0.1", "pc", Stubs);
        await vm.LoadCommand.ExecuteAsync(null);
        Assert.Null(vm.ErrorMessage);
        // A copy of the unfiltered entries to compare the filtered views against.
        var all = vm.Entries.ToList();
        Assert.NotEmpty(all);

        vm.ShowInfo = false;
        // Turning ShowInfo off removes the info entries only.
        Assert.Equal(all.Count(e => !e.IsInfo), vm.Entries.Count);
        vm.ShowErrors = vm.ShowWarnings = false;
        // With all three types off, only entries of none of these types remain.
        Assert.Equal(all.Count(e => !e.IsError && !e.IsWarning && !e.IsInfo), vm.Entries.Count);
        vm.ShowErrors = vm.ShowWarnings = vm.ShowInfo = true;

        // The last entry's description, upper-cased, is the filter: that entry must stay, and
        // every remaining entry must contain the text, ignoring case, in its source, description
        // or event id.
        var text = all[^1].Description.ToUpperInvariant();
        vm.FilterText = text;
        Assert.Contains(all[^1], vm.Entries);
        Assert.All(vm.Entries, e => Assert.Contains(text, e.Source + "|" + e.Description + "|" + e.EventId, StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public async Task UnparsableOutputAndToolFailures_ShowTheViewModelsErrorText()
    {
        // A temporary folder where each tool is a shell script printing text that no parser
        // accepts.
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            foreach (var tool in new[] { "psinfo", "psping", "psservice", "psloglist" })
            {
                File.WriteAllText(Path.Combine(dir, tool), "#!/bin/sh\necho 'no data here'\n");
                // The execute bit is needed for the script to run as a program.
                File.SetUnixFileMode(Path.Combine(dir, tool), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }
            var info = new PsInfoViewModel("127.0.0.1", "pc", dir);
            var ping = new PsPingViewModel("127.0.0.1", "pc", dir);
            var services = new ServiceListViewModel("127.0.0.1", "pc", dir);
            var log = new EventLogViewModel("127.0.0.1", "pc", dir);
            await info.LoadCommand.ExecuteAsync(null);
            await ping.RunCommand.ExecuteAsync(null);
            await services.LoadCommand.ExecuteAsync(null);
            await log.LoadCommand.ExecuteAsync(null);
            // Each view model has its own message for output that parses to nothing.
            Assert.StartsWith("psinfo returned output but no entries could be parsed", info.ErrorMessage);
            Assert.StartsWith("psping returned output but no results could be parsed", ping.ErrorMessage);
            Assert.StartsWith("psservice returned output but no services could be parsed", services.ErrorMessage);
            Assert.StartsWith("psloglist returned output but no events could be parsed", log.ErrorMessage);
            // The raw output is kept exactly as the script printed it, trailing newline included.
            Assert.Equal("no data here\n", log.RawOutput);

            // A tool that is missing, or that exits with an error, reports why.
            var missing = new PsInfoViewModel("127.0.0.1", "pc", Path.Combine(dir, "none"));
            // A tool folder that does not exist; the test checks only that some error is set.
            await missing.LoadCommand.ExecuteAsync(null);
            Assert.NotNull(missing.ErrorMessage);
            // An unknown log name makes psloglist exit with code 1; the message combines the exit
            // code and the tool's own error text.
            var unknownLog = new EventLogViewModel("127.0.0.1", "pc", Stubs) { SelectedLog = "Nonexistent" };
            await unknownLog.LoadCommand.ExecuteAsync(null);
            Assert.Equal("psloglist exited with code 1: Error opening event log Nonexistent: The specified log does not exist.", unknownLog.ErrorMessage);
        }
        finally { Directory.Delete(dir, true); }
    }
}
