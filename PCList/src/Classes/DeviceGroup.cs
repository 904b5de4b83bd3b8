using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using drarenix.PCList.Database;
using drarenix.Tools;

namespace drarenix.PCList.Classes
{
    public partial class DeviceGroup : ObservableObject
    {
        [ObservableProperty]
        [property: Key]
        private int dBID;

        [ObservableProperty]
        private string name = string.Empty;

        [ObservableProperty]
        private string description = string.Empty;

        [ObservableProperty]
        private DeviceGroupType groupType = DeviceGroupType.Manual;

        [ObservableProperty]
        private string? networkAdapterName;

        /// <summary>
        /// Per-group DNS server.
        /// </summary>
        [ObservableProperty]
        private string? dNSServer;

        /// <summary>
        /// Per-group DNS domain suffix.
        /// </summary>
        [ObservableProperty]
        private string? dNSDomain;

        /// <summary>
        /// Per-group SNMP community.
        /// </summary>
        [ObservableProperty]
        private string? snmpCommunity;
    }

    public class DeviceGroupMembership
    {
        public int GroupID { get; set; }
        public int DeviceID { get; set; }
    }

    public static class DeviceGroupManager
    {
        // All known groups.
        public static ObservableCollection<DeviceGroup> Groups { get; } = [];

        // Cached rules keyed by GroupId, refreshed on SetRules.
        private static readonly Dictionary<int, List<GroupRule>> _rulesCache = [];

        private static readonly EntityListManager<DeviceGroup> _store =
            new(Groups, conn => conn.Groups);

        /// <summary>
        /// Loads all groups from the DB, ordered by name.
        /// </summary>
        public static void LoadFromDB()
        {
            if (!drarenix.PCList.Database.DBConn.Initialized)
            {
                Logger.Log("DeviceGroupManager.LoadFromDB skipped: database not initialized", LogLevel.Warning);
                return;
            }

            _rulesCache.Clear();
            _store.LoadFromDB(q => q.OrderBy(g => g.Name));
        }

        // Group CRUD
        /// <summary>
        /// Create group in DB and list.
        /// </summary>
        public static void AddGroup(DeviceGroup group) => _store.Add(group);

        /// <summary>
        /// Updates go through the instance held in Groups so bound views see the change; a group
        /// whose DBID is not in Groups is ignored and nothing is written.
        /// </summary>
        public static void UpdateGroup(DeviceGroup group)
        {
            // Find the actual tracked instance in our observable list
            var tracked = Groups.FirstOrDefault(g => g.DBID == group.DBID);
            if (tracked is null) return;

            // If passed instance IS the tracked one, there is nothing to copy.
            // If it's a different instance, copy everything explicitly.
            if (tracked != group)
            {
                // Every persisted field must be copied here; a property added to DeviceGroup but
                // not copied is silently dropped when a detached copy is passed in.
                tracked.Name = group.Name;
                tracked.Description = group.Description;
                tracked.GroupType = group.GroupType;
                tracked.NetworkAdapterName = group.NetworkAdapterName;
                tracked.DNSServer = group.DNSServer;
                tracked.DNSDomain = group.DNSDomain;
                tracked.SnmpCommunity = group.SnmpCommunity;
            }

            // Persist to DB
            _store.Update(tracked);
        }

        /// <summary>
        /// Memberships and rules are removed on the same context as the group and saved together,
        /// so no rows remain that point at the deleted group. Network ranges are not touched here.
        /// </summary>
        public static void RemoveGroup(DeviceGroup group)
        {
            // Delete memberships and rules of the group, then the group itself.
            using var conn = DBConn.CreateNew();

            var memberships = conn.GroupMemberships.Where(m => m.GroupID == group.DBID).ToList();
            conn.GroupMemberships.RemoveRange(memberships);

            var rules = conn.GroupRules.Where(r => r.GroupId == group.DBID).ToList();
            conn.GroupRules.RemoveRange(rules);

            conn.Groups.Remove(group);
            conn.SaveChanges();

            // The in-memory list and rule cache change only after SaveChanges returns; if the save
            // throws, both stay as they were.
            Groups.Remove(group);
            _rulesCache.Remove(group.DBID);
        }

