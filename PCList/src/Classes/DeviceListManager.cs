using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.UI.Dispatching;
using drarenix.PCList.Database;
using drarenix.Tools;

namespace drarenix.PCList.Classes;

/// <summary>
/// Owns the in-memory device list and keeps it in step with the KnownDevices table, so that one
/// physical device has one entry.
/// </summary>
public static class DeviceListManager
{
	public enum AddDeviceResult { Success, Updated, TrialLimitReached }

	private static readonly EntityListManager<NetworkDevice> _store;
	private static DispatcherQueue? _uiDispatcher;

	public static ObservableCollection<NetworkDevice> Devices { get; }

	static DeviceListManager()
	{
		Devices = [];
		_store = new EntityListManager<NetworkDevice>(Devices, conn => conn.KnownDevices);

		// Custom property edits can arrive on any thread, so the refresh is moved onto the UI
		// thread; the events are dropped until Initialize has been called.
		CustomPropertyManager.DeviceValuesChanged += (deviceId) =>
		{
			var queue = _uiDispatcher;
			if (queue is null) return;
			// The device is looked up on the UI thread, where the list is changed. The dispatcher
			// is checked again inside the queued work, so a Shutdown that happens before the work
			// runs skips the refresh.
			void Refresh() { if (Devices.FirstOrDefault(d => d.DBID == deviceId) is { } device) RefreshCustomPropertyValues(device); }
			if (queue.HasThreadAccess) Refresh();
			else queue.TryEnqueue(() => { if (_uiDispatcher is not null) Refresh(); });
		};
	}

	public static void Initialize(DispatcherQueue uiDispatcher) => _uiDispatcher = uiDispatcher;
	public static void Shutdown() => _uiDispatcher = null;

	/// <summary>
	/// Runs the action inline when there is no dispatcher or when the caller is already on the UI
	/// thread. Otherwise the task completes only after the action has run, and it carries any
	/// exception the action throws; it is cancelled when the dispatcher refuses the work (e.g.
	/// while shutting down).
	/// </summary>
	public static System.Threading.Tasks.Task RunOnUIThreadAsync(Action action)
	{
		var queue = _uiDispatcher;
		if (queue is null || queue.HasThreadAccess)
		{
			action();
			return System.Threading.Tasks.Task.CompletedTask;
		}
		var tcs = new System.Threading.Tasks.TaskCompletionSource();
		if (!queue.TryEnqueue(() =>
		{
			try { action(); tcs.SetResult(); }
			catch (Exception ex) { tcs.SetException(ex); }
		})) tcs.SetCanceled();
		return tcs.Task;
	}

	public static AddDeviceResult AddDeviceOrUpdate(NetworkDevice device, string source = "scan")
		=> AddDeviceOrUpdate(device, out _, source);

	public static AddDeviceResult AddDeviceOrUpdate(NetworkDevice device, out NetworkDevice liveDevice, string source = "scan")
	{
		using var db = DBConn.CreateNew();

		// MAC is the primary identity key when available — IP addresses get recycled (DHCP, transient VPN adapters),
		// so two devices over time can legitimately swap the same IP. Falling back to IP keeps the old behaviour for
		// devices whose MAC lookup returned nothing.
		var existing = string.IsNullOrEmpty(device.MACAddress)
			? Devices.FirstOrDefault(d => d.IPAddress == device.IPAddress && !string.IsNullOrEmpty(d.IPAddress))
			: (Devices.FirstOrDefault(d => d.MACAddress == device.MACAddress)
			   ?? Devices.FirstOrDefault(d => d.IPAddress == device.IPAddress
			                                && !string.IsNullOrEmpty(d.IPAddress)
			                                && string.IsNullOrEmpty(d.MACAddress)));
		liveDevice = existing ?? device;

		if (existing is null)
		{
			// The trial cap applies only to new entries; re-detected devices are still updated
			// once five are stored.
			if (LicenseState.IsDeviceLimitActive && Devices.Count >= 5) return AddDeviceResult.TrialLimitReached;
			Devices.Add(device);
			db.KnownDevices.Add(device);

			// Device.Added — first time we see this device.
			Monitoring.SendAppEvent("Device.Added", new Dictionary<string, string>
			{
				["source"]      = source,
				["device_type"] = device.DeviceType.ToString(),
				["has_mac"]     = (!string.IsNullOrEmpty(device.MACAddress)).ToString(),
			});
		}
		else
		{
			CopyProperties(device, existing);
			db.KnownDevices.Update(existing);

			// Device.Updated — fires when a known device is matched again.
			Monitoring.SendAppEvent("Device.Updated", new Dictionary<string, string>
			{
				["device_type"] = existing.DeviceType.ToString(),
			});
		}

		// The keeper is saved before the merge; MergeDuplicatesByMac deletes the duplicate rows and
		// saves what it carries into the keeper through its own context.
		db.SaveChanges();

		// The matched device may have previously been seen under a different name (IP-derived auto-name from
		// an earlier scan, before MAC was known) → fold those duplicates into this keeper so we end up with
		// one row per physical device.
		if (existing is not null) MergeDuplicatesByMac(existing);

		// Log discovery events for scan-sourced adds.
		if (source == "scan")
		{
			// DBID is read after SaveChanges, so a newly added device is logged under its stored
			// id.
			var logged = existing ?? device;
			DeviceEventLog.Add(logged.DBID, DeviceLogCategory.Scan, true,
				existing is null
					? $"Discovered via network scan (IP {logged.IPAddress})"
					: $"Re-detected via network scan (IP {logged.IPAddress})");
		}
		return existing is null ? AddDeviceResult.Success : AddDeviceResult.Updated;
	}

