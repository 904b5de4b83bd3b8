/*
 * Shows a device's information response in its own window, built entirely in code when the window
 * is constructed. The constructor walks the response fields in a fixed order, and each AddSection
 * or AddRow call appends one element to ContentPanel, so call order is display order. Raw values
 * first pass through small static formatters that turn them into display text. Rows whose text
 * ends up null or empty are skipped, but section headers are always added.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;

namespace PCList.Plugin.CherryST1506;

/// <summary>
/// Separates Fenster, das das GetDeviceInformation-Ergebnis strukturiert anzeigt.
/// </summary>
internal sealed partial class CherryDeviceInfoWindow : Window
{
    /// <summary>
    /// Everything is built here in one pass, and nothing refreshes afterwards, so showing a newer
    /// response needs a new window.
    /// </summary>
    public CherryDeviceInfoWindow(string deviceName, GetDeviceInformationResponse info)
    {
        InitializeComponent();

        this.Title = $"Cherry ST-1506 – {deviceName}";
        this.AppWindow.Resize(new SizeInt32(560, 720));

        AddSection("Identity");
        AddRow("Device Name",       info.DeviceName);
        AddRow("Product",           info.ProductShortName);
        AddRow("Vendor ID",         info.ProviderId);
        AddRow("Product Type",      Combine(info.ProductType, info.ProductTypeVersion));
        AddRow("Idle Screen Text",  info.IdleScreenMessage);

        AddSection("Firmware / Hardware");
        AddRow("Firmware Version",       info.FwVersion);
        AddRow("Firmware Group Version", info.FwGroupVersion);
        AddRow("Build Version",          info.BuildVersion);
        AddRow("Bootloader Version",     info.BootloaderVersion);
        AddRow("Hardware Version",       info.HwVersion);
        AddRow("Environment",            info.Environment);
        AddRow("Kiosk Mode",             FormatBool(info.KioskMode, "Yes", "No"));

        AddSection("Network");
        AddRow("Active Interface",      info.ActiveInterface);
        // NetworkMode wins whenever it is not null, even when it is empty, and then the row is
        // hidden. Only a null NetworkMode falls back to UseDhcp: true gives "DHCP", false gives
        // "Static", and null gives "", which hides the row.
        AddRow("Network Mode",          info.NetworkMode ?? FormatBool(info.UseDhcp, "DHCP", "Static"));
        AddRow("IP Address",            info.IpAddress);
        AddRow("Subnet Mask",           info.IpNetmask);
        AddRow("Gateway",               info.Gateway);
        AddRow("DNS 1",                 info.Dns1);
        AddRow("DNS 2",                 info.Dns2);
        AddRow("Ethernet MAC",          info.EthernetMacAddress);
        AddRow("USB MAC",               info.UsbMacAddress);
        AddRow("USB Host MAC",          info.UsbHostMacAddress);
        AddRow("NTP Sync Status",       info.NtpSyncStatus);
        AddRow("NTP Server",            info.NtpSyncServer);
        AddRow("SICCT Peer IP",         info.SicctPeerIp);

        AddSection("SMC-KT / Card");
        AddRow("Serial Number",         info.SmcktSerialNumber);
        AddRow("Product Type Version",  info.SmcktProductTypeVersion);
        AddRow("Personalization",       info.SmcktPersonalization);
        // Each expiry value goes through FormatDate, so an unexpected format is still shown as
        // received.
        AddRow("Expiry Date AUT",       FormatDate(info.SmcktExpirationDateAUT));
        AddRow("Expiry Date AUT2",      FormatDate(info.SmcktExpirationDateAUT2));
        AddRow("Expiry Date AUTD",      FormatDate(info.SmcktExpirationDateAUTD));
    }

    /// <summary>
    /// The header is added even if every row under it is later skipped, which can leave a title
    /// with nothing beneath it.
    /// </summary>
    private void AddSection(string title)
    {
        var header = new TextBlock
        {
            Text         = title,
            FontWeight   = FontWeights.SemiBold,
            FontSize     = 14,
            Margin       = new Thickness(0, 16, 0, 4),
        };
        ContentPanel.Children.Add(header);
    }

    /// <summary>
    /// The label column has a fixed width of 200 and the value column takes the remaining width.
    /// Long values wrap there instead of widening the window.
    /// </summary>
    private void AddRow(string label, string value)
    {
        // Leere Werte gar nicht erst anzeigen – hält das Fenster übersichtlich.
        if (string.IsNullOrEmpty(value)) return;

        var grid = new Grid { ColumnSpacing = 12, Margin = new Thickness(0, 2, 0, 2) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var labelBlock = new TextBlock { Text = label, Opacity = 0.7 };
        Grid.SetColumn(labelBlock, 0);

        var valueBlock = new TextBlock { Text = value, TextWrapping = TextWrapping.Wrap };
        Grid.SetColumn(valueBlock, 1);

        grid.Children.Add(labelBlock);
        grid.Children.Add(valueBlock);
        ContentPanel.Children.Add(grid);
    }

    /// <summary>
    /// For example, "X" and "2" give "X 2", while "" and "2" give "2". If both are null, b (null)
    /// is returned and AddRow hides the row.
    /// </summary>
    private static string Combine(string a, string b)
        => string.IsNullOrEmpty(a) ? b
         : string.IsNullOrEmpty(b) ? a
         : $"{a} {b}";

    /// <summary>
    /// Returning "" for null hides the row through AddRow.
    /// </summary>
    private static string FormatBool(bool? value, string trueText = "Yes", string falseText = "No")
        => value is null ? "" : (value == true ? trueText : falseText);

    private static string FormatDate(string yyyymmdd)
    {
        // A value that is null, empty or not exactly eight characters long is returned unchanged.
        if (string.IsNullOrEmpty(yyyymmdd) || yyyymmdd.Length != 8) return yyyymmdd;
        // An eight-digit year-month-day string is reordered to day.month.year with dots. If
        // parsing fails, the input comes back as it was.
        return DateTime.TryParseExact(yyyymmdd, "yyyyMMdd", null,
            System.Globalization.DateTimeStyles.None, out var dt)
            ? dt.ToString("dd.MM.yyyy")
            : yyyymmdd;
    }
}