        // Membership
        public static void AddDeviceToGroup(int deviceId, int groupId)
        {
            using var conn = DBConn.CreateNew();
            // Checks before inserting so that calling this twice for the same pair leaves a single
            // membership row.
            if (!conn.GroupMemberships.Any(m => m.GroupID == groupId && m.DeviceID == deviceId))
            {
                conn.GroupMemberships.Add(new DeviceGroupMembership
                { GroupID = groupId, DeviceID = deviceId });
                conn.SaveChanges();
            }
        }

        public static void RemoveDeviceFromGroup(int deviceId, int groupId)
        {
            using var conn = DBConn.CreateNew();
            var row = conn.GroupMemberships
                .FirstOrDefault(m => m.GroupID == groupId && m.DeviceID == deviceId);

            // Removing a membership that does not exist does nothing.
            if (row is not null)
            {
                conn.GroupMemberships.Remove(row);
                conn.SaveChanges();
            }
        }

        public static bool IsDeviceInGroup(int deviceId, int groupId)
        {
            using var conn = DBConn.CreateNew();
            return conn.GroupMemberships
                .Any(m => m.GroupID == groupId && m.DeviceID == deviceId);
        }

        public static HashSet<int> GetDeviceIds(int groupId)
        {
            using var conn = DBConn.CreateNew();
            return conn.GroupMemberships
                .Where(m => m.GroupID == groupId)
                .Select(m => m.DeviceID)
                .ToHashSet();
        }

        /// <summary>
        /// Members of a group: its explicit members and, for a rule-based group, the devices its
        /// rules match, for a network group the devices in its address ranges.
        /// </summary>
        public static Func<NetworkDevice, bool> GetMemberFilter(int groupId)
        {
            HashSet<int> members = GetDeviceIds(groupId);
            switch (Groups.FirstOrDefault(g => g.DBID == groupId)?.GroupType)
            {
                case DeviceGroupType.RuleBased:
                    return d => members.Contains(d.DBID) || EvaluateRules(d, groupId);
                case DeviceGroupType.Network:
                    var ranges = GetNetworkRanges(groupId)
                        .Select(r => (Start: ToNumber(r.StartIP), End: ToNumber(r.EndIP)))
                        .ToList();
                    return d => members.Contains(d.DBID)
                        || ToNumber(d.IPAddress) is uint ip && ranges.Any(r => r.Start <= ip && ip <= r.End);
                default:
                    return d => members.Contains(d.DBID);
            }
        }

