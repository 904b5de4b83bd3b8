/*
 * Keeps all property definitions in one shared observable collection that mirrors the database
 * table, and reads and writes each device's values. Each database call opens its own short-lived
 * context from DBConn, so no entity stays tracked between calls. LoadFromDB fills the collection
 * once DBConn is initialized. The name-based lookups in GetValueForDevice and
 * GetNamedValuesForDevice only see definitions already in that collection. UpdateDefinition raises
 * DefinitionUpdated, and SetValueAsync raises DeviceValuesChanged with the device ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using drarenix.PCList.Database;
using Microsoft.EntityFrameworkCore;
using drarenix.Tools;

namespace drarenix.PCList.Classes;

public static class CustomPropertyManager
{
    /// <summary>
    /// After loading, this is ordered by SortOrder and then DisplayName. AddDefinition appends new
    /// definitions at the end.
    /// </summary>
    public static ObservableCollection<CustomPropertyDefinition> Definitions { get; } = new();

    public static event Action<int>? DeviceValuesChanged;
    public static event Action? DefinitionUpdated;

    /// <summary>
    /// Raises DefinitionUpdated without touching the database.
    /// </summary>
    public static void NotifyDefinitionUpdated()
    {
        DefinitionUpdated?.Invoke();
    }

    public static void LoadFromDB()
    {
        // Returns before Clear, so if the database is not ready the collection keeps whatever it
        // already held.
        if (!DBConn.Initialized)
        {
            Logger.Log("CustomPropertyManager.LoadFromDB skipped: database not initialized");
            return;
        }
        Definitions.Clear();
        using var conn = DBConn.CreateNew();
        foreach (var def in conn.CustomPropertyDefinitions
            .AsNoTracking()
            .OrderBy(d => d.SortOrder)
            .ThenBy(d => d.DisplayName))
            Definitions.Add(def);
    }

    public static void AddDefinition(CustomPropertyDefinition def)
    {
        // The new SortOrder is the current count, so with three definitions loaded the new one
        // gets 3 and sorts last on the next load.
        def.SortOrder = Definitions.Count;
        using var conn = DBConn.CreateNew();
        conn.CustomPropertyDefinitions.Add(def);
        // SaveChanges runs before the definition joins the collection, so its DBID already holds
        // the database-generated key.
        conn.SaveChanges();
        Definitions.Add(def);
    }

    public static void UpdateDefinition(CustomPropertyDefinition def)
    {
        using var conn = DBConn.CreateNew();
        // Works on the collection's own instance so that anything bound to it sees the new values.
        // A DBID not found in the collection is ignored: nothing is saved and no event fires.
        var existing = Definitions.FirstOrDefault(d => d.DBID == def.DBID);
        if (existing != null)
        {
            // When the caller passed a separate copy, its fields are copied onto the shared
            // instance. PluginId is not among the copied fields.
            if (!ReferenceEquals(existing, def))
            {
                existing.Name = def.Name;
                existing.DisplayName = def.DisplayName;
                existing.DataType = def.DataType;
                existing.SelectOptions = def.SelectOptions;
                existing.ShowInList = def.ShowInList;
                existing.ListColumnWidth = def.ListColumnWidth;
                existing.SortOrder = def.SortOrder;
            }
            // Update marks every column as modified, so the whole row is written from the shared
            // instance.
            conn.CustomPropertyDefinitions.Update(existing);
            conn.SaveChanges();
            DefinitionUpdated?.Invoke();
        }
    }

    public static void RemoveDefinition(CustomPropertyDefinition def)
    {
        using var conn = DBConn.CreateNew();
        // The property's values are deleted in the same SaveChanges as the definition, so no value
        // row is left pointing at a missing property.
        var values = conn.CustomPropertyValues.Where(v => v.PropertyId == def.DBID).ToList();
        conn.CustomPropertyValues.RemoveRange(values);
        conn.CustomPropertyDefinitions.Remove(def);
        conn.SaveChanges();
        // Removal from the collection matches by reference, so def must be the collection's own
        // instance to leave the list.
        Definitions.Remove(def);
    }

    public static Dictionary<int, string> GetValuesForDevice(int deviceId)
    {
        using var conn = DBConn.CreateNew();
        // ToDictionary throws on duplicate keys. This relies on SetValueAsync updating an existing
        // row rather than adding a second one for the same property.
        return conn.CustomPropertyValues
            .AsNoTracking()
            .Where(v => v.DeviceId == deviceId)
            .ToDictionary(v => v.PropertyId, v => v.Value);
    }

    public static async System.Threading.Tasks.Task SetValueAsync(int deviceId, int propertyId, string value)
    {
        using var conn = DBConn.CreateNew();
        // Updates the row for this device and property if one exists, otherwise adds a new one.
        var existing = await conn.CustomPropertyValues
            .FirstOrDefaultAsync(v => v.DeviceId == deviceId && v.PropertyId == propertyId);
        if (existing != null)
        {
            existing.Value = value;
            conn.CustomPropertyValues.Update(existing);
        }
        else
        {
            conn.CustomPropertyValues.Add(new CustomPropertyValue
            {
                DeviceId = deviceId,
                PropertyId = propertyId,
                Value = value
            });
        }
        await conn.SaveChangesAsync();
        // Listeners are notified only after the save has completed.
        DeviceValuesChanged?.Invoke(deviceId);
    }

    /// <summary>
    /// Looks up by Name, not DisplayName, and with a plugin ID only that plugin's property; returns
    /// null both for an unknown name and for a device with no value.
    /// </summary>
    public static string? GetValueForDevice(int deviceId, string propertyName, string? pluginId = null)
    {
        // Without a plugin ID, the first definition with that name in collection order wins.
        var def = Definitions.FirstOrDefault(d => d.Name == propertyName && (pluginId is null || d.PluginId == pluginId));
        if (def == null) return null;
        using var conn = DBConn.CreateNew();
        return conn.CustomPropertyValues
            .AsNoTracking()
            .FirstOrDefault(v => v.DeviceId == deviceId && v.PropertyId == def.DBID)?.Value;
    }

    public static Dictionary<string, string> GetNamedValuesForDevice(int deviceId)
    {
        using var conn = DBConn.CreateNew();
        var propValues = conn.CustomPropertyValues
            .AsNoTracking()
            .Where(v => v.DeviceId == deviceId)
            .ToDictionary(v => v.PropertyId, v => v.Value);

        var result = new Dictionary<string, string>();
        // Values whose definition is not in the collection are dropped. If two definitions share a
        // Name, the later one's value is kept.
        foreach (var def in Definitions)
        {
            if (propValues.TryGetValue(def.DBID, out var val))
                result[def.Name] = val;
        }
        return result;
    }
}
