/*
 * Keeps a short in-memory history of events for each device, newest first. A single lock guards
 * the dictionary so Add and GetEntries can be called from different threads. Readers get a copy
 * they can enumerate without holding the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace drarenix.PCList.Classes;

public static class DeviceEventLog
{
    private static readonly object _lock = new();
    private static readonly Dictionary<int, LinkedList<DeviceLogEntry>> _entries = new();
    private const int MaxEntriesPerDevice = 50;

    public static void Add(int deviceId, DeviceLogCategory category, bool success, string message)
    {
        // Device IDs of zero or below are silently dropped.
        if (deviceId <= 0) return;
        lock (_lock)
        {
            if (!_entries.TryGetValue(deviceId, out var list))
            {
                list = new LinkedList<DeviceLogEntry>();
                _entries[deviceId] = list;
            }
            list.AddFirst(new DeviceLogEntry
            {
                Timestamp = DateTime.Now,
                Category = category,
                Success = success,
                Message = message
            });
            // The oldest entries fall off the tail, so a device's 51st entry pushes out its first.
            while (list.Count > MaxEntriesPerDevice)
                list.RemoveLast();
        }
    }

    public static IReadOnlyList<DeviceLogEntry> GetEntries(int deviceId)
    {
        lock (_lock)
        {
            // Returns a snapshot copy of the entries; an unknown device gives an empty list.
            return _entries.TryGetValue(deviceId, out var list)
                ? list.ToList()
                : new List<DeviceLogEntry>();
        }
    }
}
