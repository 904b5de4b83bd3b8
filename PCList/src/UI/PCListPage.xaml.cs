/*
 * Shows the view model's filtered device list with group tabs from a GroupTabsController, one
 * filter box per plug-in filter, and a column layout shared by the header grid and every row grid
 * realized so far. The constructor loads the saved layout before building the header, then
 * subscribes to refresh, plug-in and custom-property events that rebuild the filters or the custom
 * header. Commands open dialogs, then refresh the view model or rebuild the tabs, and the device
 * count is pushed to the main window. Failures in saving, scanning, exporting, restoring and
 * plug-in actions are logged rather than thrown.
 */
using System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using drarenix.PCList.Classes;
using drarenix.PCList.Plugins;
using drarenix.PCList.ViewModels;
using drarenix.Tools;

namespace drarenix.PCList.UI;

/// <summary>
/// The device list (navigation item "Main"): group tabs, the plug-ins' filters, columns that can be
/// resized and hidden, and the commands on the shown or selected devices.
/// </summary>
public sealed partial class PCListPage : Page
{
    /// <summary>
    /// Width and visibility per column index, read by the header, the rows and the export. They are
    /// persisted separately for widths and for visibility.
    /// </summary>
    private readonly ColumnLayoutManager _columns = new();
    private readonly GroupTabsController _groupTabs;
    /// <summary>
    /// Every row grid realized so far. It is a set, so a recycled grid is held once. Grids are
    /// never removed, so ApplyColumns and UpdateCustomHeader also reach rows that are currently off
    /// screen.
    /// </summary>
    private readonly HashSet<Grid> _rowGrids = [];
    /// <summary>
    /// Pointer X and column width captured when a grip is pressed. The single pair serves whichever
    /// grip is being dragged.
    /// </summary>
    private double _dragStartX, _dragStartWidth;

    public PCListViewModel ViewModel { get; } = new();

    private static MainWindow? MainWindow => App.Current.MainWindow as MainWindow;

    public PCListPage()
    {
        InitializeComponent();
        // Must run before BuildColumnHeader, which reads each column's Visible flag for the menu
        // and applies the widths.
        _columns.Load();
        // XamlRoot is passed as a lambda because it is still null while the constructor runs and
        // is only set once the page is in the visual tree.
        _groupTabs = new GroupTabsController(pnlGroupTabs, ViewModel, () => XamlRoot, null, UpdateDeviceCount);
        _groupTabs.Build();
        BuildColumnHeader();
        BuildFilters();
        UpdateCustomHeader();

        ViewModel.Refreshed += UpdateDeviceCount;
        // The page is kept (NavigationCacheMode), so it follows these for the program's lifetime.
        PluginLoader.PluginAvailabilityChanged += OnPluginAvailabilityChanged;
        CustomPropertyManager.Definitions.CollectionChanged += (_, _) => UpdateCustomHeader();
        CustomPropertyManager.DefinitionUpdated += UpdateCustomHeader;
        // Loaded fires again each time the cached page is shown, so the count is refreshed even
        // though the constructor runs once.
        Loaded += (_, _) => UpdateDeviceCount();
    }

    /// <summary>The selected devices, for the commands on them.</summary>
    private List<NetworkDevice> SelectedDevices() => lvDevices.SelectedItems.OfType<NetworkDevice>().ToList();

    /// <summary>
    /// Shows the shown devices against all devices, for example 12 of 40 when a group tab holds 12.
    /// </summary>
    private void UpdateDeviceCount() =>
        MainWindow?.SetDeviceCount(ViewModel.Devices.Count, DeviceListManager.Devices.Count);

    private void OnPluginAvailabilityChanged()
    {
        BuildFilters();
        UpdateCustomHeader();
        // Recomputes the list so it uses the current plug-ins' filter options.
        ViewModel.ForceRefresh();
    }

    #region columns

