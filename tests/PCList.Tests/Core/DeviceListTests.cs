using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using Xunit;
using static drarenix.PCList.Classes.DeviceListManager;

namespace PCList.Tests.Core;

public sealed class DeviceListTests : CoreDatabase
{
    private static NetworkDevice Stored(int id) => DBConn.CreateNew().KnownDevices.Single(d => d.DBID == id);

    [Fact]
    public void Devices_are_added_re_detected_by_MAC_with_user_fields_kept_updated_and_removed()
    {
        Assert.Equal(AddDeviceResult.Success, AddDeviceOrUpdate(Device("127.0.1.5", "127.0.1.5", "AA:00:00:00:00:01"), out var pc1));
        var firstSeen = pc1.FirstSeen;
        pc1.Description = "reception desk";
        UpdateDevice(pc1);
        Assert.Equal(AddDeviceResult.Success, AddDeviceOrUpdate(Device("Brother", "127.0.1.9")));

        // A scan finds pc1's MAC at the address of the MAC-less entry: one device remains, with its name.
        var scanned = Device("127.0.1.9", "127.0.1.9", "AA:00:00:00:00:01");
        Assert.Equal(AddDeviceResult.Updated, AddDeviceOrUpdate(scanned, out var live));

        Assert.Same(pc1, live);
        Assert.Same(pc1, Assert.Single(Devices));
        var row = Stored(pc1.DBID);
        Assert.Equal(("Brother", "127.0.1.9", "reception desk", firstSeen), (row.Name, row.IPAddress, row.Description, row.FirstSeen));
        Assert.Equal(1, DBConn.CreateNew().KnownDevices.Count());
        Assert.StartsWith("Re-detected via network scan", DeviceEventLog.GetEntries(pc1.DBID)[0].Message);
        // A later scan's address-derived name does not replace it.
        AddDeviceOrUpdate(scanned);
        Assert.Equal("Brother", Stored(pc1.DBID).Name);

        RemoveDevice(pc1);
        Assert.Empty(Devices);
        Assert.Equal(0, DBConn.CreateNew().KnownDevices.Count());
    }

    [Fact]
    public async Task The_trial_limit_refuses_a_sixth_new_device_while_known_ones_still_update()
    {
        // The licence as the program refreshes it: no key is stored, so the limit holds.
        await PortableLicenseManager.InitializeAsync();
        await LicenseState.RefreshAsync();
        Assert.True(LicenseState.IsDeviceLimitActive);
        for (int i = 1; i <= 5; i++)
            Assert.Equal(AddDeviceResult.Success, AddDeviceOrUpdate(Device("d" + i, "127.0.2." + i)));

        var sixth = Device("d6", "127.0.2.6");
        Assert.Equal(AddDeviceResult.TrialLimitReached, AddDeviceOrUpdate(sixth, out var live));
        Assert.Same(sixth, live);
        Assert.Equal(5, DBConn.CreateNew().KnownDevices.Count());

        // The scanner still enriches the refused, unsaved device: no stored MAC-less device takes it.
        await UpdateDeviceAsync(new NetworkDevice { DBID = live.DBID, Name = "d6", IPAddress = "127.0.2.6" });
        Assert.Equal(Enumerable.Range(1, 5).Select(i => "127.0.2." + i), Devices.Select(d => d.IPAddress));

        Assert.Equal(AddDeviceResult.Updated, AddDeviceOrUpdate(Device("renamed", "127.0.2.1")));
        Assert.Equal("renamed", Stored(Devices[0].DBID).Name);
    }
}
