/*
 * Keeps the application's settings in one observable singleton and stores each public property as
 * one row in the database's Settings table. LoadSettings builds a fresh instance, reads all rows
 * into a case-insensitive dictionary and converts each matching value into its property.
 * SaveSettings walks the same property list, queues each value through StoreSetting, then commits
 * once. Values are stored as text tagged with a DBSettingTypes kind, so each property type needs a
 * branch on both the save and the load path.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using drarenix.Tools;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace drarenix.PCList;

public partial class SQLBasedSettings : ObservableObject
{
    /// <summary>
    /// A default instance exists before LoadSettings runs; LoadSettings replaces it, so any
    /// reference held earlier keeps pointing at the old object.
    /// </summary>
    private static SQLBasedSettings _settings = new SQLBasedSettings();

    /// <summary>
    /// Throws until DBConn reports initialized, even though an instance already exists.
    /// </summary>
    public static SQLBasedSettings Current
    {
        get
        {
            if (!DBConn.Initialized)
                throw new Exception("Database not initialized yet!");
            if (_settings == null)
                throw new Exception("Settings not initialized yet!");
            return _settings;
        }
    }

    [ObservableProperty]
    bool aliveCheckEnabled;

    /// <summary>
    /// Stays 0 here; LoadSettings seeds 60, so a database with no row for this name yields 60.
    /// </summary>
    [ObservableProperty]
    int aliveCheckIntervalSeconds;

    [ObservableProperty]
    int aliveCheckParallelism = 10;

    [ObservableProperty]
    string? pSToolsPath = string.Empty;

    [ObservableProperty]
    Tools.AppThemes genRequestedTheme;

    [ObservableProperty]
    bool telemetryEnabled = true;

    [ObservableProperty]
    CredentialStorageMode credentialStorageMode = CredentialStorageMode.DpapiUser;

    /// <summary>
    /// Integer view of the theme for index-based bindings; it is not stored because
    /// GenRequestedTheme already holds the value.
    /// </summary>
    public int ThemeIndex
    {
        get { return (int)GenRequestedTheme; }
        set { GenRequestedTheme = (Tools.AppThemes)value; }
    }

    [ObservableProperty]
    string disabledPluginIds = string.Empty;

    [ObservableProperty]
    string listColumnWidths = string.Empty;

    [ObservableProperty]
    string listColumnVisibility = string.Empty;

    [ObservableProperty]
    bool rdpGridModeEnabled = false;

    [ObservableProperty]
    bool rdpGridFixedColumns = true;

    [ObservableProperty]
    int rdpGridColumnCount = 2;

    [ObservableProperty]
    int rdpGridTileWidth = 480;

    [ObservableProperty]
    int rdpResolutionMode = 0;

    [ObservableProperty]
    int rdpResolutionCustomWidth = 1920;

    [ObservableProperty]
    int rdpResolutionCustomHeight = 1080;

    [ObservableProperty]
    bool rdpScaleDisplay = true;

    [ObservableProperty]
    bool rdpUseFreeRdpEngine = false;

    [ObservableProperty]
    bool rdpOverrideClientHostname = true;

    [ObservableProperty]
    string portableLicensePoolToken = string.Empty;

    [ObservableProperty]
    string storePublisherUserId = string.Empty;

    [ObservableProperty]
    string portableLicenseKey = string.Empty;

    [ObservableProperty]
    string portableLicenseCachedAddOns = string.Empty;

    [ObservableProperty]
    string portableLicenseLastValidated = string.Empty;

    [ObservableProperty]
    string portableLicenseStoredKeys = string.Empty;

    [ObservableProperty]
    string portableLicenseKeyComments = string.Empty;

    [ObservableProperty]
    bool backupEnabled = true;

    [ObservableProperty]
    int backupKeepCount = 5;

    /// <summary>
    /// Names excluded from storage: Current is the static accessor and ThemeIndex is derived.
    /// </summary>
    private static readonly string[] NonStorablePropertyNames = ["Current", "ThemeIndex"];

    /// <summary>
    /// Reflection-based, so any public property added to the type, including toolkit-generated
    /// ones, becomes a stored setting automatically.
    /// </summary>
    private static IEnumerable<PropertyInfo> StorableProperties =>
        typeof(SQLBasedSettings).GetProperties().Where(p => !NonStorablePropertyNames.Contains(p.Name));

    /// <summary>
    /// Case-insensitive, so "backupkeepcount" finds BackupKeepCount.
    /// </summary>
    private static PropertyInfo? FindStorableProperty(string name) =>
        StorableProperties.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicProperties, typeof(SQLBasedSettings))]
    public static void LoadSettings()
    {
        if (!DBConn.Initialized)
        {
            Logger.Log("LoadSettings skipped: database not initialized", LogLevel.Debug);
            return;
        }
        using var conn = DBConn.CreateNew();
        // Assigned before any row is read, so Current already returns the new instance if reading
        // fails partway.
        _settings = new SQLBasedSettings
        {
            AliveCheckIntervalSeconds = 60
        };
        // Names that differ only by case collide in this dictionary, which makes ToDictionary
        // throw outside the per-property catch.
        var knownSettings = conn.Settings.AsNoTracking()
            .ToDictionary(s => s.Name, StringComparer.OrdinalIgnoreCase);
        foreach (var p in StorableProperties)
        {
            object? value = null;
            // A bad row is logged, and that property keeps its initializer value while the others
            // still load.
            try
            {
                if (knownSettings.TryGetValue(p.Name, out var dbSetting) && TryReadSettingValue(dbSetting, out value))
                {
                    ApplyLoadedValue(p, value);
                }
            }
            catch (Exception ex)
            {
                Logger.Logexception("Cannot get Setting " + p.Name + " from database!", ex);
            }
        }
    }

    /// <summary>
    /// Setters raise the toolkit's change hooks, so loading a changed theme also applies it.
    /// </summary>
    private static void ApplyLoadedValue(PropertyInfo p, object? value)
    {
        switch (p.PropertyType.Name)
        {
            case "Double":
                {
                    p.SetValue(_settings, Convert.ToDouble(value));
                    break;
                }
            // Integers come back as decimal because StoreSetting tags them Decimal: "60" parses to
            // 60m, and Convert.ToInt32 gives 60.
            case "Int32":
                {
                    p.SetValue(_settings, Convert.ToInt32(value));
                    break;
                }
            case "Boolean":
                {
                    p.SetValue(_settings, Convert.ToBoolean(value));
                    break;
                }
            // DateTime properties are left at their default value.
            case "DateTime":
                break;
            case "AppThemes":
                {
                    ApplyEnumValue(p, value);
                    break;
                }
            // Strings are assigned as read. Enums other than AppThemes are parsed by name.
            default:
                {
                    if (p.PropertyType.IsEnum)
                    {
                        ApplyEnumValue(p, value);
                        break;
                    }
                    p.SetValue(_settings, value);
                    break;
                }
        }
    }

    /// <summary>
    /// Parsing ignores case. A null or unparsable value leaves the property unchanged.
    /// </summary>
    private static void ApplyEnumValue(PropertyInfo p, object? value)
    {
        if (value != null && Enum.TryParse(p.PropertyType, value.ToString(), true, out var result))
            p.SetValue(_settings, result);
    }

    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicProperties, typeof(SQLBasedSettings))]
    public static async Task<bool> SaveSettings()
    {
        using var conn = DBConn.CreateNew();
        foreach (var p in StorableProperties)
        {
            try
            {
                // Current is read inside the try, so if the database is not initialized, each
                // property is logged rather than thrown.
                await StoreSetting(conn, p.Name, p.GetValue(Current));
            }
            catch (Exception ex)
            {
                Logger.Logexception("Cannot store Setting " + p.Name + " to database!", ex);
            }
        }
        // One commit for all queued rows; true is returned even if some properties failed.
        await conn.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Reads a row directly from the database without touching the singleton; value stays def when
    /// no row matches.
    /// </summary>
    public static bool TryGetSetting(DBConn conn, string name, out object? value, object? def = null)
    {
        value = def;
        var query = conn.Settings.AsNoTracking().Where(s => s.Name == name);
        if (!query.Any()) return false;
        var setting = query.FirstOrDefault();
        if (setting == null) return false;
        return TryReadSettingValue(setting, out value, def);
    }

    private static bool TryReadSettingValue(DBSetting setting, out object? value, object? def = null)
    {
        value = def;
        if (setting.Type == DBSettingTypes.DateTime)
        {
            // If the DateTime text does not parse, value stays def but the method still reports
            // success.
            if (long.TryParse(setting.Value, out var l)) value = DateTime.FromBinary(l);
            return true;
        }

        if (setting.Type == DBSettingTypes.Decimal)
        {
            // Malformed text throws here; LoadSettings catches this per property.
            value = decimal.Parse(setting.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }

        if (setting.Type == DBSettingTypes.Boolean)
        {
            // Only "1" counts as true, matching what StoreSetting writes.
            value = setting.Value == "1";
            return true;
        }

        value = setting.Value;
        return true;
    }

    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicProperties, typeof(SQLBasedSettings))]
    public static void SetSettingValue(string name, object? value)
    {
        try
        {
            var p = FindStorableProperty(name);
            if (p == null)
            {
                Logger.Log("Setting could not be found in static class: " + name, LogLevel.Warn);
                return;
            }
            if (value != null && p.PropertyType == value.GetType())
            {
                p.SetValue(Current, value);
                return;
            }
            if (value != null)
            {
                try
                {
                    // Handles IConvertible pairs: the string "30" becomes 30 for an Int32
                    // property.
                    p.SetValue(Current, Convert.ChangeType(value, p.PropertyType));
                }
                catch (Exception ex)
                {
                    Logger.Logexception($"Could not convert Setting {name} from {value.GetType().Name} to {p.PropertyType.Name}", ex);
                }
            }
            else
            {
                try
                {
                    p.SetValue(Current, default(object));
                }
                catch (Exception ex)
                {
                    Logger.Logexception("Could not set null value: " + name, ex);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Logexception(name, ex);
        }
    }

    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicProperties, typeof(SQLBasedSettings))]
    public static object? GetSettingValue(string name)
    {
        // Returns null both for an unknown name and for a null value.
        var p = FindStorableProperty(name);
        return p?.GetValue(Current);
    }

    /// <summary>
    /// Writes into the context without committing; SaveSettings calls SaveChangesAsync afterwards.
    /// </summary>
    public static async Task<bool> StoreSetting(DBConn conn, string name, object? value)
    {
        DBSettingTypes type = DBSettingTypes.String;
        string text = string.Empty;
        if (value is DateTime dateValue)
        {
            type = DBSettingTypes.DateTime;
            text = dateValue.ToBinary().ToString();
        }
        else if (value is bool boolValue)
        {
            type = DBSettingTypes.Boolean;
            text = boolValue ? "1" : "0";
        }
        else if (value is double doubleValue)
        {
            type = DBSettingTypes.Decimal;
            // "R" with the invariant culture keeps round-trip digits and a dot separator, matching
            // the invariant parse on load.
            text = doubleValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (value is int intValue)
        {
            type = DBSettingTypes.Decimal;
            text = intValue.ToString();
        }
        else if (value != null)
        {
            // Enums are stored by name, for example "DpapiUser". Null becomes an empty String
            // value, so it reloads as "" and not null.
            text = value.ToString() ?? string.Empty;
        }
        // Tracked query, so the context picks up edits to the row it finds.
        var query = conn.Settings.Where(s => s.Name == name);
        if (!query.Any())
        {
            var newSetting = new DBSetting();
            newSetting.Type = type;
            newSetting.Name = name;
            newSetting.Value = text;
            await conn.AddOrUpdateAsync(newSetting);
            return true;
        }
        var setting = query.FirstOrDefault();
        if (setting == null)
        {
            setting = new DBSetting();
            setting.Name = name;
        }
        setting.Value = text;
        setting.Type = type;
        await conn.AddOrUpdateAsync(setting);
        return true;
    }

    partial void OnGenRequestedThemeChanged(Tools.AppThemes value)
    {
        // ThemeIndex gets no generated notification, so it is raised here alongside applying the
        // new theme.
        OnPropertyChanged("ThemeIndex");
        Tools.ApplyTheme(value);
    }
}
