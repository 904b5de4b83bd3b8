/*
 * Each test builds devices and groups in the test database through the static managers, then
 * checks what a PCListViewModel shows, exports or reloads. The view model reads shared static
 * state (device list, groups and PluginLoader's filter list), so every test calls Cleanup on it.
 * The scan test runs the view model on a private thread with its own SynchronizationContext, and a
 * small UDP server answers reverse DNS queries so that a found device gets a name.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Plugins;
using drarenix.PCList.ViewModels;
using PCList.PluginContract;
using PCList.Tests.Core;
using Xunit;
using static drarenix.PCList.Classes.DeviceGroupManager;

namespace PCList.Tests.StartAndMainWindow;

/// <summary>What the device list page does, through its view model and the start's reload.</summary>
public sealed class DeviceListPageTests : CoreDatabase
{
    /// <summary>A plug-in filter whose "All" would hide devices if it were asked.</summary>
    private sealed class EndsInOneFilter : IDeviceFilter
    {
        public string FilterId => "test.ends-in-1";
        public string DisplayName => "Ends in 1";
        public IReadOnlyList<string> Options => ["All", "Yes", "No"];
        public bool Matches(DeviceInfo device, string selectedOption) => device.IPAddress.EndsWith('1') == (selectedOption == "Yes");
    }

    /// <summary>One thread that runs what is posted to it in turn, as the UI thread does.</summary>
    private sealed class UiThread : SynchronizationContext, IDisposable
    {
        /// <summary>
        /// Callbacks posted from any thread wait here and run one at a time, in posting order, on
        /// the single thread started below.
        /// </summary>
        private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = [];

        /// <summary>
        /// The thread installs this context as its own before draining the queue, so awaits in the
        /// code it runs resume on it; as a background thread it does not hold the test host open.
        /// </summary>
        public UiThread() => new Thread(() =>
        {
            SetSynchronizationContext(this);
            // Blocks while the queue is empty; the loop ends once Dispose marks adding complete.
            foreach (var (callback, state) in _queue.GetConsumingEnumerable()) callback(state);
        }) { IsBackground = true }.Start();

        public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));

        /// <summary>
        /// Starts the work inside a posted callback, so the view model is created and used on this
        /// thread. Its result or exception comes back through a TaskCompletionSource that the test
        /// thread can await.
        /// </summary>
        public Task<T> RunAsync<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>();
            Post(async _ =>
            {
                // The awaited work resumes on the queue thread; an exception goes to the returned
                // task instead of escaping the callback.
                try { done.SetResult(await work()); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task;
        }

        /// <summary>
        /// Ends the consuming loop, and with it the thread.
        /// </summary>
        public void Dispose() => _queue.CompleteAdding();
    }

    /// <summary>A DNS server that answers each reverse (PTR) query with the name "labhost".</summary>
    private static async Task AnswerPtrAsync(UdpClient server)
    {
        // Serves queries until ReceiveAsync fails, as it does once the socket is disposed.
        while (true)
        {
            var query = await server.ReceiveAsync();
            byte[] q = query.Buffer;
            // The question name starts after the 12-byte DNS header. The walk skips each
            // length-prefixed label until it reaches the zero byte that ends the name, and leaves
            // end on that byte.
            int end = 12;
            while (q[end] != 0) end += q[end] + 1;
            byte[] name = [7, .. "labhost"u8, 0];
            // The answer keeps the query's ID from its first two bytes and copies the question
            // (the name, its zero byte and the four bytes after it). After that comes one answer
            // record whose data is the name built above.
            byte[] response = [q[0], q[1], 0x81, 0x80, 0, 1, 0, 1, 0, 0, 0, 0, .. q[12..(end + 5)],
                0xC0, 12, 0, 12, 0, 1, 0, 0, 0, 60, 0, (byte)name.Length, .. name];
            await server.SendAsync(response, query.RemoteEndPoint);
        }
    }

    /// <summary>
    /// Names in the order the view model shows its devices.
    /// </summary>
    private static List<string> Names(PCListViewModel vm) => vm.Devices.Select(d => d.Name).ToList();

    [Fact]
    public void Group_tabs_and_plugin_filters_choose_the_devices_shown()
    {
        // a is only in the manual group and b is only in the rule and range groups. c is in
        // neither group, and its address ends in '1' like a's.
        DeviceListManager.AddDeviceOrUpdate(Device("a", "127.0.5.1"), out var a);
        DeviceListManager.AddDeviceOrUpdate(Device("b", "127.0.5.2"));
        DeviceListManager.AddDeviceOrUpdate(Device("c", "10.0.0.1"));
        var manual = new DeviceGroup { Name = "Manual" };
        var ruled = new DeviceGroup { Name = "Rule", GroupType = DeviceGroupType.RuleBased };
        var network = new DeviceGroup { Name = "Net", GroupType = DeviceGroupType.Network };
        AddGroup(manual);
        AddGroup(ruled);
        AddGroup(network);
        AddDeviceToGroup(a.DBID, manual.DBID);
        SetRules(ruled.DBID, [new GroupRule { Field = GroupRuleField.Name, Operator = GroupRuleOperator.Equals, Value = "b" }]);
        SetNetworkRanges(network.DBID, [new GroupNetworkRange { StartIP = "127.0.5.2", EndIP = "127.0.5.255" }]);
        // PluginLoader keeps its filters in a private static list. The test adds its own there
        // before the view model is created, and empties the list in finally so later tests see
        // none.
        var filters = (List<(string, IDeviceFilter)>)typeof(PluginLoader)
            .GetField("_deviceFilters", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
        var filter = new EndsInOneFilter();
        filters.Add(("test", filter));
        var vm = new PCListViewModel();
        try
        {
            Assert.Equal(["a", "b", "c"], Names(vm));
            vm.SelectedGroupId = manual.DBID;
            Assert.Equal(["a"], Names(vm));
            vm.SelectedGroupId = ruled.DBID;
            Assert.Equal(["b"], Names(vm));
            vm.SelectedGroupId = network.DBID;
            Assert.Equal(["b"], Names(vm));

            vm.SelectedGroupId = null;
            // With no group tab selected, the filter alone decides: "No" keeps b, the only address
            // not ending in '1'.
            vm.SetFilterOption(filter, "No");
            Assert.Equal(["b"], Names(vm));
            vm.SetFilterOption(filter, "Yes");
            Assert.Equal(["a", "c"], Names(vm));
            DeviceListManager.AddDeviceOrUpdate(Device("d", "127.0.5.11"));
            Assert.Equal(["a", "c", "d"], Names(vm));
            vm.SetFilterOption(filter, "All");
            // Matches would keep only b for "All", so seeing all four shows that the view model
            // does not ask a filter about that option.
            Assert.Equal(["a", "b", "c", "d"], Names(vm));
        }
        finally
        {
            vm.Cleanup();
            filters.Clear();
        }
    }

    [Fact]
    public async Task A_scan_puts_what_it_finds_into_the_target_group_made_for_it_up_to_the_trial_limit()
    {
        // Four devices already in the list and outside the scanned range, so the scan is expected
        // to add one device and count one as refused.
        for (int i = 1; i <= 4; i++)
            DeviceListManager.AddDeviceOrUpdate(Device("known " + i, "127.0.6." + (100 + i)));
        var options = new ScanOptions
        {
            NetworkAdapter = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback),
            StartAddress = IPAddress.Parse("127.0.6.1"),
            EndAddress = IPAddress.Parse("127.0.6.2"),
            Method = ScanMethod.Ping,
            TargetGroupName = "Lab",
            DNSServerOverride = "127.0.6.9"
        };
        using var ui = new UiThread();
        // Created on the UiThread, so its updates and the test's later changes to it all happen on
        // that one thread.
        var vm = await ui.RunAsync(() => Task.FromResult(new PCListViewModel()));

        int refused = await ui.RunAsync(() => vm.ScanAsync(options));

        Assert.Equal(1, refused);
        // The target group did not exist before the scan; the scan creates it as a manual group
        // holding exactly the added device.
        var lab = Assert.Single(Groups, g => g.Name == "Lab");
        Assert.Equal(DeviceGroupType.Manual, lab.GroupType);
        var found = Assert.Single(DeviceListManager.Devices, d => !d.Name.StartsWith("known"));
        Assert.Equal([found.DBID], GetDeviceIds(lab.DBID));
        // SelectedGroupId is set through the UI thread, where the view model lives.
        await ui.RunAsync(() => { vm.SelectedGroupId = lab.DBID; return Task.FromResult(0); });
        Assert.Equal([found], vm.Devices);

        // A scan with no DNS settings of its own asks the target group's server and names with its
        // domain; the selected rule-based tab shows the device once the scan ends.
        (lab.DNSServer, lab.DNSDomain, options.DNSServerOverride) = ("127.0.6.8", "lab.example", null);
        var named = new DeviceGroup { Name = "Named", GroupType = DeviceGroupType.RuleBased };
        AddGroup(named);
        SetRules(named.DBID, [new GroupRule { Field = GroupRuleField.Name, Operator = GroupRuleOperator.StartsWith, Value = "labhost" }]);
        using var dns = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.6.8"), 53));
        // Runs until dns is disposed at the end of the test; its task is not awaited.
        _ = AnswerPtrAsync(dns);
        // The rule-based tab is selected before the scan in the same callback, so its list has to
        // follow the rename made during the scan.
        await ui.RunAsync(() => { vm.SelectedGroupId = named.DBID; return vm.ScanAsync(options); });
        Assert.Equal("labhost.lab.example", found.Name);
        Assert.Equal([found], vm.Devices);
        vm.Cleanup();
    }

    [Fact]
    public async Task Export_writes_the_shown_devices_with_the_visible_columns()
    {
        // The invariant culture fixes the CSV separator and formats regardless of the machine's
        // culture; the old culture is put back in finally.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var vm = new PCListViewModel();
        try
        {
            DeviceListManager.AddDeviceOrUpdate(Device("a", "127.0.5.1", "02:00:00:00:00:01"), out var a);
            DeviceListManager.AddDeviceOrUpdate(Device("b", "127.0.5.2"));
            var group = new DeviceGroup { Name = "Office" };
            AddGroup(group);
            AddDeviceToGroup(a.DBID, group.DBID);
            vm.SelectedGroupId = group.DBID;

            var csv = new MemoryStream();
            // The flags pick columns by position, here the second and fourth, which the header
            // shows as Name and MAC Address.
            await vm.ExportAsync(csv, [false, true, false, true], xlsx: false);

            // Only a is in the selected Office tab, so b is left out. The text starts with a UTF-8
            // byte order mark and is split on the platform's newline.
            Assert.Equal(["\uFEFFName,MAC Address", "a,02:00:00:00:00:01"],
                Encoding.UTF8.GetString(csv.ToArray()).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }
        finally
        {
            vm.Cleanup();
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Restoring_a_backup_brings_back_its_devices_and_groups_once()
    {
        DeviceListManager.AddDeviceOrUpdate(Device("before", "127.0.5.1"));
        // The backup holds only "before" and no groups.
        DBBackup.CreateBackup();
        DeviceListManager.AddDeviceOrUpdate(Device("after", "127.0.5.2"));
        AddGroup(new DeviceGroup { Name = "after" });
        var vm = new PCListViewModel();

        // The view model was made before the restore, so it has to reload from the restored data
        // on its own.
        App.RestoreBackup(DBBackup.GetBackups()[0]);

        // Exactly one "before": the restore drops what was added after the backup and does not add
        // the backed-up device a second time.
        Assert.Equal(["before"], Names(vm));
        Assert.Empty(Groups);
        vm.Cleanup();
    }
}
