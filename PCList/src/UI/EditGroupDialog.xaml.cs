/*
 * Builds a dialog that creates or edits a device group of manual, rule-based or network-range
 * type, collecting its name, description, DNS and SNMP settings plus a working list of rules or IP
 * ranges. The constructor loads custom property definitions from the database and fills the field
 * and adapter pickers. For an existing group it then pulls that group's rules or ranges from
 * DeviceGroupManager into observable collections bound to the two list views. Selection handlers
 * swap the operator choices and the value input to suit the chosen field. Nothing is saved here:
 * the primary button only builds Result, ResultRules and ResultRanges for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;

namespace drarenix.PCList.UI;

public sealed partial class EditGroupDialog : ContentDialog
{
    // Human-readable summary of a detected adapter, e.g.
    // "Wi-Fi  (192.168.1.12/24)". The record keeps both the adapter and the
    // address, so the combo box can show this text without losing the address data.
    private sealed record AdapterNetwork(
        NetworkInterface Adapter,
        UnicastIPAddressInformation Address)
    {
        /// <summary>
        /// The combo box holds these strings, not the records, so an item's position in
        /// cmbRangeAdapter is the only link back to its entry in _adapterNetworks.
        /// </summary>
        public override string ToString() =>
            $"{Adapter.Name}  ({Address.Address}/{SubnetMath.MaskToPrefixLength(Address.IPv4Mask)})";
    }

    /// <summary>
    /// Null when creating a new group; OnPrimaryButtonClick copies its DBID into Result, or 0 when
    /// it is null.
    /// </summary>
    private readonly DeviceGroup? _existing;
    private readonly ObservableCollection<RuleEntryViewModel> _rules = new();
    private readonly ObservableCollection<NetworkRangeEntry> _ranges = new();
    /// <summary>
    /// Kept index-aligned with cmbRangeAdapter.Items, because the selection handler and
    /// OnPrimaryButtonClick look entries up by SelectedIndex.
    /// </summary>
    private readonly List<AdapterNetwork> _adapterNetworks = new();
    /// <summary>
    /// Loaded once in the constructor and used both to resolve names of saved rules and to fill the
    /// custom property picker.
    /// </summary>
    private List<CustomPropertyDefinition> _customProperties = new();

    /// <summary>
    /// Stays null unless the primary button was clicked.
    /// </summary>
    public DeviceGroup? Result { get; private set; }
    public List<GroupRule> ResultRules { get; private set; } = new();
    public List<GroupNetworkRange> ResultRanges { get; private set; } = new();

    public EditGroupDialog(DeviceGroup? existing = null)
    {
        this.InitializeComponent();
        _existing = existing;
        lvRules.ItemsSource = _rules;
        lvRanges.ItemsSource = _ranges;

        // Custom properties must load before the rule loop below resolves their names, and
        // adapters must load before the saved adapter is looked up by index.
        LoadCustomProperties();
        PopulateFieldComboBox();
        LoadAdapters();

        if (existing != null)
        {
            this.Title = "Edit Group";
            txtName.Text = existing.Name;
            txtDescription.Text = existing.Description;
            // A blank stored value leaves the text box untouched rather than writing an empty
            // string into it.
            if (!string.IsNullOrEmpty(existing.DNSServer)) txtDNSServer.Text = existing.DNSServer;
            if (!string.IsNullOrEmpty(existing.DNSDomain)) txtDNSDomain.Text = existing.DNSDomain;
            if (!string.IsNullOrEmpty(existing.SnmpCommunity)) txtSnmpCommunity.Text = existing.SnmpCommunity;

            // Manual groups check neither radio button here.
            if (existing.GroupType == DeviceGroupType.RuleBased)
            {
                rbRuleBased.IsChecked = true;
                foreach (var r in DeviceGroupManager.GetRules(existing.DBID))
                {
                    // Resolve custom property display name for existing rules
                    string? customPropName = null;
                    // Only custom property rules get a display name; if the definition is no
                    // longer found the name stays null.
                    if (r.Field == GroupRuleField.CustomProperty && r.CustomPropertyId.HasValue)
                    {
                        var def = _customProperties.FirstOrDefault(p => p.DBID == r.CustomPropertyId);
                        customPropName = def?.DisplayName;
                    }
                    _rules.Add(new RuleEntryViewModel(r, customPropName));
                }
            }
            else if (existing.GroupType == DeviceGroupType.Network)
            {
                rbNetwork.IsChecked = true;
                foreach (var range in DeviceGroupManager.GetNetworkRanges(existing.DBID))
                    _ranges.Add(new NetworkRangeEntry(range));

                // Select the adapter this group was saved with, if it is still
                // present. The value is the adapter name string (one of
                // NetworkInterface.Name).
                if (!string.IsNullOrEmpty(existing.NetworkAdapterName))
                {
                    // If the saved adapter is not among the up, non-loopback adapters now found,
                    // nothing is selected, and saving without picking one stores a null adapter
                    // name.
                    int selIdx = _adapterNetworks.FindIndex(a =>
                        a.Adapter.Name == existing.NetworkAdapterName);
                    if (selIdx >= 0)
                        cmbRangeAdapter.SelectedIndex = selIdx;
                }
            }
        }
        else
        {
            this.Title = "New Group";
        }

        // Sets the initial enabled state: a new group with an empty name starts with the primary
        // button disabled.
        UpdatePrimaryButton();
        PrimaryButtonClick += OnPrimaryButtonClick;
    }

    private void LoadCustomProperties()
    {
        using var db = DBConn.CreateNew();
        // SortOrder sets the order these definitions appear in the custom property picker.
        _customProperties = db.CustomPropertyDefinitions
            .OrderBy(p => p.SortOrder)
            .ToList();
    }

    private void PopulateFieldComboBox()
    {
        // Every GroupRuleField value is offered, and index 0 selects the first declared one.
        foreach (GroupRuleField field in Enum.GetValues<GroupRuleField>())
        {
            cbRuleField.Items.Add(field);
        }
        cbRuleField.SelectedIndex = 0;
    }

    private void txtName_TextChanged(object sender, TextChangedEventArgs e)
    {
        UpdatePrimaryButton();
    }

    private void UpdatePrimaryButton()
    {
        // A name of only whitespace counts as empty; the saved name is trimmed.
        IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(txtName.Text);
    }

    // Populates the adapter picker with every usable IPv4 address, across all
    // adapters. Each entry remembers both the adapter and the address itself,
    // so selecting one pulls the correct IP + subnet mask for the range preview.
    private void LoadAdapters()
    {
        _adapterNetworks.Clear();

        // Only adapters that are up and not loopback are scanned; an adapter with several usable
        // IPv4 addresses contributes one entry per address.
        foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces()
                     .Where(a =>
                         a.OperationalStatus == OperationalStatus.Up &&
                         a.NetworkInterfaceType != NetworkInterfaceType.Loopback))
        {
            foreach (var addr in adapter.GetIPProperties().UnicastAddresses
                         .Where(IsUsableIPv4Address))
            {
                _adapterNetworks.Add(new AdapterNetwork(adapter, addr));
            }
        }

        // Rebuilt from scratch so the combo box items match _adapterNetworks position by position.
        cmbRangeAdapter.Items.Clear();
        foreach (var network in _adapterNetworks)
            cmbRangeAdapter.Items.Add(network.ToString());
    }

    private void cmbRangeAdapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedIndex is -1 when nothing is selected, so out-of-range indexes are ignored
        // instead of indexing the list.
        if (cmbRangeAdapter.SelectedIndex < 0 || cmbRangeAdapter.SelectedIndex >= _adapterNetworks.Count)
            return;

        var addr = _adapterNetworks[cmbRangeAdapter.SelectedIndex].Address;
        // The start and end come from SubnetMath applied to this address and its mask; they only
        // fill the text boxes, and AddRange_Click reads whatever the boxes then hold.
        var start = SubnetMath.GetRangeStart(addr.Address, addr.IPv4Mask);
        var end = SubnetMath.GetRangeEnd(addr.Address, addr.IPv4Mask);

        txtRangeStart.Text = start.ToString();
        txtRangeEnd.Text = end.ToString();
    }

    private void AddRange_Click(object sender, RoutedEventArgs e)
    {
        // Only that each box parses as an IP address is checked; invalid input is silently
        // ignored, and the trimmed text, not the parsed address, is stored.
        if (!IPAddress.TryParse(txtRangeStart.Text.Trim(), out _)) return;
        if (!IPAddress.TryParse(txtRangeEnd.Text.Trim(), out _)) return;

        var range = new GroupNetworkRange
        {
            StartIP = txtRangeStart.Text.Trim(),
            EndIP = txtRangeEnd.Text.Trim()
        };
        _ranges.Add(new NetworkRangeEntry(range));
    }

    private void DeleteRange_Click(object sender, RoutedEventArgs e)
    {
        // The delete button's Tag carries its row's entry, which is removed by reference.
        if (sender is FrameworkElement fe && fe.Tag is NetworkRangeEntry entry)
            _ranges.Remove(entry);
    }

    private void GroupType_Changed(object sender, RoutedEventArgs e)
    {
        // Checked events can fire while InitializeComponent is still running, before every named
        // element is assigned, so the handler waits until all four exist.
        if (pnlRules == null || pnlNetwork == null || rbRuleBased == null || rbNetwork == null) return;
        pnlRules.Visibility = rbRuleBased.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        pnlNetwork.Visibility = rbNetwork.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Text fields get these five operators; IP addresses add InSubnet; enum-like fields allow only
    /// equality tests.
    /// </summary>
    private static readonly GroupRuleOperator[] _stringOps = [GroupRuleOperator.Contains, GroupRuleOperator.NotContains, GroupRuleOperator.Equals, GroupRuleOperator.NotEquals, GroupRuleOperator.StartsWith];
    private static readonly GroupRuleOperator[] _ipOps = [GroupRuleOperator.Contains, GroupRuleOperator.NotContains, GroupRuleOperator.Equals, GroupRuleOperator.NotEquals, GroupRuleOperator.StartsWith, GroupRuleOperator.InSubnet];
    private static readonly GroupRuleOperator[] _enumOps = [GroupRuleOperator.Equals, GroupRuleOperator.NotEquals];

    private void cbRuleField_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Same guard as GroupType_Changed, since this handler can run before the operator box
        // exists.
        if (cbRuleField == null || cbRuleOperator == null) return;
        if (cbRuleField.SelectedItem is not GroupRuleField field) return;

        bool isEnum = field == GroupRuleField.DeviceType || field == GroupRuleField.Status;
        bool isCustom = field == GroupRuleField.CustomProperty;
        bool isIp = field == GroupRuleField.IPAddress;

        // Show/hide custom property combo box vs static field controls
        cbCustomProperty.Visibility = isCustom ? Visibility.Visible : Visibility.Collapsed;
        // The picker is filled lazily on first use; with no definitions at all it stays empty and
        // is retried on each later switch.
        if (isCustom && cbCustomProperty.Items.Count == 0)
            PopulateCustomPropertyComboBox();

        // Update operator options
        cbRuleOperator.Items.Clear();
        // Custom property fields fall through to the string operators whatever their data type.
        GroupRuleOperator[] ops = isEnum ? _enumOps : isIp ? _ipOps : _stringOps;
        foreach (var op in ops)
            cbRuleOperator.Items.Add(op);
        // Changing the field always resets the operator to the first allowed one.
        cbRuleOperator.SelectedIndex = 0;

        if (isEnum)
        {
            txtRuleValue.Visibility = Visibility.Collapsed;
            cbRuleEnumValue.Visibility = Visibility.Visible;
            PopulateEnumValueBox(field);
        }
        else if (isCustom)
        {
            // For custom props, value input depends on the selected property definition
            UpdateCustomPropertyValueInput();
        }
        else
        {
            txtRuleValue.Visibility = Visibility.Visible;
            cbRuleEnumValue.Visibility = Visibility.Collapsed;
        }
    }

    private void PopulateCustomPropertyComboBox()
    {
        cbCustomProperty.Items.Clear();
        foreach (var prop in _customProperties)
            cbCustomProperty.Items.Add(prop);
        // DisplayMemberPath shows each definition's DisplayName while SelectedItem stays the
        // definition object that AddRule_Click needs.
        cbCustomProperty.DisplayMemberPath = nameof(CustomPropertyDefinition.DisplayName);
        if (cbCustomProperty.Items.Count > 0)
            cbCustomProperty.SelectedIndex = 0;
    }

    private void cbCustomProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateCustomPropertyValueInput();
    }

    private void UpdateCustomPropertyValueInput()
    {
        // With no definition selected the plain text box is shown.
        if (cbCustomProperty.SelectedItem is not CustomPropertyDefinition cp)
        {
            txtRuleValue.Visibility = Visibility.Visible;
            cbRuleEnumValue.Visibility = Visibility.Collapsed;
            return;
        }

        // A select-list property offers its defined options; the chosen option's ToString becomes
        // the stored rule value.
        if (cp.DataType == CustomPropertyDataType.SelectList)
        {
            cbRuleEnumValue.Items.Clear();
            foreach (var opt in cp.GetSelectOptions())
                cbRuleEnumValue.Items.Add(opt);
            if (cbRuleEnumValue.Items.Count > 0)
                cbRuleEnumValue.SelectedIndex = 0;
            txtRuleValue.Visibility = Visibility.Collapsed;
            cbRuleEnumValue.Visibility = Visibility.Visible;
        }
        else if (cp.DataType == CustomPropertyDataType.Boolean)
        {
            cbRuleEnumValue.Items.Clear();
            // Boolean properties are matched against the lowercase strings "true" and "false".
            cbRuleEnumValue.Items.Add("true");
            cbRuleEnumValue.Items.Add("false");
            cbRuleEnumValue.SelectedIndex = 0;
            txtRuleValue.Visibility = Visibility.Collapsed;
            cbRuleEnumValue.Visibility = Visibility.Visible;
        }
        else
        {
            // Numeric properties only get a different placeholder; the entered text is not checked
            // to be a number.
            txtRuleValue.PlaceholderText = cp.DataType == CustomPropertyDataType.Numeric ? "e.g. 42" : "e.g. value";
            txtRuleValue.Visibility = Visibility.Visible;
            cbRuleEnumValue.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// The enum values themselves are added, so AddRule_Click stores their names via ToString.
    /// </summary>
    private void PopulateEnumValueBox(GroupRuleField field)
    {
        cbRuleEnumValue.Items.Clear();
        if (field == GroupRuleField.DeviceType)
        {
            foreach (NetworkDeviceType dt in Enum.GetValues<NetworkDeviceType>())
                cbRuleEnumValue.Items.Add(dt);
        }
        else if (field == GroupRuleField.Status)
        {
            foreach (NetworkDeviceStatus st in Enum.GetValues<NetworkDeviceStatus>())
                cbRuleEnumValue.Items.Add(st);
        }
        if (cbRuleEnumValue.Items.Count > 0)
            cbRuleEnumValue.SelectedIndex = 0;
    }

    private void AddRule_Click(object sender, RoutedEventArgs e)
    {
        if (cbRuleField.SelectedItem is not GroupRuleField field) return;
        if (cbRuleOperator.SelectedItem is not GroupRuleOperator op) return;

        bool isEnum = field == GroupRuleField.DeviceType || field == GroupRuleField.Status;
        bool isCustom = field == GroupRuleField.CustomProperty;
        string value;
        int? customPropId = null;
        string? customPropName = null;

        // The value comes from the enum picker for select-list, boolean and built-in enum fields,
        // and from the trimmed text box otherwise; an empty value adds no rule.
        if (isCustom)
        {
            if (cbCustomProperty.SelectedItem is not CustomPropertyDefinition cp) return;
            customPropId = cp.DBID;
            customPropName = cp.DisplayName;

            bool isSelectOrBool = cp.DataType == CustomPropertyDataType.SelectList || cp.DataType == CustomPropertyDataType.Boolean;
            if (isSelectOrBool)
            {
                if (cbRuleEnumValue.SelectedItem == null) return;
                value = cbRuleEnumValue.SelectedItem.ToString()!;
            }
            else
            {
                value = txtRuleValue.Text.Trim();
                if (string.IsNullOrEmpty(value)) return;
            }
        }
        else if (isEnum)
        {
            if (cbRuleEnumValue.SelectedItem == null) return;
            value = cbRuleEnumValue.SelectedItem.ToString()!;
        }
        else
        {
            value = txtRuleValue.Text.Trim();
            if (string.IsNullOrEmpty(value)) return;
        }

        // Negate is stored alongside the operator, so a rule carries both.
        var rule = new GroupRule
        {
            Field = field,
            Operator = op,
            Value = value,
            CustomPropertyId = customPropId,
            Negate = chkNegate.IsChecked == true
        };
        // The custom property name is passed for the list's display only; the rule itself keeps
        // just the id.
        _rules.Add(new RuleEntryViewModel(rule, customPropName));
        // Only the text box is cleared; field, operator and negate choices stay for the next rule.
        txtRuleValue.Text = string.Empty;
    }

    private void DeleteRule_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.Tag is RuleEntryViewModel entry)
            _rules.Remove(entry);
    }

    private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // With neither radio button checked the group is Manual.
        DeviceGroupType groupType = rbRuleBased.IsChecked == true ? DeviceGroupType.RuleBased
            : rbNetwork.IsChecked == true ? DeviceGroupType.Network
            : DeviceGroupType.Manual;

        string? networkAdapterName = null;
        // An adapter name is saved only for Network groups with a valid selection; every other
        // case stores null.
        if (groupType == DeviceGroupType.Network &&
            cmbRangeAdapter.SelectedIndex >= 0 &&
            cmbRangeAdapter.SelectedIndex < _adapterNetworks.Count)
        {
            // Stored and compared as the adapter name string
            // (NetworkInterface.Name).
            networkAdapterName = _adapterNetworks[cmbRangeAdapter.SelectedIndex].Adapter.Name;
        }

        // Blank DNS and SNMP boxes become null rather than empty strings, and new groups get DBID
        // 0.
        Result = new DeviceGroup
        {
            DBID = _existing?.DBID ?? 0,
            Name = txtName.Text.Trim(),
            Description = txtDescription.Text.Trim(),
            GroupType = groupType,
            NetworkAdapterName = networkAdapterName,
            DNSServer = string.IsNullOrWhiteSpace(txtDNSServer.Text) ? null : txtDNSServer.Text.Trim(),
            DNSDomain = string.IsNullOrWhiteSpace(txtDNSDomain.Text) ? null : txtDNSDomain.Text.Trim(),
            SnmpCommunity = string.IsNullOrWhiteSpace(txtSnmpCommunity.Text) ? null : txtSnmpCommunity.Text.Trim()
        };
        // Both lists are copied whatever group type was chosen.
        ResultRules = _rules.Select(vm => vm.Rule).ToList();
        ResultRanges = _ranges.Select(e => e.Range).ToList();
    }

    private static bool IsUsableIPv4Address(UnicastIPAddressInformation address)
    {
        return address.Address.AddressFamily == AddressFamily.InterNetwork
               && address.IPv4Mask != null
               && !IPAddress.Any.Equals(address.Address)
               && !IPAddress.None.Equals(address.Address);
    }
}
