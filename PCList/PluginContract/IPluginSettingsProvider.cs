namespace PCList.PluginContract;

/// <summary>
/// Marks a plug-in class that provides settings; the loader collects every instance.
/// </summary>
public interface IPluginSettingsProvider
{
}