    /// <summary>
    /// A resize grip at the right edge of each resizable column and a context menu that shows or
    /// hides the columns after the first.
    /// </summary>
    private void BuildColumnHeader()
    {
        var menu = new MenuFlyout();
        // ToList takes a snapshot because the loop adds grips to the same Children collection, and
        // changing a collection while enumerating it throws.
        foreach (var header in grdHeader.Children.OfType<TextBlock>().ToList())
        {
            int column = Grid.GetColumn(header);
            // Column 0 gets no grip and no menu item, so it cannot be resized or hidden. Indexes
            // past the layout's array are skipped, which keeps Columns[column] in range.
            if (column < 1 || column >= _columns.Columns.Length) continue;

            // Tag carries the column index to the pointer handlers.
            var handle = new ResizeHandle { HorizontalAlignment = HorizontalAlignment.Right, Tag = column };
            Grid.SetColumn(handle, column);
            handle.PointerPressed += Handle_PointerPressed;
            handle.PointerMoved += Handle_PointerMoved;
            handle.PointerReleased += Handle_PointerReleased;
            grdHeader.Children.Add(handle);

            // The toggle item flips IsChecked before Click fires, so the handler reads the new
            // state.
            var item = new ToggleMenuFlyoutItem { Text = header.Text, IsChecked = _columns.Columns[column].Visible };
            item.Click += async (_, _) =>
            {
                _columns.Columns[column].Visible = item.IsChecked;
                ApplyColumns();
                await _columns.SaveVisibilityAsync();
            };
            menu.Items.Add(item);
        }
        grdHeader.ContextFlyout = menu;
        // Applies the loaded widths to the header; rows get theirs as they are realized.
        ApplyColumns();
    }

    private void ApplyColumns()
    {
        _columns.ApplyWidths(grdHeader);
        foreach (var row in _rowGrids) _columns.ApplyWidths(row);
    }

