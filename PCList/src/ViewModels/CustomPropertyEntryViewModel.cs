using CommunityToolkit.Mvvm.Input;
using drarenix.PCList.Classes;
using drarenix.PCList.Plugins;

namespace drarenix.PCList.ViewModels;

/// <summary>
/// One custom property definition in the settings page's lists, with its edit and delete commands
/// (run by the settings view model). A plug-in's property can be edited but not deleted.
/// </summary>
public partial class CustomPropertyEntryViewModel(
    CustomPropertyDefinition definition,
    Func<CustomPropertyEntryViewModel, Task> edit,
    Func<CustomPropertyEntryViewModel, Task> delete)
{
    public CustomPropertyDefinition Definition { get; } = definition;

    public string DisplayName => Definition.DisplayName;

    public string Name => Definition.Name;

    public string DataTypeText => Definition.DataType switch
    {
        CustomPropertyDataType.Numeric => "Numeric",
        CustomPropertyDataType.SelectList => "Select List",
        CustomPropertyDataType.Boolean => "Boolean",
        _ => "Text"
    };

    /// <summary>The plug-in that registered the property; empty for the user's own.</summary>
    public string Source => Definition.PluginId is null ? "" : PluginLoader.GetPluginDisplayName(Definition.PluginId);

    public bool CanDelete => Definition.PluginId is null;

    [RelayCommand]
    private Task EditAsync() => edit(this);

    [RelayCommand(CanExecute = nameof(CanDelete))]
    private Task DeleteAsync() => delete(this);
}
