/*
 * Tests custom property definitions and their per-device values, names kept apart per plugin, and
 * device list export to CSV and XLSX. Each test adds definitions through the statically imported
 * CustomPropertyManager and creates a device with DeviceListManager.AddDeviceOrUpdate. It then
 * writes values and reads them back, both from memory and after a reload from the database. The
 * export test opens the XLSX output with the Open XML SDK and compares cell texts.
 */
using System.Globalization;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using drarenix.PCList.Classes;
using drarenix.PCList.Plugins;
using PCList.PluginContract;
using Xunit;
using static drarenix.PCList.Classes.CustomPropertyManager;

namespace PCList.Tests.Core;

public sealed class CustomPropertyAndExportTests : CoreDatabase
{
    [Fact]
    public async Task Definitions_and_device_values_are_stored_edited_and_removed_together()
    {
        // A SelectList definition keeps its allowed options, which survive the reload checked
        // below.
        var site = new CustomPropertyDefinition { Name = "site", DisplayName = "Site", DataType = CustomPropertyDataType.SelectList };
        site.SetSelectOptions(["Berlin", "Paris"]);
        var rack = new CustomPropertyDefinition { Name = "rack", DisplayName = "Rack", DataType = CustomPropertyDataType.Numeric };
        AddDefinition(site);
        AddDefinition(rack);
        DeviceListManager.AddDeviceOrUpdate(Device("pc", "127.0.3.1"), out var pc);
        await SetValueAsync(pc.DBID, site.DBID, "Berlin");
        // A second write for the same device and definition replaces the first, so "Paris" is read
        // back, not "Berlin".
        await SetValueAsync(pc.DBID, site.DBID, "Paris");
        await SetValueAsync(pc.DBID, rack.DBID, "4");
        // A detached definition carrying rack's DBID renames it and sets SortOrder 1, so after
        // reloading the list reads Site, then Rack unit.
        UpdateDefinition(new CustomPropertyDefinition { DBID = rack.DBID, Name = "rack", DisplayName = "Rack unit", DataType = CustomPropertyDataType.Numeric, SortOrder = 1 });

        Assert.Equal("Paris", GetValueForDevice(pc.DBID, "site"));
        // Reloading both managers makes the following assertions read stored rows rather than the
        // objects set up above.
        LoadFromDB();
        DeviceListManager.LoadFromDB();
        Assert.Equal(["Site", "Rack unit"], Definitions.Select(d => d.DisplayName));
        Assert.Equal(["Berlin", "Paris"], Definitions[0].GetSelectOptions());
        Assert.Equal(new Dictionary<string, string> { ["site"] = "Paris", ["rack"] = "4" }, GetNamedValuesForDevice(pc.DBID));
        Assert.Equal("4", DeviceListManager.Devices.Single().GetCustomPropertyValue(rack.DBID));

        // Removing a definition also drops its device values, leaving only rack's key.
        RemoveDefinition(Definitions[0]);
        Assert.Equal([rack.DBID], GetValuesForDevice(pc.DBID).Keys);
    }

    [Fact]
    public async Task A_plugin_writes_and_reads_its_own_property_when_another_plugin_has_one_of_that_name()
    {
        // The hosts differ only in their last argument, "first" or "second"; the other
        // dependencies are null or do nothing.
        var first = new PluginHost(null!, null!, (_, _, _) => { }, () => { }, _ => { }, "first");
        var second = new PluginHost(null!, null!, (_, _, _) => { }, () => { }, _ => { }, "second");
        first.RegisterCustomProperty("serial", "Serial", CustomPropertyDataType.Text);
        second.RegisterCustomProperty("serial", "Serial", CustomPropertyDataType.Text);
        DeviceListManager.AddDeviceOrUpdate(Device("pc", "127.0.3.2"), out var pc);

        await second.SetCustomPropertyValueAsync(pc.DBID, "serial", "S-2");

        Assert.Equal("S-2", second.GetCustomPropertyValue(pc.DBID, "serial"));
        // Only the second host wrote "serial", so the first host's property of the same name stays
        // unset.
        Assert.Null(first.GetCustomPropertyValue(pc.DBID, "serial"));
    }

    [Fact]
    public async Task Devices_are_exported_as_CSV_and_XLSX_with_a_custom_property_column()
    {
        var culture = CultureInfo.CurrentCulture;
        // The invariant culture keeps exported text independent of the machine's culture; the
        // finally block restores it.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var site = new CustomPropertyDefinition { Name = "site", DisplayName = "Site", ShowInList = true };
            AddDefinition(site);
            // "note" has no ShowInList, and the expected header has no column for it, while Site
            // appears.
            AddDefinition(new CustomPropertyDefinition { Name = "note" });
            // The comma in the name and the quotes in the description exercise CSV quoting.
            DeviceListManager.AddDeviceOrUpdate(new NetworkDevice { Name = "pc, 1", IPAddress = "127.0.3.1", Description = "says \"hi\"" }, out var pc);
            await SetValueAsync(pc.DBID, site.DBID, "Berlin");
            // The device's cached custom values are refreshed so the exporter sees "Berlin".
            DeviceListManager.RefreshCustomPropertyValues(pc);

            // With these six flags the expected header lists Name, IP Address and Description
            // before the Site column.
            var columns = DeviceListExporter.CreateColumns([false, true, true, false, false, true]);
            var csv = new MemoryStream();
            await DeviceListExporter.WriteCsvAsync(csv, DeviceListManager.Devices, columns);
            var xlsx = new MemoryStream();
            await DeviceListExporter.WriteXlsxAsync(xlsx, DeviceListManager.Devices, columns);

            // The CSV starts with a UTF-8 byte order mark, quotes any field holding a comma or
            // quote, and doubles inner quotes. Empty entries are dropped so a trailing newline
            // adds no line.
            Assert.Equal(["\uFEFFName,IP Address,Description,Site", "\"pc, 1\",127.0.3.1,\"says \"\"hi\"\"\",Berlin"],
                Encoding.UTF8.GetString(csv.ToArray()).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            // A fresh stream over the bytes opens the package from position zero and read-only.
            using var document = SpreadsheetDocument.Open(new MemoryStream(xlsx.ToArray()), false);
            var workbook = document.WorkbookPart!;
            Assert.Equal("Devices", workbook.Workbook.Descendants<Sheet>().Single().Name!.Value);
            var rows = workbook.WorksheetParts.Single().Worksheet.Descendants<Row>()
                .Select(r => r.Elements<Cell>().Select(c => c.InnerText).ToArray());
            // InnerText gives the stored cell values, so quotes appear unescaped here.
            Assert.Equal([["Name", "IP Address", "Description", "Site"], ["pc, 1", "127.0.3.1", "says \"hi\"", "Berlin"]], rows);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
