/*
 * Tests DeviceGroupManager, imported statically: groups with their memberships, network ranges and
 * rules, rule evaluation against one device, and the DNS and SNMP settings a device gets from its
 * group. The first test edits one group through its whole life and checks that removing it leaves
 * no rows behind. The second test replaces the group's rules again and again through a local
 * helper, evaluating each set against the same device.
 */
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using Xunit;
using static drarenix.PCList.Classes.DeviceGroupManager;

namespace PCList.Tests.Core;

public sealed class GroupTests : CoreDatabase
{
    [Fact]
    public void Groups_are_added_edited_and_removed_with_their_members_and_network_ranges()
    {
        var group = new DeviceGroup { Name = "Office" };
        AddGroup(group);
        DeviceListManager.AddDeviceOrUpdate(Device("pc", "127.0.3.1"), out var pc);
        AddDeviceToGroup(pc.DBID, group.DBID);
        // Adding the same membership twice still leaves one member.
        AddDeviceToGroup(pc.DBID, group.DBID);
        Assert.Equal([pc.DBID], GetDeviceIds(group.DBID));

        // The edit dialog hands back a detached copy; the listed group takes its values.
        UpdateGroup(new DeviceGroup { DBID = group.DBID, Name = "Lab", GroupType = DeviceGroupType.Network, DNSDomain = "lab.example" });
        // This range is replaced by the next SetNetworkRanges call, so only one range remains.
        SetNetworkRanges(group.DBID, [new GroupNetworkRange { StartIP = "127.0.3.1", EndIP = "127.0.3.9" }]);
        // The range an adapter's address and mask give, as the edit dialog fills it in.
        var (address, mask) = (System.Net.IPAddress.Parse("127.0.3.77"), System.Net.IPAddress.Parse("255.255.255.0"));
        Assert.Equal(24, SubnetMath.MaskToPrefixLength(mask));
        SetNetworkRanges(group.DBID, [new GroupNetworkRange
            { StartIP = SubnetMath.GetRangeStart(address, mask).ToString(), EndIP = SubnetMath.GetRangeEnd(address, mask).ToString() }]);
        // The listed group object took the detached copy's values in place.
        Assert.Equal(("Lab", DeviceGroupType.Network), (group.Name, group.GroupType));
        Assert.Equal(("127.0.3.1", "127.0.3.254"), GetNetworkRanges(group.DBID).Select(r => (r.StartIP, r.EndIP)).Single());

        LoadFromDB();
        var loaded = Assert.Single(Groups);
        Assert.Equal((group.DBID, "Lab", "lab.example"), (loaded.DBID, loaded.Name, loaded.DNSDomain));
        RemoveDeviceFromGroup(pc.DBID, group.DBID);
        Assert.False(IsDeviceInGroup(pc.DBID, group.DBID));

        // A member and a rule are added again so the removal below is shown to delete memberships,
        // rules and ranges together.
        AddDeviceToGroup(pc.DBID, group.DBID);
        SetRules(group.DBID, [new GroupRule { Field = GroupRuleField.Name, Value = "pc" }]);
        RemoveGroup(loaded);
        Assert.Empty(Groups);
        using var db = DBConn.CreateNew();
        Assert.Equal(0, db.Groups.Count() + db.GroupMemberships.Count() + db.GroupRules.Count() + db.NetworkRanges.Count());
    }

    [Fact]
    public async Task Rules_match_by_each_operator_negate_subnet_and_custom_property_and_give_the_group_settings()
    {
        var site = new CustomPropertyDefinition { Name = "site" };
        CustomPropertyManager.AddDefinition(site);
        DeviceListManager.AddDeviceOrUpdate(new NetworkDevice
            { Name = "Printer-1", IPAddress = "127.0.3.7", Manufacturer = "HP", DeviceType = NetworkDeviceType.Printer }, out var dev);
        await CustomPropertyManager.SetValueAsync(dev.DBID, site.DBID, "Berlin");
        DeviceListManager.RefreshCustomPropertyValues(dev);
        // The group carries the DNS and SNMP settings that the lookups at the end read back.
        var group = new DeviceGroup
            { Name = "Printers", GroupType = DeviceGroupType.RuleBased, DNSDomain = "print.example", DNSServer = "127.0.0.53", SnmpCommunity = "printers" };
        AddGroup(group);

        // Each call replaces the group's rules and evaluates them against the same device; with no
        // rules the result is false.
        bool Matches(params GroupRule[] rules)
        {
            SetRules(group.DBID, rules);
            return EvaluateRules(dev, group.DBID);
        }
        // Only a CustomProperty rule gets the site definition's id.
        GroupRule Rule(GroupRuleField field, GroupRuleOperator op, string value, bool negate = false) =>
            new() { Field = field, Operator = op, Value = value, Negate = negate, CustomPropertyId = field == GroupRuleField.CustomProperty ? site.DBID : null };

        Assert.False(Matches());
        // Contains ignores case: "printer" matches "Printer-1", as "hp" matches "HP" below.
        Assert.True(Matches(Rule(GroupRuleField.Name, GroupRuleOperator.Contains, "printer")));
        Assert.False(Matches(Rule(GroupRuleField.Name, GroupRuleOperator.NotContains, "printer")));
        Assert.True(Matches(Rule(GroupRuleField.Manufacturer, GroupRuleOperator.Equals, "hp")));
        Assert.False(Matches(Rule(GroupRuleField.Manufacturer, GroupRuleOperator.NotEquals, "hp")));
        Assert.True(Matches(Rule(GroupRuleField.IPAddress, GroupRuleOperator.StartsWith, "127.0.3.")));
        Assert.True(Matches(Rule(GroupRuleField.IPAddress, GroupRuleOperator.InSubnet, "127.0.3.0/24")));
        Assert.False(Matches(Rule(GroupRuleField.IPAddress, GroupRuleOperator.InSubnet, "127.0.4.0/24")));
        // Negate inverts a rule that matches on its own, giving false.
        Assert.False(Matches(Rule(GroupRuleField.Name, GroupRuleOperator.Contains, "printer", negate: true)));
        // All rules must match. Here the device type is Printer and its status is not "Online", so
        // both hold.
        Assert.True(Matches(Rule(GroupRuleField.DeviceType, GroupRuleOperator.Equals, "Printer"),
            Rule(GroupRuleField.Status, GroupRuleOperator.NotEquals, "Online")));
        // The custom property rule matches but the name does not start with "scanner", so the set
        // fails; alone it matches.
        Assert.False(Matches(Rule(GroupRuleField.CustomProperty, GroupRuleOperator.Equals, "berlin"),
            Rule(GroupRuleField.Name, GroupRuleOperator.StartsWith, "scanner")));
        Assert.True(Matches(Rule(GroupRuleField.CustomProperty, GroupRuleOperator.Equals, "berlin")));

        // With the group's rules matching the device, the device gets the group's DNS domain, DNS
        // server and SNMP community.
        Assert.Equal("print.example", GetDNSDomainForDevice(dev.DBID));
        Assert.Equal("127.0.0.53", GetDNSServerForDevice(dev.DBID));
        Assert.Equal("printers", GetSnmpCommunityForDevice(dev));
        // A device's own community override takes precedence over the group's.
        dev.SnmpCommunityOverride = "own";
        Assert.Equal("own", GetSnmpCommunityForDevice(dev));
    }
}
