/*
 * Builds a row of toggle-button tabs: an "All" tab with a null Tag, then one tab per entry in
 * DeviceGroupManager.Groups, each tagged with its group id. It checks the tab whose Tag equals the
 * view model's SelectedGroupId. When the user checks a tab, its Tag becomes the selection,
 * AliveCheck is pointed at that group and the host callback runs. The _updatingSelection flag
 * silences both toggle handlers while the code sets IsChecked itself. Group tabs carry an
 * edit/delete menu, and both actions end by rebuilding every tab through Build.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using drarenix.PCList.Classes;
using drarenix.PCList.ViewModels;

namespace drarenix.PCList.UI;

internal sealed class GroupTabsController
{
    private readonly Panel _tabPanel;
    private readonly PCListViewModel _viewModel;
    /// <summary>
    /// Called each time a dialog opens, so the dialog uses the XamlRoot current at that moment.
    /// </summary>
    private readonly Func<XamlRoot> _xamlRoot;
    private readonly Style? _tabButtonStyle;
    private readonly Action _onSelectionChanged;
    /// <summary>
    /// True only inside the guarded blocks so the Checked and Unchecked events raised by
    /// code-driven IsChecked changes are ignored instead of re-entering the handlers.
    /// </summary>
    private bool _updatingSelection;

    public GroupTabsController(
        Panel tabPanel,
        PCListViewModel viewModel,
        Func<XamlRoot> xamlRoot,
        Style? tabButtonStyle,
        Action onSelectionChanged)
    {
        _tabPanel = tabPanel;
        _viewModel = viewModel;
        _xamlRoot = xamlRoot;
        _tabButtonStyle = tabButtonStyle;
        _onSelectionChanged = onSelectionChanged;
    }

    public void Build()
    {
        // Build runs again after edits and deletes, so it starts from an empty panel.
        _tabPanel.Children.Clear();
        _tabPanel.Children.Add(CreateTabButton("All", null));

        foreach (var group in DeviceGroupManager.Groups)
            _tabPanel.Children.Add(CreateTabButton(group.Name, group.DBID, group));

        // Runs after the callback-free setup so the panel's checked state matches SelectedGroupId
        // before the host is notified.
        SyncSelection();
        _onSelectionChanged();
    }

    private void SyncSelection()
    {
        _updatingSelection = true;
        try
        {
            // For example, with SelectedGroupId 5 only the tab tagged 5 is checked; with null only
            // "All" is, because its boxed Tag casts to a null int?.
            foreach (var tabButton in _tabPanel.Children.OfType<ToggleButton>())
                tabButton.IsChecked = (int?)tabButton.Tag == _viewModel.SelectedGroupId;
        }
        finally
        {
            _updatingSelection = false;
        }
    }

    private ToggleButton CreateTabButton(string label, int? groupId, DeviceGroup? group = null)
    {
        object content;
        // Rule-based and network groups show an icon beside the label, while other groups and
        // "All" show plain text.
        if (group?.GroupType is DeviceGroupType.RuleBased or DeviceGroupType.Network)
        {
            content = new StackPanel
            {
                Orientation = Orientation.Horizontal, Spacing = 4,
                Children =
                {
                    new FontIcon
                    {
                        Glyph = "", FontSize = 12, VerticalAlignment = VerticalAlignment.Center
                    },
                    new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center }
                }
            };
        }
        else
        {
            content = label;
        }

        // IsChecked is set before the handlers are attached below, so the initial state triggers
        // no selection change.
        var tab = new ToggleButton
        {
            Content = content,
            Tag = groupId,
            Padding = new Thickness(16, 8, 16, 8),
            Margin = new Thickness(0, 0, 2, 0),
            IsChecked = groupId == _viewModel.SelectedGroupId,
            Style = _tabButtonStyle
        };
        tab.Checked += Tab_Checked;
        tab.Unchecked += Tab_Unchecked;

        // Right-click context menu for group management
        if (group is not null)
            tab.ContextFlyout = CreateGroupFlyout(group);

        return tab;
    }

    private MenuFlyout CreateGroupFlyout(DeviceGroup group)
    {
        var flyout = new MenuFlyout();

        var editItem = new MenuFlyoutItem
        {
            Text = "Edit Group",
            Icon = new SymbolIcon(Symbol.Edit)
        };
        // The lambda captures this group instance, which each Build replaces with fresh tabs and
        // flyouts.
        editItem.Click += async (_, _) => await EditGroupAsync(group);
        flyout.Items.Add(editItem);

        var deleteItem = new MenuFlyoutItem
        {
            Text = "Delete Group",
            Icon = new SymbolIcon(Symbol.Delete)
        };
        deleteItem.Click += async (_, _) => await DeleteGroupAsync(group);
        flyout.Items.Add(deleteItem);

        return flyout;
    }

    private void Tab_Checked(object sender, RoutedEventArgs e)
    {
        if (_updatingSelection || sender is not ToggleButton tabButton)
            return;

        // SyncSelection then unchecks the previous tab under the guard, so Tab_Unchecked ignores
        // it; AliveCheck is retargeted and its running round cancelled before the host refreshes.
        _viewModel.SelectedGroupId = (int?)tabButton.Tag;
        SyncSelection();
        AliveCheck.ActiveGroupId = _viewModel.SelectedGroupId;
        AliveCheck.CancelCurrentRound();
        _onSelectionChanged();
    }

    private void Tab_Unchecked(object sender, RoutedEventArgs e)
    {
        // Clicking the already-selected tab toggles it off; this branch checks it again so some
        // tab stays selected, while unchecks of other tabs pass through.
        if (_updatingSelection || sender is not ToggleButton tabButton || (int?)tabButton.Tag != _viewModel.SelectedGroupId)
            return;

        _updatingSelection = true;
        try
        {
            tabButton.IsChecked = true;
        }
        finally
        {
            _updatingSelection = false;
        }
    }

    private async Task EditGroupAsync(DeviceGroup group)
    {
        var dialog = new EditGroupDialog(group)
        {
            XamlRoot = _xamlRoot()
        };
        // Changes apply only when the primary button was chosen and the dialog produced a Result.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary && dialog.Result is not null)
        {
            DeviceGroupManager.UpdateGroup(dialog.Result);

            // Rules or ranges are stored under the original group's DBID, chosen by the type
            // returned from the dialog.
            if (dialog.Result.GroupType == DeviceGroupType.RuleBased)
                DeviceGroupManager.SetRules(group.DBID, dialog.ResultRules);
            else if (dialog.Result.GroupType == DeviceGroupType.Network)
                DeviceGroupManager.SetNetworkRanges(group.DBID, dialog.ResultRanges);

            Build();
            // The rebuilt tabs show the new name or type; the device list is refreshed only when
            // the edited group is the active one.
            if (_viewModel.SelectedGroupId == group.DBID)
                _viewModel.ForceRefresh();
        }
    }

    private async Task DeleteGroupAsync(DeviceGroup group)
    {
        var confirm = new ContentDialog
        {
            Title = "Delete Group",
            Content = "Delete group '" + group.Name + "'? Devices will not be deleted.",
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = _xamlRoot()
        };
        // Any result other than Primary, including Cancel, leaves the group untouched.
        if (await confirm.ShowAsync() != ContentDialogResult.Primary)
            return;

        DeviceGroupManager.RemoveGroup(group);
        // A deleted active group hands the selection back to "All"; the tabs are rebuilt without it.
        if (_viewModel.SelectedGroupId == group.DBID)
        {
            _viewModel.SelectedGroupId = null;
            AliveCheck.ActiveGroupId = null;
        }
        // Build also calls the selection callback, so the host redraws with the updated selection.
        Build();
    }
}
