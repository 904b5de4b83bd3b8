using System.Collections.ObjectModel;

namespace drarenix.PCList.ViewModels
{
    /// <summary>
    /// One group of custom property fields in the device editor: the user-defined properties
    /// (PluginId null) or those of one plugin.
    /// </summary>
    public class PluginPropertyGroupViewModel
    {
        public string DisplayName { get; }
        public string? PluginId { get; }
        public ObservableCollection<CustomPropertyFieldViewModel> Fields { get; } = [];

        public PluginPropertyGroupViewModel(string displayName, string? pluginId)
        {
            DisplayName = displayName;
            PluginId = pluginId;
        }
    }
}