        private static uint? ToNumber(string? address) =>
            System.Net.IPAddress.TryParse(address, out var ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                ? SubnetMath.ToUInt32(ip)
                : null;

        /// <summary>
        /// Returns the DNS domain suffix to use for a device.
        /// Checks explicit and rule-based groups in group order.
        /// Returns null if no group with a DNS domain is found.
        /// </summary>
        public static string? GetDNSDomainForDevice(int deviceId)
        {
            return GetGroupFieldForDevice(deviceId, g => g.DNSDomain);
        }

        public static string? GetSnmpCommunityForDevice(NetworkDevice device)
        {
            // Per-device override takes priority over any group community
            if (!string.IsNullOrWhiteSpace(device.SnmpCommunityOverride))
                return device.SnmpCommunityOverride;

            // Passes the device it already has, so the lookup does not search
            // DeviceListManager.Devices again.
            return GetGroupFieldForDevice(device.DBID, g => g.SnmpCommunity, device);
        }

        public static string? GetDNSServerForDevice(int deviceId)
        {
            return GetGroupFieldForDevice(deviceId, g => g.DNSServer);
        }

        private static string? GetGroupFieldForDevice(
            int deviceId,
            Func<DeviceGroup, string?> selector,
            NetworkDevice? device = null)
        {
            // Ids of zero or below get no group value, so a device that has not been saved never
            // picks up group settings.
            if (deviceId <= 0) return null;

            try
            {
                // If the device is not in the loaded list, device stays null and only explicit
                // memberships count, since rule evaluation needs the device's properties.
                device ??= DeviceListManager.Devices.FirstOrDefault(d => d.DBID == deviceId);
                return GetApplicableGroups(device, deviceId)
                    .Select(selector)
                    .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
            }
            catch
            {
                // Any failure, such as a database error, is returned as "no group value" and the
                // caller falls back to its own default.
                return null;
            }
        }

        // Network ranges (persisted)
        /// <summary>
        /// Loads all network ranges for a group from the DB.
        /// </summary>
        public static List<GroupNetworkRange> GetNetworkRanges(int groupId)
        {
            using var conn = DBConn.CreateNew();
            return conn.NetworkRanges
                .Where(r => r.GroupId == groupId)
                .ToList();
        }

        /// <summary>
        /// Lazy sequence: groups are checked only until the caller finds a value, so later
        /// rule-based groups are not evaluated.
        /// </summary>
        private static IEnumerable<DeviceGroup> GetApplicableGroups(NetworkDevice? device, int deviceId)
        {
            using var conn = DBConn.CreateNew();

            // Explicit groups the device is a member of
            var explicitGroupIds = conn.GroupMemberships
                .Where(m => m.DeviceID == deviceId)
                .Select(m => m.GroupID)
                .ToHashSet();

            foreach (var group in Groups)
            {
                // An explicit membership counts whatever the group type, and that group's rules
                // are skipped.
                if (explicitGroupIds.Contains(group.DBID))
                {
                    yield return group;
                    continue;
                }

                // Rule-based group — evaluate rules against this device on the fly
                if (device is not null && group.GroupType == DeviceGroupType.RuleBased
                    && EvaluateRules(device, group.DBID))
                {
                    yield return group;
                }
            }
        }

        /// <summary>
        /// Replaces ALL ranges for a group and persists to DB.
        /// </summary>
        public static void SetNetworkRanges(int groupId, IEnumerable<GroupNetworkRange> ranges)
        {
            // Delete and insert are saved in one SaveChanges, so a failure leaves the previous
            // ranges in place.
            using var conn = DBConn.CreateNew();

            // Remove existing ranges for this group
            var existing = conn.NetworkRanges.Where(r => r.GroupId == groupId).ToList();
            conn.NetworkRanges.RemoveRange(existing);

            // Insert new ranges
            var newRanges = ranges.Select(r => new GroupNetworkRange
            {
                GroupId = groupId,
                StartIP = r.StartIP,
                EndIP = r.EndIP
            }).ToList();

            // New entities carry no DBID, so the database assigns fresh keys rather than reusing
            // those of the incoming objects.
            conn.NetworkRanges.AddRange(newRanges);
            conn.SaveChanges();
        }

        // Rules (cached per group, refreshed on save)
        /// <summary>
        /// Returns rules for a group.  Results are cached in
        /// memory until the next SetRules call for the same groupId.
        /// </summary>
        public static List<GroupRule> GetRules(int groupId)
        {
            // Callers get the cached list itself; changing it changes what EvaluateRules sees
            // until the next SetRules.
            if (!_rulesCache.TryGetValue(groupId, out var cached))
            {
                using var conn = DBConn.CreateNew();
                cached = conn.GroupRules
                    .Where(r => r.GroupId == groupId)
                    .ToList();
                _rulesCache[groupId] = cached;
            }
            return cached;
        }

        /// <summary>
        /// Replaces all rules for a given group and persists to DB.
        /// </summary>
        public static void SetRules(int groupId, IEnumerable<GroupRule> rules)
        {
            using var conn = DBConn.CreateNew();

            // Remove existing rules for this group
            var existing = conn.GroupRules.Where(r => r.GroupId == groupId).ToList();
            conn.GroupRules.RemoveRange(existing);

            // Insert new rules
            var newRules = rules.Select(r => new GroupRule
            {
                GroupId = groupId,
                Field = r.Field,
                Operator = r.Operator,
                Value = r.Value,
                CustomPropertyId = r.CustomPropertyId,
                Negate = r.Negate
            }).ToList();

            conn.GroupRules.AddRange(newRules);
            conn.SaveChanges();

            // Refresh cache with the saved rules
            _rulesCache[groupId] = conn.GroupRules
                .Where(r => r.GroupId == groupId)
                .ToList();
        }

        /// <summary>
        /// Evaluates all rules for a group against a device.
        /// All rules must pass (AND logic).
        /// </summary>
        public static bool EvaluateRules(NetworkDevice device, int groupId)
        {
            var rules = GetRules(groupId);
            // A rule-based group with no rules matches no device, rather than every device.
            if (rules.Count == 0) return false;

            foreach (var rule in rules)
            {
                bool result = EvaluateRule(device, rule);
                // Negate applies after the operator, so a Negate Contains rule acts like
                // NotContains, and a rule that fails to evaluate (false) becomes true.
                if (rule.Negate) result = !result;
                if (!result) return false;
            }
            return true;
        }

        private static bool EvaluateRule(NetworkDevice device, GroupRule rule)
        {
            // ── Custom Properties ─────────────────────
            if (rule.Field == GroupRuleField.CustomProperty)
            {
                // A CustomProperty rule without a property id never matches, even when negated it
                // becomes a match for every device.
                if (rule.CustomPropertyId is null) return false;
                device.CustomPropertyValues.TryGetValue(rule.CustomPropertyId.Value, out var propVal);
                // A device without a value for the property is compared as an empty string, so
                // NotContains and NotEquals with non-empty Value match it.
                propVal ??= string.Empty;

                return rule.Operator switch
                {
                    GroupRuleOperator.Contains => propVal.Contains(rule.Value, StringComparison.OrdinalIgnoreCase),
                    GroupRuleOperator.NotContains => !propVal.Contains(rule.Value, StringComparison.OrdinalIgnoreCase),
                    GroupRuleOperator.Equals => propVal.Equals(rule.Value, StringComparison.OrdinalIgnoreCase),
                    GroupRuleOperator.NotEquals => !propVal.Equals(rule.Value, StringComparison.OrdinalIgnoreCase),
                    GroupRuleOperator.StartsWith => propVal.StartsWith(rule.Value, StringComparison.OrdinalIgnoreCase),
                    _ => false
                };
            }

            // ── DeviceType (enum) ─────────────────────
            if (rule.Field == GroupRuleField.DeviceType)
            {
                // The enum name is parsed case-sensitively; a Value that does not parse makes the
                // rule fail.
                if (!Enum.TryParse<NetworkDeviceType>(rule.Value, out var typeVal)) return false;
                return rule.Operator switch
                {
                    GroupRuleOperator.Equals => device.DeviceType == typeVal,
                    GroupRuleOperator.NotEquals => device.DeviceType != typeVal,
                    _ => false
                };
            }

            // ── Status (enum) ─────────────────────────
            if (rule.Field == GroupRuleField.Status)
            {
                if (!Enum.TryParse<NetworkDeviceStatus>(rule.Value, out var statusVal)) return false;
                return rule.Operator switch
                {
                    GroupRuleOperator.Equals => device.Status == statusVal,
                    GroupRuleOperator.NotEquals => device.Status != statusVal,
                    _ => false
                };
            }

            // ── InSubnet (special operator, IP fields only) ───────
            if (rule.Operator == GroupRuleOperator.InSubnet)
            {
                try
                {
                    var subnet = System.Net.IPNetwork.Parse(rule.Value);
                    var deviceIP = System.Net.IPAddress.Parse(device.IPAddress);
                    return subnet.Contains(deviceIP);
                }
                catch
                {
                    return false;
                }
            }

            // ── String fields ─────────────────────────
            string fieldValue = rule.Field switch
            {
                GroupRuleField.Name => device.Name,
                GroupRuleField.IPAddress => device.IPAddress,
                GroupRuleField.MACAddress => device.MACAddress,
                GroupRuleField.Manufacturer => device.Manufacturer,
                GroupRuleField.Description => device.Description,
                _ => string.Empty
            };

            // InSubnet never reaches here; any other unknown operator yields false.
            return rule.Operator switch
            {
                GroupRuleOperator.Contains => fieldValue.Contains(rule.Value, StringComparison.OrdinalIgnoreCase),
                GroupRuleOperator.NotContains => !fieldValue.Contains(rule.Value, StringComparison.OrdinalIgnoreCase),
                GroupRuleOperator.Equals => fieldValue.Equals(rule.Value, StringComparison.OrdinalIgnoreCase),
                GroupRuleOperator.NotEquals => !fieldValue.Equals(rule.Value, StringComparison.OrdinalIgnoreCase),
                GroupRuleOperator.StartsWith => fieldValue.StartsWith(rule.Value, StringComparison.OrdinalIgnoreCase),
                _ => false
            };
        }
    }
}