    private void Handle_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var handle = (ResizeHandle)sender;
        // Measured against grdHeader, not the grip, because the grip moves as the column widens
        // and a grip-relative delta would keep resetting.
        _dragStartX = e.GetCurrentPoint(grdHeader).Position.X;
        _dragStartWidth = _columns.Columns[(int)handle.Tag].Width;
        // Capture keeps PointerMoved coming once the pointer leaves the narrow grip.
        handle.CapturePointer(e.Pointer);
        e.Handled = true;
    }

    private void Handle_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        var handle = (ResizeHandle)sender;
        // Plain hovering without a press is ignored; the pattern is also true when PointerCaptures
        // is null.
        if (handle.PointerCaptures?.Count is not > 0) return;
        int column = (int)handle.Tag;
        double delta = e.GetCurrentPoint(grdHeader).Position.X - _dragStartX;
        // Example: a 120 px column dragged 80 px left gives 40, which the column's minimum width
        // raises if that minimum is higher.
        _columns.Columns[column].Width = Math.Max(ColumnLayoutManager.GetMinWidth(column), _dragStartWidth + delta);
        ApplyColumns();
    }

    private async void Handle_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        ((ResizeHandle)sender).ReleasePointerCapture(e.Pointer);
        // Widths are saved once on release rather than on every move.
        await _columns.SaveWidthsAsync();
    }

    private void lvDevices_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // Rows are recycled, so each row grid is registered once and keeps the current layout.
        if (args.ItemContainer.ContentTemplateRoot is Grid row && _rowGrids.Add(row))
            _columns.ApplyWidths(row);
    }

    /// <summary>The custom-property columns' names, laid out as the rows' cells, which are laid out again.</summary>
    private void UpdateCustomHeader()
    {
        // Keyed by DBID, with the display name falling back to Name when blank. Duplicate DBIDs
        // would make ToDictionary throw.
        ctlCustomHeader.Values = CustomPropertyManager.Definitions.ToDictionary(d => d.DBID,
            d => string.IsNullOrWhiteSpace(d.DisplayName) ? d.Name : d.DisplayName);
        foreach (var cells in _rowGrids.SelectMany(row => row.Children.OfType<CustomPropertyCellsControl>()))
            cells.ShowValues();
    }

    #endregion

    #region cell texts (x:Bind functions of the row template)

    /// <summary>
    /// Online and Offline each get a glyph; every other status shares the fallback.
    /// </summary>
    public static string StatusGlyph(NetworkDeviceStatus status) => status switch
    {
        NetworkDeviceStatus.Online => "\uE73E",
        NetworkDeviceStatus.Offline => "\uE711",
        _ => "\uE9CE"
    };

    public static string StatusText(NetworkDeviceStatus status) => status.ToString();

    public static string TypeText(NetworkDeviceType type) => type.ToString();

    /// <summary>
    /// Converted to local time and formatted with the current culture's short date and time.
    /// </summary>
    public static string DateText(DateTime value) => value.ToLocalTime().ToString("g");

    /// <summary>
    /// F0 rounds, so 12.6 gives "13 ms"; no value gives an empty cell.
    /// </summary>
    public static string ResponseText(double? milliseconds) =>
        milliseconds.HasValue ? $"{milliseconds.Value:F0} ms" : string.Empty;

    #endregion

    #region filters

    /// <summary>
    /// One combo box per plug-in filter, showing the option the list is filtered by; its first
    /// option shows every device.
    /// </summary>
    private void BuildFilters()
    {
        // Cleared first so a rebuild after a plug-in change does not duplicate the boxes.
        pnlFilters.Children.Clear();
        foreach (var filter in PluginLoader.DeviceFilters)
        {
            var options = filter.Options.ToList();
            // An option that the view model stores but the list lacks gives IndexOf -1, so nothing
            // is selected and the placeholder shows the filter name.
            var combo = new ComboBox { PlaceholderText = filter.DisplayName, ItemsSource = options, SelectedIndex = options.IndexOf(ViewModel.GetFilterOption(filter)!), MinWidth = 140 };
            ToolTipService.SetToolTip(combo, filter.DisplayName);
            // The handler is attached after SelectedIndex is set, so the initial selection does
            // not write the option back.
            combo.SelectionChanged += (_, _) =>
            {
                // A null selection is not forwarded, so it leaves the filter unchanged.
                if (combo.SelectedItem is string option) ViewModel.SetFilterOption(filter, option);
            };
            pnlFilters.Children.Add(combo);
        }
    }

    #endregion

    #region commands

    /// <summary>
    /// An empty list makes the dialog add a new device.
    /// </summary>
    private async void btnAddDevice_Click(object sender, RoutedEventArgs e) => await EditDevicesAsync([]);

    private async void lvDevices_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // Only a tap inside a row has a NetworkDevice as its DataContext; taps on empty space do
        // nothing.
        if ((e.OriginalSource as FrameworkElement)?.DataContext is NetworkDevice device)
            await EditDevicesAsync([device]);
    }

    /// <summary>Adds a device (none given), edits one or batch-edits several.</summary>
    private async Task EditDevicesAsync(List<NetworkDevice> devices)
    {
        var dialog = new EditDeviceDialog(devices) { XamlRoot = XamlRoot };
        try
        {
            // Only the trial-limit result is reported; other results pass silently.
            if (await dialog.ShowAndSaveAsync() == DeviceListManager.AddDeviceResult.TrialLimitReached)
                MainWindow?.ShowError($"Trial limit of {LicenseState.TrialDeviceLimit} devices reached: the device was not added.");
        }
        catch (Exception ex)
        {
            // Execution continues past the catch, so the refresh below also runs after a failure
            // or a cancelled dialog.
            Logger.Logexception(ex, "Saving the device failed");
        }
        // Edited fields may change which rule-based group a device belongs to.
        ViewModel.ForceRefresh();
    }

    private async void btnScan_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ScanOptionsDialog(ViewModel.SelectedGroupId) { XamlRoot = XamlRoot };
        // Scans only when the dialog is confirmed and produced options.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || dialog.Result is null) return;

        var window = MainWindow;
        // Disabled so a second scan cannot start while one runs; the finally block re-enables it.
        btnScan.IsEnabled = false;
        // Progress captures the UI thread's synchronization context when created here, so status
        // updates from the scan are posted back to the UI thread.
        var progress = new Progress<(int current, int total, string message)>(p => window?.ShowStatus(p.message, p.current, p.total));
        try
        {
            int refused = await ViewModel.ScanAsync(dialog.Result, progress);
            // A new target group gets its tab.
            _groupTabs.Build();
            // Refused counts found devices that were not added because of the trial limit.
            if (refused > 0)
                window?.ShowError($"Trial limit of {LicenseState.TrialDeviceLimit} devices reached: {refused} found device(s) not added.");
        }
        catch (Exception ex)
        {
            Logger.Logexception(ex, "Network scan failed");
        }
        finally
        {
            window?.HideStatus();
            btnScan.IsEnabled = true;
        }
    }

    private async void btnNewGroup_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new EditGroupDialog { XamlRoot = XamlRoot };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || dialog.Result is not DeviceGroup group) return;

        DeviceGroupManager.AddGroup(group);
        // Only rule-based groups store rules and only network groups store ranges, both under the
        // group's DBID after the group is added.
        if (group.GroupType == DeviceGroupType.RuleBased)
            DeviceGroupManager.SetRules(group.DBID, dialog.ResultRules);
        else if (group.GroupType == DeviceGroupType.Network)
            DeviceGroupManager.SetNetworkRanges(group.DBID, dialog.ResultRanges);
        _groupTabs.Build();
    }

    private async void btnConnect_Click(object sender, RoutedEventArgs e)
    {
        var selected = SelectedDevices();
        if (selected.Count == 0) return;
        await new ConnectToPanel(selected) { XamlRoot = XamlRoot }.ShowAsync();
    }

    private async void btnDelete_Click(object sender, RoutedEventArgs e)
    {
        var selected = SelectedDevices();
        if (selected.Count == 0) return;

        // Close is the default button, so pressing Enter cancels instead of deleting.
        var confirm = new ContentDialog
        {
            Title = "Delete devices",
            Content = selected.Count == 1 ? $"Delete '{selected[0].Name}'?" : $"Delete {selected.Count} devices?",
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };
        if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;
        foreach (var device in selected)
            DeviceListManager.RemoveDevice(device);
    }

    private async void btnExportCsv_Click(object sender, RoutedEventArgs e) => await ExportAsync("CSV file", ".csv", false);

    private async void btnExportXlsx_Click(object sender, RoutedEventArgs e) => await ExportAsync("Excel workbook", ".xlsx", true);

    /// <summary>Writes the shown devices with the visible columns to a file the user picks.</summary>
    private async Task ExportAsync(string fileType, string extension, bool xlsx)
    {
        if (App.Current.MainWindow is not Window window) return;
        // The save picker needs the main window's handle in a desktop app; a null path means the
        // user cancelled.
        var path = await FileDialogs.ShowFileSavePickerAsync(WinRT.Interop.WindowNative.GetWindowHandle(window), "PCList devices", fileType, extension);
        if (path is null) return;
        try
        {
            // File.Create overwrites an existing file. The stream is disposed asynchronously when
            // the block ends, including when the export throws.
            await using var stream = File.Create(path);
            // One flag per column index, for example [true, true, false], so hidden columns are
            // left out of the file.
            await ViewModel.ExportAsync(stream, _columns.Columns.Select(c => c.Visible).ToList(), xlsx);
        }
        catch (Exception ex)
        {
            Logger.Logexception(ex, "Export failed");
        }
    }

    private async void btnRestoreBackup_Click(object sender, RoutedEventArgs e)
    {
        var backups = DBBackup.GetBackups();
        // Labels keep the order of backups, so the chosen index maps straight back to its backup.
        var dialog = new BackupPickerDialog(backups.Select(b => b.LastWriteTime.ToString("g")))
        {
            Title = "Restore backup",
            PrimaryButtonText = "Restore",
            CloseButtonText = "Cancel",
            XamlRoot = XamlRoot
        };
        // An index below 0 means no backup was chosen.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || dialog.SelectedIndex < 0) return;
        try
        {
            App.RestoreBackup(backups[dialog.SelectedIndex]);
        }
        catch (Exception ex)
        {
            Logger.Logexception(ex, "Restoring the backup failed");
        }
        // The restored groups may lack the selected one: the list starts again at "All".
        ViewModel.SelectedGroupId = null;
        // The alive check is reset to all devices as well, matching the list.
        AliveCheck.ActiveGroupId = null;
        _groupTabs.Build();
    }

    #endregion

    #region device context menu

    /// <summary>
    /// The menu of the right-clicked or selected devices: each licensed, enabled plug-in whose
    /// CanExecute holds for one of them, with its sub-actions.
    /// </summary>
    private void lvDevices_ContextRequested(UIElement sender, ContextRequestedEventArgs args)
    {
        // Right-clicking an unselected row selects only that row; right-clicking a selected row
        // keeps the multi-selection.
        if ((args.OriginalSource as FrameworkElement)?.DataContext is NetworkDevice clicked && !lvDevices.SelectedItems.Contains(clicked))
            lvDevices.SelectedItem = clicked;
        var devices = SelectedDevices();
        if (devices.Count == 0) return;

        var menu = new MenuFlyout();
        var edit = new MenuFlyoutItem { Text = devices.Count == 1 ? "Edit" : "Batch edit", Icon = new SymbolIcon(Symbol.Edit) };
        edit.Click += async (_, _) => await EditDevicesAsync(devices);
        menu.Items.Add(edit);
        foreach (var plugin in PluginLoader.ContextMenuPlugins.Where(p => PluginLoader.IsPluginEnabled(p.Id)))
        {
            // Each plug-in gets only the devices its CanExecute accepts: with 3 selected and 2
            // accepted, it runs on those 2 and is left out when none pass.
            var infos = devices.Select(d => d.ToPluginInfo()).Where(plugin.CanExecute).ToList();
            if (infos.Count == 0) continue;

            var main = new MenuFlyoutItem { Text = plugin.DisplayName, Icon = new FontIcon { Glyph = plugin.IconGlyph } };
            // One device uses the single-device overload and several use the list overload.
            main.Click += (_, _) => RunPlugin(plugin.Id,
                host => infos.Count == 1 ? plugin.ExecuteAsync(infos[0], host) : plugin.ExecuteAsync(infos, host));
            var subActions = plugin.GetSubActions();
            if (subActions.Count == 0)
            {
                menu.Items.Add(main);
                continue;
            }

            // With sub-actions, the main action heads the submenu and the sub-actions follow after
            // a separator; sub-actions always get the list.
            var sub = new MenuFlyoutSubItem { Text = plugin.DisplayName, Icon = new FontIcon { Glyph = plugin.IconGlyph } };
            sub.Items.Add(main);
            sub.Items.Add(new MenuFlyoutSeparator());
            foreach (var action in subActions)
            {
                var item = new MenuFlyoutItem { Text = action.DisplayName, Icon = new FontIcon { Glyph = action.Glyph } };
                item.Click += (_, _) => RunPlugin(plugin.Id, host => action.ExecuteAsync(infos, host));
                sub.Items.Add(item);
            }
            menu.Items.Add(sub);
        }
        // Index 1 is right after Edit, so the separator appears only when plug-in entries follow.
        if (menu.Items.Count > 1) menu.Items.Insert(1, new MenuFlyoutSeparator());

        // TryGetPosition fails for keyboard-invoked menus, so the menu then opens at the list's
        // default position.
        if (args.TryGetPosition(lvDevices, out var point)) menu.ShowAt(lvDevices, point);
        else menu.ShowAt(lvDevices);
        args.Handled = true;
    }

    /// <summary>Runs a plug-in action with a host on the main window's status bar and this page's dialogs.</summary>
    private async void RunPlugin(string pluginId, Func<IPluginHost, Task> action)
    {
        // Without a main window there is no status bar to host the action, so it does not run.
        if (MainWindow is not MainWindow window) return;
        var host = new PluginHost(XamlRoot, DispatcherQueue, window.ShowStatus, window.HideStatus, window.ShowBackgroundHint, pluginId);
        try
        {
            // Awaited inside the try because this method is async void: an escaping exception
            // would surface on the dispatcher instead of being logged.
            await action(host);
        }
        catch (Exception ex)
        {
            Logger.Logexception(ex, $"Plugin {pluginId} failed");
        }
    }

    #endregion
}
