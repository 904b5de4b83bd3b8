using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Database;

namespace drarenix.PCList.Classes
{
	/// <summary>
	/// One plugin-declared setting: defined by the plugin and stored by the host (see PluginSettingsManager).
	/// Plugins read their current values from PluginSettingsManager.
	/// </summary>
	public partial class PluginSettingDefinition : ObservableObject
	{
		public string PluginId { get; init; } = string.Empty;
		public string Name { get; init; } = string.Empty;
		public string DisplayName { get; init; } = string.Empty;
		public CustomPropertyDataType DataType { get; init; }
		public List<string> SelectOptions { get; init; } = new();
		public string DefaultValue { get; init; } = string.Empty;

		/// <summary>
		/// Value raises change notifications so bound views update, while the other members are
		/// fixed once created.
		/// </summary>
		[ObservableProperty]
		private string _value = string.Empty;
	}
}