	public static void LoadFromDB()
	{
		if (!DBConn.Initialized) { Logger.Log("LoadFromDB skipped: database not initialized", LogLevel.Warn); return; }
		using var db = DBConn.CreateNew();
		Devices.Clear();

		var valuesByDevice = db.CustomPropertyValues
			.AsNoTracking()
			.GroupBy(v => v.DeviceId)
			.ToDictionary(g => g.Key, g => g.ToDictionary(v => v.PropertyId, v => v.Value));

		// A stored status is stale at load time, so every device starts as Unknown until it is
		// checked again. Devices with no stored values keep their default custom property values.
		foreach (var device in db.KnownDevices.AsNoTracking())
		{
			device.Status = NetworkDeviceStatus.Unknown;
			if (valuesByDevice.TryGetValue(device.DBID, out var vals))
				device.CustomPropertyValues = vals;
			Devices.Add(device);
		}
	}

	public static void RefreshCustomPropertyValues(NetworkDevice device)
		=> device.CustomPropertyValues = CustomPropertyManager.GetValuesForDevice(device.DBID);

	public static void RemoveDevice(NetworkDevice device)
	{
		_store.Remove(device);
		Monitoring.SendAppEvent("Device.Deleted", new Dictionary<string, string> { ["count"] = "1" });
	}

	public static void UpdateDevice(NetworkDevice device)
	{
		// Falls back to MAC when the DBID is not in the list.
		var existingDevice = FindTrackedDevice(device);
		if (existingDevice is null) return;
		if (existingDevice != device) CopyProperties(device, existingDevice);
		MergeDuplicatesByMac(existingDevice);
		SaveDeviceToDb(existingDevice);
	}

	/// <summary>
	/// Async single-row edit path. Hops to the UI thread for the ObservableCollection mutations,
	/// then writes the row with one DbContext and one SaveChanges.
	/// </summary>
	public static async System.Threading.Tasks.Task UpdateDeviceAsync(NetworkDevice device)
	{
		var existingDevice = FindTrackedDevice(device);
		if (existingDevice is null) return;
		// Collection and property changes are made on the UI thread because Devices is bound to
		// the UI; the database write stays on the calling thread.
		if (existingDevice != device) await RunOnUIThreadAsync(() => CopyProperties(device, existingDevice));
		await RunOnUIThreadAsync(() => MergeDuplicatesByMac(existingDevice));
		SaveDeviceToDb(existingDevice);
	}

	private static NetworkDevice? FindTrackedDevice(NetworkDevice device)
		=> Devices.FirstOrDefault(d => d.DBID == device.DBID)
		   ?? Devices.FirstOrDefault(d => !string.IsNullOrEmpty(device.MACAddress) && d.MACAddress == device.MACAddress);

