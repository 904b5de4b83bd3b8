using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Classes;
using drarenix.PCList.Plugins;

namespace drarenix.PCList.ViewModels;

/// <summary>
/// One plug-in's tab on the settings page: whether it is licensed, whether it is switched on
/// (SQLBasedSettings.DisabledPluginIds) and the settings it registered (PluginSettingsManager).
/// </summary>
public partial class PluginEntryViewModel : ObservableObject
{
    public PluginEntryViewModel(IContextMenuPlugin plugin, bool isLicensed)
    {
        Id = plugin.Id;
        DisplayName = plugin.DisplayName;
        IconGlyph = plugin.IconGlyph;
        IsLicensed = isLicensed;
        IsEnabled = PluginLoader.IsPluginEnabled(Id);
    }

    public string Id { get; }
    public string DisplayName { get; }
    public string IconGlyph { get; }
    public bool IsLicensed { get; }

    /// <summary>Edited in place (two-way); stored with the page's settings.</summary>
    public IReadOnlyList<PluginSettingDefinition> Settings =>
        [.. PluginSettingsManager.Definitions.Where(d => d.PluginId == Id)];

    [ObservableProperty]
    public partial bool IsEnabled { get; set; }

    /// <summary>Switching a plug-in off or on rewrites the disabled list; the list and menus follow at once.</summary>
    partial void OnIsEnabledChanged(bool value)
    {
        var current = SQLBasedSettings.Current.DisabledPluginIds;
        var disabled = current.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(id => !id.Equals(Id, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (!value)
            disabled.Add(Id);
        var updated = string.Join(",", disabled);
        if (updated == current)
            return;
        SQLBasedSettings.Current.DisabledPluginIds = updated;
        PluginLoader.NotifyPluginAvailabilityChanged();
    }
}
