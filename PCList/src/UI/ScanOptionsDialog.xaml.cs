/*
 * Collects the settings for a network scan. On creation it lists every up, non-loopback,
 * non-tunnel IPv4 address as an adapter entry, and every manual device group. Choosing an adapter
 * fills the start and end IP boxes with the first and last host addresses of its subnet. Pressing
 * the primary button checks the inputs. If any check fails, the dialog stays open; otherwise the
 * choices are packed into Result, which stays null until that happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices.WindowsRuntime;
using drarenix.PCList.Classes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace drarenix.PCList.UI;

public sealed partial class ScanOptionsDialog : ContentDialog
{
    public ScanOptions? Result { get; private set; }

    /// <summary>
    /// Kept in the same order as cmbAdapter.Items, so a combo box index is also an index into this
    /// list.
    /// </summary>
    private readonly List<AdapterNetwork> _adapterNetworks = [];
    private readonly int? _defaultGroupId;

    public ScanOptionsDialog(int? defaultGroupId = null)
    {
        _defaultGroupId = defaultGroupId;
        InitializeComponent();
        LoadAdapters();
        LoadGroups();
    }

    private void LoadGroups()
    {
        cmbGroup.Items.Clear();
        string? toSelect = null;

        // Only manual groups are offered. If several share the default id, the last one listed is
        // selected.
        foreach (var group in DeviceGroupManager.Groups.Where(g =>
                     g.GroupType == DeviceGroupType.Manual))
        {
            cmbGroup.Items.Add(group.Name);
            if (group.DBID == _defaultGroupId)
                toSelect = group.Name;
        }

        if (toSelect != null)
            cmbGroup.SelectedItem = toSelect;
    }

    private void LoadAdapters()
    {
        _adapterNetworks.Clear();

        foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (adapter.OperationalStatus != OperationalStatus.Up)
                continue;
            if (adapter.NetworkInterfaceType is NetworkInterfaceType.Loopback
                or NetworkInterfaceType.Tunnel)
                continue;

            foreach (var addr in adapter.GetIPProperties().UnicastAddresses
                         .Where(IsUsableIPv4Address))
            {
                // An adapter with several IPv4 addresses gives one entry per address, and each
                // appears as its own combo box item.
                _adapterNetworks.Add(new AdapterNetwork(adapter, addr));
            }
        }

        cmbAdapter.Items.Clear();
        foreach (var entry in _adapterNetworks)
            cmbAdapter.Items.Add(entry.ToString());

        if (cmbAdapter.Items.Count > 0)
            cmbAdapter.SelectedIndex = 0;
    }

    private void ChkSnmp_CheckedChanged(object sender, RoutedEventArgs e)
    {
        txtSnmpCommunity.IsEnabled = chkSnmp.IsChecked ?? false;
    }

    private void cmbAdapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbAdapter.SelectedIndex < 0 || cmbAdapter.SelectedIndex >= _adapterNetworks.Count)
            return;
        var (_, addr) = _adapterNetworks[cmbAdapter.SelectedIndex];

        var ip = addr.Address.GetAddressBytes();
        var mask = addr.IPv4Mask.GetAddressBytes();
        var network = new byte[4];
        var broadcast = new byte[4];

        for (var i = 0; i < 4; i++)
        {
            network[i] = (byte)(ip[i] & mask[i]);
            broadcast[i] = (byte)(ip[i] & mask[i] | ~mask[i]);
        }

        IncrementIP(network);
        DecrementIP(broadcast);

        txtStartIP.Text = new IPAddress(network).ToString();
        txtEndIP.Text = new IPAddress(broadcast).ToString();
    }

    private void OnPrimaryButtonClick(ContentDialog sender,
        ContentDialogButtonClickEventArgs args)
    {
        // Setting args.Cancel keeps the dialog open and leaves Result as it was.
        if (cmbAdapter.SelectedIndex < 0 ||
            cmbAdapter.SelectedIndex >= _adapterNetworks.Count)
        {
            args.Cancel = true;
            return;
        }

        if (!IPAddress.TryParse(txtStartIP.Text, out var startIp) ||
            !IPAddress.TryParse(txtEndIP.Text, out var endIp))
        {
            args.Cancel = true;
            return;
        }

        var ping = chkPing.IsChecked ?? false;
        var tcp = chkTCP.IsChecked ?? false;
        // Ping or TCP must be chosen. ARP, Nbstat and Http can only be added on top of them.
        if (!ping && !tcp)
        {
            args.Cancel = true;
            return;
        }

        var snmp = chkSnmp.IsChecked ?? false;
        var community = txtSnmpCommunity.Text.Trim();
        if (snmp && string.IsNullOrWhiteSpace(community))
        {
            args.Cancel = true;
            return;
        }

        ScanMethod method = default;
        if (ping) method |= ScanMethod.Ping;
        if (tcp) method |= ScanMethod.TCP;
        if (chkArp.IsChecked ?? false) method |= ScanMethod.ARP;
        if (chkNbstat.IsChecked ?? false) method |= ScanMethod.Nbstat;
        if (chkHttp.IsChecked ?? false) method |= ScanMethod.Http;
        if (snmp) method |= ScanMethod.Snmp;

        // The community string is kept only when SNMP is on. The group name comes from the combo
        // box text, so a typed name not in the list is passed through; a blank name becomes null.
        Result = new ScanOptions
        {
            NetworkAdapter = _adapterNetworks[cmbAdapter.SelectedIndex].Adapter,
            StartAddress = startIp,
            EndAddress = endIp,
            Method = method,
            SnmpCommunity = snmp ? community : null,
            TargetGroupName = string.IsNullOrWhiteSpace(cmbGroup.Text)
                ? null : cmbGroup.Text.Trim(),
        };
    }

    private static void IncrementIP(byte[] bytes)
    {
        for (var i = bytes.Length - 1; i >= 0; i--)
            if (++bytes[i] != 0) break;
    }

    private static void DecrementIP(byte[] bytes)
    {
        for (var i = bytes.Length - 1; i >= 0; i--)
            if (bytes[i]-- != 0) break;
    }

    private static bool IsUsableIPv4Address(UnicastIPAddressInformation address)
    {
        return address.Address.AddressFamily == AddressFamily.InterNetwork &&
               address.IPv4Mask != null &&
               !IPAddress.Any.Equals(address.Address) &&
               !IPAddress.None.Equals(address.Address);
    }

    private static int MaskToPrefixLength(IPAddress mask)
    {
        return mask.GetAddressBytes().Sum(b =>
        {
            var n = 0;
            for (var i = 7; i >= 0; i--)
            {
                if ((b & (1 << i)) == 0) break;
                n++;
            }

            return n;
        });
    }

    private sealed record AdapterNetwork(NetworkInterface Adapter, UnicastIPAddressInformation Address)
    {
        public override string ToString() =>
            $"{Adapter.Name}  ({Address.Address}/{MaskToPrefixLength(Address.IPv4Mask)})";
    }
}