	/// <summary>
	/// Removes any other entries from <see cref="Devices"/> that represent the same physical host as
	/// <paramref name="keeper"/>: either they share a MAC (preferred identity), or — when the keeper has
	/// no MAC of its own — they share an IP and neither side can compare-by-MAC.
	/// </summary>
	private static void MergeDuplicatesByMac(NetworkDevice keeper)
	{
		// Whitespace-only values count as absent here, whereas the matching in AddDeviceOrUpdate
		// only treats null or empty as absent.
		var keeperHasMac = !string.IsNullOrWhiteSpace(keeper.MACAddress);
		var keeperHasIp  = !string.IsNullOrWhiteSpace(keeper.IPAddress);
		if (!keeperHasMac && !keeperHasIp) return;

		// Another entry is a duplicate if it has the same MAC, or the same IP when either the
		// duplicate or the keeper has no MAC.
		var dupes = Devices.Where(d => d != keeper &&
			((keeperHasMac && d.MACAddress == keeper.MACAddress) ||
			 (keeperHasIp && d.IPAddress == keeper.IPAddress &&
			  (string.IsNullOrWhiteSpace(d.MACAddress) || !keeperHasMac))))
			.ToList();
		if (dupes.Count == 0) return;

		using var cleanupDb = DBConn.CreateNew();
		foreach (var dup in dupes)
		{
			// Carry over any richer data the dupe had before it gets removed (existing name vs IP auto-name).
			if (IPAddress.TryParse(keeper.Name, out _) && !string.IsNullOrWhiteSpace(dup.Name)
			    && !IPAddress.TryParse(dup.Name, out _))
				keeper.Name = dup.Name;
			if (string.IsNullOrWhiteSpace(keeper.MACAddress) && !string.IsNullOrWhiteSpace(dup.MACAddress))
			{
				keeper.MACAddress = dup.MACAddress;
				keeper.MACAddressLastUpdated = dup.MACAddressLastUpdated;
			}
			if (string.IsNullOrWhiteSpace(keeper.Manufacturer) && !string.IsNullOrWhiteSpace(dup.Manufacturer))
			{
				keeper.Manufacturer = dup.Manufacturer;
				keeper.ManufacturerLastUpdated = dup.ManufacturerLastUpdated;
			}
			// The merged entry keeps the earliest first-seen time of all the copies.
			if (dup.FirstSeen < keeper.FirstSeen) keeper.FirstSeen = dup.FirstSeen;

			Devices.Remove(dup);
			// A duplicate that was never saved has no row, so Find can return null.
			var entity = cleanupDb.KnownDevices.Find(dup.DBID);
			if (entity != null) cleanupDb.KnownDevices.Remove(entity);
		}
		cleanupDb.KnownDevices.Update(keeper);
		cleanupDb.SaveChanges();
		Monitoring.SendAppEvent("Device.DuplicateMerged",
			new Dictionary<string, string> { ["count"] = dupes.Count.ToString() });
	}

	private static void SaveDeviceToDb(NetworkDevice device)
	{
		using var db = DBConn.CreateNew();
		db.AddOrUpdate(device);
		db.SaveChanges();
	}

	private static void CopyProperties(NetworkDevice source, NetworkDevice target)
	{
		bool sourceIpDerived = IPAddress.TryParse(source.Name, out _);
		bool targetHasRealName = !string.IsNullOrWhiteSpace(target.Name) && !IPAddress.TryParse(target.Name, out _);
		if (!sourceIpDerived || !targetHasRealName) target.Name = source.Name;
		if (!string.IsNullOrWhiteSpace(source.Description)) target.Description = source.Description;
		target.IPAddress = source.IPAddress;
		target.Status = source.Status;
		if (source.FirstSeen < target.FirstSeen) target.FirstSeen = source.FirstSeen;
		target.LastSeen = source.LastSeen;
		// A blank description, MAC or manufacturer does not erase known values, and the earliest
		// first-seen time is kept. Unknown, Ping and None below are treated as "not set" and leave
		// the target's value alone.
		if (!string.IsNullOrWhiteSpace(source.MACAddress))
		{
			target.MACAddress = source.MACAddress;
			target.MACAddressLastUpdated = source.MACAddressLastUpdated;
		}
		if (!string.IsNullOrWhiteSpace(source.Manufacturer))
		{
			target.Manufacturer = source.Manufacturer;
			target.ManufacturerLastUpdated = source.ManufacturerLastUpdated;
		}
		if (source.DeviceType != NetworkDeviceType.Unknown) target.DeviceType = source.DeviceType;
		if (source.AliveCheckMethod != NetworkDeviceAliveCheck.Ping) target.AliveCheckMethod = source.AliveCheckMethod;
		if (source.AccessTools != DeviceAccessTools.None) target.AccessTools = source.AccessTools;
	}
}
