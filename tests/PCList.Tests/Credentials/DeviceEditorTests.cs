/*
 * Fills EditDeviceViewModel the way the dialog's fields do, calls TrySave, then hands the editor
 * to EditDeviceDialog.SaveAsync, and checks the stored row and the custom values read back through
 * CustomPropertyManager. InitializeAsync adds two property definitions before each test: a
 * user-defined text field and a boolean owned by a plugin id. Every editor built after that gets
 * one field for each. Stored reads through a new DBConn rather than the managers' lists, so the
 * assertions check what was written.
 */
using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using drarenix.PCList.UI;
using drarenix.PCList.ViewModels;
using PCList.PluginContract;
using PCList.Tests.Core;
using Xunit;
using static drarenix.PCList.Classes.DeviceListManager;

namespace PCList.Tests.CredentialsAndDevices;

/// <summary>
/// The device editor as it runs: EditDeviceViewModel filled as the dialog's fields are, then
/// stored by the dialog's save (DeviceListManager, CustomPropertyManager).
/// </summary>
public sealed class DeviceEditorTests : CoreDatabase
{
    /// <summary>
    /// Set by InitializeAsync, hence null-forgiving here; their DBID is what the editor's fields
    /// and the stored values are keyed by.
    /// </summary>
    private CustomPropertyDefinition _room = null!, _managed = null!;

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        _room = new CustomPropertyDefinition { Name = "room", DisplayName = "Room" };
        // The plugin-owned definition is what makes the second property group, named by its
        // PluginId, appear in the first test.
        _managed = new CustomPropertyDefinition { Name = "managed", DisplayName = "Managed", DataType = CustomPropertyDataType.Boolean, PluginId = "com.example.plugin" };
        CustomPropertyManager.AddDefinition(_room);
        CustomPropertyManager.AddDefinition(_managed);
    }

    /// <summary>
    /// Finds the editor's field for a definition by its DBID; Single fails the test if there is no
    /// such field or more than one.
    /// </summary>
    private static CustomPropertyFieldViewModel Field(EditDeviceViewModel editor, CustomPropertyDefinition def)
        => editor.CustomPropertyFields.Single(f => f.PropertyId == def.DBID);

    /// <summary>
    /// A newly created DBConn each call, so the row comes from storage and not from objects the
    /// managers keep in memory.
    /// </summary>
    private static NetworkDevice Stored(int id) => DBConn.CreateNew().KnownDevices.Single(d => d.DBID == id);

    [Fact]
    public async Task A_device_is_added_with_its_custom_values()
    {
        // The name has surrounding spaces and the SNMP override is only whitespace; the assertions
        // expect "printer" and null. CheckPing plus CheckSNMP become the flags Ping | SNMP, and
        // ToolWeb becomes WebInterface.
        var editor = new EditDeviceViewModel { Name = " printer ", IPAddress = "127.0.3.1", CheckPing = true, CheckSNMP = true, ToolWeb = true, SnmpCommunityOverride = " " };
        // User-defined fields come first, then one group per plugin.
        Assert.Equal(["Custom", "com.example.plugin"], editor.PropertyGroups.Select(g => g.DisplayName));
        Field(editor, _room).Value = "B12";
        // Boolean fields are set through BoolValue; a true is stored as the string "true".
        Field(editor, _managed).BoolValue = true;
        Assert.True(editor.TrySave());

        // An empty list of existing devices makes this an add, so the result is Success; passing
        // the device, as below, gives Updated.
        Assert.Equal(AddDeviceResult.Success, await EditDeviceDialog.SaveAsync(editor, []));
        var device = Assert.Single(Devices);
        var row = Stored(device.DBID);
        Assert.Equal(("printer", NetworkDeviceAliveCheck.Ping | NetworkDeviceAliveCheck.SNMP, DeviceAccessTools.WebInterface, null),
            (row.Name, row.AliveCheckMethod, row.AccessTools, row.SnmpCommunityOverride));
        Assert.Equal(new Dictionary<int, string> { [_room.DBID] = "B12", [_managed.DBID] = "true" }, CustomPropertyManager.GetValuesForDevice(device.DBID));
    }

    [Fact]
    public async Task A_scanned_device_is_edited_and_shows_the_scan_in_its_log()
    {
        // Added as if found by a scan, with name and IP both the address; the out parameter is the
        // stored device with its DBID.
        AddDeviceOrUpdate(Device("127.0.3.2", "127.0.3.2", "AA:00:00:00:03:02"), out var device);
        await CustomPropertyManager.SetValueAsync(device.DBID, _room.DBID, "A1");

        var editor = new EditDeviceViewModel(device);
        // The log is kept in memory by device id, so the newest entry is this test's.
        Assert.Equal("Discovered via network scan (IP 127.0.3.2)", editor.LogEntries[0].Message);
        Assert.Equal("A1", Field(editor, _room).Value);
        editor.Name = "nas";
        editor.DeviceType = NetworkDeviceType.Storage;
        Field(editor, _room).Value = "A2";
        Assert.True(editor.TrySave());
        // The MAC address is never touched by the editor and is checked to survive the update.
        Assert.Equal(AddDeviceResult.Updated, await EditDeviceDialog.SaveAsync(editor, [device]));

        var row = Stored(device.DBID);
        Assert.Equal(("nas", NetworkDeviceType.Storage, "AA:00:00:00:03:02"), (row.Name, row.DeviceType, row.MACAddress));
        Assert.Equal("A2", CustomPropertyManager.GetValuesForDevice(device.DBID)[_room.DBID]);
    }

    [Fact]
    public async Task A_batch_edit_writes_only_the_fields_changed()
    {
        var devices = new List<NetworkDevice>();
        // Two devices with different manufacturers and per-device room values, so the checks can
        // tell fields kept per device from fields the batch wrote to all.
        foreach (var (ip, vendor) in new[] { ("127.0.3.3", "Acme"), ("127.0.3.4", "Initech") })
        {
            AddDeviceOrUpdate(new NetworkDevice { Name = ip, IPAddress = ip, Manufacturer = vendor, AliveCheckMethod = NetworkDeviceAliveCheck.ARP, AccessTools = DeviceAccessTools.SSH }, out var d, "manual");
            await CustomPropertyManager.SetValueAsync(d.DBID, _room.DBID, "old " + vendor);
            devices.Add(d);
        }

        // The list constructor makes a batch editor; only Description, ToolRDP and the managed
        // flag are changed.
        var editor = new EditDeviceViewModel(devices) { Description = "rack 2", ToolRDP = true };
        Field(editor, _managed).BoolValue = false;
        Assert.True(editor.TrySave());
        await EditDeviceDialog.SaveAsync(editor, devices);

        foreach (var d in devices)
        {
            var row = Stored(d.DBID);
            // AccessTools ends as RDP alone, replacing SSH, so the tools are written as one set;
            // Name keeps the IP each device was added with.
            Assert.Equal(("rack 2", DeviceAccessTools.RDP, d.IPAddress), (row.Description, row.AccessTools, row.Name));
            Assert.Equal(NetworkDeviceAliveCheck.ARP, row.AliveCheckMethod);
            // The room value stays per device, while managed=false is written to both: a false set
            // in a batch counts as a change.
            Assert.Equal(new Dictionary<int, string> { [_room.DBID] = "old " + row.Manufacturer, [_managed.DBID] = "false" },
                CustomPropertyManager.GetValuesForDevice(d.DBID));
        }
        Assert.Equal(["Acme", "Initech"], devices.Select(d => Stored(d.DBID).Manufacturer));
    }

    [Fact]
    public async Task Adding_past_the_device_limit_stores_neither_device_nor_values()
    {
        // Fills the store to exactly TrialDeviceLimit manual devices, so the next add goes past
        // it.
        for (int i = 1; i <= LicenseState.TrialDeviceLimit; i++)
            AddDeviceOrUpdate(Device("d" + i, "127.0.4." + i), "manual");
        var editor = new EditDeviceViewModel { Name = "sixth", IPAddress = "127.0.4.6" };
        Field(editor, _room).Value = "C3";
        Assert.True(editor.TrySave());

        Assert.Equal(AddDeviceResult.TrialLimitReached, await EditDeviceDialog.SaveAsync(editor, []));
        Assert.Equal(LicenseState.TrialDeviceLimit, DBConn.CreateNew().KnownDevices.Count());
        // No value rows at all: the room value C3 was not stored for the refused device.
        Assert.Equal(0, DBConn.CreateNew().CustomPropertyValues.Count());
    }

    [Fact]
    public void A_single_device_without_a_name_is_not_saved()
    {
        // Only an IP and no name: TrySave refuses and leaves PendingPropertySave null, so the
        // dialog's save has nothing to write.
        var editor = new EditDeviceViewModel { IPAddress = "127.0.3.9" };
        Assert.False(editor.TrySave());
        Assert.Null(editor.PendingPropertySave);
    }
}
