/*
 * Backs an add/edit dialog for network devices, in one of three modes picked by the constructor: a
 * blank add, a single-device edit that copies one device's fields in, and a batch edit over a list
 * where every field starts at its default. TrySave turns the bound fields back into device data.
 * In single mode it checks the name and writes into the existing device or builds a new one; in
 * batch mode it writes only the fields whose change hooks fired. Custom property fields come from
 * CustomPropertyManager definitions, shown both as a flat list and grouped by plugin, and
 * SaveCustomPropertiesAsync stores them once the caller has a database id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace drarenix.PCList.ViewModels;

public partial class EditDeviceViewModel : ObservableObject
{
    /// <summary>
    /// Computed from the flat field list on each read; it is true when at least one custom property
    /// definition exists.
    /// </summary>
    public bool HasCustomProperties => CustomPropertyFields.Count > 0;
    /// <summary>
    /// Lists every custom field in definition order, and SaveCustomPropertiesAsync walks this list.
    /// The same field objects also sit inside PropertyGroups, so both views share one value per
    /// field.
    /// </summary>
    public ObservableCollection<CustomPropertyFieldViewModel> CustomPropertyFields { get; } = [];
    public ObservableCollection<PluginPropertyGroupViewModel> PropertyGroups { get; } = [];
    /// <summary>
    /// Stays empty unless the single-device constructor receives a device with a positive DBID.
    /// </summary>
    public IReadOnlyList<DeviceLogEntry> LogEntries { get; private set; } = [];

    /// <summary>
    /// Every value of the enum, offered as the device type choices.
    /// </summary>
    public NetworkDeviceType[] DeviceTypes { get; } =
        Enum.GetValues<NetworkDeviceType>();

    /// <summary>
    /// Set only by the single-device constructor; when it is null outside batch mode, TrySave
    /// creates a new device instead.
    /// </summary>
    private readonly NetworkDevice? _existing;
    /// <summary>
    /// Set only by the batch constructor; ApplyBatch edits these device objects in place.
    /// </summary>
    private readonly IReadOnlyList<NetworkDevice>? _batch;

    // Dirty flags for batch mode — only apply fields the user explicitly changed
    private bool _manufacturerDirty, _descriptionDirty, _deviceTypeDirty;
    /// <summary>
    /// One flag covers all four alive-check boxes and one covers all four tool boxes, because each
    /// group is saved as a single combined flags value.
    /// </summary>
    private bool _aliveCheckDirty, _accessToolsDirty, _snmpCommunityDirty;

    [ObservableProperty] private string  dialogTitle      = string.Empty;
    /// <summary>
    /// Set only by the batch constructor; TrySave uses it to choose ApplyBatch over single-device
    /// saving.
    /// </summary>
    [ObservableProperty] private bool    isMultiEdit;
    /// <summary>
    /// False in batch mode, where name, IP and MAC are never written to the devices.
    /// </summary>
    [ObservableProperty] private bool    isIdentityEditable;

    // ── Identity ──────────────────────────────────────────────────────────────
    [ObservableProperty] private string  name            = string.Empty;
    [ObservableProperty] private string  iPAddress       = string.Empty;
    [ObservableProperty] private string  mACAddress      = string.Empty;
    [ObservableProperty] private string  manufacturer    = string.Empty;
    [ObservableProperty] private string  description     = string.Empty;
    [ObservableProperty] private NetworkDeviceType deviceType = NetworkDeviceType.Unknown;

    // ── Alive check ───────────────────────────────────────────────────────────
    [ObservableProperty] private bool checkPing;
    [ObservableProperty] private bool checkARP;
    [ObservableProperty] private bool checkHTTP;
    [ObservableProperty] private bool checkSNMP;
    [ObservableProperty] private string snmpCommunityOverride = string.Empty;

    // ── Access tools ──────────────────────────────────────────────────────────
    [ObservableProperty] private bool toolRDP;
    [ObservableProperty] private bool toolSSH;
    [ObservableProperty] private bool toolVNC;
    [ObservableProperty] private bool toolWeb;

    // ── Add / single-device edit ──────────────────────────────────────────────

    public EditDeviceViewModel()
    {
        DialogTitle         = "Add Device";
        IsIdentityEditable  = true;
        LoadCustomPropertyFields();
    }

    /// <summary>
    /// The assignments below run the generated change hooks and mark fields dirty, so the flags are
    /// cleared at the end.
    /// </summary>
    public EditDeviceViewModel(NetworkDevice device)
    {
        _existing          = device;
        DialogTitle        = "Properties";
        IsIdentityEditable = true;

        Name              = device.Name;
        IPAddress         = device.IPAddress;
        MACAddress        = device.MACAddress;
        Manufacturer      = device.Manufacturer;
        Description       = device.Description;
        DeviceType        = device.DeviceType;

        // Each checkbox mirrors one bit of the stored flags; ReadAliveCheck combines them back
        // when saving.
        CheckPing         = device.AliveCheckMethod.HasFlag(NetworkDeviceAliveCheck.Ping);
        CheckARP          = device.AliveCheckMethod.HasFlag(NetworkDeviceAliveCheck.ARP);
        CheckHTTP         = device.AliveCheckMethod.HasFlag(NetworkDeviceAliveCheck.http);
        CheckSNMP         = device.AliveCheckMethod.HasFlag(NetworkDeviceAliveCheck.SNMP);
        SnmpCommunityOverride = device.SnmpCommunityOverride ?? string.Empty;

        ToolRDP           = device.AccessTools.HasFlag(DeviceAccessTools.RDP);
        ToolSSH           = device.AccessTools.HasFlag(DeviceAccessTools.SSH);
        ToolVNC           = device.AccessTools.HasFlag(DeviceAccessTools.VNC);
        ToolWeb           = device.AccessTools.HasFlag(DeviceAccessTools.WebInterface);

        // A DBID of zero or less counts as not yet stored, so the fields load empty and no log is
        // read.
        LoadCustomPropertyFields(device.DBID > 0 ? device.DBID : null);
        if (device.DBID > 0)
            LogEntries = DeviceEventLog.GetEntries(device.DBID);
        ResetDirtyFlags();
    }

    // ── Batch edit ────────────────────────────────────────────────────────────

    public EditDeviceViewModel(IReadOnlyList<NetworkDevice> devices)
    {
        _batch             = devices;
        // For example, three selected devices give the title "3 Device Properties".
        DialogTitle        = $"{devices.Count} Device Properties";
        IsMultiEdit        = true;
        IsIdentityEditable = false;
        // No device id is passed here, so every custom field starts empty.
        LoadCustomPropertyFields();
    }

    /// <summary>
    /// Rebuilds both the flat field list and the grouped view from the current definitions, filling
    /// each field with the stored value for deviceId when one is given.
    /// </summary>
    private void LoadCustomPropertyFields(int? deviceId = null)
    {
        // Both collections are cleared first so they hold only the fields from this load.
        CustomPropertyFields.Clear();
        PropertyGroups.Clear();

        var values = deviceId.HasValue
            ? CustomPropertyManager.GetValuesForDevice(deviceId.Value)
            : new Dictionary<int, string>();

        // Group by PluginId (null = user-defined) in definition order
        PluginPropertyGroupViewModel? userGroup = null;
        var pluginGroups = new Dictionary<string, PluginPropertyGroupViewModel>();

        foreach (var def in CustomPropertyManager.Definitions)
        {
            // Stored values are keyed by the definition's DBID; a definition with no stored value
            // gets an empty string.
            var field = new CustomPropertyFieldViewModel(def, values.GetValueOrDefault(def.DBID, ""));
            CustomPropertyFields.Add(field);

            if (def.PluginId is null)
            {
                // Created lazily, so no "Custom" group appears when every definition belongs to a
                // plugin.
                userGroup ??= new PluginPropertyGroupViewModel("Custom", null);
                userGroup.Fields.Add(field);
            }
            else
            {
                // Creates one group per distinct PluginId, at that plugin's first definition,
                // titled with the plugin's display name.
                if (!pluginGroups.TryGetValue(def.PluginId, out var group))
                {
                    group = new PluginPropertyGroupViewModel(
                        drarenix.PCList.Plugins.PluginLoader.GetPluginDisplayName(def.PluginId), def.PluginId);
                    pluginGroups[def.PluginId] = group;
                }
                group.Fields.Add(field);
            }
        }

        // The user-defined group is added ahead of all plugin groups.
        if (userGroup is not null)
            PropertyGroups.Add(userGroup);
        foreach (var g in pluginGroups.Values)
            PropertyGroups.Add(g);
    }

    // ── Dirty-flag trackers for batch mode ────────────────────────────────────
    partial void OnManufacturerChanged(string _)      => _manufacturerDirty = true;
    /// <summary>
    /// The generated setters call these hooks only when the value actually changes; a box toggled
    /// on and back off still counts as dirty.
    /// </summary>
    partial void OnDescriptionChanged(string _)       => _descriptionDirty  = true;
    partial void OnDeviceTypeChanged(NetworkDeviceType _) => _deviceTypeDirty  = true;
    partial void OnCheckPingChanged (bool _)          => _aliveCheckDirty   = true;
    partial void OnCheckARPChanged  (bool _)          => _aliveCheckDirty   = true;
    partial void OnCheckHTTPChanged (bool _)          => _aliveCheckDirty   = true;
    partial void OnCheckSNMPChanged (bool _)          => _aliveCheckDirty   = true;
    partial void OnSnmpCommunityOverrideChanged(string _) => _snmpCommunityDirty = true;
    partial void OnToolRDPChanged(bool _)             => _accessToolsDirty  = true;
    partial void OnToolSSHChanged(bool _)             => _accessToolsDirty  = true;
    partial void OnToolVNCChanged(bool _)             => _accessToolsDirty  = true;
    partial void OnToolWebChanged(bool _)             => _accessToolsDirty  = true;

    /// <summary>
    /// The batch constructor never sets a tracked field, so in batch mode the flags stay false
    /// until the user edits something.
    /// </summary>
    private void ResetDirtyFlags()
    {
        _manufacturerDirty = _descriptionDirty = _deviceTypeDirty = false;
        _aliveCheckDirty   = _accessToolsDirty = _snmpCommunityDirty = false;
    }

    // ── Result ────────────────────────────────────────────────────────────────

    /// <summary>Single-device mode: the saved device. Batch mode: null (caller uses BatchApplied flag).</summary>
    public NetworkDevice? Result { get; private set; }

    /// <summary>Batch mode only: true when user clicked OK and the edits were applied.</summary>
    public bool BatchApplied { get; private set; }

    /// <summary>Applies edits. Returns false if validation fails (e.g. name is blank for single device).</summary>
    public bool TrySave()
    {
        // Batch mode skips the name check because names are not edited there.
        if (IsMultiEdit)
            return ApplyBatch();

        // A blank or whitespace-only name fails; nothing is written and Result keeps its earlier
        // value.
        if (string.IsNullOrWhiteSpace(Name)) return false;

        // Read once from the checkboxes; for example, Ping and SNMP ticked give Ping | SNMP.
        var check = ReadAliveCheck();
        var tools = ReadAccessTools();

        // Writes straight into the device object passed to the constructor, so the caller's
        // instance holds the new values as soon as this returns.
        if (_existing is not null)
        {
            _existing.Name                = Name.Trim();
            _existing.IPAddress           = IPAddress.Trim();
            _existing.MACAddress          = MACAddress.Trim();
            _existing.Manufacturer        = Manufacturer.Trim();
            _existing.Description         = Description.Trim();
            _existing.DeviceType          = DeviceType;
            _existing.AliveCheckMethod    = check;
            _existing.AccessTools         = tools;
            // A blank override is stored as null rather than as an empty string.
            _existing.SnmpCommunityOverride = string.IsNullOrWhiteSpace(SnmpCommunityOverride) ? null : SnmpCommunityOverride.Trim();
            Result = _existing;
        }
        else
        {
            // A new device starts with Unknown status and both timestamps set to the current UTC
            // time.
            Result = new NetworkDevice
            {
                Name                  = Name.Trim(),
                IPAddress             = IPAddress.Trim(),
                MACAddress            = MACAddress.Trim(),
                Manufacturer          = Manufacturer.Trim(),
                Description           = Description.Trim(),
                DeviceType            = DeviceType,
                AliveCheckMethod      = check,
                AccessTools           = tools,
                SnmpCommunityOverride = string.IsNullOrWhiteSpace(SnmpCommunityOverride) ? null : SnmpCommunityOverride.Trim(),
                Status                = NetworkDeviceStatus.Unknown,
                FirstSeen             = DateTime.UtcNow,
                LastSeen              = DateTime.UtcNow
            };
        }

        // Set only on a successful single-device save, so a failed validation leaves it unchanged.
        PendingPropertySave = Result;

        return true;
    }

    /// <summary>
    /// Saves all custom field values for the device.
    /// </summary>
    public async Task SaveCustomPropertiesAsync(int deviceId)
    {
        // Every field is written, including empty ones, one awaited call at a time in definition
        // order. Batch fields start empty, so there only the fields given a value are written.
        foreach (var field in CustomPropertyFields)
            if (!IsMultiEdit || field.Value.Length > 0)
                await CustomPropertyManager.SetValueAsync(deviceId, field.PropertyId, field.Value);
    }

    /// <summary>
    /// Set by TrySave() — the device whose DBID must be assigned before custom properties are saved.
    /// For new devices this is the newly added device; for existing devices it equals Result.
    /// </summary>
    public NetworkDevice? PendingPropertySave { get; private set; }

    private bool ApplyBatch()
    {
        // Returns false only when no batch list was given.
        if (_batch is null) return false;

        var check = ReadAliveCheck();
        var tools = ReadAccessTools();

        // Every device gets the same value for each dirty field, and untouched fields keep each
        // device's own value.
        foreach (var d in _batch)
        {
            if (_manufacturerDirty)   d.Manufacturer         = Manufacturer.Trim();
            if (_descriptionDirty)    d.Description           = Description.Trim();
            if (_deviceTypeDirty)     d.DeviceType            = DeviceType;
            // The whole mask is written. Ticking only Ping in batch mode replaces each device's
            // checks with exactly the boxes shown: Ping alone if the others stay unticked.
            if (_aliveCheckDirty)     d.AliveCheckMethod      = check;
            if (_accessToolsDirty)    d.AccessTools           = tools;
            if (_snmpCommunityDirty)  d.SnmpCommunityOverride = string.IsNullOrWhiteSpace(SnmpCommunityOverride) ? null : SnmpCommunityOverride.Trim();
        }

        // Result and PendingPropertySave are not touched here.
        BatchApplied = true;
        return true;
    }

    /// <summary>
    /// Starts from none and ORs in each ticked box; with nothing ticked the result is none.
    /// </summary>
    private NetworkDeviceAliveCheck ReadAliveCheck()
    {
        var v = NetworkDeviceAliveCheck.none;
        if (CheckPing) v |= NetworkDeviceAliveCheck.Ping;
        if (CheckARP)  v |= NetworkDeviceAliveCheck.ARP;
        if (CheckHTTP) v |= NetworkDeviceAliveCheck.http;
        if (CheckSNMP) v |= NetworkDeviceAliveCheck.SNMP;
        return v;
    }

    /// <summary>
    /// Uses the same pattern for access tools; for example, RDP and Web ticked give RDP |
    /// WebInterface.
    /// </summary>
    private DeviceAccessTools ReadAccessTools()
    {
        var v = DeviceAccessTools.None;
        if (ToolRDP) v |= DeviceAccessTools.RDP;
        if (ToolSSH) v |= DeviceAccessTools.SSH;
        if (ToolVNC) v |= DeviceAccessTools.VNC;
        if (ToolWeb) v |= DeviceAccessTools.WebInterface;
        return v;
    }
}
