/*
 * Describes one custom device property: its key name, display label, data type, list of choices
 * and list-column settings. The generated observable properties raise change notifications
 * whenever a value is set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;

namespace drarenix.PCList.Classes;

public partial class CustomPropertyDefinition : ObservableObject
{
	[Key]
	public int DBID { get; set; }

	[ObservableProperty]
	public partial string Name { get; set; } = string.Empty;

	[ObservableProperty]
	public partial string DisplayName { get; set; } = string.Empty;

	[ObservableProperty]
	public partial CustomPropertyDataType DataType { get; set; } = CustomPropertyDataType.Text;

	/// <summary>
	/// Holds the choices as a JSON array of strings and starts as an empty array. Use
	/// GetSelectOptions and SetSelectOptions to convert it to and from a list.
	/// </summary>
	[ObservableProperty]
	public partial string SelectOptions { get; set; } = "[]";

	[ObservableProperty]
	public partial bool ShowInList { get; set; } = false;

	[ObservableProperty]
	public partial int ListColumnWidth { get; set; } = 150;

	public string? PluginId { get; set; }
	public int SortOrder { get; set; }

	public List<string> GetSelectOptions()
	{
		// A stored JSON null gives an empty list rather than null, and malformed JSON throws
		// JsonException.
		return JsonSerializer.Deserialize<List<string>>(SelectOptions) ?? [];
	}

	public void SetSelectOptions(IEnumerable<string> options)
	{
		SelectOptions = JsonSerializer.Serialize(options);
	}
}
