using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Classes;
using drarenix.PCList.Plugins;

namespace drarenix.PCList.ViewModels;

/// <summary>
/// The device list page: the devices of <see cref="DeviceListManager.Devices"/> that the selected
/// group tab and the plug-ins' filters let through, and the page's scan and export.
/// </summary>
public partial class PCListViewModel : ObservableObject
{
    /// <summary>Selected option per plug-in filter id; a filter without an entry shows all.</summary>
    private readonly Dictionary<string, string> _filterOptions = [];

    /// <summary>The devices shown, in the order of the device list.</summary>
    public ObservableCollection<NetworkDevice> Devices { get; } = [];

    /// <summary>Group of the selected tab; null is the "All" tab.</summary>
    [ObservableProperty]
    public partial int? SelectedGroupId { get; set; }

    /// <summary>Raised after the shown devices were worked out again.</summary>
    public event Action? Refreshed;

    public PCListViewModel()
    {
        DeviceListManager.Devices.CollectionChanged += OnSourceCollectionChanged;
        Refresh();
    }

    /// <summary>Stops following the device list.</summary>
    public void Cleanup() => DeviceListManager.Devices.CollectionChanged -= OnSourceCollectionChanged;

    private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Refresh();

    partial void OnSelectedGroupIdChanged(int? value) => Refresh();

    /// <summary>Works the shown devices out again, e.g. after a group's rules or members changed.</summary>
    public void ForceRefresh() => Refresh();

    /// <summary>
    /// Selects one of a plug-in filter's options; its first option ("All") shows every device.
    /// </summary>
    public void SetFilterOption(IDeviceFilter filter, string option)
    {
        _filterOptions[filter.FilterId] = option;
        Refresh();
    }

    /// <summary>The option selected for a plug-in filter; null when none was.</summary>
    public string? GetFilterOption(IDeviceFilter filter) => _filterOptions.GetValueOrDefault(filter.FilterId);

    private void Refresh()
    {
        Func<NetworkDevice, bool> inGroup = DeviceGroupManager.Groups.Any(g => g.DBID == SelectedGroupId)
            ? DeviceGroupManager.GetMemberFilter(SelectedGroupId!.Value) : _ => true;
        List<(IDeviceFilter Filter, string Option)> filters = PluginLoader.DeviceFilters
            .Where(f => _filterOptions.TryGetValue(f.FilterId, out var option) && f.Options.Count > 0 && option != f.Options[0])
            .Select(f => (f, _filterOptions[f.FilterId]))
            .ToList();
        List<NetworkDevice> shown = DeviceListManager.Devices
            .Where(inGroup)
            .Where(d => filters.Count == 0 || filters.All(f => f.Filter.Matches(d.ToPluginInfo(), f.Option)))
            .ToList();

        // Updated in place, so the list keeps its selection and scroll position.
        var keep = shown.ToHashSet();
        for (int i = Devices.Count - 1; i >= 0; i--)
            if (!keep.Contains(Devices[i])) Devices.RemoveAt(i);
        for (int i = 0; i < shown.Count; i++)
        {
            if (i < Devices.Count && ReferenceEquals(Devices[i], shown[i])) continue;
            int at = Devices.IndexOf(shown[i]);
            if (at >= 0) Devices.Move(at, i);
            else Devices.Insert(i, shown[i]);
        }
        Refreshed?.Invoke();
    }

    /// <summary>
    /// Scans as the options say. Each device found joins the list (up to the trial limit) and, with
    /// a target group, that group, which is made as a manual group when no manual group has the
    /// name. Returns how many found devices the trial limit kept out.
    /// </summary>
    public async Task<int> ScanAsync(ScanOptions options, IProgress<(int current, int total, string message)>? progress = null)
    {
        DeviceGroup? target = null;
        if (!string.IsNullOrWhiteSpace(options.TargetGroupName))
        {
            target = DeviceGroupManager.Groups.FirstOrDefault(g => g.GroupType == DeviceGroupType.Manual
                && string.Equals(g.Name, options.TargetGroupName, StringComparison.OrdinalIgnoreCase));
            if (target is null)
            {
                target = new DeviceGroup { Name = options.TargetGroupName };
                DeviceGroupManager.AddGroup(target);
            }
        }

        // A scan with no DNS server or domain of its own uses the target group's.
        options.DNSServerOverride ??= target?.DNSServer;
        options.DNSDomain ??= target?.DNSDomain;

        int refused = 0;
        await NetworkScanner.Scan(options, found =>
        {
            if (DeviceListManager.AddDeviceOrUpdate(found, out var live) == DeviceListManager.AddDeviceResult.TrialLimitReached)
                Interlocked.Increment(ref refused);
            else if (target is not null)
            {
                DeviceGroupManager.AddDeviceToGroup(live.DBID, target.DBID);
                if (SelectedGroupId == target.DBID) Refresh();
            }
            return live;
        }, progress);
        // The enrichment may have made devices match the selected tab's rules or ranges.
        Refresh();
        return refused;
    }

    /// <summary>
    /// Writes the shown devices as CSV or XLSX with the visible columns (one flag per built-in
    /// column) and the custom-property columns shown in the list.
    /// </summary>
    public Task ExportAsync(Stream stream, IReadOnlyList<bool> visibleColumns, bool xlsx)
    {
        var columns = DeviceListExporter.CreateColumns(visibleColumns);
        var devices = Devices.ToList();
        return xlsx
            ? DeviceListExporter.WriteXlsxAsync(stream, devices, columns)
            : DeviceListExporter.WriteCsvAsync(stream, devices, columns);
    }
}
